/*
 * Shows one LCD entry as an icon and a name, and lets the user rename it in place. State picks the
 * foreground brush and stores the matching icon in the image's Tag. A double click on the name,
 * found by comparing click timestamps, swaps the TextBlock for an edit box. Enter writes the new
 * name to the LcdConfig held in this control's Tag. Escape, losing focus, clicking outside or
 * hiding the control only close the editor. The inner button's clicks are forwarded through the
 * Click event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DeviceHelp;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace ValvoLio.Controls.MyControls
{
    /// <summary>
    /// LCDConnectControl.xaml 的交互逻辑
    /// </summary>
    public partial class LCDConnectControl : UserControl
    {
       

        private BitmapImage bmp0;
        private BitmapImage bmp1;

       

        private System.Windows.Media.Brush brush1 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
        private System.Windows.Media.Brush brush0 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(179, 179, 179));
        public LCDConnectControl()
        {
            InitializeComponent();
            // FindResource throws if the key is not found, so both icon resources must exist for
            // the control to be built.
            bmp0 = (System.Windows.Media.Imaging.BitmapImage)this.FindResource("lcdico0");
            bmp1 = (System.Windows.Media.Imaging.BitmapImage)this.FindResource("lcdico1");

            // This runs after both bitmaps are loaded, so the initial unselected look already has
            // its icon.
            State = false;
        }

        public event RoutedEventHandler Click;

        

        /// <summary>
        /// MinValue makes the first click always count as a single click.
        /// </summary>
        private DateTime _lastClickTime = DateTime.MinValue;
        private const int DoubleClickThresholdMs = 300; // 300ms内算双击
        private bool _state;

        public bool State
        {
            get { return _state; }
            set
            {
                if (value)//状态1
                {
                    txtName.Foreground = brush1;
                    // The icon is placed in the Image's Tag, not its Source.
                    image.Tag = bmp1;
                }
                else
                {
                    txtName.Foreground = brush0;
                    image.Tag = bmp0;
                }
                _state = value;
            }
        }

        // 处理TextBlock点击（进入编辑模式）
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DateTime now = DateTime.Now;
            // Example: clicks at 0 ms and 250 ms give 250 <= 300, a double click. The reset to
            // MinValue below means a third quick click starts a new pair instead of reopening the
            // editor.
            if ((now - _lastClickTime).TotalMilliseconds <= DoubleClickThresholdMs)//双击
            {
                // 进入编辑模式
                EditText.Text = txtName.Text;
                EditText.SelectionStart = 0;
                EditText.SelectionLength = EditText.Text.Length;
                txtName.Visibility = Visibility.Hidden;
                EditText.Visibility = Visibility.Visible;
                EditText.Focus();
                _lastClickTime = DateTime.MinValue;
            }
            else
            {
                _lastClickTime = now;
            }
            e.Handled = true; // 防止事件冒泡
        }

        // 编辑框失去焦点时退出编辑模式
        private void EditText_LostFocus(object sender, RoutedEventArgs e)
        {
            ExitEditMode();
        }

        // 编辑框按键处理
        private void EditText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) // 回车保存并退出
            {
                // When Tag holds no LcdConfig, Enter only leaves edit mode and the typed text is
                // dropped.
                var lcd = this.Tag as DeviceHelp.LcdConfig;
                if (lcd != null)
                {
                    // A blank or whitespace-only name is replaced by the device UUID. A non-blank
                    // name is saved without trimming.
                    if(string.IsNullOrEmpty(EditText.Text.Trim()))
                    {
                        EditText.Text = lcd.GetUUID();
                    }
                    txtName.Text = EditText.Text;
                    lcd.SetLcdName(EditText.Text);

                }
                ExitEditMode();
            }
            else if (e.Key == Key.Escape) // ESC退出
            {
                // Escape discards the edit and leaves txtName unchanged.
                ExitEditMode();
            }
        }

        // 点击空白区域退出编辑模式（通过窗口事件处理）
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on the edit box or on the name itself keep the editor open.
            if (!(this.EditText.IsMouseOver) && !(this.txtName.IsMouseOver))
            {
                ExitEditMode();
            }
        }

        // 退出编辑模式
        private void ExitEditMode()
        {
            // This only switches visibility back. Saving the text happens only on Enter in
            // EditText_KeyDown.
            txtName.Visibility = Visibility.Visible;
            EditText.Visibility = Visibility.Hidden;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Click != null)
                    Click(this, e);
            }
            catch { }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //隐藏后退出编辑
            try
            {
                // The check reads this control's own Visibility property, so the editor closes
                // when the control is set to Hidden or Collapsed.
                if (this.Visibility != Visibility.Visible)
                {
                    this.ExitEditMode();
                }
            }
            catch { }

        }

        
    }
}
