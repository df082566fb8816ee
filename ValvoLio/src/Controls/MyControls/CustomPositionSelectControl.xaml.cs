/*
 * A selectable tile whose IsSelect toggles the border between a selected look with a green outline
 * and an unselected look whose outline matches the fill.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace ValvoLio.Controls.MyControls
{
    /// <summary>
    /// CustomPositionSelectControl.xaml 的交互逻辑
    /// </summary>
    public partial class CustomPositionSelectControl : UserControl
    {
        /// <summary>
        /// The tile keeps its XAML look until IsSelect first changes to true, and writing this
        /// public field directly skips the repaint.
        /// </summary>
        public bool _isSelect = false;
        public bool IsSelect
        {
            get => _isSelect;
            set
            {
                if (_isSelect == value)
                {
                    return;
                }
                _isSelect = value;
                if (_isSelect)
                {
                    border.Background = new SolidColorBrush(Color.FromArgb(0xff, 0x36, 0x39, 0x3e));
                    border.BorderBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0x49, 0xce, 0x65));
                }
                else
                {
                    border.Background = new SolidColorBrush(Color.FromArgb(0xff, 0x4f, 0x53, 0x59));
                    border.BorderBrush = new SolidColorBrush(Color.FromArgb(0xff, 0x4f, 0x53, 0x59));
                }
            }
        }
        public CustomPositionSelectControl()
        {
            InitializeComponent();
        }
    }
}
