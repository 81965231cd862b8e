/*
 * Its button exits the wizard through App.Button_Exit, which asks the user to confirm first.
 */
using System.Windows;
using System.Windows.Controls;

namespace WayfinderConfig
{
    /// <summary>
    /// Interaction logic for CloseButton.xaml
    /// </summary>
    public partial class CloseButton : UserControl
    {
        public CloseButton()
        {
            InitializeComponent();
        }

        private void Button_Exit(object sender, RoutedEventArgs e)
        {
            App.Button_Exit(true);
        }
    }
}
