/*
 * A picker for two colors, where clicking one of the ellipses opens a Windows Forms color dialog.
 * A choice made from ellipse0 or ellipse2 goes to Color0, and one from any other ellipse goes to
 * Color1. Each setter repaints its ellipses and then raises ColorChanged with index 0 or 1.
 * ShowMode switches between two grids of ellipses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ValvoLio.Controls.MyControls
{
    /// <summary>
    /// CustomColorSelectControl.xaml 的交互逻辑
    /// </summary>
    public partial class CustomColorSelectControl : UserControl
    {
        public delegate void EventColorChanged(CustomColorSelectControl ctl, System.Drawing.Color color, int index);
        public event EventColorChanged ColorChanged;
        /// <summary>
        /// _showMode starts at 0, so assigning 0 first does nothing and both grids keep their XAML
        /// visibility. Any nonzero value shows gridMode1.
        /// </summary>
        private int _showMode;
        public int ShowMode
        {
            get { return _showMode; }
            set
            {
                if (_showMode == value)
                {
                    return;
                }
                _showMode = value;
                if (_showMode == 0)
                {
                    gridMode0.Visibility = Visibility.Visible;
                    gridMode1.Visibility = Visibility.Hidden;
                }
                else
                {
                    gridMode1.Visibility = Visibility.Visible;
                    gridMode0.Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// The three-argument FromArgb gives alpha 255. The ellipses show their XAML fills until a
        /// different color is assigned.
        /// </summary>
        private System.Drawing.Color _color0 = System.Drawing.Color.FromArgb(1, 253, 254);
        public System.Drawing.Color Color0
        {
            get { return _color0; }
            set
            {
                if(_color0 == value)
                {
                    return;
                }
                // Color0 is shown on two ellipses, one in each mode grid, so both get a brush.
                ellipse0.Fill = new SolidColorBrush(Color.FromArgb(value.A, value.R, value.G, value.B));
                ellipse2.Fill = new SolidColorBrush(Color.FromArgb(value.A, value.R, value.G, value.B));
                _color0 = value;
                // The field is updated before the event fires, so handlers that read Color0 see
                // the new value. Assigning the same color raises no event.
                ColorChanged?.Invoke(this, _color0, 0);
            }
        }
        private System.Drawing.Color _color1 = System.Drawing.Color.FromArgb(207, 238, 255);
        public System.Drawing.Color Color1
        {
            get { return _color1; }
            set
            {
                if (_color1 == value)
                {
                    return;
                }
                ellipse1.Fill = new SolidColorBrush(Color.FromArgb(value.A, value.R, value.G, value.B));
                _color1 = value;
                // Index 1 tells handlers that this event is for the second color.
                ColorChanged?.Invoke(this, _color1, 1);
            }
        }
        public CustomColorSelectControl()
        {
            InitializeComponent();
        }

        private void ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                using (var dialog = new System.Windows.Forms.ColorDialog())
                {
                    // A cancelled dialog changes nothing and raises no event.
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }
                    // Any sender other than ellipse0 or ellipse2 is treated as the second color's
                    // ellipse.
                    if (sender == ellipse0 || sender == ellipse2)
                    {
                        Color0 = dialog.Color;
                    }
                    else
                    {
                        Color1 = dialog.Color;
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
