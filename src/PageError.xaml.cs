/*
 * Error screen that shows the given message, empty by default, and hands its exit, next and retry
 * buttons to App, passing false to App.Button_Exit.
 */
using System.Windows.Controls;

namespace WayfinderConfig
{
    public partial class PageError : UserControl
    {

        public PageError(string errorMessage = "")
        {
            InitializeComponent();
            Message.Text = errorMessage;
        }

        private void Button_Exit(object sender, System.Windows.RoutedEventArgs e) {
            App.Button_Exit(false);
        }

        private void Button_Next(object sender, System.Windows.RoutedEventArgs e) {
            App.Button_Next();
        }

        private void Button_Retry(object sender, System.Windows.RoutedEventArgs e)
        {
            App.Button_Retry();
        }
    }
}
