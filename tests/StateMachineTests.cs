/*
 * Checks that a NextPages row gives back, for each action, the step stored in that action's slot,
 * and what the unset slots give.
 */
using Xunit;
using EAction = WayfinderConfig.StateMachine.NextPages.EAction;
using ESteps = WayfinderConfig.StateMachine.ESteps;

namespace WayfinderConfig.Tests
{
    public class StateMachineTests
    {
        [Fact]
        public void NextPages_EachActionReachesItsOwnSlot()
        {
            // The constructor takes the targets in slot order: next, back, carry on, abort,
            // failed, retry.
            var row = new StateMachine.NextPages(ESteps.eLogonWait, ESteps.eWelcome, ESteps.eSelectOrganisation, ESteps.eLogon, ESteps.eLogonFailed, ESteps.eFirstPage);

            Assert.Equal(ESteps.eLogonWait, row.Action(EAction.eNext));
            Assert.Equal(ESteps.eWelcome, row.Action(EAction.eBack));
            Assert.Equal(ESteps.eSelectOrganisation, row.Action(EAction.eCarryOn));
            Assert.Equal(ESteps.eLogon, row.Action(EAction.eAbort));
            Assert.Equal(ESteps.eLogonFailed, row.Action(EAction.eFailed));
            Assert.Equal(ESteps.eFirstPage, row.Action(EAction.eRetry));
        }

        [Fact]
        public void NextPages_UnsetSlotsGoNowhereAndRetryGoesToWelcome()
        {
            // Given only the next step, the row sends back, carry on, abort and failed to eNoPage,
            // while retry defaults to eWelcome.
            var row = new StateMachine.NextPages(ESteps.eTestConnectionWait);

            Assert.Equal(ESteps.eTestConnectionWait, row.Action(EAction.eNext));
            foreach (EAction action in new[] { EAction.eBack, EAction.eCarryOn, EAction.eAbort, EAction.eFailed })
            {
                Assert.Equal(ESteps.eNoPage, row.Action(action));
            }
            Assert.Equal(ESteps.eWelcome, row.Action(EAction.eRetry));
        }
    }
}
