/*
 * Overlays a mark image on a source image and uploads the composite to object storage, and
 * separately asks the server for smart-mark results for an uploaded image. ExecuteAsync runs the
 * overlay-and-upload path on the thread pool: it obtains upload info, composes into a temporary
 * file, puts that file and reports the outcome through UploadStateChanged.
 * GetSmartMarkResultsAsync queries by the key in uploadedKey, uploading the raw image first when
 * no key is held. The shared key links the two paths, filled by SetUploadedKey or by a prior
 * ExecuteAsync.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using jalrorio_remove_mark_ava;
using jalrorio_remove_mark_ava.Communication;
using jalrorio_remove_mark_ava.Models;
using UploadTasks;
using UploadTaskEvents;
using Logging;
using StringProtection;

namespace SmartMarkUploads
{
    internal class SmartMarkUploader : UploadTaskBase
    {
        /// <summary>
        /// Storage key of the uploaded image; while null or empty, QuerySmartMarksAsync uploads the
        /// image itself before querying.
        /// </summary>
        private string uploadedKey;
        private string markImageUrl;

        public SmartMarkUploader(string imagePath, string markImageUrl) : base(imagePath)
        {
            this.markImageUrl = markImageUrl;
        }

        public void SetUploadedKey(string key)
        {
            uploadedKey = key;
        }

        public override Task ExecuteAsync()
        {
            return Task.Run(() => UploadImageAsync());
        }

        public Task<List<SmartMarkResInfo>> GetSmartMarkResultsAsync()
        {
            return Task.Run(() => QuerySmartMarksAsync());
        }

        private async Task UploadImageAsync()
        {
            string tempPath = Path.Combine(PermanentData.TempPath, StringTable.Get(830));
            netCommunication.GetTokenFunc();
            UploadStateChanged?.Invoke(this, new UploadStateEventArgs(2, 20, "", "", null, null));
            Tuple<string, string, ossClientInfo> uploadInfo = await netCommunication.TPostImageUpLoad(ImageuploadTimestype.image_convert2_30wtimes, "", "");
            // A missing key or second item leaves nothing to upload against, so the failure event
            // carries an exception and no file is written.
            if (uploadInfo == null || string.IsNullOrEmpty(uploadInfo.Item1) || uploadInfo.Item2 == null)
            {
                UploadStateChanged?.Invoke(this, new UploadStateEventArgs(0, 100, "", "", null, new Exception(StringTable.Get(606))));
                return;
            }
            uploadedKey = uploadInfo.Item1;
            using WebClient client = new WebClient();
            byte[] markBytes = await client.DownloadDataTaskAsync(markImageUrl);
            using Bitmap markBitmap = new Bitmap(new MemoryStream(markBytes));
            using Bitmap image = new Bitmap(new MemoryStream(await client.DownloadDataTaskAsync(GetImagePath())));
            // DrawImage at a point scales by each image's DPI, so matching resolutions draws the
            // mark pixel for pixel from the top-left corner.
            markBitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            Graphics graphics = ImageUtil.GetHQGraphicsFromImage(image);
            graphics.DrawImage(markBitmap, 0, 0);
            graphics.Dispose();
            // The image keeps the downloaded file's format, which Save uses whatever the temp name
            // says.
            image.Save(tempPath);
            if (await new OssStore(uploadInfo.Item3, tempPath, uploadInfo.Item2).PutObjectAsync())
            {
                UploadStateChanged?.Invoke(this, new UploadStateEventArgs(3, 100, uploadedKey, "", null, null));
            }
            else
            {
                UploadStateChanged?.Invoke(this, new UploadStateEventArgs(0, 100, "", "", null, null));
            }
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }

        private async Task<List<SmartMarkResInfo>> QuerySmartMarksAsync()
        {
            Task<bool> putTask = null;
            string newKey = "";
            if (string.IsNullOrEmpty(uploadedKey))
            {
                netCommunication.GetTokenFunc();
                Tuple<string, string, ossClientInfo> uploadInfo = await netCommunication.TPostImageUpLoad(ImageuploadTimestype.CopyRight, "", "");
                if (uploadInfo == null || string.IsNullOrEmpty(uploadInfo.Item1) || uploadInfo.Item2 == null)
                {
                    UploadStateChanged?.Invoke(this, new UploadStateEventArgs(0, 100, "", "", null, new Exception(StringTable.Get(606))));
                    return null;
                }
                newKey = uploadInfo.Item1;
                putTask = new OssStore(uploadInfo.Item3, GetImagePath(), uploadInfo.Item2).PutObjectAsync();
                LogWriter.Write(StringTable.Get(640), RecordType.Diary);
            }
            // A failed put returns null without raising an event; when a key already existed,
            // putTask stays null and this check passes.
            if (putTask != null && !await putTask)
            {
                return null;
            }
            LogWriter.Write(StringTable.Get(728), RecordType.Diary);
            // For example, uploadedKey null and newKey "k1" queries "k1"; a set uploadedKey always
            // wins.
            Tuple<string, List<SmartMarkResInfo>> result = await netCommunication.TGetSmartMarkResInfo(string.IsNullOrEmpty(uploadedKey) ? newKey : uploadedKey);
            if (result != null)
            {
                return result.Item2;
            }
            return null;
        }
    }
}
