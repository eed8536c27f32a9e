/*
 * Overlays a local logo image onto an image fetched from a URL and uploads the result, reporting
 * each stage through ImageGenerated events. Generate starts a background thread that calls
 * AddWatermarkAsync. That method first asks the server for an upload target, then has
 * DrawOnDownloadedImage write the merged picture to a temp file, and finally pushes that file with
 * OssStore. Progress events carry status 2 while working, status 3 with RemotePath on success, and
 * status 0 on any failure. The paths and Position are read only when drawing starts, after the
 * first await.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using BitmapGeneration;
using pelneza;
using pelneza.Communication;
using pelneza.Models;
using Diary;
using StringResources;
using WatermarkEvents;

namespace ImageWatermarking
{
    /// <summary>
    /// 本地编辑
    /// </summary>
    [Obsolete("2.0.1之后不再使用,使用LeqiEditImageFactory", false)]
    internal class WatermarkUploadTask : BitmapGenerator
    {
        /// <summary>
        /// Used as a URI by DrawOnDownloadedImage but as a local file path by ImageMergerByC.
        /// </summary>
        private string orgImagePath;//影片/原始图片地址
        private string logoImagePath;//要添加的图片/Logo
        private Point position;//左上角位置
        private string remotePath;//远程路径
        private NetCommunication netClient;//网络通信

        /// <summary>
        /// 原始图片/影片地址
        /// </summary>
        private string OrgImagePath { get => orgImagePath; set => orgImagePath = value; }

        /// <summary>
        /// 要添加的图片/Logo
        /// </summary>
        private string LogoImagePath
        {
            get
            {
                return logoImagePath;
            }
            set
            {
                logoImagePath = value;
            }
        }

        /// <summary>
        /// 左上角位置
        /// </summary>
        private Point Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }
        /// <summary>
        /// 远程路径
        /// </summary>
        private string RemotePath
        {
            get
            {
                return remotePath;
            }
            set
            {
                remotePath = value;
            }
        }

        /// <summary>
        /// Takes its network client from NetCommunication.GetNetCommunication. Position is not set
        /// here.
        /// </summary>
        public WatermarkUploadTask(string org, string mark)
        {
            netClient = NetCommunication.GetNetCommunication();
            OrgImagePath = org;
            LogoImagePath = mark;
        }

        /// <summary>
        /// 重新初始化类的所有属性参数
        /// </summary>
        /// <param name="org"></param>
        /// <param name="mark"></param>
        public void UpdatePaths(string org, string mark)
        {
            OrgImagePath = org;
            LogoImagePath = mark;
        }

        /// <summary>
        /// 在图片中添加水印并上传
        /// </summary>
        private async void AddWatermarkAsync()
        {
            try
            {
                netClient.GetTokenFunc();

                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(2, 20));
                // Item1 becomes the remote address reported on success, Item2 is passed to
                // OssStore as the upload target, and Item3 holds the storage client info. A null
                // tuple, an empty Item1 or a null Item2 ends the run before anything is drawn.
                Tuple<string, string, ossClientInfo> uploadInfo = await netClient
                       .TPostImageUpLoad(StartFunType.starryNight, string.Empty, String.Empty);
                if (uploadInfo == null || string.IsNullOrEmpty(uploadInfo.Item1) || uploadInfo.Item2 == null)
                {
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100, error: new Exception(StringTable.Lookup(1146))));
                    return;
                }
                RemotePath = uploadInfo.Item1;
                // The temp file name comes from a string resource, so every run writes to the same
                // path and overwrites the previous file.
                string tempPath = Path.Combine(PermanentData.TempPath, StringTable.Lookup(1324));
                DrawOnDownloadedImage(tempPath);
                var uploaded = await new OssStore(uploadInfo.Item3
                    , tempPath, uploadInfo.Item2).PutObjectAsync();
                // A failed upload reports status 0 with no Error set, unlike the other failure
                // paths.
                if (uploaded == true)
                {
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(3, 100, remoteUrl: RemotePath, isSuccess: true));
                }
                else
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100));
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
                tempPath = null;
            }
            catch (Exception ex)
            {
                DiaryLog.WriteRecord(string.Concat(StringTable.Lookup(1366), ex.Message), RecordType.Diary);
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100, error: ex));
            }
        }
        /// <summary>
        /// 系统方法方式
        /// </summary>
        private void DrawOnDownloadedImage(string tempPng)
        {
            using (var logo = Image.FromFile(LogoImagePath))
            {
                using (WebClient wc = new WebClient())
                {
                    using (MemoryStream ms = new MemoryStream(wc.DownloadData(new Uri(OrgImagePath))))
                    {
                        using (Bitmap orgmap = new Bitmap(ms))
                        {
                            // A fresh bitmap of the same size and pixel format (32bpp ARGB for an
                            // indexed one, which can't be drawn into) is drawn into, so the saved
                            // file does not keep the downloaded stream open.
                            using var bitmap = new Bitmap(orgmap.Width, orgmap.Height, ImageUtil.GetDrawablePixelFormat(orgmap.PixelFormat));
                            var graphics = ImageUtil.GetHQGraphicsFromImage(bitmap);
                            graphics.DrawImage(orgmap, 0, 0);
                            graphics.DrawImage(logo, Position.X,
                                Position.Y);
                            // The Graphics is disposed before Save so that every drawing call has
                            // been applied to the bitmap.
                            graphics.Dispose();
                            bitmap.Save(tempPng);
                        }
                    }

                }

            }
        }
        /// <summary>
        /// 图片合并方式
        /// </summary>
        private void ImageMergerByC(string tempPng)
        {
            using (Image imgOrg = Image.FromFile(OrgImagePath))
            {
                using (Image imgLogo = Image.FromFile(LogoImagePath))
                {
                    using var bitmap = new Bitmap(imgOrg.Width, imgOrg.Height, ImageUtil.GetDrawablePixelFormat(imgOrg.PixelFormat));
                    var graphics = ImageUtil.GetHQGraphicsFromImage(bitmap);
                    graphics.DrawImage(imgOrg, 0, 0);
                    graphics.DrawImage(imgLogo, Position.X,
                        Position.Y);
                    graphics.Dispose();
                    bitmap.Save(tempPng);
                }

            }
        }



        /// <summary>
        /// 普通方法开始加载水印图片
        /// </summary>
        public override void Generate()
        {
            // A background thread does not keep the process alive, so closing the app can cut off
            // an upload in progress.
            Thread thread = new Thread(ThreadDrawImg)
            {
                IsBackground = true
            };
            thread.Start();
        }


        /// <summary>
        /// This task only produces a remote file, so it has no in-memory Avalonia bitmap to return.
        /// </summary>
        public override Avalonia.Media.Imaging.Bitmap CreateBitmap()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 在线程中开始加载水印图片
        /// </summary>
        private void ThreadDrawImg()
        {
            AddWatermarkAsync();
        }
    }
}
