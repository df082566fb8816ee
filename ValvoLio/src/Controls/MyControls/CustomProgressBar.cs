/*
 * Turns a WPF ProgressBar into a draggable slider whose fill is sized in code. The constructor
 * applies a style from a XAML resource dictionary. It also hooks Loaded, SizeChanged and
 * ValueChanged so that the PART_Indicator rectangle is resized whenever the size or Value changes.
 * On Loaded, mouse handlers are attached to the template's ProgressBarGrid: a left press sets
 * _isDragging, captures the mouse and sets Value from the pointer's X, moves keep setting Value
 * while dragging, and a release or lost capture clears the flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace ValvoLio.Controls.MyControls
{
    public class CustomProgressBar : ProgressBar
    {

        /// <summary>
        /// True only between a left press on the grid and its release or the loss of the mouse
        /// capture; MouseMove changes Value only while it is set.
        /// </summary>
        private bool _isDragging;

        public CustomProgressBar()
        {
            // The style is set first so that its template can supply the parts looked up later.
            // This early indicator update does nothing if the template is not yet applied, and the
            // Loaded handler repeats it.
            SetStyle();
            UpdateProgressBarIndicator();
            this.Loaded += ProgressBar_Loaded;
            this.SizeChanged += ProgressBar_SizeChanged;
            this.ValueChanged += (sender, val) => { UpdateProgressBarIndicator(); };
        }
        /// <summary>
        /// Loads the dictionary from the application's pack URI on every call and takes the style
        /// stored under styleName. A missing key yields a null Style, which leaves the control with
        /// its default look.
        /// </summary>
        public void SetStyle(string styleName = "CustomProgressBarStyle")
        {
            ResourceDictionary resourceDictionary = new ResourceDictionary();
            resourceDictionary.Source = new Uri("pack://application:,,,/Controls/Styles/CustomControlStyle.xaml");
            Style style = (Style)resourceDictionary[styleName];
            this.Style = style;
        }
        private void ProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid comes from the applied template. If the template has no element of that
            // name, no drag handlers are attached and the bar only displays.
            Grid progressBarGrid = this.Template.FindName("ProgressBarGrid", this) as Grid;
            if (progressBarGrid != null)
            {
                // 绑定鼠标事件处理方法
                progressBarGrid.MouseMove += ProgressBarGrid_MouseMove;
                progressBarGrid.MouseLeftButtonDown += ProgressBarGrid_MouseDown;
                progressBarGrid.MouseLeftButtonUp += ProgressBarGrid_MouseUp;
                progressBarGrid.LostMouseCapture += (s, args) => { _isDragging = false; };
            }

            UpdateProgressBarIndicator();
        }

        private void ProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateProgressBarIndicator();
        }

        private void UpdateProgressBarIndicator()
        {
            try
            {
                // Any exception here, such as one from a null Template, is swallowed by the catch,
                // so the indicator keeps its last width.
                Rectangle progressBarIndicator = this.Template.FindName("PART_Indicator", this) as Rectangle;
                if (progressBarIndicator != null)
                {
                    // The fill width is Value's share of Minimum..Maximum, of the control's width.
                    // For example, Value 30, range 0..120 and ActualWidth 200 give 50.
                    double percent = (this.Value - this.Minimum) / (this.Maximum - this.Minimum);
                    double width = this.ActualWidth * percent;
                    progressBarIndicator.Width = width;
                }
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Starts a drag only when the grid belongs to a ProgressBar's template. Marking the event
        /// handled keeps the press from bubbling further.
        /// </summary>
        private void ProgressBarGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid progressBarGrid = sender as Grid;
                if (progressBarGrid != null)
                {
                    ProgressBar progressBar = progressBarGrid.TemplatedParent as ProgressBar;
                    if (progressBar != null)
                    {
                        _isDragging = true;
                        // Capture keeps MouseMove and MouseUp coming to the grid after the pointer
                        // leaves it. Dragging carries on outside the bar, and releasing the button
                        // anywhere, or losing the capture, ends it.
                        progressBarGrid.CaptureMouse();
                        // 更新进度条值
                        UpdateProgressValue(progressBarGrid, progressBar, e.GetPosition(progressBarGrid));
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void ProgressBarGrid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Moves are ignored unless a press on the grid started a drag, so hovering never
                // changes Value.
                if (_isDragging)
                {
                    Grid progressBarGrid = sender as Grid;
                    if (progressBarGrid != null)
                    {
                        ProgressBar progressBar = progressBarGrid.TemplatedParent as ProgressBar;
                        if (progressBar != null)
                        {
                            // 获取鼠标位置
                            var mousePosition = e.GetPosition(progressBarGrid);

                            // 更新进度条值
                            UpdateProgressValue(progressBarGrid, progressBar, mousePosition);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Ends the drag and releases capture. Releasing capture also raises LostMouseCapture,
        /// whose handler clears the flag as well.
        /// </summary>
        private void ProgressBarGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid progressBarGrid = sender as Grid;
                if (progressBarGrid != null)
                {
                    _isDragging = false;
                    progressBarGrid.ReleaseMouseCapture();

                    e.Handled = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Maps the pointer's X across the grid's width onto the ProgressBar's range, clamping to
        /// the ends when the pointer is outside the grid. For example, X 50 on a 200-wide grid over
        /// 0..120 gives 0.25 and Value 30, while X -10 gives Minimum. The new Value raises
        /// ValueChanged, which resizes the indicator.
        /// </summary>
        private void UpdateProgressValue(Grid grid, ProgressBar progressBar, Point position)
        {
            // 计算新值
            double newValue = position.X / grid.ActualWidth;

            // 确保在0到1的范围内
            if (newValue < 0)
                newValue = 0.0;
            else if (newValue > 1)
                newValue = 1.0;

            // 更新进度条值
            progressBar.Value = newValue * (progressBar.Maximum - progressBar.Minimum) + progressBar.Minimum;
        }

        /// <summary>
        /// Performs the same mapping as UpdateProgressValue, but clamps with Math.Min and Math.Max
        /// in place of comparisons.
        /// </summary>
        private void UpdateProgressBarValue(object sender, MouseEventArgs e)
        {
            Grid progressBarGrid = sender as Grid;
            if (progressBarGrid != null)
            {
                ProgressBar progressBar = progressBarGrid.TemplatedParent as ProgressBar;
                if (progressBar != null)
                {
                    double mousePosition = Math.Max(0, Math.Min(1, e.GetPosition(progressBarGrid).X / progressBarGrid.ActualWidth)); // 计算进度百分比，确保在0到1之间
                    progressBar.Value = mousePosition * (progressBar.Maximum - progressBar.Minimum) + progressBar.Minimum; // 更新进度条值
                }
            }
        }
    }
}
