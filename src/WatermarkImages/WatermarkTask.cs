/*
 * Downloads an original image, draws a local watermark image over it at WatermarkPosition, uploads
 * the composite to object storage and reports progress through TaskStateChanged. StartInBackground
 * starts a background thread that only calls the async void UploadAsync, which requests upload
 * info, composes into a temporary file with ComposeFromUrl, puts that file and deletes it.
 * SetImagePaths can replace both paths before starting; the key from the upload info is kept in
 * UploadedKey and handed out in the success event.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using jalrorio_remove_mark_ava;
using jalrorio_remove_mark_ava.Communication;
using ImageTasks;
using ImageTaskEvents;
using Logging;
using StringProtection;

namespace WatermarkImages
{
    [Obsolete("2.0.1之后不再使用,使用LeqiEditImageFactory")]
    internal class WatermarkTask : ImageTaskBase
    {
        private string orgImagePath;
        private string watermarkImagePath;
        /// <summary>
        /// A Point struct, so the watermark sits at (0,0) until this is assigned.
        /// </summary>
        private Point watermarkPosition;
        private string uploadedKey;
        private NetCommunication netCommunication;

        private string OrgImagePath
        {
            get { return orgImagePath; }
            set { orgImagePath = value; }
        }

        private string WatermarkImagePath
        {
            get { return watermarkImagePath; }
            set { watermarkImagePath = value; }
        }

        private Point WatermarkPosition
        {
            get { return watermarkPosition; }
            set { watermarkPosition = value; }
        }

        private string UploadedKey
        {
            get { return uploadedKey; }
            set { uploadedKey = value; }
        }

        public WatermarkTask(string orgImagePath, string watermarkImagePath)
        {
            // Fetched once here and used for the token and upload-info calls.
            netCommunication = NetCommunication.GetNetCommunication();
            OrgImagePath = orgImagePath;
            WatermarkImagePath = watermarkImagePath;
        }

        public void SetImagePaths(string orgImagePath, string watermarkImagePath)
        {
            OrgImagePath = orgImagePath;
            WatermarkImagePath = watermarkImagePath;
        }

        /// <summary>
        /// async void, so nothing awaits it; the catch block is where its exceptions surface, as a
        /// logged message and a failure event.
        /// </summary>
        private async void UploadAsync()
        {
            try
            {
                netCommunication.GetTokenFunc();
                TaskStateChanged?.Invoke(this, new ImageTaskEventArgs(2, 20, null, null, null, null, false, null));
                Tuple<string, string, ossClientInfo> uploadInfo = await netCommunication.TPostImageUpLoad(ImageuploadTimestype.common_image_edit_waterkmark_filetype, "", "");
                if (uploadInfo == null || string.IsNullOrEmpty(uploadInfo.Item1) || uploadInfo.Item2 == null)
                {
                    TaskStateChanged?.Invoke(this, new ImageTaskEventArgs(0, 100, null, null, null, null, false, new Exception(StringTable.Get(606))));
                    return;
                }
                UploadedKey = uploadInfo.Item1;
                string tempPath = Path.Combine(PermanentData.TempPath, StringTable.Get(774));
                // Runs synchronously; a bad URL or unreadable watermark file throws into the catch
                // below.
                ComposeFromUrl(tempPath);
                if (await new OssStore(uploadInfo.Item3, tempPath, uploadInfo.Item2).PutObjectAsync())
                {
                    // Success passes the storage key and true; the failure branch passes neither
                    // and carries no exception.
                    TaskStateChanged?.Invoke(this, new ImageTaskEventArgs(3, 100, null, null, UploadedKey, null, true, null));
                }
                else
                {
                    TaskStateChanged?.Invoke(this, new ImageTaskEventArgs(0, 100, null, null, null, null, false, null));
                }
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write(StringTable.Get(816) + ex.Message, RecordType.Diary);
                TaskStateChanged?.Invoke(this, new ImageTaskEventArgs(0, 100, null, null, null, null, false, ex));
            }
        }

        private void ComposeFromUrl(string outputPath)
        {
            // FromFile keeps the watermark file locked until disposal, which the using guarantees
            // even when the download throws.
            using (Image watermark = Image.FromFile(WatermarkImagePath))
            {
                using (WebClient client = new WebClient())
                {
                    // new Uri needs an absolute address, so a relative OrgImagePath throws
                    // UriFormatException here.
                    using (MemoryStream stream = new MemoryStream(client.DownloadData(new Uri(OrgImagePath))))
                    {
                        using Bitmap source = new Bitmap(stream);
                        // Result copies the source size and pixel format (32bpp ARGB for an indexed
                        // one, which can't be drawn into), so a mark extending past the edge is
                        // clipped.
                        using Bitmap result = new Bitmap(source.Width, source.Height, ImageUtil.GetDrawablePixelFormat(source.PixelFormat));
                        Graphics graphics = ImageUtil.GetHQGraphicsFromImage(result);
                        graphics.DrawImage(source, 0, 0);
                        // Drawn after the source so it lands on top, scaled by the watermark's DPI
                        // relative to the result.
                        graphics.DrawImage(watermark, WatermarkPosition.X, WatermarkPosition.Y);
                        graphics.Dispose();
                        // A new in-memory bitmap has no file encoder of its own, so Save writes
                        // PNG whatever the extension.
                        result.Save(outputPath);
                    }
                }
            }
        }

        /// <summary>
        /// Same composition as ComposeFromUrl, but with both images read from local files.
        /// </summary>
        private void ComposeFromFile(string outputPath)
        {
            using (Image source = Image.FromFile(OrgImagePath))
            {
                using (Image watermark = Image.FromFile(WatermarkImagePath))
                {
                    using Bitmap result = new Bitmap(source.Width, source.Height, ImageUtil.GetDrawablePixelFormat(source.PixelFormat));
                    Graphics graphics = ImageUtil.GetHQGraphicsFromImage(result);
                    graphics.DrawImage(source, 0, 0);
                    graphics.DrawImage(watermark, WatermarkPosition.X, WatermarkPosition.Y);
                    graphics.Dispose();
                    result.Save(outputPath);
                }
            }
        }

        public override void StartInBackground()
        {
            // A background thread does not keep the process alive if the app exits mid-upload.
            new Thread(RunUpload) { IsBackground = true }.Start();
        }

        private void RunUpload()
        {
            // UploadAsync hands control back here at its first incomplete await, so this thread
            // ends early and later steps run on pool threads.
            UploadAsync();
        }
    }
}
