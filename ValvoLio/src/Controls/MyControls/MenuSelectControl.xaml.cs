/*
 * A popup menu of data-record buttons. Each button's Tag holds the number of a
 * StackedGraphics.DataRecordType. The constructor collects the direct Button children of the panel
 * and wires button_Click to them. button_Click parses the Tag and raises Click with the type, and
 * the close button raises CloseClick. SetTimeButtonVisible shows or collapses btnTime and respaces
 * all collected buttons. CreateMenuItemControl builds a MenuItemControl for a type, with its image
 * and a one-way binding on its content, and records it in menuItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace ValvoLio.Controls.MyControls
{
    /// <summary>
    /// MenuSelectControl.xaml 的交互逻辑
    /// </summary>
    public partial class MenuSelectControl : UserControl
    {
        public CustomConectButton button { get; set; }

        /// <summary>
        /// The receiver gets this menu and the chosen type. While it is null, clicks do nothing.
        /// </summary>
        public Action<MenuSelectControl, StackedGraphics.DataRecordType> Click;

        public Action<MenuSelectControl> CloseClick;

        Style _buttonStyle;
        public MenuSelectControl()
        {
            InitializeComponent();

            // FindResource throws if "buttonStyle" is missing. The style is kept as the base for
            // the spacing styles made later.
            _buttonStyle =(Style) this.FindResource("buttonStyle");
            

            // 遍历StackPanel的子元素
            foreach (var child in panel.Children)
            {
                // 检查子元素是否为Button类型
                if (child is System.Windows.Controls.Button button)
                {
                    buttons.Add(button);
                    // The buttons list is a field initializer, so it exists before the constructor
                    // body runs.
                    button.Click += button_Click;
                }
            }

            // If btnTime is already Collapsed from the XAML, the change check skips all restyling
            // here.
            SetTimeButtonVisible(false);
        }

        public void SetTimeButtonVisible(bool isVisible)
        {
            try
            {
                var v = isVisible ? Visibility.Visible : Visibility.Collapsed;
                // Nothing is restyled when the visibility does not change.
                if (btnTime.Visibility != v)
                {
                    btnTime.Visibility = v;

                    double d;
                    if (v== Visibility.Visible)
                    {
                        btnNone.Margin = new Thickness(10, 10, 10, 5);
                        // With the time button shown, btnNone moves up, from a top margin of 20 to
                        // 10, and the bottom gap between buttons shrinks from 5 to 3.
                        d = 3;
                    }
                    else
                    {
                        btnNone.Margin = new Thickness(10, 20, 10, 5);
                        d = 5;
                    }

                    // The shared style is sealed once in use, so the buttons take a style based on
                    // it; btnNone keeps its own margin.
                    Style style = new Style(typeof(System.Windows.Controls.Button), _buttonStyle);
                    style.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(10, 0, 10, d)));
                    // Every collected button gets the same new style instance.
                    foreach (var button in buttons)
                    {
                        button.Style = style;
                    }
                }
            }
            catch (Exception) { }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.Button b = sender as System.Windows.Controls.Button;
                if (b != null)
                {
                    int tag;
                    // A null Tag makes ToString throw, and the catch ignores it. A non-numeric Tag
                    // is ignored without raising Click.
                    if (int.TryParse(b.Tag.ToString(), out tag))
                    {
                        // Example: Tag "2" raises Click with (DataRecordType)2. The cast does not
                        // check that the value is a defined member.
                        if (Click != null) { Click(this, (StackedGraphics.DataRecordType)tag); }
                    }
                }
            }
            catch (Exception ) { }
        }

        private MenuItemControl CreateMenuItemControl(StackedGraphics.DataRecordType dataRecordType)
        {
            // Image is stored in the item's button Tag by the MenuItemControl setter.
            MenuItemControl item = new MenuItemControl();
            item.Image = GlobalObject.DataRecordTypeToImage(dataRecordType);
            // Types without a case keep the empty name and get no binding.
            string name = "";
            switch (dataRecordType)
            {
                case StackedGraphics.DataRecordType.None:
                    name = "DataRecordType_None";
                    break;
                case StackedGraphics.DataRecordType.TemperatureCPU:
                    name = "DataRecordType_TemperatureCPU";
                    break;
                case StackedGraphics.DataRecordType.TemperatureGPU:
                    name = "DataRecordType_TemperatureGPU";
                    break;
                case StackedGraphics.DataRecordType.UsageRateCPU:
                    name = "DataRecordType_UsageRateCPU";
                    break;
                case StackedGraphics.DataRecordType.UsageRateGPU:
                    name = "DataRecordType_UsageRateGPU";
                    break;
                case StackedGraphics.DataRecordType.PowerCPU:
                    name = "DataRecordType_PowerCPU";
                    break;
                case StackedGraphics.DataRecordType.FanSpeed:
                    name = "DataRecordType_FanSpeed";
                    break;
                case StackedGraphics.DataRecordType.ColockCPU:
                    name = "DataRecordType_ColockCPU";
                    break;
                case StackedGraphics.DataRecordType.ColockGPU:
                    name = "DataRecordType_ColockGPU";
                    break;
                case StackedGraphics.DataRecordType.UsageRateRAM:
                    name = "DataRecordType_UsageRateRAM";
                    break;
                case StackedGraphics.DataRecordType.NetworkUp:
                    name = "DataRecordType_NetworkUp";
                    break;
                // The binding key is
                // DataRecordType_NetworkDown, which matches the XAML.
                case StackedGraphics.DataRecordType.NetworkDown:
                    name = "DataRecordType_NetworkDown";
                    break;
                default:
                    break;
            }
            if (!string.IsNullOrEmpty(name))
            {
                // The binding has no explicit Source, so it resolves the named property on the
                // button's inherited DataContext.
                Binding binding = new Binding

                {
                    // 指定绑定源属性（动态属性名）
                    Path = new PropertyPath(name),
                    // 设置绑定模式
                    Mode = BindingMode.OneWay
                };
                BindingOperations.SetBinding(item.button, Button.ContentProperty, binding);
            }
            item.dataRecordType = dataRecordType;
            // The item's button goes through the same button_Click handler as the XAML buttons.
            item.button.Click += button_Click;
            item.Margin = new Thickness(0, 1, 0, 0);
            menuItems.Add(item);
            return item;
        }

        /// <summary>
        /// menuItems only tracks the created items. They are not added to panel here.
        /// </summary>
        List<MenuItemControl> menuItems = new List<MenuItemControl>();
        List<System.Windows.Controls.Button> buttons = new List<System.Windows.Controls.Button>();

        /// <summary>
        /// CloseClick gets this menu so that the receiver can close or remove it.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try {
                if(CloseClick!=null)
                    CloseClick(this);
            }
            catch { } 
        }
    }
}
