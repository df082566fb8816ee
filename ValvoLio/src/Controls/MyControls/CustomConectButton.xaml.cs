/*
 * A selectable tile that shows an icon and a localized label for one
 * StackedGraphics.DataRecordType. Setting dataRecordType chooses the icon, with an "add" image for
 * None. It marks the tile as selected for any real type and unselected for None. It then binds the
 * label to a property named after the type, which is resolved against the control's DataContext.
 * IsSelect repaints the border to show the selection state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ValvoLio.Controls.MyControls
{
    /// <summary>
    /// CustomConectButton.xaml 的交互逻辑
    /// </summary>
    public partial class CustomConectButton : System.Windows.Controls.UserControl
    {
        private StackedGraphics.DataRecordType _dataRecordType;
        /// <summary>
        /// Writing this public field directly skips the border repaint that IsSelect does.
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
                // When selected, the border gets a green outline. When unselected, the outline is
                // set to the fill color so no outline shows.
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
        public System.Windows.Media.ImageSource imageSource
        {
            get => image.Source;
            set
            {
                image.Source = value;
            }
        }

        public string showConect
        {
            get => txt.Text;
            set => txt.Text = value;
        }
        /// <summary>
        /// There is no equality check, so assigning the current type again rebuilds the binding and
        /// resets the image and margin.
        /// </summary>
        public StackedGraphics.DataRecordType dataRecordType
        {
            get => _dataRecordType;
            set
            {
                // None shows the "add" placeholder and clears selection, and every other type
                // shows its own icon and selects the tile.
                if (value == StackedGraphics.DataRecordType.None)
                {
                    imageSource = GlobalObject.NoneAdd;
                    IsSelect = false;
                }
                else
                {
                    imageSource = GlobalObject.DataRecordTypeToImage(value);
                    IsSelect = true;
                }
                // Each path names a property on the DataContext, for example TemperatureCPU binds
                // to "DataRecordType_TemperatureCPU".
                string binding;
                switch (value)
                {
                    case StackedGraphics.DataRecordType.None:
                        binding = "DataRecordType_None";
                        break;
                    case StackedGraphics.DataRecordType.TemperatureCPU:
                        binding = "DataRecordType_TemperatureCPU";
                        break;
                    case StackedGraphics.DataRecordType.TemperatureGPU:
                        binding = "DataRecordType_TemperatureGPU";
                        break;
                    case StackedGraphics.DataRecordType.UsageRateCPU:
                        binding = "DataRecordType_UsageRateCPU";
                        break;
                    case StackedGraphics.DataRecordType.UsageRateGPU:
                        binding = "DataRecordType_UsageRateGPU";
                        break;
                    case StackedGraphics.DataRecordType.PowerCPU:
                        binding = "DataRecordType_PowerCPU";
                        break;
                    case StackedGraphics.DataRecordType.FanSpeed:
                        binding = "DataRecordType_FanSpeed";
                        break;
                    case StackedGraphics.DataRecordType.ColockCPU:
                        binding = "DataRecordType_ColockCPU";
                        break;
                    case StackedGraphics.DataRecordType.ColockGPU:
                        binding = "DataRecordType_ColockGPU";
                        break;
                    case StackedGraphics.DataRecordType.UsageRateRAM:
                        binding = "DataRecordType_UsageRateRAM";
                        break;
                    case StackedGraphics.DataRecordType.NetworkUp:
                        binding = "DataRecordType_NetworkUp";
                        break;
                    case StackedGraphics.DataRecordType.NetworkDown:
                        binding = "DataRecordType_NetworkDown";
                        break;
                    case StackedGraphics.DataRecordType.ClockTime:
                        binding = "DataRecordType_ClockTime";
                        break;
                    default:
                        binding = "";
                        break;
                }
                // Only the default case yields an empty path. An unrecognised value then leaves
                // the label's existing text or binding in place while still setting the icon and
                // selection.
                if (!string.IsNullOrEmpty(binding))
                {
                    // SetBinding replaces any earlier binding or text on the label. OneWay means
                    // source updates reach the label but edits never flow back.
                    txt.SetBinding(TextBlock.TextProperty, new Binding()
                    {
                        Path = new PropertyPath(binding),
                        Mode = BindingMode.OneWay
                    });
                }
                _dataRecordType = value;
                // The margin is reset on every assignment, whichever type was chosen.
                image.Margin = new Thickness(5, 5, 5, 5);
            }
        }

        public CustomConectButton()
        {
            InitializeComponent();
        }
    }
}
