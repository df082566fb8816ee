/*
 * Shows one hard disk: its caption, its size in whole GiB, its interface type, and a label with a
 * progress bar for each partition inside partitionPanel. LoadHardDiskInfo stores the info, fills
 * the header, resizes the partition rows to the partition count, and then fills the rows in list
 * order. PartitionCount adds or removes rows only at the end, so existing rows are reused. Each
 * PartitionCtl owns its TextBlock and ProgressBar. It shows free/total GiB and sets the indicator
 * width by hand from the used fraction.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Ralsario;

namespace ValvoLio.Controls.MyControls
{
    /// <summary>
    /// HardDiskControl.xaml 的交互逻辑
    /// </summary>
    public partial class HardDiskControl : UserControl
    {
        Style txtPartitionStyle;
        Style progressStyle;
        public HardDiskInfo diskInfo;
        List<PartitionCtl> partitionCtls = new List<PartitionCtl>();
        public HardDiskControl()
        {
            InitializeComponent();
            // Both styles must be loaded before any PartitionCtl is created, because each new row
            // applies them. FindResource throws if either key is missing.
            txtPartitionStyle =(Style) this.FindResource("txtPartitionStyle");
            progressStyle = (Style)this.FindResource("CustomProgressBarStyle");
        }
        public int PartitionCount
        {
            get { return partitionCtls.Count; }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                // Rows are changed one at a time at the end. Going from 3 to 1 removes the last
                // two rows, and 0 clears all of them.
                while(partitionCtls.Count != value)
                {
                    PartitionCtl pctl;
                    if(partitionCtls.Count < value)
                    {
                        //添加
                        pctl = new PartitionCtl(partitionPanel, txtPartitionStyle, progressStyle);

                        partitionCtls.Add(pctl);
                    }
                    else
                    {
                        //减去
                        pctl = partitionCtls[partitionCtls.Count - 1];
                        // Both elements are taken out of the panel before the row is dropped from
                        // the list, so no orphan text or bar is left behind.
                        partitionPanel.Children.Remove(pctl.progress);
                        partitionPanel.Children.Remove(pctl.text);
                        partitionCtls.Remove(pctl);
                    }
                }
            }
        }
        public void LoadHardDiskInfo(HardDiskInfo hardDisk)
        {
            //加载硬件的信息
            diskInfo = hardDisk;
            thardName.Text = diskInfo.Caption;
            // Bytes are divided three times by 1024 to give GiB and rounded by "0". For example,
            // 500,107,862,016 bytes is about 465.76, which shows as "466".
            thardSize.Text = (diskInfo.Size / 1024f / 1024f / 1024f).ToString("0");
            thardInterfaceType.Text = diskInfo.InterfaceType;

            var partitionList = hardDisk.Partitions;
            // Setting the count first makes the row count equal the partition count, so index i
            // below is valid for both lists.
            PartitionCount = partitionList.Count;
            for (int i = 0; i < partitionCtls.Count; i++)
            {
                partitionCtls[i].SetPartitionInfo(partitionList[i]);
            }
        }
        private void ProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// One partition row, made of a label and a progress bar that the constructor appends to
        /// the parent panel in that order.
        /// </summary>
        private class PartitionCtl
        {
            public TextBlock text;
            public ProgressBar progress;

            public PartitionCtl(Panel parent, Style txtStyle, Style progressStyle)
            {
                text = new TextBlock();
                progress = new ProgressBar();
                progress.Width = 166;
                progress.Height = 8;
                progress.Style = progressStyle;
                progress.Minimum = 0;
                // With a 0..1 range, Value is the used fraction of the partition.
                progress.Maximum = 1;
                // These handlers are PartitionCtl's own. They size this row's indicator once its
                // bar is laid out or resized.
                progress.Loaded += ProgressBar_Loaded;
                progress.SizeChanged += ProgressBar_SizeChanged;
                text.Style = txtStyle;
                text.Margin = new Thickness(0, 5, 0, 0);
                progress.Margin = new Thickness(0, 5, 0, 0);
                parent.Children.Add(text);
                parent.Children.Add(progress);
            }
            public void SetPartitionInfo(HardDiskInfo.PartitionInfo partitionInfo)
            {
                // Free and total are shown in whole GiB. For example, a partition with 100 GiB
                // free of 400 shows its name then "100/400", and Value becomes 300/400 = 0.75.
                var hardfree = partitionInfo.AvailableFreeSpace / 1024f / 1024f / 1024f;
                var totalSize = partitionInfo.TotalSize / 1024f / 1024f / 1024f;
                this.text.Text = partitionInfo.Name + " " + hardfree.ToString("0") + "/" + totalSize.ToString("0");
                this.progress.Value = (totalSize - hardfree) / totalSize;
                UpdateProgressBarIndicator();
            }
            private void ProgressBar_Loaded(object sender, RoutedEventArgs e)
            {
                UpdateProgressBarIndicator();
            }
            private void ProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
            {
                UpdateProgressBarIndicator();
            }
            private void UpdateProgressBarIndicator()
            {
                // 获取模板中进度条指示器的引用
                Rectangle progressBarIndicator = progress.Template.FindName("PART_Indicator", progress) as Rectangle;
                if (progressBarIndicator != null)
                {
                    // 更新进度条指示器的位置
                    double progressRatio = progress.Value / progress.Maximum;
                    double indicatorWidth = progress.ActualWidth * progressRatio;
                    progressBarIndicator.Width = indicatorWidth;
                }
            }
        }
    }
}
