/*
 * A window that sends a queue of file transfers through a single WebClient, one at a time, and
 * shows each one's progress on a progress bar. TransferFiles starts the first entry. Each
 * completion counts a success or records a failure, advances the index and starts the next entry;
 * upload completions are passed into the download completion handler. When every file has
 * succeeded it raises LastFileCompleted, sets TransferSucceeded and closes. If the queue ends with
 * failures, it asks the user whether to retry only the failed files in a new window. The counters
 * and the failed list are never reset, so each window runs a single queue.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using pelneza;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace pelneza.Views
{
    public class DownLoadWin : Window
    {

        /// <summary>
        /// One client carries both downloads and uploads, and a WebClient allows only one pending
        /// async operation, so files must go strictly in sequence.
        /// </summary>
        public WebClient Downloader = null;
        /// <summary>
        /// Index in FileInfos of the entry now in flight; after a completion it also equals the
        /// number of entries finished.
        /// </summary>
        private int m_FileIndex;
        /// <summary>
        /// Error-free completions; equal to FileInfos.Count only when the whole queue succeeded.
        /// </summary>
        private int m_SucceededCount;
        private System.Threading.Thread m_Thrd = null;
        private ProgressBar m_ProgressBar;
        /// <summary>
        /// Set while a queue runs so that a second TransferFiles call is ignored.
        /// </summary>
        private bool m_runing = false;
        //出错了是否选择更新
        public bool update = false;

        //待传文件列表
        public List<TransferFileInfo> FileInfos;

        //传送失败文件列表
        private List<TransferFileInfo> m_failedList = new List<TransferFileInfo>();
        /// <summary>
        /// Raised only on full success, either directly or through a retry window's own success.
        /// </summary>
        public event AsyncCompletedEventHandler LastFileCompleted;

        private bool m_TransferSucceeded = false;

        public bool TransferSucceeded
        {
            get
            {
                return m_TransferSucceeded;
            }
            set
            {
                m_TransferSucceeded = value;
            }
        }
        /// <summary>
        /// Both download and upload events of the same client are hooked, so either kind of
        /// completion advances the queue; the progress bar can only be found after the XAML load
        /// has created it.
        /// </summary>
        public DownLoadWin()
        {
            this.InitializeComponent();
            Downloader = new WebClient();
            m_ProgressBar = this.FindControl<ProgressBar>("AvaloniaProgressBar");

            Downloader.DownloadProgressChanged += Downloader_DownloadProgressChanged;
            Downloader.DownloadFileCompleted += Client_DownloadFileCompleted;

            Downloader.UploadProgressChanged += Client_UploadProgressChanged;
            Downloader.UploadDataCompleted += Client_UploadDataCompleted;
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private void Downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            m_ProgressBar.Value = e.ProgressPercentage;
        }

        private void Client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            m_ProgressBar.Value = e.ProgressPercentage;
        }
        /// <summary>
        /// An empty list or a running queue returns with nothing changed; only the first file
        /// starts here, and the rest are chained from the completion handler.
        /// </summary>
        public void TransferFiles(List<TransferFileInfo> fileInfos)
        {
            if (fileInfos.Count == 0)
            {
                return;
            }

            if (m_runing)
            {
                return;
            }
            m_runing = true;

            FileInfos = fileInfos;

            var text = this.FindControl<TextBlock>("FailedCount");
            // The block named FailedCount is given the total number of queued files.
            text.Text = fileInfos.Count.ToString();

            TransferOneFile(fileInfos[0]);
        }

        /// <summary>
        /// A DownLoad entry is saved to its Filename; any other type reads the whole file into
        /// memory and POSTs it, and ReadAllBytes throws before anything is sent if the file cannot
        /// be read.
        /// </summary>
        private void TransferOneFile(TransferFileInfo fileInfo)
        {
            var tipBlock = this.FindControl<TextBlock>("TransferBlock");
            if (fileInfo.Type == Net_Modle.QueryType.DownLoad)
            {
                tipBlock.Text = "正在下载:" + Path.GetFileName(fileInfo.Filename);
                Downloader.DownloadFileAsync(new Uri(fileInfo.Url), fileInfo.Filename, fileInfo);
            }
            else
            {
                tipBlock.Text = "正在上传:" + Path.GetFileName(fileInfo.Filename);
                Downloader.UploadDataAsync(new Uri(fileInfo.Url), "POST", File.ReadAllBytes(fileInfo.Filename), fileInfo);
            }
        }

        /// <summary>
        /// async void because it awaits the retry dialog.
        /// </summary>
        private async void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // A cancelled transfer closes without raising LastFileCompleted and leaves
                // m_runing set.
                if (e.Cancelled)
                {
                    this.Close();//退出整个下载过程
                    return;
                }

                if (e.Error == null)
                {
                    m_SucceededCount++;
                }
                else
                {
                    // The failed entry is found by m_FileIndex rather than e.UserState, which
                    // relies on one transfer running at a time.
                    m_failedList.Add(this.FileInfos[m_FileIndex]);
                    SetTip("错误信息:" + e.Error.Message);
                }
                // Example: with 3 files where the second fails, the third completion leaves index
                // 3 and succeeded 2, so the success check misses and the end-of-queue branch
                // reports 1 failure.
                m_FileIndex++;
                // Success is checked before the end of the queue, so a fully successful run never
                // shows the dialog.
                if (this.FileInfos.Count == m_SucceededCount)
                {
                    LastFileCompleted?.Invoke(this, e);

                    m_runing = false;
                    m_TransferSucceeded = true;
                    this.Close();
                }
                else if (m_FileIndex == this.FileInfos.Count)
                {
                    var dialog = new MessageBox("状态", "失败" + (m_FileIndex - m_SucceededCount).ToString() + "个,尝试下载失败文件", MessageBox.MessageBoxButtons.YesNo);
                    var answer = await dialog.ShowDialog<int>(App.mainWindow);
                    //如果出错了是否重新下载

                    if (answer == 1)
                    {
                        // The retry runs in a fresh window with its own counters, over only the
                        // failed files; its full success counts as this transfer's.
                        var win = new DownLoadWin();
                        win.LastFileCompleted += (s, a) => { m_TransferSucceeded = true; LastFileCompleted?.Invoke(this, a); };
                        win.TransferFiles(m_failedList);
                        win.Show();

                    }
                    // This window closes whether or not a retry was chosen; the retry window lives
                    // on by itself.
                    m_runing = false;
                    this.Close();
                }
                else
                {
                    // The success count is shown only between files, since both final branches
                    // close the window.
                    var text = this.FindControl<TextBlock>("SucceededCount");
                    text.Text = m_SucceededCount.ToString();

                    TransferOneFile(this.FileInfos[m_FileIndex]);
                }
            }
            catch (Exception ex)
            {
                // A Win32Exception closes quietly, with no dialog and m_runing left set.
                if (ex.GetType() == typeof(Win32Exception))
                {
                    this.Close();//退出整个下载过程
                    return;
                }

                // The dialog is posted to the UI thread and not awaited, so Close below runs
                // before the dialog appears; the mask covers the main window only while it is
                // shown.
                Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    App.mainWindow.AppMaskVisiable = true;
                    var dialog = new MessageBox("状态", "Error:" + ex.Message + "\n Trace:" + ex.StackTrace, MessageBox.MessageBoxButtons.OK);
                    await dialog.ShowDialog(App.mainWindow);
                    App.mainWindow.AppMaskVisiable = false;
                });
                // The queue can't go on: the transfer ends here, as a cancelled one does.
                m_runing = false;
                this.Close();
                return;
            }
        }
        /// <summary>
        /// The upload result is rewrapped so that both kinds of transfer share one path of queue
        /// logic.
        /// </summary>
        private void Client_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            this.Client_DownloadFileCompleted(sender, new AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
        }

        /// <summary>
        /// Posted to the UI thread; it writes the same block TransferOneFile uses, so the next
        /// file's label replaces the error text.
        /// </summary>
        public void SetTip(string tip)
        {
            Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                this.FindControl<TextBlock>("TransferBlock").Text = tip;
            });
        }
    }
}
