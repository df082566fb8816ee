/*
 * Draws a triangle arrow over an inner button, pointing it by transforming pathTriangle and
 * colouring it for the normal, hover and pressed states. Direction and ButtonColor have change
 * callbacks that redraw at once. HoverColor and PressedColor are read only when a mouse event next
 * fires. The inner button's Click is raised again as this control's own bubbling Click routed
 * event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ValvoLio.Controls.MyControls
{
    public enum Direction
    {
        Left, Right, Up, Down
    }

    public partial class TriangleButton : UserControl
    {
        /// <summary>
        /// The default brushes in the metadata are single instances, shared by every TriangleButton
        /// that does not set its own.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(Direction), typeof(TriangleButton), new PropertyMetadata(Direction.Right, OnDirectionChanged));
        public static readonly DependencyProperty ButtonColorProperty = DependencyProperty.Register("ButtonColor", typeof(Brush), typeof(TriangleButton), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(67, 76, 93)), OnButtonColorChanged));
        public static readonly DependencyProperty HoverColorProperty = DependencyProperty.Register("HoverColor", typeof(Brush), typeof(TriangleButton), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(99, 108, 125))));
        public static readonly DependencyProperty PressedColorProperty = DependencyProperty.Register("PressedColor", typeof(Brush), typeof(TriangleButton), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(154, 174, 204))));

        public Direction Direction
        {
            get => (Direction)GetValue(DirectionProperty);
            set => SetValue(DirectionProperty, value);
        }

        public Brush ButtonColor
        {
            get => (Brush)GetValue(ButtonColorProperty);
            set => SetValue(ButtonColorProperty, value);
        }

        public Brush HoverColor
        {
            get => (Brush)GetValue(HoverColorProperty);
            set => SetValue(HoverColorProperty, value);
        }

        public Brush PressedColor
        {
            get => (Brush)GetValue(PressedColorProperty);
            set => SetValue(PressedColorProperty, value);
        }

        private Brush _normalColor;
        /// <summary>
        /// _normalColor holds ButtonColor so it can be restored after a hover or press. _isPressed
        /// keeps the enter and leave handlers from replacing the pressed fill while the button is
        /// held.
        /// </summary>
        private bool _isPressed;

        public TriangleButton()
        {
            InitializeComponent();
            // The change callback does not run for the default value, so the default ButtonColor
            // is copied here before the first draw.
            _normalColor = ButtonColor;
            UpdateTriangle();
        }

        private static void OnDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as TriangleButton;
            button?.UpdateTriangle();
        }

        private static void OnButtonColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as TriangleButton;
            if (button != null)
            {
                button._normalColor = (Brush)e.NewValue;
                if (!button._isPressed)
                {
                    button.pathTriangle.Fill = button._normalColor;
                }
            }
        }

        private void UpdateTriangle()
        {
            TransformGroup transformGroup = new TransformGroup();


            // Transforms pivot on point (50,50) of the path. Left mirrors it horizontally, Up and
            // Down rotate it by -90 and 90 degrees, and Right uses the path as drawn.
            switch (Direction)
            {
                case Direction.Left:
                    transformGroup.Children.Add(new ScaleTransform(-1, 1, 50, 50));
                    break;
                case Direction.Right:
                    // No rotation needed for Right
                    break;
                case Direction.Up:
                    transformGroup.Children.Add(new RotateTransform(-90, 50, 50));
                    break;
                case Direction.Down:
                    transformGroup.Children.Add(new RotateTransform(90, 50, 50));
                    break;
            }

            pathTriangle.RenderTransform = transformGroup;
            // Redrawing restores the normal fill, even while the button is pressed.
            pathTriangle.Fill = _normalColor;
        }

        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!_isPressed)
            {
                pathTriangle.Fill = HoverColor;
            }
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_isPressed)
            {
                pathTriangle.Fill = _normalColor;
            }
        }

        /// <summary>
        /// Preview events tunnel, so these handlers run before the inner button handles the press
        /// and the release.
        /// </summary>
        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isPressed = true;
            pathTriangle.Fill = PressedColor;
        }

        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isPressed = false;
            // After release, the fill depends on whether the pointer is still over the button.
            if (btnTriangle.IsMouseOver)
            {
                pathTriangle.Fill = HoverColor;
            }
            else
            {
                pathTriangle.Fill = _normalColor;
            }
        }

        /// <summary>
        /// Bubbling lets any ancestor element attach a handler for Click.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
          "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TriangleButton));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// RaiseEvent marks this control as the source, so handlers above see the TriangleButton
        /// rather than the inner button.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ClickEvent));
        }
    }
}
