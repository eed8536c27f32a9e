/*
 * Drives sign-in, VIP purchase, code redemption, order history, file transfers and MessageBox
 * through the program's main window and its view model on Avalonia's headless platform. A local
 * server provides test routes that simulate a phone scan, a payment and a registered code. Each
 * test reaches the UI through the same path: the view model from a shown window, dialogs found
 * among the main window's owned windows, and pointer clicks at a control's centre. Tests that stop
 * the server to reach a failure path start it again in a finally block, so later steps and tests
 * find it running.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Newtonsoft.Json.Linq;
using OrderHistory;
using pelneza;
using pelneza.Communication;
using pelneza.Models;
using pelneza.Net_Modle;
using pelneza.ViewModels;
using pelneza.Views;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Sign-in, VIP, redemption codes, order history and MessageBox, driven through MainWindow and its
    /// view model as the program joins them.
    /// </summary>
    public class AccountTests
    {
        // The stand-in server's data: the user a scan signs in, the plans.
        private static readonly JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));

        /// <summary>
        /// Shows the main window before returning its DataContext, so a test starting from Vm can
        /// look up and click the window's named controls; a DataContext of another type throws
        /// InvalidCastException.
        /// </summary>
        private static MainWindowViewModel Vm
        {
            get
            {
                App.mainWindow.Show();
                return (MainWindowViewModel)App.mainWindow.DataContext;
            }
        }

        /// <summary>
        /// Polls until the main window owns a window of type T, then returns the first such window
        /// in OwnedWindows order. Only windows shown with the main window as owner are found.
        /// </summary>
        private static async Task<T> Dialog<T>() where T : Window
        {
            await Wait.Until(() => App.mainWindow.OwnedWindows.OfType<T>().Any());
            return App.mainWindow.OwnedWindows.OfType<T>().First();
        }

        /// <summary>
        /// Runs pending UI jobs and lays the top level out first, so Bounds and TranslatePoint
        /// reflect the current layout. For a 100x40 control the press lands at its (50, 20),
        /// translated into top-level coordinates. TranslatePoint gives null for a control outside
        /// that tree, and .Value then throws.
        /// </summary>
        private static void Click(Control control)
        {
            var top = TopLevel.GetTopLevel(control);
            Dispatcher.UIThread.RunJobs();
            top.UpdateLayout();
            var p = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), top).Value;
            top.MouseDown(p, MouseButton.Left);
            top.MouseUp(p, MouseButton.Left);
        }

        /// <summary>
        /// Signs a new user in: the phone's scan of the ticket on screen is the server's test route.
        /// </summary>
        private static async Task<LogInWindow> SignIn()
        {
            // Kept as a task and not awaited here: it completes only once the login window has
            // closed after the scan.
            var done = Vm.LogInBTClick();
            var win = await Dialog<LogInWindow>();
            // The scan is posted only after the QR is set, so that "newest" on the server is the
            // ticket this window asked for.
            await Wait.Until(() => ((LogInViewModel)win.DataContext).LogInQR != null);
            await Server.PostAsync("test/scan/newest");
            await Wait.Until(() => done.IsCompleted);
            return win;
        }

        [AvaloniaFact]
        public async Task SignInShowsTheServersQrClosesWithTrueOnceScannedAndClosingLeavesSignedOut()
        {
            var vm = Vm;
            var win = await SignIn();
            // The picture is the view model's QR object itself, not a copy.
            Assert.Same(((LogInViewModel)win.DataContext).LogInQR, win.Get<Image>("QRImage").Source);
            Assert.DoesNotContain(win, App.mainWindow.OwnedWindows);
            Assert.True(vm.LogIn);
            Assert.False(vm.MaskVisi);
            Assert.Equal((string)data["user"]["NickName"], vm.UserInfo.NickName);
            Assert.Equal(vm.UserInfo.NickName, App.mainWindow.Get<TextBlock>("NickNameText").Text);

            // A second sign-in that is dismissed with the close text, with no scan, leaves the
            // view model signed out even though the user had been signed in, and the sign-in
            // button shows again.
            var closed = vm.LogInBTClick();
            Click((await Dialog<LogInWindow>()).Get<TextBlock>("btnColse"));
            await Wait.Until(() => closed.IsCompleted);
            Assert.False(vm.LogIn);
            Assert.False(vm.MaskVisi);
            Assert.True(App.mainWindow.Get<Button>("LogInBT").IsVisible);

            // A QR picture that can't be downloaded (the server went away once it had answered
            // with the ticket, while the UI thread was busy) closes the window signed out.
            var failed = vm.LogInBTClick();
            System.Threading.Thread.Sleep(1000);
            // The server is stopped on a pool thread and waited for synchronously. The UI thread
            // therefore runs none of the window's queued work until the server is gone; awaiting
            // here would let that work run first.
            Task.Run(Server.StopAsync).Wait();
            try
            {
                await Wait.Until(() => failed.IsCompleted);
                Assert.False(vm.LogIn);
                Assert.False(vm.MaskVisi);
            }
            finally
            {
                // The restart sits in finally so that a failed assertion still leaves a server for
                // later tests.
                Server.Start();
            }
        }

        [AvaloniaFact]
        public async Task VipListsThePlansShowsBothQrsForTheChosenPlanAndPaidRefreshesTheUser()
        {
            var vm = Vm;
            await SignIn();
            // This task completes only once the chosen plan has been paid; it is checked at the
            // end.
            var done = vm.VipCost();
            var win = await Dialog<PayWindow>();
            var pay = (PayWinViewModel)win.DataContext;
            await Wait.Until(() => pay.CurrentPayQR != null);
            var list = win.Get<ListBox>("ComboList");
            // The list holds one item per plan in data.json.
            Assert.Equal(((JArray)data["plans"]).Count, list.ItemCount);

            // Picking the second plan replaces the QR object, so the wait compares references
            // against the first one.
            var first = pay.CurrentPayQR;
            Click(list.ContainerFromIndex(1));
            await Wait.Until(() => pay.CurrentPayQR != first);
            // Before any payment method is chosen, the image shows the Alipay QR.
            Assert.Same(pay.AliPayQR, win.Get<Image>("PayQRImage").Source);
            Click(win.Get<RadioButton>("WechatPayRB"));
            Assert.Same(pay.WeChatPayQR, win.Get<Image>("PayQRImage").Source);
            Assert.NotSame(pay.AliPayQR, pay.WeChatPayQR);

            // Unpaid until the payment is made (the server's test route).
            await Task.Delay(1000);
            // After a second with no payment, the purchase is still pending.
            Assert.False(done.IsCompleted);
            await Server.PostAsync("test/pay/newest");
            await Wait.Until(() => done.IsCompleted);
            // The refreshed user's plan is the one picked, item 1, and the main window shows its
            // name.
            Assert.Equal(((PayComboInfo)list.Items[1]).Name, vm.UserInfo.Combo.ComboName);
            Assert.Equal(vm.UserInfo.Combo.ComboName, App.mainWindow.Get<TextBlock>("ComboNameText").Text);
            Assert.False(vm.MaskVisi);
        }

        [AvaloniaFact]
        public async Task PayWindowCancelDoesNothingAndAnErrorShowsTheWaitingNotice()
        {
            var vm = Vm;
            await SignIn();
            var user = vm.UserInfo;
            var done = vm.VipCost();
            var win = await Dialog<PayWindow>();
            await Wait.Until(() => ((PayWinViewModel)win.DataContext).CurrentPayQR != null);
            Click(win.Get<Button>("ButtonCancel"));
            await Wait.Until(() => done.IsCompleted);
            // Cancelling keeps the same UserInfo object; the user is not reloaded.
            Assert.Same(user, vm.UserInfo);
            Assert.Empty(App.mainWindow.OwnedWindows);
            Assert.False(vm.MaskVisi);

            // No plans can be had while the server is down.
            await Server.StopAsync();
            try
            {
                // With the server down, VipCost shows the waiting notice and raises the app mask;
                // the mask drops only after Yes is clicked.
                done = vm.VipCost();
                var box = await Dialog<MessageBox>();
                Assert.Equal("请不要关闭软件，查询结果中！", box.Get<TextBlock>("MessageText").Text);
                Assert.True(vm.AppMaskVisi);
                Click(box.Get<Button>("YesButton"));
                await Wait.Until(() => done.IsCompleted);
                Assert.False(vm.AppMaskVisi);
                Assert.Same(user, vm.UserInfo);
            }
            finally
            {
                Server.Start();
            }
        }

        [AvaloniaFact]
        public async Task RedeemChecksTheTypedCodeExchangesARegisteredOneRefusesAnUnknownOneAndCloses()
        {
            var vm = Vm;
            await SignIn();
            var view = App.mainWindow.Get<ExchangVIPView>("ExchangVIPView");
            var code = view.Get<TextBox>("CDKEY_TextBox");
            var tip = view.Get<TextBlock>("TipTextBlock");
            var plan = (string)data["plans"][2]["Name"];
            // A fresh random code is registered for the third plan's product, so no earlier run
            // can have used it.
            var registered = Guid.NewGuid().ToString("N");
            await Server.PostAsync("test/codes", new { code = registered, productId = (string)data["plans"][2]["ProductId"] });

            // ExchangeBT only shows the redemption view.
            Click(App.mainWindow.Get<Button>("ExchangeBT"));
            Assert.True(view.IsVisible);
            // A code is checked once typing paused for a second.
            await Task.Delay(1100);
            code.Text = registered;
            await Wait.Until(() => !string.IsNullOrEmpty(tip.Text));
            Assert.Contains(plan, tip.Text);
            Click(view.Get<Button>("ExchangeButton"));
            var box = await Dialog<MessageBox>();
            // A successful exchange hides the view and updates the user's plan before the box is
            // dismissed.
            Assert.False(view.IsVisible);
            Assert.Equal(plan, vm.UserInfo.Combo.ComboName);
            Click(box.Get<Button>("YesButton"));

            Click(App.mainWindow.Get<Button>("ExchangeBT"));
            await Task.Delay(1100);
            // The earlier tip is kept so the wait can detect that the unknown code's check has
            // answered.
            var before = tip.Text;
            code.Text = Guid.NewGuid().ToString("N");
            await Wait.Until(() => tip.Text != before);
            Assert.DoesNotContain(plan, tip.Text);
            Click(view.Get<Button>("ExchangeButton"));
            Click((await Dialog<MessageBox>()).Get<Button>("YesButton"));
            // A refused code keeps the view open after the box, and CloseImage is what hides it.
            Assert.True(view.IsVisible);
            Click(view.Get<TextBlock>("CloseImage"));
            Assert.False(view.IsVisible);
        }

        [AvaloniaFact]
        public async Task HistoryPagesThroughTheUsersOrdersTwelveAPageSavesAPictureRefreshesAndExits()
        {
            await SignIn();
            // Finished pictures, made as the program makes them: the picture uploaded, then removal asked for.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var picture = new System.Drawing.Bitmap(40, 30))
                picture.Save(file, ImageFormat.Png);
            // The token is fetched before the upload and removal calls that follow.
            var net = NetCommunication.netCommunication;
            net.GetTokenFunc();
            // Item1 of the result is what removal is asked for, and what an order's ImgUrl later
            // holds; Item3 and Item2 go to OssStore to store the picture.
            var upload = await net.TPostImageUpLoad(StartFunType.home);
            new OssStore(upload.Item3, file, upload.Item2).PutObject();
            // Thirteen removals give thirteen orders. At twelve a page that makes pages 1 and 2,
            // and page 2 holds only the oldest.
            var oldest = await net.TPostRatermarkRemove(upload.Item1, "", null);
            for (int i = 0; i < 12; i++)
                await net.TPostRatermarkRemove(upload.Item1, "", null);

            var view = App.mainWindow.Get<HistoryOrderListView>("HistoryOrderListView");
            var history = (HistoryViewModel)view.DataContext;
            Click(App.mainWindow.Get<Button>("HistoryBT"));
            await Wait.Until(() => history.HaveOrders);
            Assert.Equal(12, history.HistoryOrders.Count);
            Assert.Equal(new[] { 1, 2 }, history.Pages);
            Click(view.Get<Button>("btnRight"));
            Assert.Equal(oldest.Item1, Assert.Single(history.HistoryOrders).ID);
            Assert.False(view.Get<Button>("btnRight").IsEnabled);

            // Installs Picker as the main window's storage provider, so the save dialog returns
            // the path in Answer.
            Picker.Install();
            var chosen = Picker.Answer = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            // The first row's save button saves the newest order's picture to the chosen path.
            Click(view.Get<DataGrid>("OrderList").GetVisualDescendants().OfType<Button>().First());
            Click((await Dialog<MessageBox>()).Get<Button>("YesButton"));
            // The saved file is the 40x30 picture that was uploaded.
            using (var saved = new System.Drawing.Bitmap(chosen))
                Assert.Equal(new System.Drawing.Size(40, 30), saved.Size);

            var newest = await net.TPostRatermarkRemove(upload.Item1, "", null);
            Click(view.Get<Button>("btnRefresh"));
            // The refresh lists the new order first and goes back to page 1, where btnLeft is
            // disabled.
            await Wait.Until(() => history.HaveOrders && history.HistoryOrders[0].ID == newest.Item1);
            Assert.False(view.Get<Button>("btnLeft").IsEnabled);

            // An order whose stored file is no picture gives the error box.
            var text = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            File.WriteAllText(text, "not a picture");
            var damaged = await net.TPostImageUpLoad(2);
            new OssStore(damaged.Item3, text, damaged.Item2).PutObject();
            Click(view.Get<Button>("btnRefresh"));
            // No removal is asked for this upload, yet the refresh waits for it to head the list
            // by its ImgUrl.
            await Wait.Until(() => history.HaveOrders && history.HistoryOrders[0].ImgUrl == damaged.Item1);
            Picker.Answer = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            // The button is picked by its row's DataContext, so the damaged order is saved and not
            // another one.
            Click(view.Get<DataGrid>("OrderList").GetVisualDescendants().OfType<Button>().First(b => b.DataContext == history.HistoryOrders[0]));
            var error = await Dialog<MessageBox>();
            Assert.Equal("保存出错", error.Get<TextBlock>("MessageText").Text);
            Click(error.Get<Button>("YesButton"));
            Click(view.Get<Button>("btnExit"));
            Assert.False(view.IsVisible);
        }

        [AvaloniaFact]
        public async Task HistoryShowsNoOrdersForANewUserAndTheFailedStateWhenTheLoadFails()
        {
            await SignIn();
            var view = App.mainWindow.Get<HistoryOrderListView>("HistoryOrderListView");
            var history = (HistoryViewModel)view.DataContext;
            Click(App.mainWindow.Get<Button>("HistoryBT"));
            await Wait.Until(() => !history.Loading);
            // A user with no orders sees the no-orders state, with neither the list nor the
            // failure shown.
            Assert.True(history.NullOrder);
            Assert.False(history.HaveOrders || history.FailInit);

            await Server.StopAsync();
            try
            {
                Click(view.Get<Button>("btnRefresh"));
                await Wait.Until(() => !history.Loading);
                // A failed load shows only the failure state.
                Assert.True(history.FailInit);
                Assert.False(history.HaveOrders || history.NullOrder);
            }
            finally
            {
                Server.Start();
            }
            Click(view.Get<Button>("btnExit"));
        }

        /// <summary>
        /// DownLoadWin, which saves the finished pictures: a failed file is retried in a new window
        /// and its success reaches the first window's listener; a file it can't read ends the queue.
        /// </summary>
        [AvaloniaFact]
        public async Task TransfersRetryTheFailedFilesAndEndAtAFileThatCantBeRead()
        {
            App.mainWindow.Show();
            var net = NetCommunication.netCommunication;
            net.GetTokenFunc();
            // Two uploads are made, but only the first is stored at first, so downloading the
            // second fails and a retry box appears.
            var stored = await net.TPostImageUpLoad(StartFunType.home);
            var later = await net.TPostImageUpLoad(StartFunType.home);
            var picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bitmap = new System.Drawing.Bitmap(40, 30))
                bitmap.Save(picture, ImageFormat.Png);
            new OssStore(stored.Item3, picture, stored.Item2).PutObject();
            TransferFileInfo Down(string url) => new TransferFileInfo { Type = QueryType.DownLoad, Url = url, Filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png") };

            var win = new DownLoadWin();
            System.ComponentModel.AsyncCompletedEventArgs completed = null;
            win.LastFileCompleted += (s, e) => completed = e;
            var files = new System.Collections.Generic.List<TransferFileInfo> { Down(stored.Item1), Down(later.Item1) };
            win.TransferFiles(files);
            win.Show(App.mainWindow);
            var retry = await Dialog<MessageBox>();
            // The second picture is stored before Yes is clicked, so the retry succeeds.
            new OssStore(later.Item3, picture, later.Item2).PutObject();
            Click(retry.Get<Button>("YesButton"));
            await Wait.Until(() => completed != null);
            Assert.True(win.TransferSucceeded);
            // The retried download holds the stored picture's bytes.
            Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(files[1].Filename));

            // An upload entry whose local file does not exist is the file that can't be read.
            var missing = new TransferFileInfo { Type = QueryType.UpLoad, Url = later.Item1, Filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png") };
            var ended = new DownLoadWin();
            ended.TransferFiles(new System.Collections.Generic.List<TransferFileInfo> { Down(stored.Item1), missing });
            ended.Show(App.mainWindow);
            var error = await Dialog<MessageBox>();
            // The error box's text starts with "Error:", and the transfer window is already hidden
            // when it appears.
            Assert.StartsWith("Error:", error.Get<TextBlock>("MessageText").Text);
            Assert.False(ended.IsVisible);
            Click(error.Get<Button>("YesButton"));
        }

        [AvaloniaFact]
        public async Task MessageBoxShowsTitleMessageAndButtonsAndClosesWithItsResult()
        {
            App.mainWindow.Show();
            var yesNo = new MessageBox("Title", "Message", MessageBox.MessageBoxButtons.YesNo);
            var result = yesNo.ShowDialog<int>(App.mainWindow);
            Assert.Equal("Title", yesNo.Get<TextBlock>("TitleText").Text);
            Assert.Equal("Message", yesNo.Get<TextBlock>("MessageText").Text);
            // No closes the dialog with result 0, and Yes closes it with 1; in OK mode NoButton is
            // hidden.
            Click(yesNo.Get<Button>("NoButton"));
            Assert.Equal(0, await result);

            var ok = new MessageBox("Title", "Message", MessageBox.MessageBoxButtons.OK);
            result = ok.ShowDialog<int>(App.mainWindow);
            Assert.False(ok.Get<Button>("NoButton").IsVisible);
            Assert.Equal("确定", ok.Get<Button>("YesButton").Content);
            Click(ok.Get<Button>("YesButton"));
            Assert.Equal(1, await result);
        }
    }
}
