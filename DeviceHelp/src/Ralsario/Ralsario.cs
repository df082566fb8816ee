using System;

namespace Ralsario
{
    /// <summary>
    /// Values are positional: GetDevices is 0 through SetFanMainboardSync at 9. SetRGBMainboardSync
    /// jumps to 16, and the rest follow as 17, 18 and so on. Inserting or reordering members
    /// changes the codes.
    /// </summary>
    public enum CommandNo
    {
        GetDevices,   //获取所有连接的设备
        FanSpeed,      //控风器风速
        StaticData,    //静态数据
        RunData,        //动态数据
        LcdScreenConfig,    //LCD配置
        SetCooling,             //设置冷却方式
        SetLedMode,     //设置灯光模式
        SetRotate,              //控制对应通道屏幕应如何旋转
        SetTemperatureType,     //设置温度显示助手
        SetFanMainboardSync,       //设置风扇和主板同步
        SetRGBMainboardSync = 16,       //设置RGB和主板同步
        DrawLcdImage,           //操作屏幕图片
        CheckService,           //检查大师服务端是否在线
        UpdateFanConfig,        //通知风扇配置文件已修改
        UpdateLcdConfig,        //通知屏幕配置文件已修改
        SetSendLcdNo,           //对应序列号的byte[] 绑定对应屏幕id申请发送命令
        /// <summary>
        /// 修改配置文件
        /// </summary>
        UpdateSystemConfig,
        /// <summary>
        /// 更改语言
        /// </summary>
        UpdateLanguage,
        /// <summary>
        /// 获得版本号
        /// </summary>
        GetVersion,
    }
    public enum CommandDirection
    {
        ASK = 0,
        ANS = 1,
        /// <summary>
        /// None is 255, outside the 0 and 1 taken by ASK and ANS.
        /// </summary>
        None=0xff
    }

    public interface ICombination
    {

        CommandDirection cmdType { get; set; }

        byte[] Data { get; set; }
        /// <summary>
        /// 命令类型
        /// </summary>
        CommandNo Cmd { get; set; }
        /// <summary>
        /// 包序
        /// </summary>
        UInt16 CmdNumber { get; set; }
        /// <summary>
        /// 设备序列号
        /// </summary>
        UInt32 MacNo { get; set; }

        /// <summary>
        /// 获得发送或者接受数组和校验和
        /// </summary>
        /// <returns></returns>
        byte[] GetBytes();
        /// <summary>
        /// 对方IP信息
        /// </summary>
        System.Net.IPEndPoint remoteEP { get; set; }
    }
}
