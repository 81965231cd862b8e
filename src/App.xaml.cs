/*
 * Holds the single wizard state machine and the current main window in static fields, and gives
 * the pages shared entry points. Page buttons call Button_Next, Button_Back or Button_Retry, which
 * log the action and pass it to the state machine. Button_Exit asks for confirmation unless told
 * not to, then hides the window and shuts the application down. SetData fills a combo box from a
 * sorted list, and GetAppData reads app settings with a fallback default.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WayfinderConfig
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Logs the running module's name and file version once, when the application object is
        /// created.
        /// </summary>
        public App()
        {
            Logger.LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eVersionInformation, String.Format("{0} Version {1} Started",
                System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName,
                System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion));
            // The application ends when its last window closes, as well as through the explicit
            // Shutdown call in Button_Exit.
            ShutdownMode = ShutdownMode.OnLastWindowClose;
        }

        /// <summary>
        /// Created once, on first use of App's static members; its constructor builds the
        /// transition table and the Communications and PageSelections objects.
        /// </summary>
        static public StateMachine m_StateMachine = new StateMachine();

        static private MainWindow m_CurrentWindow = null;
        static private Point m_WindowPosition = new Point();

        static public MainWindow CurrentWindow { get { return m_CurrentWindow; } set { m_CurrentWindow = value; } }
        /// <summary>
        /// Copies the stored position onto the current window; CurrentWindow must be set first, or
        /// this throws NullReferenceException.
        /// </summary>
        static public void SetWindowPosition()
        {
            m_CurrentWindow.Left = m_WindowPosition.X;
            m_CurrentWindow.Top = m_WindowPosition.Y;
        }

        /// <summary>
        /// Logs the button's description and the current step, then lets the state machine pick and
        /// show the next page.
        /// </summary>
        static private void Button_Pressed(StateMachine.NextPages.EAction button)
        {
            Logger.LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eButtonPressed, $"{EnumHelper.GetDescription(button)} button pressed when on step {m_StateMachine.CurrentStep}");
            m_StateMachine.StepComplete(button);
        }

        static public void Button_Next()
        {
            Button_Pressed(StateMachine.NextPages.EAction.eNext);
        }
        static public void Button_Back()
        {
            Button_Pressed(StateMachine.NextPages.EAction.eBack);
        }
        static public void Button_Retry()
        {
            Button_Pressed(StateMachine.NextPages.EAction.eRetry);
        }
        /// <summary>
        /// With showConfirmation false, as the state machine passes on reaching eExit, no dialog is
        /// shown. Any answer other than Yes only logs and leaves the wizard on its current step.
        /// </summary>
        static public void Button_Exit(bool showConfirmation = true)
        {
            if (showConfirmation && MessageBox.Show("Are you sure you want to leave the application before configuration is complete?", "Wayfinder Configuration", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                Logger.LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eButtonPressed, $"Exit button pressed, but user canceled, when on step {m_StateMachine.CurrentStep}");
            }
            else
            {
                Logger.LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eButtonPressed, $"Exit button pressed when on step {m_StateMachine.CurrentStep}");
                // CurrentWindow may still be null if exit is requested before a window has been
                // assigned.
                if (null != CurrentWindow)
                {
                    CurrentWindow.Hide();
                }
                App.Current.Shutdown();
            }
        }

        /// <summary>
        /// Replaces the combo box items with the data in alphabetical order. The caller's list is
        /// sorted in place, so the caller also sees the new order. An empty list leaves the combo
        /// empty and logs an error. Example: data ["b", "a"] gives items a, b.
        /// </summary>
        static public void SetData(List<string> data, string description, ComboBox combo, Action<string> setChoice, Action<PageSelections.EComboBoxChanged> moveAlong, PageSelections.EComboBoxChanged parameter)
        {
            // data must not be null; the first entry is logged only when there is one.
            Logger.LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, $"SetData (data[0] {(data.Count < 1 ? "NoData" : data[0])}, description {description}, comboBox {combo.Name}, ...)");

            combo.Items.Clear();

            //- Check we have some data to display
            if (data.Count < 1)
            {
                Logger.LogMessage(Logger.ELogLevel.eError, Logger.ELogCode.eBadResponse, $"No data for the {combo.Name} was received");
            }
            else
            {
                // Sort the organisations into alphabetical order and add to list

                data.Sort();
                foreach (string Item in data)
                {
                    combo.Items.Add(Item);
                }
            }
        }

        /// <summary>
        /// Does the same lookup as GetAppDataNoLog, and logs the key and default before it and the
        /// result after it.
        /// </summary>
        static public string GetAppData(string appKey, string defaultValue)
        {
            Logger.LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, $"GetAppData (appKey {appKey}, defaultValue {defaultValue})");
            string Result = GetAppDataNoLog(appKey, defaultValue);
            Logger.LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, $"GetAppData (appKey {appKey}, defaultValue {defaultValue}, result {Result}");
            return Result;
        }

        static public string GetAppDataNoLog(string appKey, string defaultValue)
        {
            string Result = defaultValue;
            try
            {
                string Data = ConfigurationManager.AppSettings[appKey];
                if (!String.IsNullOrEmpty(Data))
                {
                    Result = Data;
                }
            }
            catch(Exception)
            { }
            return Result;
        }
    }
}
