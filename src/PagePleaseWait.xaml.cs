/*
 * Waiting screen that only displays the explanation passed to its constructor in its Message
 * element.
 */
using System.Windows.Controls;

namespace WayfinderConfig
{
    /// <summary>
    /// Interaction logic for PagePleaseWait.xaml
    /// </summary>
    public partial class PagePleaseWait : UserControl
    {
        public PagePleaseWait(string explanation) 
        {
            InitializeComponent();
            Message.Content = explanation;
        }
    }
}
