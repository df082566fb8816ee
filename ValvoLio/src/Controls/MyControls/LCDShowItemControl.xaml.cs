/*
 * Shows one layout item's bitmap. LCDGridMove sets its size, position and Tag, and fills it
 * through SetBitmap.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValvoLio.Controls.MyControls;

namespace ValvoLio.Controls.MyControls
{
    /// <summary>
    /// LCDShowItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class LCDShowItemControl : UserControl
    {
        public LCDShowItemControl()
        {
            InitializeComponent();
            
        }

        public void SetBitmap(System.Drawing.Bitmap bmp)
        {
            this.image.Source = GlobalObject.ToBitmapImage(bmp);
        }
       
    }
}
