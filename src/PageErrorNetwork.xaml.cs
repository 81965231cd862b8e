/*
 * Network error screen that shows the given message and forwards its back and exit buttons to App;
 * exit passes false to App.Button_Exit.
 */
using System.Windows.Controls;

namespace WayfinderConfig
{
    public partial class PageErrorNetwork : UserControl
    {
        public PageErrorNetwork(string message)
        {
            InitializeComponent();
            Message.Text = message;
        }

        private void Button_Back(object sender, System.Windows.RoutedEventArgs e) {
            App.Button_Back();
        }

        private void Button_Exit(object sender, System.Windows.RoutedEventArgs e) {
            App.Button_Exit(false);
        }
    }
}
