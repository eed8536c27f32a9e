/*
 * Drives a QR-code sign-in. The constructor sets IsChecking and starts GetQRData, which fetches
 * the QR data, downloads its image into LogInQR and then starts a background thread that polls the
 * ticket. Results go to LogInEventHandler: false on a failed fetch or download, or when CloseWin
 * is called, and true once the check succeeds. StopCheck, called from Dispose and CloseWin, clears
 * IsChecking to end the polling loop.
 */
using Avalonia.Media.Imaging;
using pelneza.Communication;
using pelneza.Models;
using ReactiveUI;
using System;
using System.IO;
using System.Net;
using System.Reactive.Subjects;
using System.Threading;

namespace pelneza.ViewModels
{
    public class LogInViewModel : ViewModelBase
    {
        public EventHandler<LogInCallBackArgs> LogInEventHandler;
        private Thread CheckThread;
        private bool IsChecking;

        private Bitmap _logInQR;
        public Bitmap LogInQR
        {
            get => _logInQR;
            set => this.RaiseAndSetIfChanged(ref _logInQR, value);
        }

        public LogInViewModel()
        {
            // Set before GetQRData so the polling loop started later keeps running until StopCheck
            // clears it.
            IsChecking = true;
            GetQRData();
        }

        private async void GetQRData()
        {
            QRCodeData data = await NetCommunication.netCommunication.GetLogInQR();
            if (data == null)
            {
                //调用方法失败
                LogInEventHandler?.Invoke(this,new LogInCallBackArgs(false));

            }
            else
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        byte[] bytes = await client.DownloadDataTaskAsync(data.URL);

                        // The setter raises change notification, so a view bound to LogInQR shows
                        // the new picture.
                        LogInQR = new Bitmap(new MemoryStream(bytes));
                    }
                }
                catch (Exception ex)
                {
                    // A QR picture that can't be had fails the sign-in, with its reason.
                    LogInEventHandler?.Invoke(this, new LogInCallBackArgs(false, ex));
                    return;
                }

                // Polls every 200 ms. A null or false result keeps the loop going, while true
                // raises the success event once and ends the loop. Because the lambda awaits on a
                // plain thread, the event and later sleeps may run on a thread-pool thread, not
                // the UI thread.
                new Thread(async () =>
                {
                    while (IsChecking)
                    {
                        bool? res = await NetCommunication.netCommunication.GETLogInCheck(data.Ticket);
                        if (res==true)
                        {
                            LogInEventHandler?.Invoke(this,new LogInCallBackArgs(true));
                            break;
                        }
                        Thread.Sleep(200);
                    }
                })
                { IsBackground = true }.Start();
            }
        }
        private void StopCheck()
        {
            IsChecking = false;
        }
        /// <summary>
        /// Polling stops after its current check ends, and the QR bitmap is released.
        /// </summary>
        public  void Dispose()
        {
            StopCheck();
            CheckThread = null;
            LogInQR?.Dispose();
            GC.Collect();
        }

        /// <summary>
        /// Stops polling and reports a failed sign-in to listeners.
        /// </summary>
        public void CloseWin()
        {
            StopCheck();
            LogInEventHandler?.Invoke(this, new LogInCallBackArgs(false));
        }
    }
    public class LogInCallBackArgs : EventArgs
    {
        public bool LogIned;
        public Exception exception;
        /// <summary>
        /// A res that is not a bool leaves LogIned false.
        /// </summary>
        public LogInCallBackArgs(Object res, Exception ex = null)
        {
            if (res is bool)
            {
                LogIned = (bool)res;
            }
            this.exception = ex;
        }
    }
}
