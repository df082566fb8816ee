/*
 * A user control whose content is defined in its XAML. The close button's click handler has an
 * empty body, so a click changes nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValvoLio.Controls.MyControls
{
    /// <summary>
    /// MenuSelectControlNew.xaml 的交互逻辑
    /// </summary>
    public partial class MenuSelectControlNew : UserControl
    {
        public MenuSelectControlNew()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
