/*
 * Window that swaps a text block for an edit box on a hand-timed double click and swaps back when
 * editing ends, plus a button that shows a message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ValvoLio
{
    /// <summary>
    /// 窗口1
    /// </summary>
    public partial class Window1 : Window
    {
        // 用于双击检测的上次点击时间
        private DateTime _lastClickTime;
        // 双击时间阈值（毫秒）
        private const int DoubleClickThresholdMs = 300;
        public Window1()
        {
            InitializeComponent();
            var image = new BitmapImage(new Uri("pack://application:,,,/Resources/ModeIco/功耗.png"));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("按钮被单击！");
        }
        /// <summary>
        /// Two clicks within 300 ms count as a double click: clicks at 0 and 250 ms open the
        /// editor, while clicks at 0 and 400 ms only make the second click the new first one. The
        /// first click never matches, since _lastClickTime starts at DateTime.MinValue; resetting
        /// it after a match keeps a quick third click from opening the editor again.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DateTime now = DateTime.Now;
            // 使用TotalMilliseconds来判断是否在阈值内
            if ((now - _lastClickTime).TotalMilliseconds <= DoubleClickThresholdMs)
            {
                EditText.Text = DisplayText.Text;
                DisplayText.Visibility = Visibility.Collapsed;
                EditText.Visibility = Visibility.Visible;
                EditText.Focus();
                _lastClickTime = DateTime.MinValue; // 重置
            }
            else
            {
                _lastClickTime = now;
            }
            e.Handled = true;//避免window_MouseLeftButtonDown函数隐藏编辑视图
        }

        private void EditText_LostFocus(object sender, RoutedEventArgs e)
        {
            ExitEditMode();
        }

        private void EditText_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Only Return copies the edited text back; Escape, losing focus and clicking
                // elsewhere in the window leave DisplayText unchanged.
                DisplayText.Text = EditText.Text;
                ExitEditMode();
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                ExitEditMode();
            }
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!EditText.IsMouseOver && !DisplayText.IsMouseOver)
            {
                ExitEditMode();
            }
        }

        private void ExitEditMode()
        {
            DisplayText.Visibility = Visibility.Visible;
            EditText.Visibility = Visibility.Collapsed;
        }
    }
}
