/*
 * Previews the selected LCD's stacked layout in mode 6 as up to four draggable panels on a canvas.
 * A DispatcherTimer calls ResetUI once a second while the control is visible. ResetUI sizes and
 * places each panel from the item's centre fraction and its bitmap, scaled to fit the canvas. A
 * drag captures the mouse on mouse-down, moves the panel through a clamped TranslateTransform, and
 * on mouse-up turns the panel centre back into 0..1 fractions. If those changed, they are written
 * into the item's DrawStackedItemInfo and the whole config is sent through COMMHelp.
 * _selectedControl is shared between the drag handlers and ResetUI, so refreshing pauses while a
 * drag is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DeviceHelp;
using Newtonsoft.Json.Linq;
using StackedGraphics;

namespace ValvoLio.Controls.MyControls
{
    /// <summary>
    /// LCDGridMove.xaml 的交互逻辑
    /// </summary>
    public partial class LCDGridMove : UserControl
    {
        /// <summary>
        /// Panel i shows item i of the array from GetItemsBmp, so at most four items are shown.
        /// </summary>
        private List<LCDShowItemControl> itemPanels = new List<LCDShowItemControl>();
        DispatcherTimer timer;
        public LCDGridMove()
        {
            InitializeComponent();

            this.itemPanels.Add(this.drawItemPanel0);
            this.itemPanels.Add(this.drawItemPanel1);
            this.itemPanels.Add(this.drawItemPanel2);
            this.itemPanels.Add(this.drawItemPanel3);


            // The timer is not started here. It runs only after IsVisibleChanged reports the
            // control as visible, and it stops when the control is hidden.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += (sender, e) => {
                this.ResetUI();
            };
            this.IsVisibleChanged+= (object sender, DependencyPropertyChangedEventArgs e) =>
            {
                if (this.Visibility==Visibility.Visible)
                {
                    timer.Start();
                }
                else
                {
                    timer.Stop();
                }
            };
        }

        
        private LCDShowItemControl _selectedControl = null;

        public void ResetUI()
        {
            try
            {
                // Skipping the refresh during a drag keeps the timer from moving the dragged panel
                // back to its stored position.
                if (_selectedControl!=null)
                {
                    return;
                }
                // In any mode other than 6, or with no LCD selected, all panels are hidden.
                if(GlobalObject.NowSelectLcdconfig==null || GlobalObject.NowSelectLcdconfig.StackedMode!=6)
                {
                    for(int i=0; i<this.itemPanels.Count; i++)
                    {
                        this.itemPanels[i].Visibility = Visibility.Hidden;
                    }
                    return;
                }

                // The `as` cast gives null for any other drawer type, and then the panels are left
                // as they are.
                var drawStacked = GlobalObject.NowSelectLcdconfig.GetDrawStacked(6) as DrawStacked6;

                if(drawStacked!=null)
                {
                    var itemdatas = drawStacked.GetItemsBmp(GlobalObject.drawStacked.dataRecords.ToArray(), System.Drawing.Color.Transparent, GlobalObject.systemConfig.TemperatureType,GlobalObject.NowSelectLcdconfig.GetWidth(), GlobalObject.NowSelectLcdconfig.GetHeight());

                    var canvasWidth = this.drawItemCanvas.Width;
                    var canvasHeight = this.drawItemCanvas.Height;

                    // This is a uniform fit. Example: a 400x300 canvas and a 480x480 LCD give
                    // min(0.833, 0.625) = 0.625.
                    var scale = Math.Min(canvasWidth / GlobalObject.NowSelectLcdconfig.GetWidth(), canvasHeight / GlobalObject.NowSelectLcdconfig.GetHeight());

                    // The loop stops at the shorter of the two lists. Panels beyond the item count
                    // keep their previous state.
                    for (int i = 0; i < itemdatas.Length && i<itemPanels.Count; i++)
                    {
                        if(itemdatas[i]==null)
                        {
                            itemPanels[i].Visibility = Visibility.Hidden;
                            continue;
                        }
                        // The bitmap is disposed when this block ends, so SetBitmap is its last
                        // use.
                        using (var bmp = itemdatas[i].bitmap)
                        {
                            double displayWidth = bmp.Width * scale;
                            double displayHeight = bmp.Height * scale;
                            // X and Y are the item centre as fractions of the canvas. Example: X =
                            // 0.5, a 400-wide canvas and a 100-wide panel give cornerX = 150.
                            double cornerX = itemdatas[i].X * canvasWidth - displayWidth / 2;
                            double cornerY = itemdatas[i].Y * canvasHeight - displayHeight / 2;


                            itemPanels[i].Width = displayWidth;
                            itemPanels[i].Height = displayHeight;
                            var translate = itemPanels[i].RenderTransform as TranslateTransform;
                            if (translate == null)
                            {
                                translate = new TranslateTransform();
                                itemPanels[i].RenderTransform = translate;
                            }
                            // The position is an offset from the panel's Canvas.Left/Top, which
                            // stay untouched, the same scheme the drag code uses.
                            translate.X = cornerX - Canvas.GetLeft(itemPanels[i]);
                            translate.Y = cornerY - Canvas.GetTop(itemPanels[i]);
                            itemPanels[i].Visibility = Visibility.Visible;
                            itemPanels[i].SetBitmap(bmp);
                        }
                        // Tag carries the item info that drawItemPanel_MouseUp updates.
                        itemPanels[i].Tag = itemdatas[i].itemInfo;
                    }
                }
            }
            catch (Exception ) { }
        }

        // 拖拽事件处理

        // 鼠标按下开始拖拽
        private void drawItemPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Setting _selectedControl also pauses ResetUI until mouse-up. The capture
                    // keeps move and up events coming to this panel even when the cursor leaves
                    // it.
                    _selectedControl = sender as LCDShowItemControl;
                    _selectedControl.CaptureMouse();

                    // A semi-transparent highlight during the drag, reset to Transparent on
                    // mouse-up.
                    _selectedControl.Background = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0));
                }
            }
            catch { }
        }

        // 鼠标移动处理
        private void drawItemPanel_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (_selectedControl != null && e.LeftButton == MouseButtonState.Pressed)
                {
                    Point canvasMousePos = e.GetPosition(drawItemCanvas);

                    // 计算新位置（考虑边界约束）

                    double newLeft = canvasMousePos.X - _selectedControl.ActualWidth / 2;
                    double newTop = canvasMousePos.Y - _selectedControl.ActualHeight / 2;

                    // 约束在Canvas范围内
                    newLeft = Math.Max(0, Math.Min(newLeft, drawItemCanvas.ActualWidth - _selectedControl.ActualWidth));
                    newTop = Math.Max(0, Math.Min(newTop, drawItemCanvas.ActualHeight - _selectedControl.ActualHeight));

                    // 应用位置变化
                    TranslateTransform transform = _selectedControl.RenderTransform as TranslateTransform;
                    if (transform == null)
                    {
                        transform = new TranslateTransform();
                        _selectedControl.RenderTransform = transform;
                    }
                    transform.X = newLeft - Canvas.GetLeft(_selectedControl);
                    transform.Y = newTop - Canvas.GetTop(_selectedControl);
                }
            }
            catch (Exception ) { }
        }

        // 鼠标释放结束拖拽
        private void drawItemPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {

                if (_selectedControl != null)
                {
                    _selectedControl.Background = Brushes.Transparent;
                    _selectedControl.ReleaseMouseCapture();

                    // 计算并输出中点比例

                    var center=CalculateCenterPercentage(_selectedControl);
                    // The centre is converted to float for comparison with, and storage in, the
                    // item info.
                    float X = Convert.ToSingle(center.X);
                    float Y = Convert.ToSingle(center.Y);

                    var data =_selectedControl.Tag as DrawStackedItemInfo;
                    // A click without movement leaves the fractions equal, so nothing is sent.
                    if(data!=null && (data.X!=X || data.Y!=Y))
                    {
                        data.X = X;
                        data.Y = Y;

                        
                        // The whole selected LcdConfig is sent, not just the moved item.
                        DeviceHelp.COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig }, 0);
                    }

                    // Clearing the selection lets the timer refresh the layout again.
                    _selectedControl = null;
                }
            }
            catch { _selectedControl = null; }

        }

        // 计算中点相对于Canvas宽高的百分比
        private Point CalculateCenterPercentage(FrameworkElement control)
        {
            // If RenderTransform is not a TranslateTransform, the null-propagated sum is null, and
            // GetValueOrDefault yields 0.
            double x = (Canvas.GetLeft(control) + (control.RenderTransform as TranslateTransform)?.X).GetValueOrDefault();
            double y = (Canvas.GetTop(control) + (control.RenderTransform as TranslateTransform)?.Y).GetValueOrDefault();
            // 计算中点坐标
            double centerX = x + control.ActualWidth / 2;
            double centerY =y+ control.ActualHeight / 2;

            // 计算相对于Canvas的百分比（0~1范围）
            double percentX = centerX / drawItemCanvas.ActualWidth;
            double percentY = centerY / drawItemCanvas.ActualHeight;

            // 确保百分比在0~1范围内
            percentX = Math.Max(0, Math.Min(1, percentX));
            percentY = Math.Max(0, Math.Min(1, percentY));

            // 输出结果（可根据需求调整为%形式）
            return new Point(percentX, percentY);
        }
    }
}
