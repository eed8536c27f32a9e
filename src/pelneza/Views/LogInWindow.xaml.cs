/*
 * Hosts the login dialog: the constructor creates a LogInViewModel, makes it the data context and
 * hands it a callback that receives the login outcome. That callback moves onto the UI thread,
 * disposes the view model and closes the window with true only when no exception was reported and
 * the login succeeded. An exception is logged as an error before closing with false. Closing the
 * window or releasing the close button also disposes the view model, and three pointer handlers
 * open help pages outside the application.
 */
using System.ComponentModel;
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using pelneza.ViewModels;

namespace pelneza.Views
{
    public class LogInWindow : Window
    {
        private LogInViewModel viewModel;
        
        public LogInWindow()
        {
            this.InitializeComponent();
            this.viewModel = new LogInViewModel();
            this.viewModel.LogInEventHandler = ViewModel_LogInEventHandler;
            this.DataContext = this.viewModel;
            this.Closing += LogInWindow_Closing;
        }

        private void LogInWindow_Closing(object sender, CancelEventArgs e)
        {
            this.viewModel?.Dispose();
        }

        void ViewModel_LogInEventHandler(object sender, LogInCallBackArgs e)
        {
            // The callback can arrive on any thread, while Close and other window work must run on
            // the UI thread, so the whole outcome check is dispatched there.
            Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(()=> {
                this.viewModel?.Dispose();
                if (e.exception!=null)
                {
                    Diary.DiaryLog.WriteRecord(e.exception.Message, RecordType.Error);
                    // The value passed to Close becomes the dialog result seen by a caller
                    // awaiting ShowDialog, so false reports that no login was completed.
                    this.Close(false);
                    return;
                }

                if (!e.LogIned)
                {
                    this.Close(false);
                    return;
                }
                this.Close(true);
            });
        }

        private void btnColse_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            this.viewModel?.Dispose();
            this.Close(false);
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private void AcceptCookie_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            var info = new ProcessStartInfo("https://docs.qq.com/s/u2tpuPbKd7G6aCYap08cg");
            // Shell execution lets the operating system open the address with its default handler
            // instead of trying to run it as a program.
            info.UseShellExecute = true;
            var process = new Process { StartInfo = info };
            process.Start();
        }

        private void KeypairPath_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            var info = new ProcessStartInfo("https://docs.qq.com/s/4LPsaPqi8JzZdwEEHqgWW");
            info.UseShellExecute = true;
            var process = new Process { StartInfo = info };
            process.Start();
        }

        private void InviteAddress_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            var info = new ProcessStartInfo("https://docs.qq.com/s/8nBGfbxRutLJLTwTF7rpE");
            info.UseShellExecute = true;
            var process = new Process { StartInfo = info };
            process.Start();
        }
    }
}
