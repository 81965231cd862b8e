/*
 * Drives the configuration wizard as a table-driven state machine. Each step maps to a NextPages
 * row that names the step each action leads to. StepComplete looks up the row for the current
 * step, resolves retries, shows the page for the new step or starts its background work, and then
 * records the new step. Wait steps run a Communications call through TakeAction. Once both the
 * work and a one-second delay have finished, TakeAction calls StepComplete again with CarryOn or
 * Failed, so the machine advances itself between user actions. The organisation, project, kiosk
 * and confirm steps share one PageSelections instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace WayfinderConfig
{
    public class StateMachine
    {
        /// <summary>
        /// Steps of the wizard; the Description text is what log messages print through
        /// EnumHelper.GetDescription. eExit has no row in the transition table.
        /// </summary>
        public enum ESteps
        {
            [Description("First Page")]                  eFirstPage,             // The first page the user sees, if this is shown we've had a problem
            [Description("Welcome Screen")]              eWelcome,               // Welcome screen
            [Description("Wait Testing Connection")]     eTestConnectionWait,    // Wait testing connection to Wayfinder
            [Description("User Logon")]                  eLogon,                 // Showing dialog for user to log in
            [Description("Wait Opening Connection")]     eLogonWait,             // Wait opening connection (prior to check the password was entered correctly)
            [Description("Error Logon Failed")]          eLogonFailed,           // Error logon to Wayfinder failed
            [Description("Wait Fetch Organisations")]    eLogonSuccessWait,      // Wait fetching organisations list
            [Description("User Select Organisations")]  eSelectOrganisation,    // User select organisation
            [Description("Wait Fetch Locations")]        eSelectOrgWait,         // Wait fetching locations list
            [Description("User Select Locations")]       eSelectProject,         // User select location
            [Description("Wait Fetch Kiosks")]           eSelectProjectWait,     // Wait fetching kiosk list
            [Description("User Select Kiosk")]           eSelectKiosk,           // User select Kiosk
            [Description("User Confirm Selection")]      eSelectConfirm,         // User select Confirm
            [Description("Wait Link Kiosk")]             eSelectKioskWait,       // Wait linking Kiosk
            [Description("Wait Final Steps")]            eFinalStepWait,         // Wait final staging progress
            [Description("User Finished")]               eFinished,              // Final screen
            [Description("Error General")]               eErrorPage,             // Error generic page
            [Description("Error No Connection")]         eNoConnectionError,     // Error during test connection network failed
            [Description("Error No Page")]               eNoPage,                // Error no page defined to move to
            [Description("User Exit")]                   eExit
        }

        /// <summary>
        /// One row of the transition table: for one step, the target step of each EAction. eNoPage
        /// marks an action with nowhere to go, and retry defaults to eWelcome when it is not
        /// passed.
        /// </summary>
        public class NextPages
        {
            public NextPages(ESteps next=ESteps.eNoPage, ESteps back = ESteps.eNoPage, ESteps carryon = ESteps.eNoPage, ESteps abort = ESteps.eNoPage, ESteps failed = ESteps.eNoPage, ESteps retry = ESteps.eWelcome)
            {
                // Slots are indexed by EAction.
                m_nextSteps[(int)EAction.eNext] = next;
                m_nextSteps[(int)EAction.eBack] = back;
                m_nextSteps[(int)EAction.eCarryOn] = carryon;
                m_nextSteps[(int)EAction.eAbort] = abort;
                m_nextSteps[(int)EAction.eFailed] = failed;
                m_nextSteps[(int)EAction.eRetry] = retry;
            }

            /// <summary>
            /// Each member's numeric value is its slot in m_nextSteps. The constructor parameters
            /// and the columns of the table in StateMachine's constructor follow the same order:
            /// next, back, carry on, abort, failed, retry.
            /// </summary>
            public enum EAction
            {
                [Description("Next")]       eNext,
                [Description("Back")]       eBack,
                [Description("Carry on")]   eCarryOn,
                [Description("Abort")]      eAbort,
                [Description("Failed")]     eFailed,
                [Description("Retry")]      eRetry
            }

            public ESteps Next { get { return m_nextSteps[(int)EAction.eNext]; } }
            public ESteps Back { get { return m_nextSteps[(int)EAction.eBack]; } }
            public ESteps CarryOn { get { return m_nextSteps[(int)EAction.eCarryOn]; } }
            public ESteps Abort { get { return m_nextSteps[(int)EAction.eAbort]; } }
            public ESteps Failed { get { return m_nextSteps[(int)EAction.eFailed]; } }
            public ESteps Retry { get { return m_nextSteps[(int)EAction.eRetry]; } }

            /// <summary>
            /// Generic lookup used by StepComplete; an action value outside the enum's range throws
            /// IndexOutOfRangeException.
            /// </summary>
            public ESteps Action(EAction action) { return m_nextSteps[(int)action]; }

            /// <summary>
            /// Sized from the EAction count so adding an action adds a slot; the constructor and
            /// the properties must be updated with it.
            /// </summary>
            private ESteps[] m_nextSteps = new ESteps[EnumHelper.GetLength<EAction>()];
        }

        /// <summary>
        /// The setters are empty, so assignments from outside are ignored; the step changes only
        /// inside SetStepComplete and StepComplete.
        /// </summary>
        public ESteps CurrentStep { get { return m_CurrentStep; } set { } }
        /// <summary>
        /// Step that an eRetry action goes to. It keeps the last retry target other than eNoPage
        /// that StepComplete met.
        /// </summary>
        public ESteps RetryStep { get { return m_RetryStep; } set { } }

        /// <summary>
        /// Exposes the single Communications instance used by the wait steps; StepComplete reads
        /// its ErrorMessage for the error pages, and the setter ignores its value.
        /// </summary>
        public Communications CommunicationsIF { get { return m_Comms; } set { } }

        /// <summary>
        /// Starts on eWelcome, so the first StepComplete looks up the welcome row.
        /// </summary>
        private ESteps m_CurrentStep = ESteps.eWelcome;
        private ESteps m_RetryStep = ESteps.eWelcome;

        /// <summary>
        /// Built in the constructor and keyed by step. A step with no row, such as eExit, makes the
        /// lookup in StepComplete throw KeyNotFoundException.
        /// </summary>
        private Dictionary<ESteps, NextPages> m_NextSteps;

        private Communications m_Comms = new Communications();
        /// <summary>
        /// One instance serves the organisation, project, kiosk and confirm steps, so the same page
        /// is shown again at each of them.
        /// </summary>
        private PageSelections m_SelectionPage = new PageSelections();

        /// <summary>
        /// Wait steps have eNoPage for next and back, so they leave only through carry on, abort or
        /// failed. User steps move with next and back. Example: from eLogonWait, a successful login
        /// gives CarryOn and moves to eLogonSuccessWait, while a failed one gives Failed and moves
        /// to eLogonFailed.
        /// </summary>
        public StateMachine()
        {
            m_NextSteps = new Dictionary<ESteps, NextPages>
            {
                { ESteps.eFirstPage,        new NextPages(ESteps.eWelcome,              ESteps.eNoPage,             ESteps.eNoPage,                 ESteps.eNoPage,     ESteps.eNoPage,         ESteps.eWelcome) },
                { ESteps.eWelcome,          new NextPages(ESteps.eTestConnectionWait,   ESteps.eNoPage,             ESteps.eNoPage,                 ESteps.eExit,       ESteps.eNoPage,         ESteps.eNoPage) },
                { ESteps.eTestConnectionWait,new NextPages(ESteps.eNoPage,              ESteps.eNoPage,             ESteps.eLogon,                  ESteps.eExit,       ESteps.eNoConnectionError,ESteps.eNoPage) },
                { ESteps.eLogon,            new NextPages(ESteps.eLogonWait,            ESteps.eWelcome,            ESteps.eNoPage,                 ESteps.eNoPage,     ESteps.eLogonFailed,    ESteps.eNoPage) },
                { ESteps.eLogonWait,        new NextPages(ESteps.eNoPage,               ESteps.eNoPage,             ESteps.eLogonSuccessWait,       ESteps.eLogon,      ESteps.eLogonFailed,    ESteps.eNoPage) },
                { ESteps.eLogonFailed,      new NextPages(ESteps.eLogonWait,            ESteps.eWelcome,            ESteps.eNoPage,                 ESteps.eNoPage,     ESteps.eLogonFailed,    ESteps.eLogon) },
                { ESteps.eLogonSuccessWait, new NextPages(ESteps.eNoPage,               ESteps.eNoPage,             ESteps.eSelectOrganisation,     ESteps.eLogon,      ESteps.eErrorPage,      ESteps.eLogon) },
                { ESteps.eSelectOrganisation,new NextPages(ESteps.eSelectOrgWait,       ESteps.eLogon,              ESteps.eNoPage,                 ESteps.eSelectOrganisation,ESteps.eErrorPage,ESteps.eLogonSuccessWait) },
                { ESteps.eSelectOrgWait,    new NextPages(ESteps.eNoPage,               ESteps.eNoPage,             ESteps.eSelectProject,          ESteps.eSelectOrganisation,ESteps.eErrorPage,ESteps.eNoPage) },
                { ESteps.eSelectProject,    new NextPages(ESteps.eSelectProjectWait,    ESteps.eLogon,              ESteps.eNoPage,                 ESteps.eSelectOrganisation,ESteps.eErrorPage,ESteps.eNoPage) },
                { ESteps.eSelectProjectWait,new NextPages(ESteps.eNoPage,               ESteps.eNoPage,             ESteps.eSelectKiosk,            ESteps.eSelectOrganisation,ESteps.eErrorPage,ESteps.eNoPage) },
                { ESteps.eSelectKiosk,      new NextPages(ESteps.eSelectConfirm,        ESteps.eLogon,              ESteps.eNoPage,                 ESteps.eSelectOrganisation,ESteps.eErrorPage,ESteps.eNoPage) },
                { ESteps.eSelectConfirm,    new NextPages(ESteps.eSelectKioskWait,      ESteps.eLogon,              ESteps.eNoPage,                 ESteps.eSelectOrganisation,ESteps.eErrorPage,ESteps.eLogonSuccessWait) },
                { ESteps.eSelectKioskWait,  new NextPages(ESteps.eNoPage,               ESteps.eNoPage,             ESteps.eFinalStepWait,          ESteps.eSelectKiosk,ESteps.eErrorPage,ESteps.eNoPage) },
                { ESteps.eFinalStepWait,    new NextPages(ESteps.eNoPage,               ESteps.eNoPage,             ESteps.eFinished,               ESteps.eSelectKiosk,ESteps.eErrorPage,ESteps.eNoPage) },
                { ESteps.eFinished,         new NextPages(ESteps.eExit,                 ESteps.eNoPage,             ESteps.eNoPage,                 ESteps.eNoPage,     ESteps.eNoPage,     ESteps.eWelcome) },
                { ESteps.eErrorPage,        new NextPages(ESteps.eExit,                 ESteps.eNoPage,             ESteps.eNoPage,                 ESteps.eNoPage,     ESteps.eNoPage,     ESteps.eNoPage) },
                { ESteps.eNoConnectionError,new NextPages(ESteps.eNoPage,               ESteps.eTestConnectionWait, ESteps.eNoPage, ESteps.eExit,       ESteps.eNoPage,     ESteps.eNoPage) },
                { ESteps.eNoPage,           new NextPages(ESteps.eNoPage,               ESteps.eNoPage,             ESteps.eNoPage,                 ESteps.eNoPage,     ESteps.eNoPage,     ESteps.eWelcome) }
            };
        }
        /// <summary>
        /// Lets a caller set the current step explicitly before completing it, so the action is
        /// resolved from that step's row rather than from the step recorded last.
        /// </summary>
        public void SetStepComplete(ESteps currentPage, NextPages.EAction action)
        {
            m_CurrentStep = currentPage;
            StepComplete(action);
        }

        /// <summary>
        /// Resolves the action against the current step's row, shows or starts the next step, and
        /// only then records it as current. The order matters for wait steps. StepComplete does not
        /// await TakeAction, which returns at its await. When TakeAction later calls back into
        /// StepComplete, it must find the wait step already current so that the right row is looked
        /// up.
        /// </summary>
        public void StepComplete(NextPages.EAction action)
        {
            ESteps NextStep = m_NextSteps[m_CurrentStep].Action(action);

            // The update happens before the retry check, so the current row's own target wins.
            // Example: a Retry on eLogonFailed goes to eLogon. Passing through eSelectOrganisation
            // sets the target to eLogonSuccessWait. A later Retry from eSelectProject, whose own
            // slot is eNoPage, then goes to eLogonSuccessWait.
            if (ESteps.eNoPage != m_NextSteps[m_CurrentStep].Action(NextPages.EAction.eRetry))
            {
                m_RetryStep = m_NextSteps[m_CurrentStep].Action(NextPages.EAction.eRetry);
            }

            // A retry replaces the table lookup with the remembered target.
            if ((NextPages.EAction.eRetry == action) && (m_RetryStep != ESteps.eNoPage))
            {
                NextStep = m_RetryStep;
            }

            Logger.LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eOperation, 
                $"Completed step {EnumHelper.GetDescription(m_CurrentStep)} with action {EnumHelper.GetDescription(action)} moving to step {EnumHelper.GetDescription(NextStep)} (retry step is now {EnumHelper.GetDescription(m_RetryStep)})");

            // Steps with no case here, eFirstPage and eNoPage, change no page but still become
            // current. From eNoPage only Retry leads on, to eWelcome. Example: Back on the welcome
            // page resolves to eNoPage and leaves the welcome screen showing.
            switch (NextStep)
            {
                case ESteps.eWelcome:
                    MovePage(new WelcomeWindow());
                    break;
                case ESteps.eTestConnectionWait:
                    // Shows the please-wait page while the connection is tested; success carries
                    // on to eLogon, and failure goes to eNoConnectionError.
                    TakeAction(true, "Testing network connection", () => { return m_Comms.TestConnection(); } );
                    break;
                case ESteps.eLogon:
                    MovePage(new PageLogin(false));
                    break;
                case ESteps.eLogonWait:
                    TakeAction(true, "Logging on", () => { return m_Comms.Login(); });
                    break;
                case ESteps.eLogonFailed:
                    // A fresh login page, set to its error state.
                    PageLogin TryAgain = new PageLogin(false);
                    TryAgain.ErrorState = true;
                    MovePage(TryAgain);
                    break;

                case ESteps.eLogonSuccessWait:
                    // With showWindow false, the current page stays on screen while organisations
                    // are fetched.
                    TakeAction(false, "Fetching organisations", () => { return m_Comms.RequestOrganisations(); });
                    break;
                case ESteps.eSelectOrganisation:
                    // The list is passed to the page even when empty. With no entries the page is
                    // not shown, but eSelectOrganisation still becomes current.
                    List<string> Organisations = m_Comms.GetOrganisations();
                    m_SelectionPage.SetOrganisations(Organisations);
                    if (Organisations.Count >= 1)
                    {
                        MovePage(m_SelectionPage);
                    }
                    break;
                case ESteps.eSelectOrgWait:
                    // Starts the project request only when arriving from another step, so a
                    // completion while already in this step starts no second request; the
                    // selection page is locked during the fetch.
                    if (ESteps.eSelectOrgWait != m_CurrentStep)
                    {
                        m_SelectionPage.Lock();
                        TakeAction(false, "Fetching projects", () => { return m_Comms.RequestProjects(); });
                    }
                    break;
                case ESteps.eSelectProject:
                    List<string> Locations = m_Comms.GetProjects();
                    m_SelectionPage.SetLocations(Locations);
                    if (Locations.Count >= 1)
                    {
                        MovePage(m_SelectionPage);
                    }
                    break;
                case ESteps.eSelectProjectWait:
                    // Uses the same guard as for projects: one kiosk request per entry into this
                    // wait step.
                    if (ESteps.eSelectProjectWait != m_CurrentStep)
                    {
                        Logger.LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Requesting kiosks");
                        m_SelectionPage.Lock();
                        TakeAction(false, "Fetching kiosk", () => { return m_Comms.RequestKiosks(); });
                        Logger.LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Kiosks requested");
                    }
                    break;
                case ESteps.eSelectKiosk:
                    List<string> Kiosks = m_Comms.GetKiosks();
                    m_SelectionPage.SetKiosks(Kiosks);
                    if (Kiosks.Count >= 1)
                    {
                        MovePage(m_SelectionPage);
                    }
                    break;

                // The same selection page instance is shown again for confirmation.
                case ESteps.eSelectConfirm:
                    MovePage(m_SelectionPage);
                    break;

                // Guarded like the fetch steps. Linking shows the please-wait page, and success
                // continues to eFinalStepWait.
                case ESteps.eSelectKioskWait:
                    if (ESteps.eSelectKioskWait != m_CurrentStep)
                    {
                        TakeAction(true, "Registering kiosk", () => { return m_Comms.RequestKioskLink(); });
                    }
                    break;
                case ESteps.eFinalStepWait:
                    TakeAction(true, "Downloading data", () => { return m_Comms.FinalStep(); });
                    break;
                case ESteps.eFinished:
                    MovePage(new PageFinished());
                    break;

                // Both error pages show the error message held by Communications.
                case ESteps.eErrorPage:
                    MovePage(new PageError(CommunicationsIF.ErrorMessage));
                    break;
                case ESteps.eNoConnectionError:
                    MovePage(new PageErrorNetwork(CommunicationsIF.ErrorMessage));
                    break;

                // Reached by abort from the welcome, connection test and network error steps, or
                // by next from the finish and error pages; passing false skips the confirmation
                // dialog.
                case ESteps.eExit:
                    App.Button_Exit(false);
                    break;
            }

            m_CurrentStep = NextStep;
            // Shows the main window after each transition, when one is set.
            if (null != App.CurrentWindow)
            {
                App.CurrentWindow.Show();
            }
        }

        /// <summary>
        /// Swaps the content of the main window; with no window set, the page is built but never
        /// displayed.
        /// </summary>
        private void MovePage(System.Windows.Controls.UserControl nextScreen)
        {
            if (null != App.CurrentWindow)
            {
                App.CurrentWindow.SetScreen(nextScreen);
            }
        }

        /// <summary>
        /// Runs lambda on one task and a one-second sleep on another, then waits for both, so even
        /// instant work keeps the wait page up for at least a second. A true result completes the
        /// step with CarryOn, while false or an exception completes it with Failed. The table then
        /// maps these to the next step or the error step.
        /// </summary>
        async private Task<bool> TakeAction(bool showWindow, string explanation, Func<bool> lambda)
        {
            if (showWindow)
            {
                MovePage(new PagePleaseWait(explanation));
            }
            // Exceptions from the work are logged with the explanation and turned into false. A
            // throwing call therefore counts as Failed instead of faulting WhenAll.
            Task<bool> Work = new Task<bool> (() =>
            {
                try
                {
                    return lambda();
                }
                catch (Exception e)
                {
                    Logger.LogMessage(Logger.ELogLevel.eError, Logger.ELogCode.eOperation, $"{explanation} threw '{e}'");
                    return false;
                }
            });
            Work.Start();

            Task<bool> Delay = new Task<bool>(() => { System.Threading.Thread.Sleep(1000); return true; });
            Delay.Start();

            // Results[0] is the work result, false when the work threw; Results[1] is always
            // true from the delay.
            bool []Results = await Task.WhenAll(new Task<bool>[] {Work, Delay});

            // Example: RequestOrganisations returning true from eLogonSuccessWait gives CarryOn
            // and moves to eSelectOrganisation; returning false gives Failed and eErrorPage.
            if (true == Results[0])
            {
                Logger.LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Thread returned CarryOn");
                StepComplete(NextPages.EAction.eCarryOn);
            }
            else
            {
                Logger.LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Thread returned Failed");
                StepComplete(NextPages.EAction.eFailed);
            }
            return Results[0];
        }
    }
}
