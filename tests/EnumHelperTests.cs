/*
 * Pins how EnumHelper turns text into enum members and back: a member is matched by its
 * Description when it has one and by its name otherwise, anything else falls back to eVerbose, and
 * GetLength counts the members.
 */
using System.ComponentModel;
using Xunit;

namespace WayfinderConfig.Tests
{
    public class EnumHelperTests
    {
        [Fact]
        public void GetValue_MatchesTheDescriptionAsTheAppLogLevelSettingIsRead()
        {
            Assert.Equal(Logger.ELogLevel.eWarning, EnumHelper.GetValue<Logger.ELogLevel>("Warning"));
            Assert.Equal(Logger.ELogLevel.eFatal, EnumHelper.GetValue<Logger.ELogLevel>("Fatal"));
        }

        [Fact]
        public void GetValue_GivesTheZeroMemberWhenNothingMatches()
        {
            // A member that has a Description is not found by its own name.
            Assert.Equal(Logger.ELogLevel.eVerbose, EnumHelper.GetValue<Logger.ELogLevel>("eWarning"));
            Assert.Equal(Logger.ELogLevel.eVerbose, EnumHelper.GetValue<Logger.ELogLevel>("Loud"));
        }

        [Fact]
        public void GetValue_MatchesTheNameOfAMemberWithoutDescription()
        {
            Assert.Equal(Logger.ELogCode.eRegistryError, EnumHelper.GetValue<Logger.ELogCode>("eRegistryError"));
        }

        [Fact]
        public void GetDescription_GivesTheDescriptionElseTheName()
        {
            Assert.Equal("User Select Kiosk", EnumHelper.GetDescription(StateMachine.ESteps.eSelectKiosk));
            Assert.Equal("Carry on", EnumHelper.GetDescription(StateMachine.NextPages.EAction.eCarryOn));
            // eBadResponse has no Description, so its name comes back unchanged.
            Assert.Equal("eBadResponse", EnumHelper.GetDescription(Logger.ELogCode.eBadResponse));
        }

        [Fact]
        public void GetLength_CountsEveryActionSlot()
        {
            // The six actions match the six targets that NextPages takes in StateMachineTests;
            // adding a member to either enum changes these counts.
            Assert.Equal(6, EnumHelper.GetLength<StateMachine.NextPages.EAction>());
            Assert.Equal(20, EnumHelper.GetLength<StateMachine.ESteps>());
        }
    }
}
