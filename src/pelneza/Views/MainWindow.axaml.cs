using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using pelneza.Net_Modle;
using pelneza.ViewModels;

namespace pelneza.Views
{
    /// <summary>
    /// The main window: HomeView under the account buttons, the redeem and order overlays, the
    /// masks and the loading overlay.
    /// </summary>
    public class MainWindow : Window
    {
        private MainWindowViewModel vm;

        public MainWindow()
        {
            AvaloniaXamlLoader.Load(this);
            vm = new MainWindowViewModel();
            DataContext = vm;
            // Refresh in the pay window (status 1) opens it again.
            vm.mainVmCallbackEventHandler += (s, e) => { if (e.status == 1) vm.VipCost(); };
            this.Get<HomeView>("HomeView").HomeWinCallbackHandler += OnHomeWinCallback;
            this.Get<ExchangVIPView>("ExchangVIPView").ExchangeVipCallbackAEventHandler += OnExchangeVipCallback;
            this.Get<HistoryOrderListView>("HistoryOrderListView").HistoryCallbackEventHandler += (s, e) => ((Control)s).IsVisible = false;
        }

        /// <summary>
        /// The mask over the whole window while one of the program's dialogs is open.
        /// </summary>
        public bool AppMaskVisiable
        {
            get => vm.AppMaskVisi == true;
            set => vm.AppMaskVisi = value;
        }

        public bool AppLoadingWinIsVisiable
        {
            get => this.Get<Border>("LoadingBorder").IsVisible;
            set => this.Get<Border>("LoadingBorder").IsVisible = value;
        }

        private void OnExchangeClick(object sender, RoutedEventArgs e)
        {
            this.Get<ExchangVIPView>("ExchangVIPView").IsVisible = true;
        }

        private void OnHistoryClick(object sender, RoutedEventArgs e)
        {
            var view = this.Get<HistoryOrderListView>("HistoryOrderListView");
            view.IsVisible = true;
            view.InitWin();
        }

        /// <summary>
        /// Success hides the view and reloads the user's details; a refused code leaves it open.
        /// </summary>
        private async void OnExchangeVipCallback(object sender, ExchangeVipCallbackArgs e)
        {
            if (e.status != (int)ExchangeVipCallbackStatus.Failed)
                ((Control)sender).IsVisible = false;
            if (e.status == (int)ExchangeVipCallbackStatus.Close)
                return;
            if (e.status == (int)ExchangeVipCallbackStatus.Succeed)
            {
                if (vm.LogIn)
                    await vm.RefreshUserInfo();
                await ShowMessage("会员", "兑换成功");
            }
            else
                await ShowMessage("会员", e.Error?.Message ?? "兑换失败");
        }

        /// <summary>
        /// The finished picture: its payload holds the picture's path, the URL of the result and
        /// the group name; a failed run sends none.
        /// </summary>
        private async void OnHomeWinCallback(object sender, HomeWinCallbackArgs e)
        {
            if (e.status != HomeWinCallbackType.ToContrastWin)
                return;
            AppLoadingWinIsVisiable = false;
            var result = e.parmers as Tuple<string, string, string>;
            if (string.IsNullOrEmpty(result?.Item2))
            {
                await ShowMessage("保存", "没有完成的图片");
                return;
            }
            var dialog = new SaveFileDialog { InitialFileName = Path.GetFileName(result.Item1) };
            string path = await dialog.ShowAsync(this);
            if (string.IsNullOrEmpty(path))
                return;
            var win = new DownLoadWin();
            win.TransferFiles(new List<TransferFileInfo> { new TransferFileInfo { Type = QueryType.DownLoad, Url = result.Item2, Filename = path } });
            await win.ShowDialog(this);
        }

        private async Task ShowMessage(string title, string message)
        {
            AppMaskVisiable = true;
            await new MessageBox(title, message, MessageBox.MessageBoxButtons.OK).ShowDialog(this);
            AppMaskVisiable = false;
        }
    }
}
