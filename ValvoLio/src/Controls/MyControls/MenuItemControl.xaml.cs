using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ValvoLio.Controls.MyControls;

namespace ValvoLio.Controls.MyControls
{
    /// <summary>
    /// MenuItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class MenuItemControl : UserControl
    {
        public MenuItemControl()
        {
            InitializeComponent();
            
        }
        public BitmapImage Image
        {
            get
            {
                // The button's template binds its Image.Source to Tag, so Tag holds the icon.
                return button.Tag as BitmapImage;
            }
            set
            {
                button.Tag = value;
            }
        }

        public string Text
        {
            get
            {
                // Throws if Content is null, for example when no binding name matched in
                // CreateMenuItemControl.
                return button.Content.ToString();
            }
            set
            {
                button.Content = value;
            }
        }


        public BitmapImage pressedImage;
        public BitmapImage normalImage;

        /// <summary>
        /// Set by MenuSelectControl.CreateMenuItemControl.
        /// </summary>
        public StackedGraphics.DataRecordType dataRecordType;

    }
}
