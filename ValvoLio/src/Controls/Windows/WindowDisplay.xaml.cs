using DeviceHelp;
using DeviceHelp.Image;
using StackedGraphics;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ValvoLio;
using ValvoLio.Controls;
using ValvoLio.Controls.MyControls;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using UserControl = System.Windows.Controls.UserControl;

namespace ValvoLio.Controls.Windows
{
    /// <summary>
    /// WindowDisplay.xaml 的交互逻辑
    /// </summary>
    public partial class WindowDisplay : UserControl
    {
        /// <summary>
        /// One-shot timer that batches opacity and on/off edits: the ValueChanged handlers and
        /// Brightness_Click start it, and its Tick copies the current slider and icon state into
        /// GlobalObject.NowSelectLcdconfig once, then stops. It stays null until InitOpacityTime
        /// runs, and those handlers return early while it is null.
        /// </summary>
        DispatcherTimer opacityTime;
        /// <summary>
        /// Index of the selected stacked mode, 0 to 6, matching positions in _stackedImages and
        /// _panelMode. Setting it repaints the tile selection and shows the matching option panel.
        /// When the current config holds a different value, it also stores the value, calls
        /// UpdateLcdConfig and tells lcdScreenCtl. Example: setting 2 selects stackImage2, shows
        /// the panel at child position 2, collapses the others and calls SetLcdMode(2).
        /// </summary>
        private int StackedMode
        {
            get { return _stackedMode; }
            set
            {
                // The same value means nothing to repaint or send. Because the backing field
                // starts at -1, the first assignment of any real mode from LoadUI passes this
                // check.
                if (_stackedMode == value)
                    return;
                _stackedMode = value;

                // The loop bound is the tile count, so _panelMode must hold at least as many slots
                // as _stackedImages, in the same order.
                for (int i = 0; i < _stackedImages.Count; i++)
                {
                    if (i == _stackedMode)
                    {
                        _stackedImages[i].SelectState = true;
                        // _panelMode keeps null slots for children of stackMode that failed the
                        // Tag filter in the constructor, so each slot is checked before use.
                        if (_panelMode[i] != null)
                            _panelMode[i].Visibility = Visibility.Visible;
                    }   
                    else
                    {
                        _stackedImages[i].SelectState = false;
                        if (_panelMode[i] != null)
                            _panelMode[i].Visibility = Visibility.Collapsed;
                    }
                }
                // The config comparison keeps a load from writing back: when LoadUI sets the value
                // it read from the current config, the two already match and no update is sent.
                if (GlobalObject.NowSelectLcdconfig != null && GlobalObject.NowSelectLcdconfig.StackedMode != _stackedMode)
                {
                    GlobalObject.NowSelectLcdconfig.StackedMode = _stackedMode;
                    // The whole config is sent even though only StackedMode changed; every send in
                    // this class passes the full current config as a one-element array.
                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                    MainWindow.Singleton.leftPanel.lcdScreenCtl.SetLcdMode(_stackedMode);
                }
            }
        }

        /// <summary>
        /// Image sources shared by both on/off icons. BackState and DrawState compare against these
        /// exact instances, so the icons must be assigned from these fields and not from fresh
        /// lookups of the resources.
        /// </summary>
        BitmapImage onIcon;
        BitmapImage offIcon;
        /// <summary>
        /// 初始化时间器
        /// </summary>
        private void InitOpacityTime()
        {
            // Creates the timer only once, so repeated calls keep a single Tick subscription. The
            // 100 ms interval bounds how often slider drags reach UpdateLcdConfig: changes at 0,
            // 30, 60 and 90 ms start the timer once, and the tick at about 100 ms sends only the
            // final values.
            if (opacityTime == null)
            {
                opacityTime = new DispatcherTimer();
                opacityTime.Interval = TimeSpan.FromMilliseconds(100);
                opacityTime.Tick += new EventHandler((object timer, EventArgs ex) =>
                {
                    try
                    {
                        if (GlobalObject.NowSelectLcdconfig != null)
                        {
                            // Values are read from the controls at tick time, not from the event
                            // that started the timer, so the latest slider and icon positions win.
                            float backOpacity = (float)backOpacityProgress.Value;
                            float drawOpacity = (float)drawOpacityProgress.Value;
                            int backState = this.BackState;
                            int drawState = this.DrawState;
                            // Slider values are narrowed to float to match the config fields
                            // before comparing; an update is sent only if at least one of the four
                            // values differs.
                            if (GlobalObject.NowSelectLcdconfig.DrawOpacity != drawOpacity ||
                                            GlobalObject.NowSelectLcdconfig.BackOpacity != backOpacity ||
                                            GlobalObject.NowSelectLcdconfig.BackState != backState ||
                                            GlobalObject.NowSelectLcdconfig.DrawState != drawState)
                            {
                                GlobalObject.NowSelectLcdconfig.DrawOpacity = drawOpacity;
                                GlobalObject.NowSelectLcdconfig.BackOpacity = backOpacity;
                                GlobalObject.NowSelectLcdconfig.BackState = backState;
                                GlobalObject.NowSelectLcdconfig.DrawState = drawState;

                                // The config is changed in place before it is sent, so a later
                                // tick compares against these new values and skips a repeat send.
                                COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                            }
                        }
                    }
                    catch { }
                    // Stop sits after the catch, so the timer ends even when the copy throws,
                    // which is what makes each Start in the handlers a single deferred send.
                    opacityTime.Stop();
                });
            }
        }
                
        /// <summary>
        /// On/off state for the drawn layer. Reading it never touches the config; the config copy
        /// is made by the opacity timer's Tick.
        /// </summary>
        int DrawState
        {
            get
            {
                // The icon is the only store of this state. It reads 0 when the image shows the
                // object held in field offIcon, and 1 for any other source.
                if (imageBrightness1.Source != offIcon)
                    return 1;
                return 0;
            }
            // Setting it swaps the icon and previews the result on the left panel at once: opacity
            // 0 when off, else the current drawOpacityProgress value. The config is not changed
            // here, so callers start opacityTime to persist the new state.
            set
            {
                if (value == 0)
                {
                    imageBrightness1.Source = offIcon;
                }
                else
                {
                    imageBrightness1.Source = onIcon;
                }
                // MainWindow.Singleton is checked because the setter can run while no main window
                // instance is set; a throw from the preview is caught, so the icon change still
                // stands.
                try
                {
                    if (MainWindow.Singleton != null)
                        MainWindow.Singleton.leftPanel.SetDisplayDrawOpacity(value == 0? 0: drawOpacityProgress.Value);
                }
                catch { }
            }
        }
        /// <summary>
        /// Back-layer twin of DrawState, kept in imageBrightness0 and previewed through
        /// SetDisplayBackOpacity, so the two toggles hold independent state in their own Image
        /// controls.
        /// </summary>
        int BackState
        {
            get
            {
                if (imageBrightness0.Source != offIcon)
                    return 1;
                return 0;
            }
            // Off previews opacity 0 whatever the slider shows; on previews
            // backOpacityProgress.Value. As with DrawState, persisting is left to opacityTime.
            set
            {
                if (value == 0)
                {
                    imageBrightness0.Source = offIcon;
                }
                else
                {
                    imageBrightness0.Source = onIcon;
                }
                try
                {
                    if (MainWindow.Singleton != null)
                    {
                        if (value == 0)
                        {
                            MainWindow.Singleton.leftPanel.SetDisplayBackOpacity(0);
                        }
                        else
                        {
                            MainWindow.Singleton.leftPanel.SetDisplayBackOpacity(backOpacityProgress.Value);
                        }
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Upload window, created once with the control and reused for every upload; a successful
        /// save reported by its SaveFileClick reloads the theme list.
        /// </summary>
        UploadTheme uploadTheme = new UploadTheme();
        /// <summary>
        /// The seven stacked mode tiles in index order; the position in this list is the mode
        /// number used by StackedMode.
        /// </summary>
        List<BorderImage> _stackedImages = new List<BorderImage>();
        /// <summary>
        /// Theme tiles built by LoadThemes and walked by Themes_Click to keep a single tile
        /// selected; it is cleared together with panelThemes.Children.
        /// </summary>
        List<BorderImage> _themes = new List<BorderImage>();
        /// <summary>
        /// Option panels for each stacked mode, indexed by child position in stackMode; a slot is
        /// null when that child is not a StackPanel with a numeric Tag.
        /// </summary>
        List<StackPanel> _panelMode = new List<StackPanel>();
        /// <summary>
        /// -1 means no mode shown yet, so any real mode counts as a change on first set.
        /// </summary>
        int _stackedMode = -1;
        /// <summary>
        /// Order matters here: the icon fields must be set before anything reads BackState or
        /// DrawState, and the timer is created only after InitializeComponent, so ValueChanged
        /// events raised while the XAML is built find opacityTime null and return without sending.
        /// </summary>
        public WindowDisplay()
        {
            InitializeComponent();

            // Applies the named style to both opacity bars; the string is passed to SetStyle as
            // is.
            backOpacityProgress.SetStyle("CustomProgressBarVisibilityStyle");
            drawOpacityProgress.SetStyle("CustomProgressBarVisibilityStyle");
            // onIcon holds resource "brightnessico_0" and offIcon holds resource
            // "brightnessico_1": the resource numbers do not follow the states.
            // BackState and DrawState compare the image Source against the fields, not the
            // resource keys, so swapping these lines flips what state 0 and 1 mean.
            onIcon = (BitmapImage)this.FindResource("brightnessico_0");
            offIcon = (BitmapImage)this.FindResource("brightnessico_1");
            // The add order fixes the mode number, stackImage0 as mode 0 through stackImage6 as
            // mode 6, while BorderImage_MouseLeftButtonDown reads the number from each tile's Tag,
            // so the two must agree.
            _stackedImages.Add(stackImage0);
            _stackedImages.Add(stackImage1);
            _stackedImages.Add(stackImage2);
            _stackedImages.Add(stackImage3);
            _stackedImages.Add(stackImage4);
            _stackedImages.Add(stackImage5);
            _stackedImages.Add(stackImage6);


            // Created here rather than in LoadUI, so the timer exists before the first config
            // arrives through SelectLcdConfig_Changed.
            InitOpacityTime();
            /////创建一个上传的窗体页面
            uploadTheme.Width = 1;
            // Showing the window once at 1x1 and then hiding it brings it into existence before
            // first use; the real 750x515 size is applied afterwards, and btnOpenUpload_Click
            // later opens this same hidden window with ShowDialog.
            uploadTheme.Height = 1;
            uploadTheme.Show();
            uploadTheme.Visibility = Visibility.Hidden;
            uploadTheme.Width = 750;
            uploadTheme.Height = 515;

            ///注册保存事件
            uploadTheme.SaveFileClick += (ret) =>
            {
                // Only a successful save reloads the theme tiles, reading
                // GlobalObject.NowSelectLcdconfig at that moment, so a new theme of fitting size
                // appears in the list.
                if (ret)
                    LoadThemes(GlobalObject.NowSelectLcdconfig);
            };

            ///时间数据选择器
            MenuDataRecordType.Click += MenuDataRecordType_Click;
            MenuDataRecordType.CloseClick += MenuDataRecordType_Close;

            // Walks the direct visual children of stackMode by position, so slot i in children is
            // the i-th child whatever its Tag says; the parsed index only filters out children
            // without a numeric Tag.
            int count = VisualTreeHelper.GetChildrenCount(stackMode);
            StackPanel[] children = new StackPanel[count];
            for (int i = 0; i < count; i++)
            {
                StackPanel element = VisualTreeHelper.GetChild(stackMode, i) as StackPanel;
                if (element != null && element.Tag != null && int.TryParse(element.Tag.ToString(), out int index))
                {
                    // Children that fail the filter leave null in their slot, which keeps later
                    // panels at their own child positions.
                    children[i] = element;
                }
            }
            _panelMode.AddRange(children);

            // Panels start Hidden; the StackedMode setter later switches them between Visible and
            // Collapsed.
            foreach (StackPanel panel in _panelMode)
            {
                panel.Visibility = Visibility.Hidden;
            }
            // From here on, every change of the selected config reloads both the theme list and
            // the option controls through LoadLcdConfig.
            GlobalObject.SelectLcdConfig_Changed += LoadLcdConfig;
        }

        /// <summary>
        /// Wires text bindings once the control is loaded. Loaded may be raised more than once, and
        /// SetBinding replaces an earlier binding on the same property, so repeating the setup does
        /// not stack bindings.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Summary buttons mirror the text of the matching selector buttons one way: when
            // mode0_select0.txt changes, Mode0_S0.txt follows.
            Binding binding = new Binding("Text") { Source = mode0_select0.txt, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            Mode0_S0.txt.SetBinding(TextBlock.TextProperty, binding);
            binding = new Binding("Text") { Source = mode0_select1.txt, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            Mode0_S1.txt.SetBinding(TextBlock.TextProperty, binding);
            binding = new Binding("Text") { Source = mode0_select2.txt, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            Mode0_S2.txt.SetBinding(TextBlock.TextProperty, binding);

            // These bindings have no Source, so their paths resolve against the DataContext the
            // text blocks inherit; a path that does not resolve leaves the text empty without an
            // exception.
            BindingOperations.SetBinding(mode0_mode0.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_BarChart"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode0_mode1.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_LineChart"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode0_mode2.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_ProgressChart"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode0_font0.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_FontMax"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode0_font1.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_Fontmedium"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode0_font2.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_FontMin"), Mode = BindingMode.OneWay });

            BindingOperations.SetBinding(mode1_font0.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_FontMax"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode1_font1.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_Fontmedium"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode1_font2.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_FontMin"), Mode = BindingMode.OneWay });

            BindingOperations.SetBinding(mode2_font0.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_FontMax"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode2_font1.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_Fontmedium"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode2_font2.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_FontMin"), Mode = BindingMode.OneWay });

            BindingOperations.SetBinding(mode4_font0.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_FontMax"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode4_font1.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_Fontmedium"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode4_font2.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_FontMin"), Mode = BindingMode.OneWay });

            BindingOperations.SetBinding(mode5_font0.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_FontMax"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode5_font1.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_Fontmedium"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode5_font2.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_FontMin"), Mode = BindingMode.OneWay });

            BindingOperations.SetBinding(mode6_font0.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_FontMax"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode6_font1.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_Fontmedium"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode6_font2.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_FontMin"), Mode = BindingMode.OneWay });




            // The mode 1 and mode 2 summaries follow mode1_select1 and mode2_select1, the single
            // selector buttons of those modes.
            binding = new Binding("Text") { Source = mode1_select1.txt, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            Mode1_S0.txt.SetBinding(TextBlock.TextProperty, binding);
            binding = new Binding("Text") { Source = mode2_select1.txt, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            Mode2_S0.txt.SetBinding(TextBlock.TextProperty, binding);
            // Mode 3 has no data selectors, so its buttons and its summary take their text only
            // from DataContext paths.
            BindingOperations.SetBinding(mode3_select0.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_CircularDial"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode3_select1.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_SquareDial"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(Mode3_S0.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_SelectColor"), Mode = BindingMode.OneWay });

            binding = new Binding("Text") { Source = mode4_select0.txt, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            Mode4_S0.txt.SetBinding(TextBlock.TextProperty, binding);
            binding = new Binding("Text") { Source = mode4_select1.txt, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            Mode4_S1.txt.SetBinding(TextBlock.TextProperty, binding);
            binding = new Binding("Text") { Source = mode2_select1.txt, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            Mode2_S0.txt.SetBinding(TextBlock.TextProperty, binding);

            BindingOperations.SetBinding(Mode5_S0.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_SelectColor"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode5_select0.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_Horizontal"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(mode5_select1.txt, TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Display_Vertical"), Mode = BindingMode.OneWay });

            binding = new Binding("Text") { Source = mode6_select0.txt, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            Mode6_S0.txt.SetBinding(TextBlock.TextProperty, binding);
            binding = new Binding("Text") { Source = mode6_select1.txt, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            Mode6_S1.txt.SetBinding(TextBlock.TextProperty, binding);
            binding = new Binding("Text") { Source = mode6_select2.txt, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            Mode6_S2.txt.SetBinding(TextBlock.TextProperty, binding);
            binding = new Binding("Text") { Source = mode6_select3.txt, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            Mode6_S3.txt.SetBinding(TextBlock.TextProperty, binding);
        }

        /// <summary>
        /// Pushes one config into the controls. Each stacked entry is fetched with
        /// GetDrawStacked(n) and cast with as, so an entry that is missing or of another type
        /// leaves that mode's controls as they were. Most choices are applied by calling the
        /// handler a user click would use, with a null event argument; those handlers send only
        /// when the stored value differs from the button's Tag, so when the Tags match the values
        /// read here, loading the current config sends nothing.
        /// </summary>
        private void LoadUI(LcdConfig lcd)
        {
            try
            {
                if (lcd == null)
                    return;
                // Mode 0 reads item infos 0 to 2, each with a data type and two colours; the fixed
                // indexes need the entry to hold at least three items.
                DrawStacked0 drawStacked0 = lcd.GetDrawStacked(0) as DrawStacked0;
                if (drawStacked0 != null)
                {
                    // Stored item modes are cast straight to DataRecordType with no range check.
                    mode0_select0.dataRecordType = (DataRecordType)drawStacked0.drawStackedItemInfos[0].mode;
                    mode0_select1.dataRecordType = (DataRecordType)drawStacked0.drawStackedItemInfos[1].mode;
                    mode0_select2.dataRecordType = (DataRecordType)drawStacked0.drawStackedItemInfos[2].mode;
                    // Each mode 0 summary button shows both colours of its item, Color0 and
                    // Color1.
                    Mode0_S0.Color0 = drawStacked0.drawStackedItemInfos[0].GetColor0();
                    Mode0_S0.Color1 = drawStacked0.drawStackedItemInfos[0].GetColor1();
                    Mode0_S1.Color0 = drawStacked0.drawStackedItemInfos[1].GetColor0();
                    Mode0_S1.Color1 = drawStacked0.drawStackedItemInfos[1].GetColor1();
                    Mode0_S2.Color0 = drawStacked0.drawStackedItemInfos[2].GetColor0();
                    Mode0_S2.Color1 = drawStacked0.drawStackedItemInfos[2].GetColor1();

                    // Font sizes 0, 1 and 2 pick the three font buttons; any other value leaves
                    // the current font selection unchanged.
                    if (drawStacked0.FontSize == 0)
                    {
                        Mode0_SelectFont(mode0_font0, null);
                    }
                    else if (drawStacked0.FontSize == 1)
                    {
                        Mode0_SelectFont(mode0_font1, null);
                    }
                    else if (drawStacked0.FontSize == 2)
                    {
                        Mode0_SelectFont(mode0_font2, null);
                    }
                    // Unlike font size, show mode has a catch-all: 0 and 1 pick the first two
                    // buttons, and any other value, such as 5, picks mode0_mode2.
                    if (drawStacked0.ShowMode == 0)
                    {
                        Mode0_SelectMode(mode0_mode0, null);
                    }
                    else if (drawStacked0.ShowMode == 1)
                    {
                        Mode0_SelectMode(mode0_mode1, null);
                    }
                    else
                    {
                        Mode0_SelectMode(mode0_mode2, null);
                    }


                }
                // Mode 1 reads item 0, but its selector is the control named mode1_select1;
                // MenuDataRecordType_Click maps that same control back to item 0.
                DrawStacked1 drawStacked1 = lcd.GetDrawStacked(1) as DrawStacked1;
                if (drawStacked1 != null)
                {
                    mode1_select1.dataRecordType = (DataRecordType)drawStacked1.drawStackedItemInfos[0].mode;
                    Mode1_S0.Color0 = drawStacked1.drawStackedItemInfos[0].GetColor0();
                    Mode1_S0.Color1 = drawStacked1.drawStackedItemInfos[0].GetColor1();

                    if (drawStacked1.FontSize == 0)
                    {
                        Mode1_SelectFont(mode1_font0, null);
                    }
                    else if (drawStacked1.FontSize == 1)
                    {
                        Mode1_SelectFont(mode1_font1, null);
                    }
                    else if (drawStacked1.FontSize == 2)
                    {
                        Mode1_SelectFont(mode1_font2, null);
                    }
                }
                DrawStacked2 drawStacked2 = lcd.GetDrawStacked(2) as DrawStacked2;
                if (drawStacked2 != null)
                {
                    mode2_select1.dataRecordType = (DataRecordType)drawStacked2.drawStackedItemInfos[0].mode;
                    Mode2_S0.Color0 = drawStacked2.drawStackedItemInfos[0].GetColor0();
                    Mode2_S0.Color1 = drawStacked2.drawStackedItemInfos[0].GetColor1();

                    if (drawStacked2.FontSize == 0)
                    {
                        Mode2_SelectFont(mode2_font0, null);
                    }
                    else if (drawStacked2.FontSize == 1)
                    {
                        Mode2_SelectFont(mode2_font1, null);
                    }
                    else if (drawStacked2.FontSize == 2)
                    {
                        Mode2_SelectFont(mode2_font2, null);
                    }
                }
                // Mode 3 has colours and a show mode only; show mode 0 picks mode3_select0 and any
                // other value picks mode3_select1.
                DrawStacked3 drawStacked3 = lcd.GetDrawStacked(3) as DrawStacked3;
                if (drawStacked3 != null)
                {

                    // With no data type selector in mode 3, only the colours of item 0 are shown.
                    Mode3_S0.Color0 = drawStacked3.drawStackedItemInfos[0].GetColor0();
                    Mode3_S0.Color1 = drawStacked3.drawStackedItemInfos[0].GetColor1();

                    if (drawStacked3.ShowMode == 0)
                    {
                        Mode3_SelectMode(mode3_select0, null);
                    }
                    else
                    {
                        Mode3_SelectMode(mode3_select1, null);
                    }
                }
                DrawStacked4 drawStacked4 = lcd.GetDrawStacked(4) as DrawStacked4;
                if (drawStacked4 != null)
                {
                    mode4_select0.dataRecordType = (DataRecordType)drawStacked4.drawStackedItemInfos[0].mode;
                    mode4_select1.dataRecordType = (DataRecordType)drawStacked4.drawStackedItemInfos[1].mode;
                    Mode4_S0.Color0 = drawStacked4.drawStackedItemInfos[0].GetColor0();
                    Mode4_S0.Color1 = drawStacked4.drawStackedItemInfos[0].GetColor1();
                    Mode4_S1.Color0 = drawStacked4.drawStackedItemInfos[1].GetColor0();
                    Mode4_S1.Color1 = drawStacked4.drawStackedItemInfos[1].GetColor1();

                    if (drawStacked4.FontSize == 0)
                    {
                        Mode4_SelectFont(mode4_font0, null);
                    }
                    else if (drawStacked4.FontSize == 1)
                    {
                        Mode4_SelectFont(mode4_font1, null);
                    }
                    else if (drawStacked4.FontSize == 2)
                    {
                        Mode4_SelectFont(mode4_font2, null);
                    }
                }
                DrawStacked5 drawStacked5 = lcd.GetDrawStacked(5) as DrawStacked5;
                if (drawStacked5 != null)
                {
                    // Mode 5 show mode: 0 picks mode5_select0 and any other value picks
                    // mode5_select1.
                    if (drawStacked5.ShowMode == 0)
                    {
                        Mode5_SelectMode(mode5_select0, null);
                    }
                    else
                    {
                        Mode5_SelectMode(mode5_select1, null);
                    }
                    // In mode 5, item 0's mode is a time format flag rather than a data type: only
                    // zero shows as unchecked, and any non-zero value shows as checked.
                    if (drawStacked5.drawStackedItemInfos[0].mode == 0)
                    {
                        mode5_TimeFormat.IsChecked = false;
                    }
                    else
                    {
                        mode5_TimeFormat.IsChecked = true;
                    }

                    // Colours of mode 5 come from item 0 only.
                    Mode5_S0.Color0 = drawStacked5.drawStackedItemInfos[0].GetColor0();
                    Mode5_S0.Color1 = drawStacked5.drawStackedItemInfos[0].GetColor1();

                    if (drawStacked5.FontSize == 0)
                    {
                        Mode5_SelectFont(mode5_font0, null);
                    }
                    else if (drawStacked5.FontSize == 1)
                    {
                        Mode5_SelectFont(mode5_font1, null);
                    }
                    else if (drawStacked5.FontSize == 2)
                    {
                        Mode5_SelectFont(mode5_font2, null);
                    }
                    // Item 1's mode holds the position, 0 to 8, one per mode5_Pos button; values
                    // outside that range leave the position selection unchanged.
                    if (drawStacked5.drawStackedItemInfos[1].mode == 0)
                    {
                        Mode5_SelectPos(mode5_Pos0, null);
                    }
                    else if (drawStacked5.drawStackedItemInfos[1].mode == 1)
                    {
                        Mode5_SelectPos(mode5_Pos1, null);
                    }
                    else if (drawStacked5.drawStackedItemInfos[1].mode == 2)
                    {
                        Mode5_SelectPos(mode5_Pos2, null);
                    }
                    else if (drawStacked5.drawStackedItemInfos[1].mode == 3)
                    {
                        Mode5_SelectPos(mode5_Pos3, null);
                    }
                    else if (drawStacked5.drawStackedItemInfos[1].mode == 4)
                    {
                        Mode5_SelectPos(mode5_Pos4, null);
                    }
                    else if (drawStacked5.drawStackedItemInfos[1].mode == 5)
                    {
                        Mode5_SelectPos(mode5_Pos5, null);
                    }
                    else if (drawStacked5.drawStackedItemInfos[1].mode == 6)
                    {
                        Mode5_SelectPos(mode5_Pos6, null);
                    }
                    else if (drawStacked5.drawStackedItemInfos[1].mode == 7)
                    {
                        Mode5_SelectPos(mode5_Pos7, null);
                    }
                    else if (drawStacked5.drawStackedItemInfos[1].mode == 8)
                    {
                        Mode5_SelectPos(mode5_Pos8, null);
                    }
                }
                // Mode 6 uses four item infos, each with a data type and a single colour; its
                // font, layout and draw mode sit on the DrawStacked6 object itself.
                DrawStacked6 drawStacked6 = lcd.GetDrawStacked(6) as DrawStacked6;
                if (drawStacked6 != null)
                {
                    mode6_select0.dataRecordType = (DataRecordType)drawStacked6.drawStackedItemInfos[0].mode;
                    mode6_select1.dataRecordType = (DataRecordType)drawStacked6.drawStackedItemInfos[1].mode;
                    mode6_select2.dataRecordType = (DataRecordType)drawStacked6.drawStackedItemInfos[2].mode;
                    mode6_select3.dataRecordType = (DataRecordType)drawStacked6.drawStackedItemInfos[3].mode;
                    Mode6_S0.Color0 = drawStacked6.drawStackedItemInfos[0].GetColor0();
                    // Only Color0 is loaded for mode 6, matching Mode6_SelectColor, which stores
                    // only Color0.
                    Mode6_S1.Color0 = drawStacked6.drawStackedItemInfos[1].GetColor0();
                    Mode6_S2.Color0 = drawStacked6.drawStackedItemInfos[2].GetColor0();
                    Mode6_S3.Color0 = drawStacked6.drawStackedItemInfos[3].GetColor0();

                    if (drawStacked6.FontSize == 0)
                    {
                        Mode6_SelectFont(mode6_font0, null);
                    }
                    else if (drawStacked6.FontSize == 1)
                    {
                        Mode6_SelectFont(mode6_font1, null);
                    }
                    else if (drawStacked6.FontSize == 2)
                    {
                        Mode6_SelectFont(mode6_font2, null);
                    }

                    // Layout 0 picks mode6_layout0; any other layout value picks mode6_layout1.
                    if (drawStacked6.LayoutMode == 0)
                    {
                        Mode6_SelectLayout(mode6_layout0, null);
                    }
                    else
                    {
                        Mode6_SelectLayout(mode6_layout1, null);
                    }

                    // DrawMode 0 clears mode6_TimeFormat; any other value checks it.
                    if (drawStacked6.DrawMode == 0)
                    {
                        mode6_TimeFormat.IsChecked = false;
                    }
                    else
                    {
                        mode6_TimeFormat.IsChecked = true;
                    }

                    // Runs after the four data types are loaded, so the time options border
                    // reflects whether any of them is ClockTime.
                    UpdateModeTimePanel(drawStacked6);
                }

                // Slider values are set before BackState and DrawState because those setters
                // preview the current slider value when a layer is on.
                backOpacityProgress.Value = lcd.BackOpacity;
                drawOpacityProgress.Value = lcd.DrawOpacity;
                BackState = lcd.BackState;
                DrawState = lcd.DrawState;
                // Set last, because its setter may call UpdateLcdConfig and SetLcdMode, and by
                // then all other controls already show this config.
                StackedMode = lcd.StackedMode;

            }
            catch (Exception ex)
            {
            }
        }

        ////当选择的设备配置切换
        public void LoadLcdConfig(LcdConfig lcd)
        {
            // Themes first, then the option controls. Both accept null: LoadThemes clears the tile
            // list in that case, while LoadUI leaves the controls untouched.
            LoadThemes(lcd);
            LoadUI(lcd);
        }

        ///////////加载背景图，设备配置界面图
        public void LoadThemes(LcdConfig lcd)
        {
            try
            {
                // No config means no size to match against, so the list is emptied and nothing is
                // scanned.
                if (lcd == null)
                {
                    panelThemes.Children.Clear();
                    _themes.Clear();
                    return;
                }

                // DefThemesPath supplies the folders to scan; tiles from all folders go into one
                // row, in folder order and then in the order GetFiles returns.
                string[] themePaths = lcd.DefThemesPath();
                int index = 0;
                // Old tiles are removed before scanning, so a scan that stops part way leaves a
                // partial new list rather than a mix of old and new tiles.
                panelThemes.Children.Clear();
                _themes.Clear();

                foreach (string themePath in themePaths)
                {
                    // Directory.GetFiles throws when a folder does not exist; the outer catch then
                    // ends the whole scan and keeps the tiles added before it.
                    string[] files = Directory.GetFiles(themePath, "*.th");
                    foreach (string file in files)
                    {
                        // The cover photo is turned into a BitmapImage inside the using block,
                        // before imageFile is disposed; files that fail to load or hold no images
                        // are skipped.
                        using (ImageFile imageFile = ImageFile.LoadFile(file))
                        {
                            if (imageFile != null && imageFile.Count > 0)
                            {
                                // A theme fits in either orientation: for a config of 320 by 240,
                                // a file of 320x240 or of 240x320 is listed, while one of 480x320
                                // is not.
                                if ((imageFile.Width == lcd.GetWidth() && imageFile.Height == lcd.GetHeight())
                                        || (imageFile.Height == lcd.GetWidth() && imageFile.Width == lcd.GetHeight()))
                                {
                                    BorderImage bi = new BorderImage();
                                    // index counts listed tiles, not files scanned, so only the
                                    // first tile that fits gets the 9-unit right margin.
                                    if (index == 0)
                                        bi.Margin = new Thickness(0, 0, 9, 0);
                                    else
                                        bi.Margin = new Thickness(0, 0, 0, 0);
                                    // Fixed 145 by 145 tiles; ScrollViewer_MouseWheel caps its
                                    // step at the same 145.
                                    bi.Width = 145;
                                    bi.Height = 145;
                                    // Left and right presses both reach Themes_Click through
                                    // MouseDown, which tells them apart by the button state.
                                    bi.MouseDown += Themes_Click;
                                    // Default themes get no delete button, and Themes_Click also
                                    // refuses them the context menu.
                                    bi.ButtonShow = GlobalObject.IsDefTheme(file) == false;
                                    bi.deleteClick += ThemesDelete_Click;
                                    // Tag holds the full theme file path: Themes_Click plays and
                                    // stores it, and ThemesDelete_Click deletes it.
                                    bi.Tag = file;
                                    bi.imageSource = GlobalObject.ToBitmapImage(imageFile.GetCoverPhotoStream());

                                    // Selection is an exact string match with lcd.ImagePath, so a
                                    // path written differently, for example in other letter case,
                                    // leaves no tile selected.
                                    if (lcd.ImagePath == file)
                                    {
                                        bi.SelectState = true;
                                    }
                                    else
                                    {
                                        bi.SelectState = false;
                                    }

                                    // The tile goes into the visible panel and into _themes, which
                                    // Themes_Click walks to keep the single selection.
                                    panelThemes.Children.Add(bi);
                                    _themes.Add(bi);
                                    index++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Deletes a theme's file and its tile. Called by the tile's delete button and by the
        /// context menu, which passes the tile as sender and null for the event.
        /// </summary>
        private void ThemesDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BorderImage tile = sender as BorderImage;
                if (tile != null)
                {
                    string path = tile.Tag.ToString();
                    try
                    {
                        // If File.Delete throws, a message is shown and the tile is kept in the
                        // panel.
                        File.Delete(path);
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show(LanguageNotify.Singleton.Topic_Error6);
                        return;
                    }

                    panelThemes.Children.Remove(tile);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Context menu for user themes, built on the first right-click and reused; its
        /// PlacementTarget tells the single menu item which tile to delete.
        /// </summary>
        ContextMenu themeMenu;
        private void InitThemeMenu()
        {
            if (themeMenu == null)
            {
                themeMenu = new ContextMenu();
                MenuItem menuItem = new MenuItem();
                // The header text comes from the Display_DelButton path through a binding with no
                // explicit source.
                menuItem.SetBinding(MenuItem.HeaderProperty, new Binding("Display_DelButton"));
                menuItem.Click += (object s, RoutedEventArgs e) =>
                {
                    // Reads the tile the menu was last opened on; Themes_Click sets
                    // PlacementTarget just before opening, so the item acts on that tile.
                    BorderImage tile = themeMenu.PlacementTarget as BorderImage;
                    if (tile != null)
                    {
                        ThemesDelete_Click(tile, null);
                    }
                };
                themeMenu.Items.Add(menuItem);
            }
        }

        /// <summary>
        /// Handles a mouse press on a theme tile. A left press selects the tile, plays it on
        /// lcdScreenCtl and stores its path as ImagePath before sending the config; a right press
        /// opens the delete menu for user themes.
        /// </summary>
        private void Themes_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    BorderImage tile = sender as BorderImage;
                    if (tile != null)
                    {
                        // Pressing the already selected tile does nothing, so there is no replay
                        // and no repeated UpdateLcdConfig.
                        if (tile.SelectState == true)
                            return;
                        // Exactly one tile in _themes ends up selected: this one on, every other
                        // one off.
                        foreach (var other in _themes)
                        {
                            if (other != tile)
                            {
                                other.SelectState = false;
                            }
                            else
                            {
                                other.SelectState = true;
                            }
                        }
                        // Window.GetWindow finds the window hosting this control; if it is not a
                        // MainWindow the preview is skipped, but the config is still updated.
                        MainWindow main = Window.GetWindow(this) as MainWindow;
                        if (main != null)
                        {
                            // Playing needs only the path in Tag, and the preview starts before
                            // the config is changed and sent.
                            main.leftPanel.lcdScreenCtl.PlayImage(tile.Tag.ToString());
                        }

                        GlobalObject.NowSelectLcdconfig.ImagePath = tile.Tag.ToString();
                        COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                    }
                }
                //右键按下
                else if (e.RightButton == MouseButtonState.Pressed)
                {
                    BorderImage tile = sender as BorderImage;
                    if (tile != null)
                    {
                        // Default themes get no menu, matching their hidden delete button, so they
                        // cannot be removed from here.
                        if (GlobalObject.IsDefTheme(tile.Tag.ToString()))
                        {
                            return;
                        }
                        InitThemeMenu();
                        themeMenu.PlacementTarget = tile;
                        themeMenu.IsOpen = true;


                    
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Click on a stacked mode tile: the tile's Tag is parsed as the mode number and given to
        /// StackedMode; a Tag that is not a number throws and is swallowed.
        /// </summary>
        private void BorderImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                BorderImage bi = sender as BorderImage;
                if (bi != null)
                {
                    StackedMode = int.Parse(bi.Tag.ToString());
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Animates a ScrollViewer's horizontal offset to targetOffset over half a second with a
        /// quadratic ease-out, through the attached property
        /// ScrollViewerBehavior.HorizontalOffsetProperty.
        /// </summary>
        private void SmoothScroll(ScrollViewer scroll, double targetOffset)
        {
            try
            {
                // Passing null removes any running animation on that property first, so From below
                // is read from the offset where the view is now.
                scroll.BeginAnimation(ValvoLio.MyClass.ScrollViewerBehavior.HorizontalOffsetProperty, null);


                // No animation when already there; this also ends a request at either end of the
                // row, where ScrollViewer_MouseWheel clamps the target to the current offset.
                if (targetOffset == scroll.HorizontalOffset)
                    return;

                double animationDuration = 0.5; // 动画持续时间，单位为秒
                // Runs from the current offset to the target in 0.5 s; the ease-out starts fast
                // and slows near the end.
                var animation = new DoubleAnimation
                {
                    From = scroll.HorizontalOffset,
                    To = targetOffset,
                    Duration = TimeSpan.FromSeconds(animationDuration),
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut } // 可以根据需要调整缓动函数
                };

                // 启动动画，使 ScrollViewer 从当前位置滚动到目标位置
                scroll.BeginAnimation(ValvoLio.MyClass.ScrollViewerBehavior.HorizontalOffsetProperty, animation);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Turns one wheel notch or arrow click into a step along the row. The step is 20% of the
        /// scrollable width, clamped to 100 to 145, and 145 is one tile width. Example: extent 1200
        /// and viewport 600 give maxOffset 600 and a step of 120; from offset 550 a negative delta
        /// gives 670, which is clamped to 600.
        /// </summary>
        private void ScrollViewer_MouseWheel(ScrollViewer scroll, int delta)
        {
            try
            {
                double currentOffset = scroll.HorizontalOffset;
                // maxOffset is the scrollable width, extent minus viewport, and is the upper bound
                // for the target below.
                double maxOffset = scroll.ExtentWidth - scroll.ViewportWidth;
                double offset = maxOffset * 0.2;
                if (offset > 145)
                {
                    offset = 145;
                }
                else if (offset < 100)
                {
                    offset = 100;
                }
                // A negative delta moves right and a positive one moves left; the arrow buttons
                // rely on this by passing 1 and -1.
                double value = delta < 0 ? currentOffset + offset : currentOffset - offset;
                currentOffset += value;
                // Clamping keeps the target inside 0 to maxOffset. With maxOffset 0 and offset 0,
                // a step either way clamps back to 0 and SmoothScroll returns without animating.
                if (value < 0)
                {
                    value = 0;
                }
                else if (value > maxOffset)
                {
                    value = maxOffset;
                }
                SmoothScroll(scroll, value);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Wheel handler for the theme and stack rows; any wheel direction becomes horizontal
        /// movement.
        /// </summary>
        private void ScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scroll = sender as ScrollViewer;
            if (scroll == null)
                return;
            ScrollViewer_MouseWheel(scroll, e.Delta);
            // Marking the event handled stops it from bubbling further, so enclosing scrollers do
            // not also move.
            e.Handled = true;
        }

        /// <summary>
        /// Left arrow of the theme row: a positive delta moves toward offset 0.
        /// </summary>
        private void triangleButton0_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer_MouseWheel(themeScroll,1);
        }

        /// <summary>
        /// Right arrow of the theme row: a negative delta moves toward the end.
        /// </summary>
        private void triangleButton1_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer_MouseWheel(themeScroll, -1);
        }

        /// <summary>
        /// Left arrow of the stacked mode row.
        /// </summary>
        private void triangleButton2_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer_MouseWheel(stackScroll, 1);
        }

        /// <summary>
        /// Right arrow of the stacked mode row.
        /// </summary>
        private void triangleButton3_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer_MouseWheel(stackScroll, -1);
        }

        /// <summary>
        /// Picks a picture or video and, if UploadTheme.OpenFile accepts it, shows the upload
        /// window modally. The control is disabled while this runs and re-enabled in finally.
        /// </summary>
        private async void btnOpenUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabling the whole control blocks repeat clicks and other edits while the file
                // dialog and the upload window are open.
                this.IsEnabled = false;
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();

                openFileDialog.Title = "选择一个文件";
                openFileDialog.DefaultExt = ".*";
                // Three filter entries: pictures, videos, and a catch-all whose label is the
                // pattern itself.
                openFileDialog.Filter = "picture (*.jpg;*.bmp;*.png;*.gif)|*.jpg;*.bmp;*.png;*.gif|video (*.mp4;*.mov)|*.mp4;*.mov|*.*|*.*";
                //存储选择的文件名
                var result = openFileDialog.ShowDialog();
                // Cancel leaves the upload window untouched.
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    Window win = Window.GetWindow(this);
                    // Centres the upload window over the host window: a host at Left 100 with
                    // width 1200 and a window 750 wide gives Left 100 + (1200 - 750) / 2 = 325.
                    // CenterOwner is set as well.
                    uploadTheme.Left = win.Left + (win.ActualWidth - uploadTheme.ActualWidth) / 2;
                    uploadTheme.Top = win.Top + (win.ActualHeight - uploadTheme.ActualHeight) / 2;
                    // Setting Owner keeps the upload window above the host window while it is
                    // shown.
                    uploadTheme.Owner = Window.GetWindow(this);
                    uploadTheme.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    // Wait blocks the calling thread until OpenFile's task finishes, and its
                    // Result alone decides whether the dialog opens; an exception from the task
                    // surfaces here as an AggregateException, and its message is shown by the
                    // catch.
                    Task<bool> ret = uploadTheme.OpenFile(openFileDialog.FileName);
                    ret.Wait();
                    if (ret.Result)
                        uploadTheme.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after success, cancel or error, so the control is enabled again in every
                // one of those cases.
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Previews the back opacity at once and defers the config write to opacityTime. While the
        /// back layer is off, the preview stays at 0, yet the slider value is still sent later, so
        /// turning the layer on restores it.
        /// </summary>
        private void BackOpacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Nothing is previewed or sent before the timer exists or while no config is
                // selected.
                if (opacityTime == null || GlobalObject.NowSelectLcdconfig == null)
                    return;

                try
                {
                    if (MainWindow.Singleton!= null)
                    {
                        // Reads the icon state, not the config, so the preview matches what the
                        // user sees.
                        if (BackState == 0)
                        {
                            MainWindow.Singleton.leftPanel.SetDisplayBackOpacity(0);
                        }
                        else
                        {
                            MainWindow.Singleton.leftPanel.SetDisplayBackOpacity(backOpacityProgress.Value);
                        }
                    }
                }
                catch { }

                // Starting only when idle keeps the first pending tick, so a drag sends at most
                // one update per 100 ms.
                if (!opacityTime.IsEnabled)
                    opacityTime.Start();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Draw-layer twin of BackOpacity_ValueChanged: it previews now, with 0 while the layer is
        /// off, and sends later through opacityTime.
        /// </summary>
        private void DrawOpacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (opacityTime == null || GlobalObject.NowSelectLcdconfig == null)
                    return;
                try
                {
                    if (MainWindow.Singleton != null)
                        MainWindow.Singleton.leftPanel.SetDisplayDrawOpacity(DrawState == 0 ? 0 : drawOpacityProgress.Value);
                }
                catch { }
                if (!opacityTime.IsEnabled)
                    opacityTime.Start();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Toggles the on/off icon that was clicked and lets opacityTime send the new state; the
        /// property setter has already updated the preview.
        /// </summary>
        private void Brightness_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (opacityTime == null || GlobalObject.NowSelectLcdconfig == null)
                    return;
                // The sender decides the layer: imageBrightness0 is the back layer and
                // imageBrightness1 the draw layer; any other sender returns before the timer is
                // started.
                if (sender == imageBrightness0)
                {
                    if(BackState == 0)
                    {
                        BackState = 1;
                    }
                    else
                        BackState = 0;
                }
                else if (sender == imageBrightness1)
                {
                    if (DrawState == 0)
                    {
                        DrawState = 1;
                    }
                    else
                        DrawState = 0;
                }
                else
                    return;

                if (!opacityTime.IsEnabled)
                    opacityTime.Start();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Stores one of the two colours of a mode 0 item. The control's Tag is the item number, 0
        /// to 2, and index picks Color0 for 0 or Color1 for 1; other index values change nothing.
        /// </summary>
        private void Mode0_SelectColor(CustomColorSelectControl ctl, System.Drawing.Color color, int index)
        {
            try
            {
                // A Tag that is missing or not a number makes this call do nothing.
                if(ctl.Tag != null && int.TryParse(ctl.Tag.ToString(), out int item))
                {
                    if (GlobalObject.NowSelectLcdconfig != null)
                    {
                        DrawStacked0 drawStacked0 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(0) as DrawStacked0;
                        if (drawStacked0 != null)
                        {
                            if (index == 0)
                            {
                                // Only a changed colour is stored and sent. System.Drawing.Color
                                // equality also compares whether a colour is named, so a named
                                // colour and an ARGB colour with the same value count as different
                                // and are sent.
                                if (drawStacked0.drawStackedItemInfos[item].GetColor0() != color)
                                {
                                    Console.WriteLine(color.ToArgb());
                                    drawStacked0.drawStackedItemInfos[item].SetColor0(color);
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                                }
                            }
                            else if (index == 1)
                            {
                                if (drawStacked0.drawStackedItemInfos[item].GetColor1() != color)
                                {
                                    Console.WriteLine(color.ToArgb());
                                    drawStacked0.drawStackedItemInfos[item].SetColor1(color);
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                                }
                            }
                        }
                    }
                }
               
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Mode 0 show-mode buttons. Like the other Select handlers here, it marks the sender
        /// selected and its CustomConectButton siblings unselected, reads the chosen number from
        /// the sender's Tag and stores it only if it differs. The event argument is never read,
        /// which is why LoadUI can pass null.
        /// </summary>
        private void Mode0_SelectMode(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CustomConectButton button = sender as CustomConectButton;
                if (button == null)
                {
                    return;
                }
                // -1 remains only if the sender is not found among its parent's children, and then
                // nothing is stored.
                int select = -1;
                // Siblings are found through the visual parent, so buttons form one choice group
                // only when they share a parent panel; a Tag that is not a number makes int.Parse
                // throw, with earlier siblings already updated.
                DependencyObject parent = VisualTreeHelper.GetParent(button);
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    CustomConectButton element = VisualTreeHelper.GetChild(parent, i) as CustomConectButton;
                    if (element != null)
                    {
                        if (element == sender)
                        {
                            element.IsSelect = true;
                            select = int.Parse(element.Tag.ToString());
                        }
                        else
                        {
                            element.IsSelect = false;
                        }
                    }
                }
                if (select != -1 && GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked0 drawStacked0 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(0) as DrawStacked0;
                    if (drawStacked0 != null)
                    {
                        if (drawStacked0.ShowMode != select)
                        {
                            drawStacked0.ShowMode = select;
                            COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                        }
                    }
                }
                Console.WriteLine(select);
            }
            catch (Exception ex)
            {

            }
        }





        /// <summary>
        /// Mode 0 font size, written to DrawStacked0.FontSize; LoadUI maps sizes 0 to 2 onto
        /// mode0_font0 to mode0_font2.
        /// </summary>
        private void Mode0_SelectFont(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CustomConectButton button = sender as CustomConectButton;
                if (button == null)
                {
                    return;
                }
                int select = -1;
                DependencyObject parent = VisualTreeHelper.GetParent(button);
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    CustomConectButton element = VisualTreeHelper.GetChild(parent, i) as CustomConectButton;
                    if (element != null)
                    {
                        if (element == sender)
                        {
                            element.IsSelect = true;
                            select = int.Parse(element.Tag.ToString());
                        }
                        else
                        {
                            element.IsSelect = false;
                        }
                    }
                }
                if (select != -1 && GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked0 drawStacked0 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(0) as DrawStacked0;
                    if (drawStacked0 != null)
                    {
                        if (drawStacked0.FontSize != select)
                        {
                            drawStacked0.FontSize = select;
                            COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                        }
                    }
                }
                Console.WriteLine(select);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Mode 1 font size, same pattern, written to DrawStacked1.FontSize.
        /// </summary>
        private void Mode1_SelectFont(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CustomConectButton button = sender as CustomConectButton;
                if (button == null)
                {
                    return;
                }
                int select = -1;
                DependencyObject parent = VisualTreeHelper.GetParent(button);
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    CustomConectButton element = VisualTreeHelper.GetChild(parent, i) as CustomConectButton;
                    if (element != null)
                    {
                        if (element == sender)
                        {
                            element.IsSelect = true;
                            select = int.Parse(element.Tag.ToString());
                        }
                        else
                        {
                            element.IsSelect = false;
                        }
                    }
                }
                if (select != -1 && GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked1 drawStacked1 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(1) as DrawStacked1;
                    if (drawStacked1 != null)
                    {
                        if (drawStacked1.FontSize != select)
                        {
                            drawStacked1.FontSize = select;
                            COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                        }
                    }
                }
                Console.WriteLine(select);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Mode 1 has a single item, so item is fixed at 0 and the control's Tag is not read; index
        /// 0 sets Color0 and 1 sets Color1.
        /// </summary>
        private void Mode1_SelectColor(CustomColorSelectControl ctl, System.Drawing.Color color, int index)
        {
            try
            {
                int item = 0;
                if (GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked1 drawStacked1 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(1) as DrawStacked1;
                    if (drawStacked1 != null)
                    {
                        if (index == 0)
                        {
                            if (drawStacked1.drawStackedItemInfos[item].GetColor0() != color)
                            {
                                Console.WriteLine(color.ToArgb());
                                drawStacked1.drawStackedItemInfos[item].SetColor0(color);
                                COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                            }
                        }
                        else if (index == 1)
                        {
                            if (drawStacked1.drawStackedItemInfos[item].GetColor1() != color)
                            {
                                Console.WriteLine(color.ToArgb());
                                drawStacked1.drawStackedItemInfos[item].SetColor1(color);
                                COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Mode 2 colours, also fixed to item 0, with the same change check before sending.
        /// </summary>
        private void Mode2_SelectColor(CustomColorSelectControl ctl, System.Drawing.Color color, int index)
        {
            try
            {
                if (GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked2 drawStacked2 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(2) as DrawStacked2;
                    if (drawStacked2 != null)
                    {
                        if (index == 0)
                        {
                            if (drawStacked2.drawStackedItemInfos[0].GetColor0() != color)
                            {
                                Console.WriteLine(color.ToArgb());
                                drawStacked2.drawStackedItemInfos[0].SetColor0(color);
                                COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                            }
                        }
                        else if (index == 1)
                        {
                            if (drawStacked2.drawStackedItemInfos[0].GetColor1() != color)
                            {
                                Console.WriteLine(color.ToArgb());
                                drawStacked2.drawStackedItemInfos[0].SetColor1(color);
                                COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Mode 2 font size, written to DrawStacked2.FontSize.
        /// </summary>
        private void Mode2_SelectFont(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CustomConectButton button = sender as CustomConectButton;
                if (button == null)
                {
                    return;
                }
                int select = -1;
                DependencyObject parent = VisualTreeHelper.GetParent(button);
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    CustomConectButton element = VisualTreeHelper.GetChild(parent, i) as CustomConectButton;
                    if (element != null)
                    {
                        if (element == sender)
                        {
                            element.IsSelect = true;
                            select = int.Parse(element.Tag.ToString());
                        }
                        else
                        {
                            element.IsSelect = false;
                        }
                    }
                }
                if (select != -1 && GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked2 drawStacked2 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(2) as DrawStacked2;
                    if (drawStacked2 != null)
                    {
                        if (drawStacked2.FontSize != select)
                        {
                            drawStacked2.FontSize = select;
                            COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                        }
                    }
                }
                Console.WriteLine(select);
            }
            catch (Exception ex)
            {

            }
        }

        //模式3选择表盘类型
        private void Mode3_SelectMode(object sender, MouseButtonEventArgs e)
        {
            // Mode 3 dial type: the Tag number goes to DrawStacked3.ShowMode, which LoadUI reads
            // back as 0 for mode3_select0 and anything else for mode3_select1.
            try
            {
                CustomConectButton button = sender as CustomConectButton;
                if (button == null)
                {
                    return;
                }
                int select = -1;
                DependencyObject parent = VisualTreeHelper.GetParent(button);
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    CustomConectButton element = VisualTreeHelper.GetChild(parent, i) as CustomConectButton;
                    if (element != null)
                    {
                        if (element == sender)
                        {
                            element.IsSelect = true;
                            select = int.Parse(element.Tag.ToString());
                        }
                        else
                        {
                            element.IsSelect = false;
                        }
                    }
                }
                if (select != -1 && GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked3 drawStacked3 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(3) as DrawStacked3;
                    if (drawStacked3 != null)
                    {
                        if (drawStacked3.ShowMode != select)
                        {
                            drawStacked3.ShowMode = select;
                            COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        
        /// <summary>
        /// Mode 3 colours for item 0, the only item this mode's controls use.
        /// </summary>
        private void Mode3_SelectColor(CustomColorSelectControl ctl, System.Drawing.Color color, int index)
        {
            try
            {
                if (GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked3 drawStacked3 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(3) as DrawStacked3;
                    if (drawStacked3 != null)
                    {
                        if (index == 0)
                        {
                            if (drawStacked3.drawStackedItemInfos[0].GetColor0() != color)
                            {
                                Console.WriteLine(color.ToArgb());
                                drawStacked3.drawStackedItemInfos[0].SetColor0(color);
                                COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                            }
                        }
                        else if (index == 1)
                        {
                            if (drawStacked3.drawStackedItemInfos[0].GetColor1() != color)
                            {
                                Console.WriteLine(color.ToArgb());
                                drawStacked3.drawStackedItemInfos[0].SetColor1(color);
                                COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Mode 4 font size, written to DrawStacked4.FontSize.
        /// </summary>
        private void Mode4_SelectFont(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CustomConectButton button = sender as CustomConectButton;
                if (button == null)
                {
                    return;
                }
                int select = -1;
                DependencyObject parent = VisualTreeHelper.GetParent(button);
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    CustomConectButton element = VisualTreeHelper.GetChild(parent, i) as CustomConectButton;
                    if (element != null)
                    {
                        if (element == sender)
                        {
                            element.IsSelect = true;
                            select = int.Parse(element.Tag.ToString());
                        }
                        else
                        {
                            element.IsSelect = false;
                        }
                    }
                }
                if (select != -1 && GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked4 drawStacked4 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(4) as DrawStacked4;
                    if (drawStacked4 != null)
                    {
                        if (drawStacked4.FontSize != select)
                        {
                            drawStacked4.FontSize = select;
                            COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                        }
                    }
                }
                Console.WriteLine(select);
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Mode 4 has two items, so the control's Tag picks item 0 or 1, as in Mode0_SelectColor.
        /// </summary>
        private void Mode4_SelectColor(CustomColorSelectControl ctl, System.Drawing.Color color, int index)
        {
            try
            {
                if (ctl.Tag != null && int.TryParse(ctl.Tag.ToString(),out int item))
                {
                    if (GlobalObject.NowSelectLcdconfig != null)
                    {
                        DrawStacked4 drawStacked4 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(4) as DrawStacked4;
                        if (drawStacked4 != null)
                        {
                            if (index == 0)
                            {
                                if (drawStacked4.drawStackedItemInfos[item].GetColor0() != color)
                                {
                                    Console.WriteLine(color.ToArgb());
                                    drawStacked4.drawStackedItemInfos[item].SetColor0(color);
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                                }
                            }
                            else if (index == 1)
                            {
                                if (drawStacked4.drawStackedItemInfos[item].GetColor1() != color)
                                {
                                    Console.WriteLine(color.ToArgb());
                                    drawStacked4.drawStackedItemInfos[item].SetColor1(color);
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                                }
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Mode 5 colours, item 0 only; item 1's mode is used for the position instead.
        /// </summary>
        private void Mode5_SelectColor(CustomColorSelectControl ctl, System.Drawing.Color color, int index)
        {
            try
            {
                if (GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked5 drawStacked5 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(5) as DrawStacked5;
                    if (drawStacked5 != null)
                    {
                        if (index == 0)
                        {
                            if (drawStacked5.drawStackedItemInfos[0].GetColor0() != color)
                            {
                                Console.WriteLine(color.ToArgb());
                                drawStacked5.drawStackedItemInfos[0].SetColor0(color);
                                COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                            }
                        }
                        else if (index == 1)
                        {
                            if (drawStacked5.drawStackedItemInfos[0].GetColor1() != color)
                            {
                                Console.WriteLine(color.ToArgb());
                                drawStacked5.drawStackedItemInfos[0].SetColor1(color);
                                COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Mode 5 font size, written to DrawStacked5.FontSize.
        /// </summary>
        private void Mode5_SelectFont(object sender, MouseButtonEventArgs e)
        {
            try
            {
                
                CustomConectButton button = sender as CustomConectButton;
                if (button == null)
                {
                    return;
                }
                int select = -1;
                DependencyObject parent = VisualTreeHelper.GetParent(button);
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    CustomConectButton element = VisualTreeHelper.GetChild(parent, i) as CustomConectButton;
                    if (element != null)
                    {
                        if (element == sender)
                        {
                            element.IsSelect = true;
                            select = int.Parse(element.Tag.ToString());
                        }
                        else
                        {
                            element.IsSelect = false;
                        }
                    }
                }
                if (select != -1 && GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked5 drawStacked5 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(5) as DrawStacked5;
                    if (drawStacked5 != null)
                    {
                        if (drawStacked5.FontSize != select)
                        {
                            drawStacked5.FontSize = select;
                            COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                        }
                    }
                }
                Console.WriteLine(select);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Mode 5 position: the selected control's Tag, 0 to 8 as LoadUI maps the nine mode5_Pos
        /// controls, is written into item 1's mode.
        /// </summary>
        private void Mode5_SelectPos(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same group logic as the other Select handlers, over CustomPositionSelectControl
                // siblings instead of CustomConectButton.
                CustomPositionSelectControl button = sender as CustomPositionSelectControl;
                if (button == null)
                {
                    return;
                }
                int select = -1;
                DependencyObject parent = VisualTreeHelper.GetParent(button);
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    CustomPositionSelectControl element = VisualTreeHelper.GetChild(parent, i) as CustomPositionSelectControl;
                    if (element != null)
                    {
                        if (element == sender)
                        {
                            element.IsSelect = true;
                            select = int.Parse(element.Tag.ToString());
                        }
                        else
                        {
                            element.IsSelect = false;
                        }
                    }
                }
                if (select != -1 && GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked5 drawStacked5 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(5) as DrawStacked5;
                    if (drawStacked5 != null)
                    {
                        if (drawStacked5.drawStackedItemInfos[1].mode != select)
                        {
                            drawStacked5.drawStackedItemInfos[1].mode = select;
                            COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Mode 5 show mode, written to DrawStacked5.ShowMode.
        /// </summary>
        private void Mode5_SelectMode(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CustomConectButton button = sender as CustomConectButton;
                if (button == null)
                {
                    return;
                }
                int select = -1;
                DependencyObject parent = VisualTreeHelper.GetParent(button);
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    CustomConectButton element = VisualTreeHelper.GetChild(parent, i) as CustomConectButton;
                    if (element != null)
                    {
                        if (element == sender)
                        {
                            element.IsSelect = true;
                            select = int.Parse(element.Tag.ToString());
                        }
                        else
                        {
                            element.IsSelect = false;
                        }
                    }
                }
                if (select != -1 && GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked5 drawStacked5 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(5) as DrawStacked5;
                    if (drawStacked5 != null)
                    {
                        if (drawStacked5.ShowMode != select)
                        {
                            drawStacked5.ShowMode = select;
                            COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Stores the mode 5 time format as item 0's mode: checked gives 1 and anything else gives
        /// 0, so select is never -1 by the time it is checked.
        /// </summary>
        private void mode5_TimeFormat_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                int select = -1;

                // IsChecked is a nullable bool; only true counts as checked, and an indeterminate
                // state stores 0.
                if (mode5_TimeFormat.IsChecked == true)
                {
                    select = 1;
                }
                else
                {
                    select = 0;
                }
                if (select != -1 && GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked5 drawStacked5 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(5) as DrawStacked5;
                    if (drawStacked5 != null)
                    {
                        if (drawStacked5.drawStackedItemInfos[0].mode != select)
                        {
                            drawStacked5.drawStackedItemInfos[0].mode = select;
                            COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }



        /// <summary>
        /// Mode 6 colours: the Tag picks item 0 to 3 and only Color0 is stored, so a call with
        /// index 1 changes nothing.
        /// </summary>
        private void Mode6_SelectColor(CustomColorSelectControl ctl, System.Drawing.Color color, int index)
        {
            try
            {
                if (ctl.Tag != null && int.TryParse(ctl.Tag.ToString(), out int item))
                {
                    if (GlobalObject.NowSelectLcdconfig != null)
                    {
                        DrawStacked6 drawStacked6 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(6) as DrawStacked6;
                        if (drawStacked6 != null)
                        {
                            if (index == 0)
                            {
                                if (drawStacked6.drawStackedItemInfos[item].GetColor0() != color)
                                {
                                    Console.WriteLine(color.ToArgb());
                                    drawStacked6.drawStackedItemInfos[item].SetColor0(color);
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Mode 6 font size, written to DrawStacked6.FontSize.
        /// </summary>
        private void Mode6_SelectFont(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CustomConectButton button = sender as CustomConectButton;
                if (button == null)
                {
                    return;
                }
                int select = -1;
                DependencyObject parent = VisualTreeHelper.GetParent(button);
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    CustomConectButton element = VisualTreeHelper.GetChild(parent, i) as CustomConectButton;
                    if (element != null)
                    {
                        if (element == sender)
                        {
                            element.IsSelect = true;
                            select = int.Parse(element.Tag.ToString());
                        }
                        else
                        {
                            element.IsSelect = false;
                        }
                    }
                }
                if (select != -1 && GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked6 drawStacked6 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(6) as DrawStacked6;
                    if (drawStacked6 != null)
                    {
                        if (drawStacked6.FontSize != select)
                        {
                            drawStacked6.FontSize = select;
                            COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                        }
                    }
                }
                Console.WriteLine(select);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Mode 6 layout, written to DrawStacked6.LayoutMode.
        /// </summary>
        private void Mode6_SelectLayout(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CustomConectButton button = sender as CustomConectButton;
                if (button == null)
                {
                    return;
                }
                int select = -1;
                DependencyObject parent = VisualTreeHelper.GetParent(button);
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    CustomConectButton element = VisualTreeHelper.GetChild(parent, i) as CustomConectButton;
                    if (element != null)
                    {
                        if (element == sender)
                        {
                            element.IsSelect = true;
                            select = int.Parse(element.Tag.ToString());
                        }
                        else
                        {
                            element.IsSelect = false;
                        }
                    }
                }
                if (select != -1 && GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked6 drawStacked6 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(6) as DrawStacked6;
                    if (drawStacked6 != null)
                    {
                        if (drawStacked6.LayoutMode != select)
                        {
                            drawStacked6.LayoutMode = select;
                            COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Mode 6 time format, stored as DrawMode 1 when checked and 0 otherwise.
        /// </summary>
        private void mode6_TimeFormat_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                int select = -1;

                if (mode6_TimeFormat.IsChecked == true)
                {
                    select = 1;
                }
                else
                {
                    select = 0;
                }
                if (select != -1 && GlobalObject.NowSelectLcdconfig != null)
                {
                    DrawStacked6 drawStacked6 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(6) as DrawStacked6;
                    if (drawStacked6 != null)
                    {
                        if (drawStacked6.DrawMode != select)
                        {
                            drawStacked6.DrawMode = select;
                            COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the shared data-type popup under the clicked selector. Closing it first, if open,
        /// lets it reopen at the new PlacementTarget when another selector is clicked while it is
        /// showing.
        /// </summary>
        private void Mode_SelectShowItem(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CustomConectButton button = sender as CustomConectButton;
                if (SelectItemPopup.IsOpen)
                {
                    SelectItemPopup.IsOpen = false;
                }
                SelectItemPopup.PlacementTarget = button;

                // Only the four mode 6 selectors offer the time button in the menu.
                if (sender == mode6_select0 || sender == mode6_select1 ||
                    sender == mode6_select2 || sender == mode6_select3)
                {
                    MenuDataRecordType.SetTimeButtonVisible(true);
                }
                else
                {
                    MenuDataRecordType.SetTimeButtonVisible(false);
                }

                // The menu keeps the button that opened it; MenuDataRecordType_Click maps that
                // button back to a mode and an item.
                MenuDataRecordType.button = button;
                SelectItemPopup.IsOpen = true;

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Shows mode6_border_time while any mode 6 item is set to ClockTime and collapses it
        /// otherwise; an empty item list collapses it.
        /// </summary>
        private void UpdateModeTimePanel(DrawStacked6 drawStacked)
        {
            try
            {
                Visibility timeVis = Visibility.Collapsed;
                foreach (DrawStackedItemInfo itemInfo in drawStacked.drawStackedItemInfos)
                {
                    // The item mode is compared as an int with the ClockTime member, the same int
                    // encoding MenuDataRecordType_Click stores.
                    if (itemInfo.mode == (int)DataRecordType.ClockTime)
                    {
                        timeVis = Visibility.Visible;
                        break;
                    }
                }
                mode6_border_time.Visibility = timeVis;
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Applies a data type picked in the popup to the item owned by the button that opened it.
        /// Mapping: mode0_select0 to 2 are items 0 to 2 of mode 0; mode1_select1 and mode2_select1
        /// are item 0 of modes 1 and 2; mode4_select0 and 1 are items 0 and 1 of mode 4;
        /// mode6_select0 to 3 are items 0 to 3 of mode 6. The button's own dataRecordType changes
        /// only together with the stored value.
        /// </summary>
        private void MenuDataRecordType_Click(MenuSelectControl ctl, DataRecordType dataRecordType)
        {
            try
            {
                if (ctl.button != null)
                {
                    if (GlobalObject.NowSelectLcdconfig != null)
                    {

                        // Buttons are matched by reference against the named selector controls,
                        // and each branch fixes its mode and item index.
                        if (ctl.button == mode0_select0)
                        {
                            DrawStacked0 drawStacked0 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(0) as DrawStacked0;
                            if (drawStacked0 != null)
                            {
                                if (drawStacked0.drawStackedItemInfos[0].mode != (int)dataRecordType)
                                {
                                    ctl.button.dataRecordType = dataRecordType;
                                    drawStacked0.drawStackedItemInfos[0].mode = (int)dataRecordType;
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                                }
                            }
                        }
                        else if (ctl.button == mode0_select1)
                        {
                            DrawStacked0 drawStacked0 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(0) as DrawStacked0;
                            if (drawStacked0 != null)
                            {
                                if (drawStacked0.drawStackedItemInfos[1].mode != (int)dataRecordType)
                                {
                                    ctl.button.dataRecordType = dataRecordType;
                                    drawStacked0.drawStackedItemInfos[1].mode = (int)dataRecordType;
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                                }
                            }
                        }  
                        else if (ctl.button == mode0_select2)
                        {
                            DrawStacked0 drawStacked0 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(0) as DrawStacked0;
                            if (drawStacked0 != null)
                            {
                                if (drawStacked0.drawStackedItemInfos[2].mode != (int)dataRecordType)
                                {
                                    ctl.button.dataRecordType = dataRecordType;
                                    drawStacked0.drawStackedItemInfos[2].mode = (int)dataRecordType;
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                                }
                            }
                        }
                        else if (ctl.button == mode1_select1)
                        {
                            DrawStacked1 drawStacked1 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(1) as DrawStacked1;
                            if (drawStacked1 != null)
                            {
                                if (drawStacked1.drawStackedItemInfos[0].mode != (int)dataRecordType)
                                {
                                    ctl.button.dataRecordType = dataRecordType;
                                    drawStacked1.drawStackedItemInfos[0].mode = (int)dataRecordType;
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                                }
                            }
                        }

                        else if (ctl.button == mode2_select1)
                        {
                            DrawStacked2 drawStacked2 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(2) as DrawStacked2;
                            if (drawStacked2 != null)
                            {
                                if (drawStacked2.drawStackedItemInfos[0].mode != (int)dataRecordType)
                                {
                                    ctl.button.dataRecordType = dataRecordType;
                                    drawStacked2.drawStackedItemInfos[0].mode = (int)dataRecordType;
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                                }
                            }
                        }


                        else if (ctl.button == mode4_select0)
                        {
                            DrawStacked4 drawStacked4 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(4) as DrawStacked4;
                            if (drawStacked4 != null)
                            {
                                if (drawStacked4.drawStackedItemInfos[0].mode != (int)dataRecordType)
                                {
                                    ctl.button.dataRecordType = dataRecordType;
                                    drawStacked4.drawStackedItemInfos[0].mode = (int)dataRecordType;
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                                }
                            }
                        }
                        else if (ctl.button == mode4_select1)
                        {
                            DrawStacked4 drawStacked4 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(4) as DrawStacked4;
                            if (drawStacked4 != null)
                            {
                                if (drawStacked4.drawStackedItemInfos[1].mode != (int)dataRecordType)
                                {
                                    ctl.button.dataRecordType = dataRecordType;
                                    drawStacked4.drawStackedItemInfos[1].mode = (int)dataRecordType;
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                                }
                            }
                        }
                        else if (ctl.button == mode6_select0)
                        {
                            DrawStacked6 drawStacked6 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(6) as DrawStacked6;
                            if (drawStacked6 != null)
                            {
                                if (drawStacked6.drawStackedItemInfos[0].mode != (int)dataRecordType)
                                {
                                    ctl.button.dataRecordType = dataRecordType;
                                    drawStacked6.drawStackedItemInfos[0].mode = (int)dataRecordType;
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });

                                }
                                // For mode 6 the time panel is refreshed even when the type did
                                // not change.
                                UpdateModeTimePanel(drawStacked6);
                            }
                        }
                        else if (ctl.button == mode6_select1)
                        {
                            DrawStacked6 drawStacked6 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(6) as DrawStacked6;
                            if (drawStacked6 != null)
                            {
                                if (drawStacked6.drawStackedItemInfos[1].mode != (int)dataRecordType)
                                {
                                    ctl.button.dataRecordType = dataRecordType;
                                    drawStacked6.drawStackedItemInfos[1].mode = (int)dataRecordType;
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });
                                }
                                UpdateModeTimePanel(drawStacked6);

                            }
                        }
                        else if (ctl.button == mode6_select2)
                        {
                            DrawStacked6 drawStacked6 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(6) as DrawStacked6;
                            if (drawStacked6 != null)
                            {
                                if (drawStacked6.drawStackedItemInfos[2].mode != (int)dataRecordType)
                                {
                                    ctl.button.dataRecordType = dataRecordType;

                                    drawStacked6.drawStackedItemInfos[2].mode = (int)dataRecordType;
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });

                                }
                                UpdateModeTimePanel(drawStacked6);

                            }
                        }
                        else if (ctl.button == mode6_select3)
                        {
                            DrawStacked6 drawStacked6 = GlobalObject.NowSelectLcdconfig.GetDrawStacked(6) as DrawStacked6;
                            if (drawStacked6 != null)
                            {
                                if (drawStacked6.drawStackedItemInfos[3].mode != (int)dataRecordType)
                                {
                                    ctl.button.dataRecordType = dataRecordType;

                                    drawStacked6.drawStackedItemInfos[3].mode = (int)dataRecordType;
                                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig });

                                }
                                UpdateModeTimePanel(drawStacked6);

                            }
                        }
                        else
                        {
                            // An unknown button closes the popup and leaves its selection look
                            // unchanged.
                            SelectItemPopup.IsOpen = false;
                            return;
                        }

                        // The selected look follows the pick: None clears it and any other type
                        // sets it, whether or not the stored value changed.
                        if (dataRecordType == DataRecordType.None)
                        {
                            ctl.button.IsSelect = false;
                        }
                        else
                        {
                            ctl.button.IsSelect = true;
                        }

                    }
                }
                // Also reached when no button or no config is set, so the popup closes after a
                // pick in those cases too.
                SelectItemPopup.IsOpen = false;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Cancel from the data-type menu: the popup closes and nothing is stored.
        /// </summary>
        private void MenuDataRecordType_Close(MenuSelectControl ctl)
        {
            try
            {
                SelectItemPopup.IsOpen = false;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// A mouse press that reaches a Popup closes it and is marked handled, so it goes no
        /// further.
        /// </summary>
        private void MyPopup_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Popup pop = sender as Popup;
                if (pop != null)
                {
                    pop.IsOpen = false;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Exact zero check for the left edge.
        /// </summary>
        private static bool ScrollViewIsAtLeft(ScrollViewer scrollViewer)
        {
            return scrollViewer.HorizontalOffset == 0;
        }

        /// <summary>
        /// The right edge uses a 0.1 tolerance because offsets can be fractional and stop just
        /// short of ScrollableWidth; an offset of 399.95 with ScrollableWidth 400 counts as at the
        /// right.
        /// </summary>
        private static bool ScrollViewIsAtRight(ScrollViewer scrollViewer)
        {
            return Math.Abs(scrollViewer.HorizontalOffset - scrollViewer.ScrollableWidth) < 0.1;
        }

        /// <summary>
        /// Keeps the arrow buttons in step with each row: the left arrow is disabled at offset 0
        /// and the right arrow at the end. Other senders change nothing.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                ScrollViewer scroll = sender as ScrollViewer;
                // The theme row drives triangleButton0 and 1, and the stacked mode row drives
                // triangleButton2 and 3.
                if(scroll == themeScroll)
                {
                    triangleButton0.IsEnabled = !ScrollViewIsAtLeft(scroll);
                    triangleButton1.IsEnabled = !ScrollViewIsAtRight(scroll);
                }
                else if(scroll == stackScroll)
                {
                    triangleButton2.IsEnabled = !ScrollViewIsAtLeft(scroll);
                    triangleButton3.IsEnabled = !ScrollViewIsAtRight(scroll);
                }

            }
            catch { }
        }
    }

}
