/*
 * Adds an attached HorizontalOffset property so a binding or style can scroll a ScrollViewer
 * horizontally: each new double value is passed to ScrollToHorizontalOffset. Nothing here writes
 * the property back when the user scrolls.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ValvoLio.MyClass
{
    public static class ScrollViewerBehavior
    {
        //在布局中，其他元素可以将扩展属性设置为ScrollViewer元素ScrollViewerBehavior.HorizontalOffset = "0.5"
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.RegisterAttached("HorizontalOffset", typeof(Double), typeof(ScrollViewerBehavior), new FrameworkPropertyMetadata(Double.NaN, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnHorizontalOffsetChanged));

        public static void SetHorizontalOffset(ScrollViewer scrollViewer, Double offset)
        {
            scrollViewer.SetValue(HorizontalOffsetProperty, offset);
        }

        public static Double GetHorizontalOffset(ScrollViewer scrollViewer)
        {
            return (Double)scrollViewer.GetValue(HorizontalOffsetProperty);
        }


        /// <summary>
        /// Set on any element other than a ScrollViewer, or with a non-double value, the change is
        /// ignored. The NaN default never reaches this callback, so nothing scrolls until a value
        /// is set.
        /// </summary>
        private static void OnHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                //可以将d参数强制转换为ScrollViewer，因为此属性仅在ScrollViewer元素上附加
                ScrollViewer scrollViewer = d as ScrollViewer;
                if (scrollViewer != null)
                {
                    double offset;
                    //检查它是否实际上是一个双
                    if (e.NewValue is Double)
                        offset = (Double)e.NewValue;
                    else
                        return;
                    //告诉ScrollViewer滚动到提供的偏移量
                    scrollViewer.ScrollToHorizontalOffset(offset);
                }
            }
            catch (System.Exception ex)
            {

            }
        }
    }
}
