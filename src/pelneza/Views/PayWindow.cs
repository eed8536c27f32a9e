/*
 * A payment window that closes with a PayResult telling its opener how it ended. The logging-in
 * constructor creates the view model and wires its callback. That callback posts its work to the
 * UI thread before closing the window. Each close path disposes the view model first. A separate
 * link opens a web page and leaves the window open.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using pelneza.ViewModels;
using System;
using System.Diagnostics;

namespace pelneza.Views
{
    public class PayWindow : Window
    {
        private bool _logIn;
        private PayWinViewModel _vm;
        public PayWindow(bool logIn, bool NewUser = false)
        {
            InitializeComponent();
            _logIn = logIn;
            _vm = new PayWinViewModel(logIn, NewUser);
            // Maps view-model codes to opener codes. Any exception gives -1, whatever the code.
            // Success (1) gives 0. Failed (-1) gives 1 with the parameters. ScanPayOK (3) gives 4
            // with the parameters.
            _vm.BillPayCallBack = (e, m) =>
            {
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    _vm?.Dispose();
                    if (m.Exception != null)
                    {
                        Close(new PayResult(-1, ex: m.Exception));
                        return;
                    }
                    if (m.PayResult == PayResults.Success)
                        Close(new PayResult(0));
                    else if (m.PayResult == PayResults.Failed)
                        Close(new PayResult(1, m.parmas));
                    else if (m.PayResult == PayResults.ScanPayOK)
                        Close(new PayResult(4, m.parmas));
                },DispatcherPriority.Normal);
            };
            DataContext = _vm;
        }
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
        /// <summary>
        /// Leaves _vm null, so every handler and ChangedComboCurrentIndex skip the view model.
        /// </summary>
        public PayWindow()
        {
            InitializeComponent();
        }

        public void ChangedComboCurrentIndex(int index)
        {
            if (_vm == null) return;
            _vm.ComboCurrentIndex = index;
        }
        /// <summary>
        /// Closes with 0, the same code as a successful payment.
        /// </summary>
        private void Border_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            _vm?.Dispose();
            Close(new PayResult(0));
        }

        private void Border_PointerReleased_1(object sender, PointerReleasedEventArgs e)
        {
            _vm?.Dispose();
            // Closes with 3, the refresh code.
            Close(new PayResult(3));
        }

        private void ButtonCancel_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            _vm?.Dispose();
            Close(new PayResult(2));
        }

        private void SecondBtnAction_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            ProcessStartInfo sInfo = new ProcessStartInfo(@"http://www.vip-shop.example?a=offer");
            // Shell execute hands the web address to the system's default handler.
            sInfo.UseShellExecute = true;
            Process p = new Process();
            p.StartInfo = sInfo;
            p.Start();
        }
    }
}
