/*
 * Collects the login e-mail and password, enables Next only when both pass their checks, and shows
 * or hides an error banner. Each field's change handler sets or clears its own bit in m_DataValid
 * and then recomputes the Next button. Button_Next copies both values into
 * App.m_StateMachine.CommunicationsIF before handing control to App.Button_Next. The error state
 * comes from the constructor or ErrorState, swaps the standard message for the communications
 * error text, and is cleared by the first username edit. Starting values can come from the
 * ACQ_Username and ACQ_Password environment variables.
 */
using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace WayfinderConfig
{
    /// <summary>
    /// Interaction logic for PageLogin.xaml
    /// </summary>
    public partial class PageLogin : UserControl
    {
        /// <summary>
        /// When true the page shows the alternative message and both field error markers;
        /// EnableErrorState applies it, and any username edit clears it.
        /// </summary>
        bool m_EnableErrorState;
        /// <summary>
        /// Holds the set of checks currently passed; it starts with no bits set, so Next stays
        /// disabled until both the username and password handlers have set theirs.
        /// </summary>
        EValidationCriteria m_DataValid = EValidationCriteria.eInvalid;

        /// <summary>
        /// Each field owns one bit: eUsernameValid is 1 and ePasswordValid is 2, so a fully valid
        /// form holds 3.
        /// </summary>
        [Flags]
        enum EValidationCriteria
        {
            eInvalid        = 0,
            eUsernameValid  = 1 << 0,
            ePasswordValid  = 1 << 1,
        }

        public PageLogin(bool enableErrorState = false)
        {
            // Stored first, as OnInitialized runs inside InitializeComponent and applies it.
            m_EnableErrorState = enableErrorState;

            InitializeComponent();

            // Presets are read after InitializeComponent so the named controls exist; a variable
            // that is not set returns null and leaves the field as the markup defines it.
            String initialUsername = Environment.GetEnvironmentVariable("ACQ_Username");
            String initialPassword = Environment.GetEnvironmentVariable("ACQ_Password");
            if (initialUsername != null)
                Username.Text = initialUsername;
            if (initialPassword != null)
                Password.Password = initialPassword;

            // Both link targets come from App.GetAppData, with a fallback passed as the second
            // argument; new Uri throws if the resulting string is not an absolute URI.
            ForgotPassword.NavigateUri = new Uri(App.GetAppData("CMSForgotPasswordURL", "https://wayfinder.example/login"));
            NewAccount.NavigateUri = new Uri(App.GetAppData("CMSNewAccountURL", "https://wayfinder.example/login"));
            // SignUp is hidden from the start, and nothing in this class shows it again.
            SignUp.Visibility = System.Windows.Visibility.Hidden;
        }

        public bool ErrorState
        {
            get { return m_EnableErrorState; }
            // Setting the property redraws the error layout at once instead of waiting for
            // OnInitialized.
            set { m_EnableErrorState = value; EnableErrorState(); }
        }
        protected override void OnInitialized(EventArgs args)
        {
            base.OnInitialized(args);

            // Runs once the markup is loaded, so the error layout and the Next button reflect the
            // constructor's flag and the empty m_DataValid before first display.
            EnableErrorState();
            UpdateButtonStates();
        }

        private void Button_Next(object sender, RoutedEventArgs e)
        {
            // Credentials are stored in the shared communications object before App.Button_Next
            // runs, so the next step finds them in place.
            App.m_StateMachine.CommunicationsIF.Username = Username.Text;
            App.m_StateMachine.CommunicationsIF.Password = Password.Password;

            App.Button_Next();
        }

        private void Button_Back(object sender, RoutedEventArgs e)
        {
            App.Button_Back();
        }

        private void Button_ForgotPassword(object sender, RoutedEventArgs e)
        {
            // Opens the configured forgot-password address outside the app; marking the event
            // handled stops it routing further.
            Process.Start(new ProcessStartInfo(ForgotPassword.NavigateUri.AbsoluteUri));
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Shared hyperlink handler that opens the requested URI outside the app instead of
            // navigating within the page.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Username_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.Source != null)
            {
                // The first edit of the username leaves the error state, hiding the alternative
                // message and both field markers.
                if (m_EnableErrorState == true)
                {
                    m_EnableErrorState = false;
                    EnableErrorState();
                }

                // Validate e-mail
                bool success = false;
                string userEmail = ((TextBox)e.Source).Text;
                try
                {
                    var addr = new System.Net.Mail.MailAddress(userEmail);
                    success = addr.Address == userEmail;
                }
                catch
                {
                    success = false;
                }

                if (success)
                {
                    m_DataValid |= EValidationCriteria.eUsernameValid;
                }
                else
                {
                    m_DataValid &= ~EValidationCriteria.eUsernameValid;
                }
                // Recomputed after every edit so Next follows the current bit set.
                UpdateButtonStates();
            }
        }


        private void Password_TextChanged(object sender, RoutedEventArgs e)
        {
            if (e.Source != null)
            {
                // Any non-empty password sets the bit; its content is not checked here.
                if (((PasswordBox)e.Source).Password.Length > 0)
                {
                    m_DataValid |= EValidationCriteria.ePasswordValid;
                }
                else
                {
                    m_DataValid &= ~EValidationCriteria.ePasswordValid;

                }
                UpdateButtonStates();
            }
        }

        /// <summary>
        /// Returns false for an empty string and for any text holding a run like "{12}" where the
        /// part between a '{' and the next '}' parses as an Int32, or is a number too large for
        /// one; "{abc}" or text with no braces passes.
        /// </summary>
        public bool IsStringSafe(string input)
        {
            // Starts false, so an empty input returns false without scanning.
            bool stringOk = false;
            if (input.Length > 0)
            {
                stringOk = true;
                int     location = 0;
                while( location > -1 && stringOk == true)
                {
                    // Both searches start at the same index and location advances by one per pass,
                    // so a '}' before the first '{' is skipped until location passes it: for
                    // "}{12}", index 0 finds open 1 and close 0 and is ignored, then index 1 finds
                    // "12" and the result becomes false.
                    int openBrace   = input.IndexOf("{", location);
                    int closeBrace  = input.IndexOf("}", location);
                    if ((openBrace == -1) || (closeBrace == -1))
                    {
                        break;
                    }
                    if (openBrace < closeBrace)
                    {
                        try
                        {
                            // Convert.ToInt32 accepts a sign and surrounding whitespace, so "{ -5
                            // }" also fails; "{}" yields an empty string, which throws
                            // FormatException and passes.
                            Convert.ToInt32(input.Substring(openBrace+1, closeBrace-openBrace-1));
                            // if exception not thrown, this is a security risk and we need to alert user to change the password
                            stringOk = false;
                        }
                        catch (FormatException)
                        {
                            // An exception was thrown, it wasn't an integer, so our password is safe ...
                        }
                        catch (OverflowException)
                        {
                            // A number too large for an integer is still a number
                            stringOk = false;
                        }
                    }
                    location++;
                    // Ends the loop once location runs past the end; IndexOf still accepts a start
                    // index equal to the length.
                    if (location > input.Length)
                        location = -1;
                }

            }
            return stringOk;
        }

        private void UpdateButtonStates()
        {
            // Next is enabled only when both bits are set (value 3); if either is missing it stays
            // disabled.
            ButtonNext.IsEnabled = (m_DataValid == (EValidationCriteria.eUsernameValid | EValidationCriteria.ePasswordValid));
        }


        private void EnableErrorState()
        {
            // The two visibilities are always opposite: the error state shows the alternative
            // message and both field errors and hides the standard message.
            Visibility standard    = m_EnableErrorState ? Visibility.Hidden  : Visibility.Visible;
            Visibility alternative = m_EnableErrorState ? Visibility.Visible : Visibility.Hidden;

            if (alternative == Visibility.Visible)
            {
                // The communications error text is copied only when the banner becomes visible, so
                // hiding the banner keeps whatever text it last had.
                AlternativeMessage.Text = App.m_StateMachine.CommunicationsIF.ErrorMessage;
            }


            AlternativeMessage.Visibility   = alternative;
            UsernameError.Visibility        = alternative;
            PasswordError.Visibility        = alternative;
            StandardMessage.Visibility      = standard;
        }


    }
}
