/*
 * Code-behind for a user control whose constructor only builds the content declared in its XAML by
 * calling InitializeComponent, with no further logic here.
 */
using DeviceHelp;
using DeviceInfoHelp;
using HardwareHelp;
using StackedGraphics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Ralsario;
using static HardwareHelp.HardwareDataInfo;

namespace ValvoLio.Controls.Windows
{
    /// <summary>
    /// WindowLight.xaml 的交互逻辑
    /// </summary>
    public partial class WindowLight : UserControl
    {
        public WindowLight()
        {
            InitializeComponent();
        }
    }
}
