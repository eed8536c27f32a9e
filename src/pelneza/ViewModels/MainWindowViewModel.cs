/*
 * Holds the signed-in user, a login flag and two overlay flags for the main window's bindings.
 * LogInBTClick shows the overlay, opens the login dialog over App.mainWindow and, on a true
 * result, sets LogIn and loads UserInfo. VipCost opens the pay window with the login state and
 * new-user flag, then acts on the returned code. The waiting message and the user-details reload
 * are run through the UI dispatcher.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using Diary;
using pelneza.Communication;
using pelneza.Models;
using pelneza.Views;
using ReactiveUI;
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace pelneza.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        public EventHandler<MainVmCallbcakArgs> mainVmCallbackEventHandler;
        public MainWindowViewModel()
        {
            // Both overlay flags start hidden. They are nullable, but this code only ever sets
            // them to true or false.
            _maskVisi = false;
            _appMaskVisi = false;
        }


        private UserInfo _userInfo;
        public UserInfo UserInfo
        {
            get { return _userInfo; }
            set
            {
                this.RaiseAndSetIfChanged(ref _userInfo, value);
            }
        }
        /// <summary>
        /// True for the length of each login or pay dialog, and false once the dialog returns.
        /// </summary>
        private bool? _maskVisi;
        public bool? MaskVisi
        {
            get { return _maskVisi; }
            set
            {
                this.RaiseAndSetIfChanged(ref _maskVisi, value);
            }
        }
        /// <summary>
        /// True only while the waiting message from ShowMessage is open.
        /// </summary>
        private bool? _appMaskVisi;
        public bool? AppMaskVisi
        {
            get { return _appMaskVisi; }
            set
            {
                this.RaiseAndSetIfChanged(ref _appMaskVisi, value);
            }
        }
        private bool _logIn;
        public bool LogIn
        {
            get { return _logIn; }
            set
            {
                this.RaiseAndSetIfChanged(ref _logIn, value);
            }
        }

        public async Task LogInBTClick()
        {
            //显示遮罩
            MaskVisi = true;
            bool? data = await new LogInWindow().ShowDialog<bool?>(App.mainWindow);

            // A dialog closed without a result gives null and is treated like a refused sign-in.
            // Both cases clear LogIn and hide the overlay.
            if (data == null||data==false)
            {
                MaskVisi = false;
                LogIn = false;
                return;
            }
            LogIn = true;
            //获取用户信息
            UserInfo = await NetCommunication.netCommunication.GETUserInfo();
            // The overlay stays up until the user details have arrived.
            MaskVisi = false;
        }

        public async Task VipCost()
        {
            //显示遮罩
            MaskVisi = true;
            PayWindow win;
            // The new-user flag is read from UserInfo only when signed in. Otherwise false is
            // passed.
            if (LogIn)
            {
                win = new PayWindow(LogIn, UserInfo.NewUser);
            }
            else
            {
                win = new PayWindow(LogIn, false);
            }
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var data = await win.ShowDialog<PayResult>(App.mainWindow);
            // Lowered before the result is handled, so the waiting message raises its own
            // AppMaskVisi overlay instead.
            MaskVisi = false;

            // -1 shows a waiting message, 0 reloads the user details, and 3 raises status 1 to
            // listeners. Other codes, and a window closed by the system, do nothing.
            switch (data?.result)
            {
                //失败
                case -1:
                    DiaryLog.WriteRecord("提示", RecordType.Diary);
                    // Runs ShowMessage on the UI thread and waits until its message box is closed.
                    await Dispatcher.UIThread.InvokeAsync(ShowMessage);
                    break;
                //成功
                case 0:
                    if (LogIn)
                    {
                        //获取用户信息
                        await Dispatcher.UIThread.InvokeAsync(RefreshUserInfo);
                    }

                    break;

                case 3:
                    if (LogIn)
                    {
                        //发送支付成功消息
                        mainVmCallbackEventHandler?.Invoke(this, new MainVmCallbcakArgs(1));
                    }
                    break;
                default:
                    break;
            }
        }

        private async Task ShowMessage()
        {
            //显示遮罩
            AppMaskVisi = true;
            MessageBox msg = new MessageBox("提示", "请不要关闭软件，查询结果中！", MessageBox.MessageBoxButtons.OK);
            await msg.ShowDialog(App.mainWindow);
            AppMaskVisi = false;
        }
        /// <summary>
        /// Replaces UserInfo with whatever the request returns, including null, and notifies
        /// bindings if the value changed.
        /// </summary>
        public async Task RefreshUserInfo()
        {
            //获取用户信息
            UserInfo = await NetCommunication.netCommunication.GETUserInfo();
        }
    }

    /// <summary>
    /// 主界面回调参数
    /// </summary>
    public class MainVmCallbcakArgs : EventArgs
    {
        public int status;

        public Exception Error;

        public Object parmers;

        /// <summary>
        /// VipCost sends status 1 after a code-3 pay result. The object and exception default to
        /// null.
        /// </summary>
        public MainVmCallbcakArgs(int status, Object obj = null, Exception ex = null)
        {
            this.status = status;
            this.parmers = obj;
            this.Error = ex;
        }
    }
}
