namespace DeviceHelp
{
    /// <summary>
    /// 设备类型（与 LcdConfig.GetDeviceType 比较）
    /// </summary>
    public static class EnumDevicetype
    {
        //视频屏：绘制图像交给屏幕自己叠加（lastDrawIco）
        public const int VideoScreen = 0;
    }
}
