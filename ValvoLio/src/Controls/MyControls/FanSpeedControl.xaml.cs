/*
 * Shows a titled value beside an icon that switches among three fan-mode images, which the
 * constructor loads from resources. Mode picks which image is shown.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ValvoLio.Controls.MyControls
{
    public partial class FanSpeedControl : UserControl
    {
        private int _mode;

        public int Mode
        {
            get => _mode;
            set
            {
                // Out-of-range values are clamped to the image list, so with three images -1
                // becomes 0 and 5 becomes 2. Setting the current mode again does nothing.
                if (value < 0) value = 0;
                else if (value >= modeImages.Count)
                    value = modeImages.Count - 1;

                if (_mode == value) return;
                image.Source = modeImages[value];
                _mode = value;
            }
        }

        #region Title
        public string txtTitle
        {
            get => txtKey.Text;
            set => txtKey.Text = value;
        }
        public string txtContent
        {
            get => txtValue.Text;
            set => txtValue.Text = value;
        }
        #endregion

        private List<BitmapImage> modeImages = new List<BitmapImage>(); // 图片列表
        public FanSpeedControl()
        {
            InitializeComponent();

            // FindResource throws if a key is missing. Showing index 0 matches the starting value
            // of _mode.
            modeImages.Add((BitmapImage)FindResource("imageMode0"));
            modeImages.Add((BitmapImage)FindResource("imageMode1"));
            modeImages.Add((BitmapImage)FindResource("imageMode2"));
            image.Source = modeImages[0];
        }
    }
}
