/*
 * Bindable entry for a past order, with an id, a sign, a time and an image URL, plus an action
 * that saves its image. DownHistoryImg asks for a path in a save dialog, keeps it in the savePath
 * field and starts an asynchronous download of ImgUrl. OnDownloadDataCompleted then decodes the
 * bytes into a bitmap, writes it to savePath and reports success or error in a message box on the
 * UI thread. The main window's mask is raised while that box is open. The path is shared only
 * through the field, so it must stay unchanged until the handler runs.
 */
using pelneza.Models;
using pelneza.ViewModels;
using System;
using System.Net;
using Avalonia.Controls;
using System.Drawing;
using System.IO;
using Avalonia.Threading;
using pelneza;
using pelneza.Views;
using System.Collections.Generic;

namespace pelneza.Models
{
    public class HistoryOrderInfo : ViewModelBase
    {


        private string iD;
        public string ID
        {
            get { return iD; }
            set
            {

                this.RaiseAndSetIfChanged(ref iD, value);
            }


        }


        private string orderSign;
        public string OrderSign
        {
            get { return orderSign; }
            set
            {

                this.RaiseAndSetIfChanged(ref orderSign, value);
            }
        }


        private string time;
        public string Time
        {
            get { return time; }
            set
            {

                this.RaiseAndSetIfChanged(ref time, value);
            }
        }


        private string imgUrl;
        public string ImgUrl
        {
            get { return imgUrl; }
            // ImgUrl is set without a change notification. DownHistoryImg reads it only after a
            // save path has been chosen.
            set { imgUrl = value; }
        }




        public async void DownHistoryImg()
        {
            SaveFileDialog sa = new SaveFileDialog();
            sa.Filters = new List<FileDialogFilter>
            {
                new FileDialogFilter
                {

                    Name = "图片",
                    Extensions = PermanentData.SupportedFileExtensions

                }
            };
            // If the dialog is cancelled, no path comes back and the check below skips the
            // download.
            savePath = await sa.ShowAsync(App.mainWindow);
            if (!string.IsNullOrEmpty(savePath))
            {


                WebClient client = new WebClient();

                client.DownloadDataAsync(new Uri(ImgUrl));
                client.DownloadDataCompleted += OnDownloadDataCompleted;
            }



        }


        /// <summary>
        /// Runs when the WebClient finishes. The sender is the client created in DownHistoryImg, so
        /// it is disposed first.
        /// </summary>
        private void OnDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();

            // On any download error, or data that can't be decoded or saved, nothing more is
            // written; only the error dialog is shown.
            var error = e.Error;
            if (error == null)
            {
                try
                {
                    // Bitmap resolves to System.Drawing's type here, because that namespace is
                    // imported and Avalonia's imaging namespace is not.
                    using (MemoryStream ms = new MemoryStream(e.Result))
                    using (Bitmap img = new Bitmap(ms))
                    {
                        img.Save(savePath);
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }
            if (error != null)
            {

                // The completion event may arrive off the UI thread, so the dialog and the mask
                // are only touched through the dispatcher.
                Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    App.mainWindow.AppMaskVisiable = true;
                    await new MessageBox("错误", "保存出错", MessageBox.MessageBoxButtons.OK).ShowDialog(App.mainWindow);
                    App.mainWindow.AppMaskVisiable = false;

                });
                // Returning here keeps the success dialog from also showing after an error.
                return;
            }

            Dispatcher.UIThread.InvokeAsync(async () =>
            {
                App.mainWindow.AppMaskVisiable = true;
                await new MessageBox("成功", "保存成功", MessageBox.MessageBoxButtons.OK).ShowDialog(App.mainWindow);
                App.mainWindow.AppMaskVisiable = false;

            });

        }



        /// <summary>
        /// Written by DownHistoryImg and read by the completion handler.
        /// </summary>
        private string  savePath;

    }
}
