/*
 * A card control with three text blocks and a chart image, in which Color sets the foreground of
 * the third text block (t2). SetData(float[]) renders the values through the same 300x300 drawing
 * helper in that color and shows the resulting bitmap by way of SetData(Bitmap). A null bitmap or
 * any exception along the way leaves the image as it was.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValvoLio.Controls.MyControls
{
    /// <summary>
    /// CustomChart1.xaml 的交互逻辑
    /// </summary>
    public partial class CustomChart1 : UserControl
    {
        /// <summary>
        /// Because of the equality check, assigning this default again does nothing, so t2 keeps
        /// its XAML foreground until a different color is set.
        /// </summary>
        private Color _color = Color.FromArgb(255, 255, 194, 26);
        public Color Color 
        {
            get { return _color; }
            set 
            {
                if(_color == value)
                {
                    return;
                }
                _color = value;
                t2.Foreground = new SolidColorBrush(value);
            }
        }
        public CustomChart1()
        {
            InitializeComponent();
        }

        public string Txt0
        {
            get { return t0.Text; }
            set { t0.Text = value; }
        }
        public string Txt1
        {
            get { return t1.Text; }
            set { t1.Text = value; }
        }
        public string Txt2
        {
            get { return t2.Text; }
            set { t2.Text = value; }
        }
        public void SetData(params float[] args)
        {
            try
            {
                // The WPF color is copied channel by channel into a System.Drawing color for the
                // GDI+ drawing helper.
                System.Drawing.Color drColor = System.Drawing.Color.FromArgb(Color.A, Color.R, Color.G, Color.B);
                // The using block disposes the bitmap once SetData(Bitmap) has returned, and a
                // null result is skipped before that.
                using (var bmp = StackedGraphics.DrawStacked2.MakeAreaAboveCurveTransparent(new System.Drawing.SizeF(300, 300), drColor, args))
                {
                    if (bmp == null)
                    {
                        return;
                    }
                    SetData(bmp);
                }
            }
            catch
            {
                return;
            }
        }
        public void SetData(System.Drawing.Bitmap bmp)
        {
            try
            {
                image.Source = GlobalObject.ToBitmapImage(bmp);
            }
            catch
            {
                return;
            }
        }
    }
}
