namespace StackedGraphics
{
    /// <summary>
    /// 数据类型. The values index DrawStackedHelp.DataRecordTypeNames and are kept in saved layouts,
    /// so their order must not change. 12 is the clock.
    /// </summary>
    public enum DataRecordType
    {
        None = 0,
        TemperatureCPU,
        TemperatureGPU,
        UsageRateCPU,
        UsageRateGPU,
        PowerCPU,
        FanSpeed,
        ColockCPU,
        ColockGPU,
        UsageRateRAM,
        NetworkUp,
        NetworkDown,
        ClockTime = 12
    }

    /// <summary>
    /// 叠加布局的模式, one per DrawStacked0..6.
    /// </summary>
    public enum DrawStackedType
    {
        Mode0,
        Mode1,
        Mode2,
        Mode3,
        Mode4,
        Mode5,
        Mode6
    }
}
