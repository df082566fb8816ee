/*
 * Shows LCD preview images in two layers. image0 shows frames from an ImagePlayUtil player, which
 * is created on Loaded and given a file by PlayImage. image1 shows images carried by DrawLcdImage
 * commands from the COMMHelp callback registered in the constructor. SetLcdMode shows lcdGridMove
 * instead of image1 for mode 6, and both layers are cleared while GlobalObject.NowSelectLcdconfig
 * is null. Closing the host window unregisters the callback and disposes the player.
 */
using DeviceHelp;
using DeviceHelp.Image;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Ralsario;

namespace ValvoLio.Controls.MyControls
{
    public partial class LCDControl : UserControl
    {
        private ImagePlayUtil playUtil;

        public double BlockOpacity
        {
            get => blockRect.Opacity;
            set => blockRect.Opacity = value;
        }

        /// <summary>
        /// 显示模式
        /// </summary>
        public void SetLcdMode(int mode)
        {
            try
            {
                // Only mode 6 switches layers; every other value shows image1.
                if (mode == 6)
                {
                    lcdGridMove.Visibility = Visibility.Visible;
                    image1.Visibility = Visibility.Hidden;
                }
                else
                {
                    lcdGridMove.Visibility = Visibility.Hidden;
                    image1.Visibility = Visibility.Visible;

                }
            }
            catch
            {

            }
        }

        public LCDControl()
        {
            InitializeComponent();
            COMMHelp.Singleton.callBack += new UdpUtil.ActiveEvent(CallBack_RecvData);
        }

        private string playImagePath = null;
        /// <summary>
        /// Needs the player that UserControl_Loaded creates. Passing the current path again returns
        /// early, so the playing file is not restarted. When LoadFile gives null, playback pauses
        /// and image0 is cleared.
        /// </summary>
        public void PlayImage(string path)
        {
            if (playImagePath == path) return;
            playImagePath = path;
            ImageFile image = ImageFile.LoadFile(path);
            playUtil.image = image;
            if (image != null)
            {
                playUtil.Play();
            }
            else
            {
                playUtil.Pause();
                image0.Source = null;
            }
        }

        private void PlayUtil_PlayFrame(Stream stream)
        {
            try
            {
                // Frames are set on the UI thread. Invoke waits, so the stream is read before this
                // method returns.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (GlobalObject.NowSelectLcdconfig == null)
                    {
                        image0.Source = null;
                        return;
                    }
                    image0.Source = GlobalObject.ToBitmapImage(stream);
                });
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Called on the UI thread from CallBack_RecvData; it decodes the stream into image1.
        /// </summary>
        public void RefreshDrawLcdImage(Stream stream)
        {
            try
            {
                if (GlobalObject.NowSelectLcdconfig == null)
                {
                    image1.Source = null;
                    return;
                }

                image1.Source = GlobalObject.ToBitmapImage(stream);
            }
            catch (Exception ex)
            {

            }
        }

        public void CallBack_RecvData(ICombination command)
        {
            try
            {
                // Only ASK DrawLcdImage commands are drawn; all others are ignored.
                if (command.cmdType == CommandDirection.ASK)
                {
                    if (command.Cmd == CommandNo.DrawLcdImage)
                    {
                        // Invoke is synchronous, so the UI thread reads the stream before the
                        // using block disposes it.
                        using (MemoryStream ms = new MemoryStream())
                        {
                            ms.Write(command.Data, 0, command.Data.Length);
                            ms.Position = 0;
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                RefreshDrawLcdImage(ms);
                            });
                        }
                    }
                }

            }
            catch (Exception ex)
            {

            }
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            playUtil = new ImagePlayUtil();
            playUtil.PlayFrame += PlayUtil_PlayFrame;
            var win = Window.GetWindow(this);
            if (win != null)
            {
                // Cleanup hangs on the window's Closed event, so a control with no window gets
                // none.
                win.Closed += (object window, EventArgs ex) =>
                {
                    COMMHelp.Singleton.callBack -= CallBack_RecvData;
                    if (playUtil != null)
                    {
                        playUtil.Dispose();
                        playUtil = null;
                    }
                };
            }
        }
    }
}
