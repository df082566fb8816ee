/*
 * A ProgressBar used as a seek bar. It loads its style from a pack URI and resizes the template's
 * PART_Indicator rectangle on load, resize and every value change. The user can also click or drag
 * on the template's ProgressBarGrid to set Value. A press sets _isDragging and captures the mouse,
 * moves update Value only while dragging, and a release or loss of capture ends the drag. Each
 * Value change raises ValueChanged, which resizes the indicator again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace ValvoLio.Controls.MyControls
{
    public class CustomProgressBarVideo : ProgressBar
    {
        private bool _isDragging;
        public CustomProgressBarVideo()
        {
            // Each instance loads its own copy of the dictionary and takes the style named
            // "CustomProgressBarStyleVideo" from it.
            ResourceDictionary rd = new ResourceDictionary() { Source = new Uri("pack://application:,,,/Controls/Styles/CustomControlStyle.xaml") };
            Style progressBarStyle = (Style)rd["CustomProgressBarStyleVideo"];
            this.Style = progressBarStyle;
            // The template has not been applied yet at this point, so the indicator is usually not
            // found (or the lookup throws and is caught). The Loaded handler repeats the update.
            UpdateProgressBarIndicator(); // 添加初始化时更新进度条指示器
            Loaded += ProgressBar_Loaded;
            SizeChanged += ProgressBar_SizeChanged;
            ValueChanged += (sender, val) => UpdateProgressBarIndicator(); // 在这里更新进度条指示器
        }
        private void ProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            // ProgressBarGrid is looked up in the applied template. If the template has no grid by
            // that name, the bar still displays but does not respond to the mouse.
            Grid progressBarGrid = Template.FindName("ProgressBarGrid", this) as Grid;
            if (progressBarGrid != null)
            {
                // 处理进度指示器的鼠标移动事件
                progressBarGrid.MouseMove += ProgressBarGrid_MouseMove;
                progressBarGrid.MouseLeftButtonDown += ProgressBarGrid_MouseDown;
                progressBarGrid.MouseLeftButtonUp += ProgressBarGrid_MouseUp;
                // Capture can be lost without a MouseUp reaching the grid, for example when
                // another window takes focus. This clears the drag so later moves are ignored.
                progressBarGrid.LostMouseCapture += (s, args) => _isDragging = false;
            }
            UpdateProgressBarIndicator(); // 添加初始化时更新进度条指示器
        }

        private void ProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateProgressBarIndicator(); // 在这里更新进度条指示器
        }

        private void UpdateProgressBarIndicator()
        {
            try
            {
                // 获取模板中进度条指示器的引用
                Rectangle progressBarIndicator = Template.FindName("PART_Indicator", this) as Rectangle;
                if (progressBarIndicator != null)
                {
                    // 更新进度条指示器的位置
                    double progressRatio = (Value - Minimum) / (Maximum - Minimum);
                    double indicatorWidth = ActualWidth * progressRatio;
                    progressBarIndicator.Width = indicatorWidth;
                }
            }
            catch (Exception)
            {

            }
        }

        private void ProgressBarGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid != null)
                {
                    // The grid comes from this bar's template, so its TemplatedParent is this
                    // control.
                    var progressBar = grid.TemplatedParent as ProgressBar;

                    if (progressBar != null)
                    {
                        _isDragging = true;
                        // Capture keeps MouseMove and MouseUp arriving at the grid when the
                        // pointer leaves it mid-drag; losing it ends the drag. Handled stops the
                        // click from bubbling further.
                        grid.CaptureMouse(); // 捕获鼠标，确保在拖动时能够捕获鼠标事件
                        UpdateProgressValue(grid, progressBar, e.GetPosition(grid));
                        // Marking the press handled keeps it from bubbling on to ancestors.
                        e.Handled = true;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void ProgressBarGrid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // Moves without a prior press on the grid, or after the capture is lost, are
                // ignored.
                if (_isDragging)
                {
                    Grid grid = sender as Grid;
                    if (grid != null)
                    {
                        var progressBar = grid.TemplatedParent as ProgressBar;
                        if (progressBar != null)
                        {
                            var position = e.GetPosition(grid);
                            UpdateProgressValue(grid, progressBar, position);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void ProgressBarGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid != null)
                {
                    // The drag flag is cleared even if no drag started, which has no effect.
                    _isDragging = false;
                    grid.ReleaseMouseCapture(); // 释放鼠标捕获
                    e.Handled = true;
                }
            }
            catch
            {

            }
        }
        private void UpdateProgressValue(Grid grid, ProgressBar progressBar, Point position)
        {
            // Under capture the pointer can be left of or beyond the grid, giving ratios below 0
            // or above 1, so the ratio is clamped. For example, x = 50 on a 200-wide grid gives
            // 0.25, and with Min 0 and Max 10 the Value becomes 2.5.
            double progressRatio = position.X / grid.ActualWidth;
            if (progressRatio < 0)
            {
                progressRatio = 0;
            }
            else if (progressRatio > 1)
            {
                progressRatio = 1;
            }
            progressBar.Value = progressRatio * (progressBar.Maximum - progressBar.Minimum) + progressBar.Minimum;
        }
        /// <summary>
        /// The same clamped mapping from x position to Value as UpdateProgressValue, written with
        /// Math.Min/Max and reading the position from the event args.
        /// </summary>
        private void UpdateProgressBarValue(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Grid grid = sender as Grid;
            if(grid != null)
            {
                var progressBar = grid.TemplatedParent as ProgressBar;
                if(progressBar != null)
                {
                    double mouseX = e.GetPosition(grid).X;
                    double progressRatio = Math.Max(0,Math.Min(1,mouseX / grid.ActualWidth));
                    progressBar.Value = progressRatio * (progressBar.Maximum - progressBar.Minimum) + progressBar.Minimum;
                }
            }
        }
    }
}
