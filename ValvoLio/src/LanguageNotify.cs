/*
 * Holds the UI strings as string properties on one shared instance, with Chinese defaults;
 * WindowUpload, for one, uses it as its DataContext. Translations come from language.txt beside
 * the executable, a JSON object whose top-level keys are language names and whose values map
 * property names to texts; it is parsed once and cached. LoadConfig copies matching entries onto
 * the properties by reflection and mirrors the data-record names into
 * DrawStackedHelp.DataRecordTypeNames, but raises no change notification, so callers follow it
 * with UpdateAll to refresh bindings.
 */
using System;
using System.ComponentModel;
using StackedGraphics;
using Newtonsoft.Json.Linq;
using System.IO;

namespace ValvoLio
{
    public class LanguageNotify : INotifyPropertyChanged
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance on first access to Singleton and
        /// is thread-safe, so all callers share one object.
        /// </summary>
        private static readonly Lazy<LanguageNotify> instance = new Lazy<LanguageNotify>(() => new LanguageNotify());
        /// <summary>
        /// Returns the same object on every call; LoadConfig and UpdateAll must act on this
        /// instance for views bound to it to see new texts.
        /// </summary>
        public static LanguageNotify Singleton
        {
            get
            {
                return instance.Value;
            }
        }
        /// <summary>
        /// Only UpdateAll raises this event; the auto-property setters never do.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public void UpdateAll()
        {
            // An empty property name tells WPF bindings that every property of the object changed,
            // so one call refreshes all bound texts after LoadConfig.
            OnPropertyChanged(string.Empty);
        }
        /// <summary>
        /// Shared across instances and filled on the first read of Language; nothing resets it, so
        /// edits to language.txt are seen only by a new process.
        /// </summary>
        static JObject _language = null;
        public static JObject Language
        {
            get
            {
                if(_language == null)
                {
                    try
                    {
                        // The path is the base directory concatenated with the file name, with no
                        // separator added, so it relies on BaseDirectory ending in a separator.
                        _language = JObject.Parse(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "language.txt"));
                    }
                    catch(Exception)
                    {
                        // Any read or parse failure, such as a missing file or invalid JSON,
                        // yields an empty object that is cached too, so every later LoadConfig
                        // returns at the ContainsKey check and the Chinese defaults stay.
                        _language = new JObject();
                    }
                }
                return _language;
            }
        }
        /// <summary>
        /// Applies one language block by name. An unknown name returns before touching anything,
        /// including DataRecordTypeNames. Keys missing from the block leave a property at its
        /// current value, which after an earlier call is the earlier language's text rather than
        /// the Chinese default.
        /// </summary>
        public void LoadConfig(string languageName)
        {
            if (Language == null) return;
            // ContainsKey compares names exactly, so the caller's name must match the top-level
            // key's spelling and case.
            if (!Language.ContainsKey(languageName)) return;
            // The entry must itself be a JSON object; any other token type makes this cast throw
            // out of LoadConfig, since it lies outside the per-property try.
            var cfg = (JObject)Language[languageName];

            // Reflection matches on the property name itself, so a property's name is its key in
            // language.txt: renaming a property silently stops it from being translated.
            var pros = GetType().GetProperties();
            string name;
            string value;
            foreach (var item in pros)
            {
                try
                {
                    // Get-only properties such as Singleton and Language are skipped here.
                    if(item.CanWrite && item.CanRead)
                    {
                        name = item.Name;
                        if(cfg.ContainsKey(name))
                        {
                            // For a JSON string token ToString gives the bare text, e.g.
                            // {"English":{"Topic_Error5":"Tip"}} with LoadConfig("English") sets
                            // Topic_Error5 to Tip; a nested object or array would be stored as its
                            // JSON text instead.
                            value = cfg[name].ToString();
                            // SetValue on a non-string property would throw; the empty catch
                            // swallows that and any other per-property failure so the remaining
                            // properties still load.
                            item.SetValue(this, value);
                        }
                    }
                }
                catch(Exception)
                {

                }
            }
            // These are copies, written only here. Setting a property directly does not update
            // this array.
            DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.None] = DataRecordType_None;
            // Each DataRecordType value cast to int selects the slot, so the array must be longer
            // than the largest value used here; a new record type needs both a property below and
            // a line here.
            DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.TemperatureCPU] = DataRecordType_TemperatureCPU;
            DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.TemperatureGPU] = DataRecordType_TemperatureGPU;
            DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.UsageRateCPU] = DataRecordType_UsageRateCPU;
            DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.UsageRateGPU] = DataRecordType_UsageRateGPU;
            DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.PowerCPU] = DataRecordType_PowerCPU;
            DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.FanSpeed] = DataRecordType_FanSpeed;
            DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.ColockCPU] = DataRecordType_ColockCPU;
            DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.ColockGPU] = DataRecordType_ColockGPU;
            DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.UsageRateRAM] = DataRecordType_UsageRateRAM;
            DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.NetworkUp] = DataRecordType_NetworkUp;
            DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.NetworkDown] = DataRecordType_NetworkDown;
            DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.ClockTime] = DataRecordType_ClockTime;
        }
        #region 提示信息
        /// <summary>
        /// 屏幕未连接或选择以连接的屏幕
        /// </summary>
        public string Topic_Error0 { get; set; } = "屏幕未连接或选择以连接的屏幕";
        /// <summary>
        /// 文件打开失败
        /// </summary>
        public string Topic_Error1 { get; set; } = "文件打开失败";
        /// <summary>
        /// 保存失败
        /// </summary>
        public string Topic_Error2 { get; set; } = "保存失败";
        /// <summary>
        /// 请先录制视频
        /// </summary>
        public string Topic_Error3 { get; set; } = "请先录制视频";
        /// <summary>
        /// 视频超长,是否保存已解析的部分?
        /// </summary>
        public string Topic_Error4 { get; set; } = "视频超长,是否保存已解析的部分?";
        /// <summary>
        /// 提示
        /// </summary>
        public string Topic_Error5 { get; set; } = "提示";
        /// <summary>
        /// 文件使用中不能删除
        /// </summary>
        public string Topic_Error6 { get; set; } = "文件使用中不能删除";
        #endregion
        #region 视频进度
        /// <summary>
        /// 文件名
        /// </summary>
        public string WindowUpload_FileName { get; set; } = "文件名";
        /// <summary>
        /// 当前进度
        /// </summary>
        public string WindowUpload_Progress { get; set; } = "当前进度";
        /// <summary>
        /// 关闭
        /// </summary>
        public string WindowUpload_Button { get; set; } = "关闭";
        #endregion
        #region Tab界面
        /// <summary>
        /// 系统
        /// </summary>
        public string Title_BtnSystemInfo { get; set; } = "系统";
        /// <summary>
        /// 屏幕
        /// </summary>
        public string Title_BtnDisply { get; set; } = "屏幕";
        /// <summary>
        /// 灯光模式
        /// </summary>
        public string Title_BtnLight { get; set; } = "灯光模式";
        /// <summary>
        /// 设置
        /// </summary>
        public string Title_BtnSetting { get; set; } = "设置";
        #endregion
        #region 多屏界面
        /// <summary>
        /// LCD360水冷
        /// </summary>
        public string Left_LcdName { get; set; } = "LCD360水冷";
        /// <summary>
        /// 屏幕属性
        /// </summary>
        public string Left_LightProperties { get; set; } = "屏幕属性";
        /// <summary>
        /// 灯光亮度:
        /// </summary>
        public string Left_LightBrightness { get; set; } = "灯光亮度:";
        /// <summary>
        /// 灯光速度:
        /// </summary>
        public string Left_LightSpeed { get; set; } = "灯光速度:";
        #endregion
        #region 系统界面
        /// <summary>
        /// These and the other undocumented properties follow the same rule as the documented ones:
        /// the default text stays until LoadConfig finds a key with the exact, case-sensitive
        /// property name.
        /// </summary>
        public string System_Frequency { get; set; } = "频率";
        public string System_Temperature { get; set; } = "温度";
        public string System_Usage { get; set; } = "使用率";
        public string System_UsageCPU { get; set; } = "CPU使用率";
        public string System_UsageGPU { get; set; } = "GPU使用率";
        public string System_Used { get; set; } = "容量";
        public string System_Accept { get; set; } = "收";
        public string System_Sending { get; set; } = "发";
        #endregion
        #region 设置
        /// <summary>
        /// Each title and its Info text are separate keys, so a language block that translates only
        /// the title leaves the Chinese description in place.
        /// </summary>
        public string Setting_StartupMode { get; set; } = "启动模式";
        public string Setting_StartupModeInfo { get; set; } = "随windows开机自动后动";
        public string Setting_Minimize { get; set; } = "最小化到任务栏";
        public string Setting_MinimizeInfo { get; set; } = "启动软件时最小化到任务栏";
        public string Setting_TemperatureUnit  { get; set; } = "温度单位";
        public string Setting_TemperatureUnitInfo { get; set; } = "设置温度显示的计量单位";
        public string Setting_Initialization { get; set; } = "软件初始化";
        public string Setting_InitializationInfo { get; set; } = "重置到默认初始化设置";
        public string Setting_InitializationBtn { get; set; } = "初始化";
        public string Setting_Version { get; set; } = "版本更新";
        public string Setting_Software { get; set; } = "软件版本";
        public string Setting_Firmware { get; set; } = "固件版本";
        public string Setting_Check { get; set; } = "检查更新";

        #region 语言设置
        /// <summary>
        /// 多语言设置
        /// </summary>
        public string Setting_Language { get; set; } = "语言";
        /// <summary>
        /// Region markers have no effect on reflection; this nested region loads exactly like every
        /// other string.
        /// </summary>
        public string Setting_ChooseLanguage { get; set; } = "选择语言";
        #endregion
        #endregion
        #region 屏幕
        public string Display_ContentStyle { get; set; } = "内容样式";
        /// <summary>
        /// 媒体背景
        /// </summary>
        public string Display_MediaBackground { get; set; } = "媒体背景";
        public string Display_Visibility { get; set; } = "可见度";
        /// <summary>
        /// 媒体编辑
        /// </summary>
        public string Display_MediaEditor { get; set; } = "媒体编辑";

        public string Display_SetMultipleDisplay { get; set; } = "设置多个显示内容";
        /// <summary>
        /// 显示内容
        /// </summary>
        public string Display_ShowContents { get; set; } = "显示内容";
        public string Display_SetDisplayContent { get; set; } = "设置显示内容";
        /// <summary>
        /// 表盘样式
        /// </summary>
        public string Display_DialStyle { get; set; } = "表盘样式";
        public string Display_SetDialStyle { get; set; } = "设置表盘样式";
        /// <summary>
        /// 圆形表盘
        /// </summary>
        public string Display_CircularDial { get; set; } = "圆形表盘";
        /// <summary>
        /// 方形表盘
        /// </summary>
        public string Display_SquareDial { get; set; } = "方形表盘";
        /// <summary>
        /// 颜色设置
        /// </summary>
        public string Display_ColorSettings { get; set; } = "颜色设置";
        /// <summary>
        /// 根据内容自定义颜色
        /// </summary>
        public string Display_CustomizeColors { get; set; } = "根据内容自定义颜色";
        /// <summary>
        /// 图标样式
        /// </summary>
        public string Display_IconStyle { get; set; } = "图标样式";
        /// <summary>
        /// 设置图标的显示样式
        /// </summary>
        public string Display_SetIconStyle { get; set; } = "设置图标的显示样式";
        /// <summary>
        /// 颜色选择
        /// </summary>
        public string Display_SelectColor { get; set; } = "颜色选择";
        /// <summary>
        /// 柱状图
        /// </summary>
        public string Display_BarChart { get; set; } = "柱状图";
        /// <summary>
        /// 折线图
        /// </summary>
        public string Display_LineChart { get; set; } = "折线图";
        /// <summary>
        /// 进度条
        /// </summary>
        public string Display_ProgressChart { get; set; } = "进度条";
        /// <summary>
        /// 布局样式
        /// </summary>
        public string Display_LayoutStyle { get; set; } = "布局样式";
        /// <summary>
        /// 设置布局对齐方式
        /// </summary>
        public string Display_SetLayoutStyle { get; set; } = "设置布局对齐方式";
        /// <summary>
        /// 时钟样式
        /// </summary>
        public string Display_ClockStyle { get; set; } = "时钟样式";
        /// <summary>
        /// 设置时钟样式
        /// </summary>
        public string Display_SetClockStyle { get; set; } = "设置时钟样式";
        /// <summary>
        /// 字体样式
        /// </summary>
        public string Display_FontStyle { get; set; } = "字体样式";
        /// <summary>
        /// 设置显示字体的大小和样式
        /// </summary>
        public string Display_SetFontStyle { get; set; } = "设置显示字体的大小和样式";
        /// <summary>
        /// 大
        /// </summary>
        public string Display_FontMax { get; set; } = "大";
        /// <summary>
        /// 中
        /// </summary>
        public string Display_Fontmedium { get; set; } = "中";
        /// <summary>
        /// 小
        /// </summary>
        public string Display_FontMin { get; set; } = "小";
        /// <summary>
        /// 12小时
        /// </summary>
        public string Display_Hour12 { get; set; } = "12小时";
        /// <summary>
        /// 24小时
        /// </summary>
        public string Display_Hour24 { get; set; } = "24小时";
        /// <summary>
        /// 横版
        /// </summary>
        public string Display_Horizontal { get; set; } = "横版";
        /// <summary>
        /// 竖版
        /// </summary>
        public string Display_Vertical { get; set; } = "竖版";
        /// <summary>
        /// 删除
        /// </summary>
        public string Display_DelButton { get; set; } = "删除";
        #endregion
        #region DrawStackedHelp.DataRecordTypeNames
        /// <summary>
        /// 空
        /// </summary>
        public string DataRecordType_None { get; set; } = "空";

        /// <summary>
        /// CPU温度
        /// </summary>
        public string DataRecordType_TemperatureCPU { get; set; } = "CPU温度";

        /// <summary>
        /// GPU温度
        /// </summary>
        public string DataRecordType_TemperatureGPU { get; set; } = "GPU温度";

        /// <summary>
        /// CPU使用率
        /// </summary>
        public string DataRecordType_UsageRateCPU { get; set; } = "CPU使用率";

        /// <summary>
        /// GPU使用率
        /// </summary>
        public string DataRecordType_UsageRateGPU { get; set; } = "GPU使用率";

        /// <summary>
        /// wattCPU功耗
        /// </summary>
        public string DataRecordType_PowerCPU { get; set; } = "CPU功耗";

        /// <summary>
        /// CPU风扇转速
        /// </summary>
        public string DataRecordType_FanSpeed { get; set; } = "CPU风扇转速";

        /// <summary>
        /// CPU频率
        /// </summary>
        public string DataRecordType_ColockCPU { get; set; } = "CPU频率";

        /// <summary>
        /// GPU频率
        /// </summary>
        public string DataRecordType_ColockGPU { get; set; } = "GPU频率";

        /// <summary>
        /// RAM使用率
        /// </summary>
        public string DataRecordType_UsageRateRAM { get; set; } = "内存使用";

        /// <summary>
        /// 网络上传
        /// </summary>
        public string DataRecordType_NetworkUp { get; set; } = "网络上传";

        /// <summary>
        /// 网络下载
        /// </summary>
        public string DataRecordType_NetworkDown { get; set; } = "网络下载";

        /// <summary>
        /// 时钟
        /// </summary>
        public string DataRecordType_ClockTime { get; set; } = "时钟";

        #endregion
    }
}
