/*
 * A user control that frames an image in a border and shows selection and hover through the
 * border's thickness and background. SelectState sets the selected look and raises
 * SelectStateChanged. The mouse enter and leave handlers set the background and GroupSize again
 * from the current selection. GroupSize changes the visible thickness only while the control is
 * selected. The built-in button passes its clicks to the deleteClick delegate, with this control
 * as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValvoLio.Controls.MyControls
{
    /// <summary>
    /// BorderImage.xaml 的交互逻辑
    /// </summary>
    public partial class BorderImage : UserControl
    {
        public BorderImage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These static brushes are shared by every BorderImage instance. backBrush0 is used for
        /// the selected state and after the mouse leaves, and backBrush1 only while hovering over
        /// an unselected control.
        /// </summary>
        static System.Windows.Media.Brush backBrush0 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0x2c, 0x31, 0x39));
        static System.Windows.Media.Brush backBrush1= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 53, 59, 63));
        static System.Windows.Media.Brush groupBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0x49, 0xce, 0x65));

        public delegate void EventDeleteClick(object sender, RoutedEventArgs e);
        /// <summary>
        /// Public delegate field called by Button_Click. While it is null, clicks on the button do
        /// nothing.
        /// </summary>
        public EventDeleteClick deleteClick;
        /// <summary>
        /// Hidden, unlike Collapsed, keeps the button's layout space when it is not shown. The
        /// getter is true only for Visible.
        /// </summary>
        public bool ButtonShow
        {
            get
            {
                return btn.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                {
                    btn.Visibility = Visibility.Visible;
                }
                else
                {
                    btn.Visibility = Visibility.Hidden;
                }
            }

        }
        public ImageSource imageSource
        {
            get
            {
                return image.Source;
            }
            set
            {
                this.image.Source = value;
            }
        }
        private double _groupSize = 2;
        public double GroupSize
        {
            get { return _groupSize; }
            // The thickness changes on screen only while selected. Otherwise the value is just
            // stored, and selecting later resets it to 2 anyway.
            set
            {
                _groupSize = value;
                if (_selectState)
                {
                    this.border.BorderThickness = new Thickness(value, value, value, value);
                }
            }
        }
        public Brush GroupColor
        {
            get { return this.border.BorderBrush; }
            set
            {
                this.border.BorderBrush = value;

            }
        }

        public Brush BackColor
        {
            get { return this.border.Background; }
            set { this.border.Background = value; }
        }
        private bool _selectState;
        public bool SelectState
        {
            get { return _selectState; }
            set
            {
                // Return early so that SelectStateChanged fires only on a real change.
                if (_selectState == value) return;
                _selectState = value;
                // _selectState is assigned first so that the GroupSize setter sees the selected
                // state and applies a uniform thickness of 2.
                if (_selectState)
                {
                    this.GroupSize = 2;
                    BackColor = backBrush0;

                }
                else
                {
                    this.border.BorderThickness = new Thickness(0);
                }
                // Raised with null event args, so handlers must not read them.
                if (SelectStateChanged != null)
                    SelectStateChanged(this, null);


            }
        }
        public event EventHandler SelectStateChanged;
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try { 
            if(deleteClick!=null)
                deleteClick(this, e);
            }
            catch { }

        }

        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (this.SelectState)
                {
                    this.BackColor = backBrush0;

                    this.GroupSize = 2;
                }
                else
                {
                    this.BackColor = backBrush1;
                    this.GroupSize = 1;
                }
                
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// On leave, an unselected control gets backBrush0 and a stored GroupSize of 0, and its
        /// border thickness stays unchanged. A selected control keeps backBrush0 and a thickness of
        /// 2.
        /// </summary>
        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (this.SelectState)
                {
                    this.BackColor = backBrush0;

                    this.GroupSize = 2;

                }
                else
                {
                    this.BackColor = backBrush0;
                    this.GroupSize = 0;


                }
                
            }
            catch (Exception) { }
        }
    }
}
