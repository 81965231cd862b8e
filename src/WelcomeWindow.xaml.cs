using System;
using System.Windows;
using System.Windows.Controls;

namespace WayfinderConfig
{
    /// <summary>
    /// Interaction logic for WelcomeWindow.xaml
    /// </summary>
    public partial class WelcomeWindow : UserControl
    {
        public WelcomeWindow()
        {
            InitializeComponent();
            Version.Content = App.GetAppData("WayfinderVersion", "0.0.0.0");
        }

        private void Button_Next(object sender, RoutedEventArgs e)
        {
            App.Button_Next();
        }

        private void Button_Exit(object sender, RoutedEventArgs e)
        {
            App.Button_Exit();
        }
    }
}
