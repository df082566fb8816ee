/*
 * A card control that shows a colored ellipse, five text blocks and a chart image, with its border
 * styled by one of three resource styles. Color repaints the ellipse, and StyleIndex picks a style
 * from the list built in the constructor. SetData(float[]) draws the values into a 300x300 GDI+
 * bitmap in the current Color, then passes it to SetData(Bitmap), which turns it into the image
 * source. If either step throws or the drawing returns null, the image already shown stays.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValvoLio.Controls.MyControls
{
    /// <summary>
    /// CustomChart0.xaml 的交互逻辑
    /// </summary>
    public partial class CustomChart0 : UserControl
    {
        /// <summary>
        /// Assigning this same default does nothing because of the equality check, so the ellipse
        /// keeps its XAML fill until a different color is set.
        /// </summary>
        private Color _color = Color.FromArgb(255, 118, 100, 243);
        public Color Color
        {
            get { return _color; }
            set
            {
                if (_color == value)
                {
                    return;
                }
                _color = value;
                ellipse.Fill = new SolidColorBrush(value);
            }
        }
        private int _style = 0;
        public int StyleIndex
        {
            get { return _style; }
            set
            {
                // Out-of-range indexes are clamped rather than rejected: with the three styles
                // loaded, 5 becomes 2 and -1 becomes 0.
                if (value < 0)
                {
                    value = 0;
                }
                else if (value >= styles.Count)
                {
                    value = styles.Count - 1;
                }
                if (value == _style)
                {
                    return;
                }
                bordergroup.Style = styles[value];
                _style = value;
            }
        }
        /// <summary>
        /// The list order is the meaning of StyleIndex: index 0 is "border0", 1 is "border1", 2 is
        /// "border2".
        /// </summary>
        private List<Style> styles = new List<Style>();
        public CustomChart0()
        {
            InitializeComponent();
            styles.Add((Style)FindResource("border0"));
            styles.Add((Style)FindResource("border1"));
            styles.Add((Style)FindResource("border2"));
            // The style is applied directly because _style already starts at 0, so setting
            // StyleIndex = 0 would return early and never touch the border.
            bordergroup.Style = styles[0];
        }
        public string Txt0
        {
            get { return t0.Text; }
            set { t0.Text = value; }
        }
        public string Txt1_0
        {
            get { return t1_0.Text; }
            set { t1_0.Text = value; }
        }
        public string Txt1_1
        {
            get { return t1_1.Text; }
            set { t1_1.Text = value; }
        }
        public string Txt1_2
        {
            get { return t1_2.Text; }
            set { t1_2.Text = value; }
        }
        public string Txt2
        {
            get { return t2.Text; }
            set { t2.Text = value; }
        }
        /// <summary>
        /// Writes the same two text blocks as Txt1_1 and Txt1_2, in one call.
        /// </summary>
        public void SetValue(string val, string unit)
        {
            t1_1.Text = val;
            t1_2.Text = unit;
        }
        public void SetData(params float[] args)
        {
            try
            {
                // The drawing helper takes a System.Drawing color, so the WPF color's channels are
                // copied over one by one, alpha included.
                System.Drawing.Color drColor = System.Drawing.Color.FromArgb(Color.A, Color.R, Color.G, Color.B);
                // The bitmap is disposed when the using block ends, right after SetData(Bitmap)
                // has set the image from it.
                using (var bmp = StackedGraphics.DrawStacked2.MakeAreaAboveCurveTransparent(new System.Drawing.SizeF(300, 300), drColor, args))
                {
                    // A null drawing result leaves the current image unchanged.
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
                // Any exception thrown while converting the bitmap is swallowed, so the previous
                // image source stays.
                image.Source = GlobalObject.ToBitmapImage(bmp);
            }
            catch
            {
                return;
            }
        }
    }
}
