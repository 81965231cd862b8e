/*
 * Final wizard page: its start button runs shutdown.exe to restart the machine after one second,
 * then advances the state machine past eFinished, whose next step is eExit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WayfinderConfig
{
    /// <summary>
    /// Interaction logic for PageFinished.xaml
    /// </summary>
    public partial class PageFinished : UserControl
    {
        public PageFinished()
        {
            InitializeComponent();
        }

        private void Button_Start(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("shutdown.exe", "-r -t 1");
            App.Button_Next();
        }
    }
}
