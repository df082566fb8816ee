/*
 * Answers UDP requests by reading or changing state held by DeviceService and the DllWrapper
 * buffers. Udp_Command_Recv is the single entry point: it drops incoming answers and picks a
 * branch by command number. For each known command it turns the same command object into an answer
 * by setting cmdType to ANS, in most branches replacing Data, and sends it back to the sender's
 * endpoint. Reads cover hardware run and static data, discovery buffers, fan speeds and firmware
 * versions. Writes cover fan, LCD and system configuration, temperature unit, language and which
 * LCD the client drives. The first sender, or the last one to send SetSendLcdNo, is kept as
 * clientIPEnd.
 */
using HardwareHelp;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Ralsario;

namespace DeviceHelp
{
    public class DataManage
    {
        public DeviceService service { get; }
        public IPEndPoint clientIPEnd { get; private set; }
        /// <summary>
        /// Stays -1 until a client sends SetSendLcdNo; after that it holds the byte that client
        /// sent.
        /// </summary>
        public int NowLcdNo { get; private set; } = -1;
        public DataManage(DeviceService service)
        {
            this.service = service;
        }
        public void Udp_Command_Recv(ICombination command)
        {
            try
            {
                // Incoming answers are ignored, so a reply echoed back is never answered again;
                // this return also skips the clientIPEnd capture at the end.
                if (command.cmdType == CommandDirection.ANS)
                {
                    return;
                }
                if (command.Cmd == CommandNo.RunData)
                {
                    command.cmdType = CommandDirection.ANS;
                    // The lock on SystemData is held through JSON building and the send, so other
                    // code locking the same object cannot change the list while it is serialized.
                    lock (service.hardware.SystemData)
                    {
                        List<HardwareDataInfo.DataItem> runData = service.hardware.SystemData.GetSystemRunData();
                        if (runData != null)
                        {
                            JArray jr = new JArray();
                            foreach (HardwareDataInfo.DataItem item in runData)
                            {
                                jr.Add(item.ToJson());
                            }
                            // Items go out as one compact JSON array in UTF-8; a null list sends
                            // an answer with no data.
                            command.Data = Encoding.UTF8.GetBytes(jr.ToString(Newtonsoft.Json.Formatting.None));
                        }
                        else
                        {
                            command.Data = null;
                        }
                        service.udp.Send(command, command.remoteEP);
                    }
                }
                else if (command.Cmd == CommandNo.StaticData)
                {
                    command.cmdType = CommandDirection.ANS;
                    lock (service.hardware.SystemData)
                    {
                        List<HardwareDataInfo.DataItem> runData = service.hardware.SystemData.GetSystemData();
                        if (runData != null)
                        {
                            JArray jr = new JArray();
                            foreach (HardwareDataInfo.DataItem item in runData)
                            {
                                jr.Add(item.ToJson());
                            }
                            command.Data = Encoding.UTF8.GetBytes(jr.ToString(Newtonsoft.Json.Formatting.None));
                        }
                        else
                        {
                            command.Data = null;
                        }
                        service.udp.Send(command, command.remoteEP);
                    }
                }
                else if (command.Cmd == CommandNo.GetDevices)
                {
                    command.cmdType = CommandDirection.ANS;
                    // The refresh is unforced, so several GetDevices requests within one second
                    // share the same buffer contents.
                    DLLWrapperHelp.GetDeviceInfo();
                    // The payload is a 2-byte big-endian length of the device buffer, then the
                    // device buffer, then the temperature buffer. With both at 100 bytes that is
                    // 0x00 0x64 followed by 200 bytes, 202 in all, which lets the client find
                    // where the second buffer starts.
                    byte[] data = new byte[DLLWrapperHelp.pDeviceInfo.Length + DLLWrapperHelp.pDeviceDegree.Length + 2];
                    data[0] = (byte)(DLLWrapperHelp.pDeviceInfo.Length >> 8);
                    data[1] = (byte)DLLWrapperHelp.pDeviceInfo.Length;
                    Array.Copy(DLLWrapperHelp.pDeviceInfo, 0, data, 2, DLLWrapperHelp.pDeviceInfo.Length);
                    Array.Copy(DLLWrapperHelp.pDeviceDegree, 0, data, 2 + DLLWrapperHelp.pDeviceInfo.Length, DLLWrapperHelp.pDeviceDegree.Length);
                    command.Data = data;
                    service.udp.Send(command, command.remoteEP);
                }
                else if (command.Cmd == CommandNo.UpdateFanConfig)
                {
                    command.cmdType = CommandDirection.ANS;
                    // The first data byte picks which fan config reloads. An out-of-range or
                    // missing byte throws, the outer catch swallows it, and no answer is sent.
                    service.fanConfigs[command.Data[0]].ReadConfig();
                    service.udp.Send(command, command.remoteEP);
                }
                else if (command.Cmd == CommandNo.UpdateLcdConfig)
                {
                    command.cmdType = CommandDirection.ANS;

                    // Holding lcdLockObj keeps the compare, hardware update and SetValue of each
                    // config together against other code that takes the same lock.
                    lock (service.lcdLockObj)
                    {
                        int rotate, brightness;
                        bool flag;
                        float opacity;
                        LcdConfig config;
                        // Data is a JSON array of objects, each naming a config by section and
                        // carrying only the fields to change. Each object updates at most the
                        // first config with that section.
                        foreach (JObject json in JArray.Parse(Encoding.UTF8.GetString(command.Data)))
                        {
                            for (int i = 0; i < service.lcdConfigs.Length; i++)
                            {
                                config = service.lcdConfigs[i];
                                if (config != null && config.section == json["section"].ToString())
                                {
                                    // Each field starts from the current value and is replaced
                                    // only if present. A present but unparsable Rotate or
                                    // Brightness becomes 0, because TryParse sets its out value to
                                    // 0 on failure.
                                    rotate = config.Rotate;
                                    if (json.ContainsKey("Rotate"))
                                    {
                                        int.TryParse(json["Rotate"].ToString(), out rotate);
                                    }
                                    brightness = config.Brightness;
                                    if (json.ContainsKey("Brightness"))
                                    {
                                        int.TryParse(json["Brightness"].ToString(), out brightness);
                                    }
                                    opacity = config.BackOpacity;
                                    if (json.ContainsKey("BackOpacity"))
                                    {
                                        float.TryParse(json["BackOpacity"].ToString(), out opacity);
                                    }
                                    // For a type 1 screen of 480 by 480, hardware rotation is
                                    // always sent as 0. A rotation change then counts toward a
                                    // redownload only when the message also has an ImagePath.
                                    // Brightness still reaches the device on any change.
                                    if (config.GetDeviceType() == 1 && config.GetWidth() == 480 && config.GetHeight() == 480)
                                    {
                                        if (config.Rotate != rotate || config.Brightness != brightness)
                                        {
                                            // LCD numbers passed to the native library are
                                            // 1-based, so config slot i is device i+1.
                                            DllWrapper.SetRotate((uint)(i + 1), 0, (uint)brightness);
                                        }
                                        if (json.ContainsKey("ImagePath"))
                                        {
                                            if (config.ImagePath != json["ImagePath"].ToString() || config.Rotate != rotate)
                                            {
                                                flag = true;
                                            }
                                            else
                                            {
                                                flag = false;
                                            }
                                        }
                                        else
                                        {
                                            flag = false;
                                        }
                                    }
                                    else
                                    {
                                        // Other screens get rotation applied by the device itself,
                                        // so only a changed ImagePath forces a redownload.
                                        if (config.Rotate != rotate || config.Brightness != brightness)
                                        {
                                            DllWrapper.SetRotate((uint)(i + 1), (uint)rotate, (uint)brightness);
                                        }
                                        if (json.ContainsKey("ImagePath") && config.ImagePath != json["ImagePath"].ToString())
                                        {
                                            flag = true;
                                        }
                                        else
                                        {
                                            flag = false;
                                        }
                                    }
                                    // On type 1 screens a change of background opacity also forces
                                    // a redownload.
                                    if (config.GetDeviceType() == 1 && config.BackOpacity != opacity)
                                    {
                                        flag = true;
                                    }
                                    // New values are stored before StartDownTask is called, so the
                                    // download task starts only after the config holds them.
                                    config.SetValue(json);
                                    if (flag)
                                    {
                                        config.StartDownTask(i + 1);
                                        config.ImageDownLoad = false;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    service.udp.Send(command, command.remoteEP);
                }
                else if (command.Cmd == CommandNo.UpdateSystemConfig)
                {
                    command.cmdType = CommandDirection.ANS;

                    JObject jb = JObject.Parse(Encoding.UTF8.GetString(command.Data));
                    // Fields absent from the JSON keep the current settings. bool.Parse throws on
                    // anything but true or false in any letter case, and the outer catch swallows
                    // that without an answer.
                    bool FanMotherboard = service.systemConfig.FanMotherboard;
                    bool LightMotherboard = service.systemConfig.LightMotherboard;
                    if (jb.ContainsKey("FanMotherboard"))
                    {
                        FanMotherboard = bool.Parse(jb["FanMotherboard"].ToString());
                    }
                    if (jb.ContainsKey("LightMotherboard"))
                    {
                        LightMotherboard= bool.Parse(jb["LightMotherboard"].ToString());
                    }
                    if (service.systemConfig.FanMotherboard != FanMotherboard||service.systemConfig.LightMotherboard != LightMotherboard)
                    {
                        // Bit 0 carries the fan flag and bit 1 the light flag, so light true with
                        // fan false sends 2, and both true sends 3. The native call is made only
                        // when either flag changes.
                        DllWrapper.SetFlowMode((uint)(((LightMotherboard ? 1 : 0) << 1) | ((FanMotherboard ? 1 : 0) << 0)));
                        service.systemConfig.FanMotherboard = FanMotherboard;
                        service.systemConfig.LightMotherboard = LightMotherboard;
                    }
                    service.udp.Send(command, command.remoteEP);
                }
                else if(command.Cmd == CommandNo.FanSpeed)
                {
                    command.cmdType = CommandDirection.ANS;
                    // Sends the shared 12-byte fan buffer just read from native code, zeroed if
                    // the read failed.
                    command.Data = DLLWrapperHelp.GetFanData();
                    service.udp.Send(command, command.remoteEP);
                }
                else
                {
                    if (command.Cmd == CommandNo.CheckService)
                    {
                        command.cmdType = CommandDirection.ANS;
                        command.Data = null;
                        service.udp.Send(command, command.remoteEP);
                    }
                    else if (command.Cmd == CommandNo.SetSendLcdNo)
                    {
                        // This sender becomes the target endpoint and the first data byte becomes
                        // its LCD number, replacing any earlier client.
                        clientIPEnd = command.remoteEP;
                        NowLcdNo=command.Data[0];
                        command.cmdType = CommandDirection.ANS;
                        command.Data = null;
                        service.udp.Send(command, command.remoteEP);
                    }
                    else if (command.Cmd == CommandNo.SetTemperatureType)
                    {
                        // Stores the raw first data byte; no range check is made here.
                        service.systemConfig.TemperatureType = command.Data[0];
                        command.cmdType = CommandDirection.ANS;
                        command.Data = null;
                        service.udp.Send(command, command.remoteEP);
                    }
                    else if (command.Cmd == CommandNo.UpdateLanguage)
                    {
                        service.Language = Encoding.UTF8.GetString(command.Data);
                        command.cmdType = CommandDirection.ANS;
                        command.Data = null;
                        service.udp.Send(command, command.remoteEP);
                    }
                    else if (command.Cmd == CommandNo.GetVersion)
                    {
                        // Data holds a section name in UTF-8. The answer carries the native
                        // version as 4 bytes from BitConverter in machine byte order, or no data
                        // when no config has that section.
                        var section=Encoding.UTF8.GetString(command.Data);
                        command.Data = null;
                        for (int i=0;i<service.lcdConfigs.Length;i++)
                        {
                            if (service.lcdConfigs[i] != null && service.lcdConfigs[i].section == section)
                            {
                                var ver = DllWrapper.GetVersion((uint)(i + 1));
                                command.Data = BitConverter.GetBytes(ver);
                                break;
                            }
                        }
                        command.cmdType = CommandDirection.ANS;
                        service.udp.Send(command, command.remoteEP);
                    }
                }
                // Only the first non-answer command that gets this far sets the endpoint; later
                // senders replace it only through SetSendLcdNo.
                if (clientIPEnd == null)
                {
                    clientIPEnd = command.remoteEP;
                }
            }catch(Exception)
            {

            }
        }
    }
}
