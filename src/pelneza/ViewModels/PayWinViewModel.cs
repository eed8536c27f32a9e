/*
 * Drives a payment window. It fetches the list of pay combos through NetCommunication on the UI
 * dispatcher. Selecting a combo creates an order, downloads the Alipay and WeChat QR images, and
 * then selects Alipay. Choosing a pay type shows that QR and starts one background thread that
 * asks for the payment result every 400 ms until the reply is nonzero, an error occurs, or stop
 * clears Loop. Results go out through BillPayCallBack as an integer code: 1 with the trade number
 * on payment, 3 with the index when a user who is not logged in picks past the first combo, 0 when
 * there is no order number, and -1 with an exception for the other failures. Dispose stops the
 * polling and disposes the bitmaps.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using pelneza.Communication;
using pelneza.Models;
using ReactiveUI;

namespace pelneza.ViewModels
{
    public class PayWinViewModel : ViewModelBase
    {
        /// <summary>
        /// This is a public delegate field, not an event. It is invoked from the UI thread and also
        /// from the polling code, so handlers may run off the UI thread.
        /// </summary>
        public EventHandler<PayWinResultCallBackArgs> BillPayCallBack;
        /// <summary>
        /// Set by CreatAliWechatOrder and read by OrderChecker, which reports code 0 if it is still
        /// empty when checked.
        /// </summary>
        private string OutTradeNo;
        private Boolean NewUser;
        /// <summary>
        /// Polling flag, read once per loop pass, so the checker ends at the next check after stop
        /// clears it.
        /// </summary>
        private Boolean Loop = true;
        private string activityText;
        private bool logIn;

        /// <summary>
        /// Created at most once by PayFunction and never reset, so later pay-type changes reuse the
        /// poller that is already running.
        /// </summary>
        private Thread LookupThread;

        private ObservableCollection<PayComboInfo> showerList;
        private ObservableCollection<PayComboInfo> payComboInfoList;
        /// <summary>
        /// -1 means no combo is selected; the index setter acts only on values of 0 or more.
        /// </summary>
        private int odIndex = -1;
        private PayComboInfo comboInfo;
        private bool selectFreePay;
        private bool selectAliPay;
        private bool selectWechatPay;
        private int payType;
        private Bitmap aliPayQR;
        private Bitmap weChatPayQR;
        private Bitmap currentPayQR;
        /// <summary>
        /// NewUser is assigned before LogIn because the LogIn setter reads it to choose the banner
        /// text. The combo list is fetched asynchronously after the constructor returns.
        /// </summary>
        public PayWinViewModel(bool Login, bool NewUser = false)
        {
            Loop = true;
            odIndex = -1;
            this.NewUser = NewUser;
            this.LogIn = Login;
            Dispatcher.UIThread.InvokeAsync(GetPayComboInfoList, DispatcherPriority.Normal);
        }
        /// <summary>
        /// The setter picks one of three banner texts: one for a user who is not logged in, one for
        /// a logged-in new user, and one for any other logged-in user.
        /// </summary>
        public bool LogIn
        {
            get => logIn;
            set
            {
                this.RaiseAndSetIfChanged(ref logIn, value);
                if (!logIn)
                {
                    ActivityText = "抱歉，该活动只对新用户开放";
                    return;
                }
                if (NewUser)
                {
                    ActivityText = "新用户限时5折";
                    return;
                }
                
                ActivityText = "该优惠即将关闭\r\n请及时下单";
            }
        }
        public string ActivityText
        {
            get => activityText;
            set
            {
                this.RaiseAndSetIfChanged(ref activityText, value);
            }
        }
        /// <summary>
        /// Unlike the other properties, this setter raises no change notification.
        /// </summary>
        public ObservableCollection<PayComboInfo> ShowerList
        {
            get => showerList;
            set
            {
                showerList = value;
            }
        }
        /// <summary>
        /// A non-empty list selects index 0, which starts order creation; a null or empty list
        /// reports code -1.
        /// </summary>
        public ObservableCollection<PayComboInfo> PayComboInfoList
        {
            get => payComboInfoList;
            set
            {
                this.RaiseAndSetIfChanged(ref payComboInfoList, value);
                if (payComboInfoList != null && payComboInfoList.Count > 0)
                {
                    ComboCurrentIndex = 0;
                }
                else
                {
                    BillPayCallBack?.Invoke(this, new PayWinResultCallBackArgs(-1, null, new Exception("无支付信息")));
                }
            }
        }
        /// <summary>
        /// The rest of the setter runs even when the value is unchanged, so assigning the same
        /// index queues another order. When the user is not logged in and the index is above 0, the
        /// index is still stored, code 3 is raised and no order is made. The index is not checked
        /// against the list length.
        /// </summary>
        public int ComboCurrentIndex
        {
            get => odIndex;
            set
            {
                this.RaiseAndSetIfChanged(ref odIndex, value);
                if (odIndex >= 0)
                {
                    if (!LogIn && odIndex > 0)
                    {
                        BillPayCallBack?.Invoke(this, new PayWinResultCallBackArgs(3, odIndex));
                        return;
                    }
                    ComboInfo = PayComboInfoList[odIndex];
                    Dispatcher.UIThread.InvokeAsync(CreatAliWechatOrder, DispatcherPriority.Normal);
                }
            }
        }
        /// <summary>
        /// Decodes the downloaded bytes into the WeChat QR bitmap.
        /// </summary>
        private void OnWechatPayQRDownLoad(object e, DownloadDataCompletedEventArgs m)
        {
            using (MemoryStream ms = new MemoryStream(m.Result))
            {
                WeChatPayQR = new Avalonia.Media.Imaging.Bitmap(ms);
                ms.Close();
                ms.Dispose();
            }
        }
        /// <summary>
        /// Decodes the downloaded bytes into the Alipay QR bitmap.
        /// </summary>
        private void OnAliPayQRDownLoad(object e, DownloadDataCompletedEventArgs m)
        {
            using (MemoryStream ms = new MemoryStream(m.Result))
            {
                AliPayQR = new Avalonia.Media.Imaging.Bitmap(ms);
                ms.Close();
                ms.Dispose();
            }
        }
        public PayComboInfo ComboInfo
        {
            get => comboInfo;
            set => this.RaiseAndSetIfChanged(ref comboInfo, value);
        }
        /// <summary>
        /// Selecting sets PayType 0, which shows the Alipay QR and starts polling. Deselecting
        /// leaves PayType as it was.
        /// </summary>
        public bool SelectAliPay
        {
            get => selectAliPay;
            set
            {
                this.RaiseAndSetIfChanged(ref selectAliPay, value);
                if (value)
                    PayType = 0;
            }
        }
        /// <summary>
        /// Selecting sets PayType 1, which shows the WeChat QR and starts polling.
        /// </summary>
        public bool SelelctWechatPay
        {
            get => selectWechatPay;
            set
            {
                this.RaiseAndSetIfChanged(ref selectWechatPay, value);
                if (value)
                    PayType = 1;
            }
        }
        /// <summary>
        /// Only stores the flag; PayType and the QR shown do not change.
        /// </summary>
        public bool SelelctFreePay
        {
            get => this.selectFreePay;
            set
            {
                this.RaiseAndSetIfChanged(ref this.selectFreePay, value);
            }
        }
        /// <summary>
        /// A plain assignment with no notification. Values other than 0 and 1 are stored and do
        /// nothing. Both 0 and 1 call PayFunction, which starts the poller only the first time.
        /// </summary>
        public int PayType
        {
            get => payType;
            set
            {
                payType = value;
                switch (payType)
                {
                    case 0:
                        CurrentPayQR = AliPayQR;
                        PayFunction();
                        break;
                    case 1:
                        CurrentPayQR = WeChatPayQR;
                        PayFunction();
                        break;
                    default:
                        break;
                }
            }
        }
        public Bitmap AliPayQR
        {
            get => aliPayQR;
            set => this.RaiseAndSetIfChanged(ref aliPayQR, value);
        }
        public Bitmap WeChatPayQR
        {
            get => weChatPayQR;
            set => this.RaiseAndSetIfChanged(ref weChatPayQR, value);
        }
        public Bitmap CurrentPayQR
        {
            get => currentPayQR;
            set => this.RaiseAndSetIfChanged(ref currentPayQR, value);
        }
        /// <summary>
        /// Assigning the list already selects index 0, and the explicit assignment runs the index
        /// setter again, so CreatAliWechatOrder is queued twice.
        /// </summary>
        public async void GetMorePayInfo()
        {
            var res = await NetCommunication.netCommunication.GetPayComboInfo();
            PayComboInfoList = res;
            ComboCurrentIndex = 0;
        }


        /// <summary>
        /// Queued by the constructor; the result goes through the PayComboInfoList setter, which
        /// handles both empty and non-empty lists.
        /// </summary>
        private async Task GetPayComboInfoList()
        {
            var res = await NetCommunication.netCommunication.GetPayComboInfo();
            PayComboInfoList = res;
        }

        /// <summary>
        /// Creates an order for the selected combo, then takes one QR at a time: it asks the server
        /// for an image URL, downloads the bytes and decodes them into a bitmap, Alipay first and
        /// WeChat second. Any exception, whether from the network, the Uri or image decoding, is
        /// reported as code -1 with the same message as a missing order.
        /// </summary>
        private async Task CreatAliWechatOrder()
        {
            try
            {

                this.OutTradeNo = (await NetCommunication.netCommunication.PostCreatOrder(ComboInfo.ProductId));
                if (string.IsNullOrEmpty(this.OutTradeNo))
                {
                    BillPayCallBack?.Invoke(this, new PayWinResultCallBackArgs(-1, null, new Exception("没有获取到订单信息")));
                    return;
                }
                var NetOp = new WebClient();
                var str = await NetCommunication.netCommunication.GetWebAliPayInfoFunc(this.OutTradeNo, 0);
                var buf = await NetOp.DownloadDataTaskAsync(new Uri(str));
                NetOp = null;
                using (MemoryStream ms = new MemoryStream(buf))
                {
                    AliPayQR = new Bitmap(ms);
                    ms.Close();
                    ms.Dispose();
                }
                NetOp = new WebClient();
                var str2 = await NetCommunication.netCommunication.GetWebWechatPayInfoFunc(this.OutTradeNo, 0);
                var buf2 = await NetOp.DownloadDataTaskAsync(new Uri(str2));
                NetOp = null;
                using (MemoryStream ms = new MemoryStream(buf2))
                {
                    WeChatPayQR = new Bitmap(ms);
                    ms.Close();
                    ms.Dispose();
                }
                // This comes last so that PayType 0 copies an Alipay bitmap that is already
                // loaded, and polling starts only after OutTradeNo is set.
                SelectAliPay = true;
            }
            catch (Exception)
            {
                BillPayCallBack?.Invoke(this, new PayWinResultCallBackArgs(-1, null, new Exception("没有获取到订单信息")));
            }
        }

        /// <summary>
        /// Only the first call creates the thread. IsBackground lets the process exit without
        /// waiting for it.
        /// </summary>
        public void PayFunction()
        {
            if (LookupThread == null)
            {
                LookupThread = new Thread(OrderChecker);
                LookupThread.IsBackground = true;
                LookupThread.Start();
            }
        }
        /// <summary>
        /// Each pass asks for the payment result. An empty reply gives -1, a nonzero number gives 1
        /// with the trade number, and 0 waits 400 ms and repeats. A reply that is not a number
        /// makes Convert.ToInt32 throw, which is reported as -1 with that exception. For example,
        /// replies of 0, 0 and 1 mean two sleeps, about 800 ms plus request time, and then code 1.
        /// </summary>
        private async void OrderChecker()
        {
            try
            {
                while (Loop)
                {
                    if (string.IsNullOrEmpty(OutTradeNo))
                    {
                        BillPayCallBack?.Invoke(this, new PayWinResultCallBackArgs(0, null, new Exception("订单号为空")));
                        return;
                    }
                    string getBack = await NetCommunication.netCommunication.GetPayReultFunc(OutTradeNo);
                    if (string.IsNullOrEmpty(getBack))
                    {
                        BillPayCallBack?.Invoke(this, new PayWinResultCallBackArgs(-1, null, new Exception("网络异常，无法支付")));
                        return;
                    }
                    if (Convert.ToInt32(getBack) != 0)
                    {
                        BillPayCallBack?.Invoke(this, new PayWinResultCallBackArgs(1, OutTradeNo));
                        return;
                    }
                    Thread.Sleep(400);
                }
            }
            catch (Exception m)
            {
                BillPayCallBack?.Invoke(this, new PayWinResultCallBackArgs(-1, null, m));
            }

        }

        /// <summary>
        /// Only clears the flag; the poller stops at its next loop check.
        /// </summary>
        public void stop()
        {
            Loop = false;
        }

        /// <summary>
        /// CurrentPayQR holds the same bitmap as AliPayQR or WeChatPayQR, whichever was selected
        /// last.
        /// </summary>
        public void Dispose()
        {
            stop();
            GC.Collect();
            CurrentPayQR?.Dispose();
            WeChatPayQR?.Dispose();
            AliPayQR?.Dispose();
        }
    }
    /// <summary>
    /// Carries the result code, an optional payload (the trade number string or the combo index),
    /// and an optional exception.
    /// </summary>
    public class PayWinResultCallBackArgs : EventArgs
    {
        public int PayResult;
        public object parmas;
        public Exception Exception;
        public PayWinResultCallBackArgs(int result, object parm = null, Exception ex = null)
        {
            PayResult = result;
            Exception = ex;
            parmas = parm;
        }
    }
}
