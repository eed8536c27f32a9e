/*
 * Removes watermarks from one image through remote services and reports each step through the
 * ImageGenerated callback, whose arguments carry a stage (0 for an error, 2 for progress, 3 for a
 * finished result), a progress value and, where known, paths, ids or an exception. Generate starts
 * RemoveMark on a background thread. RemoveMark uploads the source image and an optional mask to
 * OSS locations handed out by NetCommunication, waits for both uploads, then asks the service to
 * remove the marks and stores the returned path for the next run. ProcessImage follows the same
 * upload pattern against a preview endpoint and keeps an order number between runs. UploadSource,
 * OssTransforResulter, NotifyPreview and OnDownloadDataCompleted form a callback chain that ends
 * with the result decoded into the Bitmap returned by CreateBitmap. All of these share the private
 * path, id and order-number fields, so a repeated call reuses what earlier runs stored instead of
 * uploading again.
 */
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using App.Bootstrap;
using BitmapGeneration;
using Diary;
using StringResources;
using WatermarkEvents;
using jalrorio_remove_mark_ava;
using jalrorio_remove_mark_ava.Communication;
using jalrorio_remove_mark_ava.Models;

namespace WatermarkRemoval
{
    /// <summary>
    /// 生图服务
    /// </summary>
    [Obsolete("2.0.1之后不再使用,使用LeqiEditImageFactory")]
    internal class WatermarkRemovalTask : BitmapGenerator
    {
        /// <summary>
        /// Local file path given to the constructor; its file name is sent when asking for an
        /// upload location, and the file itself is what OssStore uploads.
        /// </summary>
        string sourcePath;

        string GetSourcePath()
        {
            return sourcePath;
        }

        void SetSourcePath(string value)
        {
            sourcePath = value;
        }

        /// <summary>
        /// Object path returned as Item1 by GetUploadOssPath. While it is empty, UploadSource
        /// uploads the source; once set, later calls skip the upload and it is reported in progress
        /// events.
        /// </summary>
        string uploadedPath;

        string GetUploadedPath()
        {
            return uploadedPath;
        }

        void SetUploadedPath(string value)
        {
            uploadedPath = value;
        }

        /// <summary>
        /// Result path (Item3) from the last successful PostPreviewImg; when set, ProcessImage
        /// sends it instead of the uploaded source path.
        /// </summary>
        string processedPath;

        string GetProcessedPath()
        {
            return processedPath;
        }

        void SetProcessedPath(string value)
        {
            processedPath = value;
        }

        /// <summary>
        /// OSS object path of the mask uploaded by ProcessImage, passed on to PostPreviewImg; it is
        /// not set by a run without a mask.
        /// </summary>
        string previewUploadPath;

        string GetPreviewUploadPath()
        {
            return previewUploadPath;
        }

        void SetPreviewUploadPath(string value)
        {
            previewUploadPath = value;
        }

        /// <summary>
        /// 订单号(内部使用)
        /// </summary>
        string outTradeNo;

        /// <summary>
        /// Empty until ProcessImage gets a PostPreviewImg answer; once set, later ProcessImage runs
        /// skip the token fetch and the source upload.
        /// </summary>
        string OutTradeNo
        {
            get
            {
                return outTradeNo;
            }
            set
            {
                outTradeNo = value;
            }
        }

        /// <summary>
        /// Local mask file; ProcessImage and RemoveMark upload it only when this is non-empty.
        /// </summary>
        string maskPath;

        string GetMaskPath()
        {
            return maskPath;
        }

        void SetMaskPath(string value)
        {
            maskPath = value;
        }

        /// <summary>
        /// Single rectangle from the first constructor, sent with NotifyUploadSuccess by
        /// NotifyPreview and DownloadResult.
        /// </summary>
        LocalRect mark;

        LocalRect GetMark()
        {
            return mark;
        }

        void SetMark(LocalRect value)
        {
            mark = value;
        }

        /// <summary>
        /// 水印方位集合 
        /// </summary>
        List<LocalRect> markRects;

        List<LocalRect> GetMarkRects()
        {
            return markRects;
        }

        /// <summary>
        /// UpdateMarkRects replaces the whole list; ProcessImage hands it to PostPreviewImg as is.
        /// </summary>
        void SetMarkRects(List<LocalRect> value)
        {
            markRects = value;
        }

        /// <summary>
        /// Taken from NetCommunication.GetNetCommunication in both constructors and used for every
        /// service call here.
        /// </summary>
        NetCommunication netCommunication;

        /// <summary>
        /// Assigned only by the two download handlers.
        /// </summary>
        Bitmap resultBitmap;

        /// <summary>
        /// Single-rectangle form: markRects is left unassigned, so PostPreviewImg would receive
        /// null rectangles unless UpdateMarkRects is called.
        /// </summary>
        public WatermarkRemovalTask(string path, LocalRect mark)
        {
            Bootstrapper.Initialize();
            netCommunication = NetCommunication.GetNetCommunication();
            SetSourcePath(path);
            SetMark(mark);
        }

        /// <summary>
        /// Multi-rectangle form: markRects starts as an empty list to be filled through
        /// UpdateMarkRects, and mark keeps its default value.
        /// </summary>
        public WatermarkRemovalTask(string path)
        {
            Bootstrapper.Initialize();
            netCommunication = NetCommunication.GetNetCommunication();
            SetSourcePath(path);
            SetMarkRects(new List<LocalRect>());
        }

        /// <summary>
        /// When the source is already uploaded, the upload is skipped and the flow goes straight to
        /// NotifyPreview. Otherwise NotifyPreview runs from the upload callback once State reaches
        /// 200.
        /// </summary>
        async void UploadSource()
        {
            if (string.IsNullOrEmpty(GetUploadedPath()))
            {
                // Only the file name of the source is sent; the directory part is dropped.
                var ossInfo = await netCommunication.GetUploadOssPath(Path.GetFileName(GetSourcePath()));
                // No answer, or one without all three parts (Item1 the object path, Item2
                // non-empty, Item3 for OssStore), raises an error at stage 0 and uploads nothing.
                if (ossInfo == null || string.IsNullOrEmpty(ossInfo.Item1) || string.IsNullOrEmpty(ossInfo.Item2) || ossInfo.Item3 == null)
                {
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 0, null, null, null, null, false, new Exception(StringTable.Lookup(1076))));
                    return;
                }
                // Storing Item1 here is what makes a second UploadSource call skip straight to
                // NotifyPreview.
                SetUploadedPath(ossInfo.Item1);
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(2, 30, GetUploadedPath(), null, null, null, false, null));
                var store = new OssStore(ossInfo.Item3, GetSourcePath(), GetUploadedPath());
                // The callback is attached before PutObject, so a completion that arrives while
                // PutObject is still running is not missed; it continues the flow in
                // OssTransforResulter.
                store.OssTransforResult = OssTransforResulter;
                store.PutObject();
            }
            else
            {
                NotifyPreview();
            }
        }

        /// <summary>
        /// OSS upload callback. A failed upload is raised as an error at stage 0; only State 200
        /// (done) moves the flow on to NotifyPreview, and other states are ignored.
        /// </summary>
        void OssTransforResulter(object sender, OssTransforResulterArgs e)
        {
            if (e.Ex != null)
            {
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100, null, null, null, null, false, e.Ex));
                return;
            }
            if (e.State == 200)
            {
                DiaryLog.WriteRecord(StringTable.Lookup(1036), RecordType.Diary);
                NotifyPreview();
            }
        }

        async void NotifyPreview()
        {
            ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(2, 52, GetUploadedPath(), null, null, null, false, null));
            // Item2 of the answer is logged and then used as the URL of the result image, so the
            // answer must carry it.
            var notify = await netCommunication.NotifyUploadSuccess(GetUploadedPath(), GetMark());
            DiaryLog.WriteRecord(StringTable.Lookup(1302) + notify.Item2, RecordType.Diary);
            ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(2, 90, GetUploadedPath(), null, null, null, false, null));
            // The download runs asynchronously; OnDownloadDataCompleted disposes this client and
            // decodes the bytes.
            var client = new WebClient();
            client.DownloadDataCompleted += OnDownloadDataCompleted;
            client.DownloadDataAsync(new Uri(notify.Item2));
        }

        /// <summary>
        /// Set this before ProcessImage or RemoveMark for the mask to be uploaded; an empty value
        /// skips the mask upload.
        /// </summary>
        public void UpdateMaskPath(string value)
        {
            SetMaskPath(value);
        }

        public void UpdateMarkRects(List<LocalRect> value)
        {
            SetMarkRects(value);
        }

        /// <summary>
        /// 提交
        /// </summary>
        async void ProcessImage()
        {
            // Any exception thrown while calling the services or reading the upload results is
            // reported as a stage 0 event carrying that exception.
            try
            {
                // The target path is only logged here; ProcessImage does not otherwise use it.
                if (string.IsNullOrEmpty(GetTargetPath()))
                {
                    DiaryLog.WriteRecord(StringTable.Lookup(1096), RecordType.Diary);
                }
                else
                {
                    DiaryLog.WriteRecord(StringTable.Lookup(1128) + GetTargetPath(), RecordType.Diary);
                }
                Task<bool> maxResult = null;
                Task<bool> previewResult = null;
                // No order number means no earlier successful run, so a token is fetched and the
                // source is uploaded; later runs reuse the stored upload and processed paths.
                if (string.IsNullOrEmpty(OutTradeNo))
                {
                    netCommunication.GetTokenFunc();
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(2, 20, GetUploadedPath(), null, null, null, false, null));
                    var ossInfo = await netCommunication.GetUploadOssPath(Path.GetFileName(GetSourcePath()));
                    if (ossInfo == null || string.IsNullOrEmpty(ossInfo.Item1) || string.IsNullOrEmpty(ossInfo.Item2) || ossInfo.Item3 == null)
                    {
                        ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100, null, null, null, null, false, new Exception(StringTable.Lookup(1146))));
                        return;
                    }
                    SetUploadedPath(ossInfo.Item1);
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(2, 30, GetUploadedPath(), null, null, null, false, null));
                    var ossStoreMax = new OssStore(ossInfo.Item3, GetSourcePath(), GetUploadedPath());
                    maxResult = ossStoreMax.PutObjectAsync();
                    maxResult.Start();
                    DiaryLog.WriteRecord(StringTable.Lookup(1180), RecordType.Diary);
                }
                // The mask is uploaded on every run that has a mask path, at a location requested
                // anew, and previewUploadPath is overwritten with it.
                if (!string.IsNullOrEmpty(GetMaskPath()))
                {
                    var previewInfo = await netCommunication.GetUploadOssPath(Path.GetFileName(GetMaskPath()));
                    if (previewInfo == null || string.IsNullOrEmpty(previewInfo.Item1) || string.IsNullOrEmpty(previewInfo.Item2) || previewInfo.Item3 == null)
                    {
                        ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 0, null, null, null, null, false, new Exception(StringTable.Lookup(1196))));
                        return;
                    }
                    SetPreviewUploadPath(previewInfo.Item1);
                    var ossStorePreview = new OssStore(previewInfo.Item3, GetMaskPath(), GetPreviewUploadPath());
                    previewResult = ossStorePreview.PutObjectAsync();
                    previewResult.Start();
                    DiaryLog.WriteRecord(StringTable.Lookup(1234), RecordType.Diary);
                }
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(2, 53, GetUploadedPath(), null, null, null, false, null));
                // Reading Result waits for each upload in turn; a false result from either reports
                // the same error at stage 0 and nothing is posted.
                if (maxResult != null && !maxResult.Result)
                {
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100, null, null, null, null, false, new Exception(StringTable.Lookup(1250))));
                    return;
                }
                if (previewResult != null && !previewResult.Result)
                {
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100, null, null, null, null, false, new Exception(StringTable.Lookup(1250))));
                    return;
                }
                DiaryLog.WriteRecord(StringTable.Lookup(1268), RecordType.Diary);
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(2, 90, GetUploadedPath(), null, null, null, false, null));
                // Sends the previous result when there is one, otherwise the uploaded source, so
                // repeated runs build on the latest output; OutTradeNo is empty on the first run.
                var postResult = await netCommunication.PostPreviewImg(string.IsNullOrEmpty(GetProcessedPath()) ? GetUploadedPath() : GetProcessedPath(), GetPreviewUploadPath(), GetMarkRects(), OutTradeNo);
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(2, 95, GetUploadedPath(), null, null, null, false, null));
                if (postResult == null)
                {
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100, null, null, null, null, false, new Exception(StringTable.Lookup(1284))));
                    return;
                }
                // Item2 becomes the order number and Item3 the processed path for the next run;
                // the stage 3 event carries Item4, that order number and Item1.
                OutTradeNo = postResult.Item2;
                SetProcessedPath(postResult.Item3);
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(3, 100, null, postResult.Item4, OutTradeNo, postResult.Item1, false, null));
                maxResult = null;
                previewResult = null;
            }
            catch (Exception ex)
            {
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100, null, null, null, null, false, ex));
            }
        }

        /// <summary>
        /// Result path from the last successful RemoveMark. UpdateTargetPath can preset it, in
        /// which case the first removal works on that path instead of the uploaded source.
        /// </summary>
        string targetPath;

        string GetTargetPath()
        {
            return targetPath;
        }

        void SetTargetPath(string value)
        {
            targetPath = value;
        }

        /// <summary>
        /// Image id (Item1) from TPostImageUpLoad for the source; once set, RemoveMark does not
        /// upload the source again.
        /// </summary>
        string sourceImageId;

        string GetSourceImageId()
        {
            return sourceImageId;
        }

        void SetSourceImageId(string value)
        {
            sourceImageId = value;
        }

        /// <summary>
        /// Id of the uploaded mask passed to TPostRatermarkRemove; it is only assigned when a mask
        /// path is set, so it keeps an earlier run's value if the mask path is cleared.
        /// </summary>
        string maskImageId;

        string GetMaskImageId()
        {
            return maskImageId;
        }

        void SetMaskImageId(string value)
        {
            maskImageId = value;
        }

        public void UpdateTargetPath(string value)
        {
            SetTargetPath(value);
        }

        async void RemoveMark()
        {
            try
            {
                // Unlike ProcessImage, the upload tasks here are awaited rather than read through
                // Result, and the source and the mask each get their own id and object key from
                // TPostImageUpLoad.
                Task<bool> maxResult = null;
                Task<bool> previewResult = null;
                if (string.IsNullOrEmpty(GetSourceImageId()))
                {
                    netCommunication.GetTokenFunc();
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(2, 20, GetUploadedPath(), null, null, null, false, null));
                    // Item1 is kept as the image id and Item2 is the object key handed to OssStore
                    // along with Item3; only Item1 and Item2 are checked before use.
                    var ossInfo = await netCommunication.TPostImageUpLoad(0, string.Empty, string.Empty);
                    if (ossInfo == null || string.IsNullOrEmpty(ossInfo.Item1) || ossInfo.Item2 == null)
                    {
                        ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100, null, null, null, null, false, new Exception(StringTable.Lookup(1146))));
                        return;
                    }
                    SetSourceImageId(ossInfo.Item1);
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(2, 30, GetSourceImageId(), null, null, null, false, null));
                    var ossStoreMax = new OssStore(ossInfo.Item3, GetSourcePath(), ossInfo.Item2);
                    // Both upload tasks are obtained before either is awaited below.
                    maxResult = ossStoreMax.PutObjectAsync();
                    DiaryLog.WriteRecord(StringTable.Lookup(1180), RecordType.Diary);
                }
                if (!string.IsNullOrEmpty(GetMaskPath()))
                {
                    var maskInfo = await netCommunication.TPostImageUpLoad(0, string.Empty, string.Empty);
                    if (maskInfo == null || string.IsNullOrEmpty(maskInfo.Item1) || maskInfo.Item2 == null)
                    {
                        ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100, null, null, null, null, false, new Exception(StringTable.Lookup(1196))));
                        return;
                    }
                    SetMaskImageId(maskInfo.Item1);
                    var ossStorePreview = new OssStore(maskInfo.Item3, GetMaskPath(), maskInfo.Item2);
                    previewResult = ossStorePreview.PutObjectAsync();
                    DiaryLog.WriteRecord(StringTable.Lookup(1234), RecordType.Diary);
                }
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(2, 53, GetSourceImageId(), null, null, null, false, null));
                // A false result from either upload ends the run with the same stage 0 error; the
                // mask upload is checked only after the source upload succeeded.
                if (maxResult != null && await maxResult == false)
                {
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100, null, null, null, null, false, new Exception(StringTable.Lookup(1250))));
                    return;
                }
                if (previewResult != null && await previewResult == false)
                {
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100, null, null, null, null, false, new Exception(StringTable.Lookup(1250))));
                    return;
                }
                // The rectangle list and path array below are sent empty, so the areas to remove
                // come only from the mask id, which is null if no mask was ever uploaded.
                DiaryLog.WriteRecord(StringTable.Lookup(1268), RecordType.Diary);
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(2, 90, GetSourceImageId(), null, null, null, false, null));

                // The first run works on the uploaded source id. Once a result path is stored by
                // SetTargetPath below, later runs send that result instead, so removals accumulate.
                var rem = await netCommunication.TPostRatermarkRemove(string.IsNullOrEmpty(GetTargetPath()) ? GetSourceImageId() : GetTargetPath(), GetMaskImageId(), new List<RecMark>(), new PathMark[] { });
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(2, 95, GetSourceImageId(), null, null, null, false, null));
                if (rem == null)
                {
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100, null, null, null, null, false, new Exception(StringTable.Lookup(1284))));
                    return;
                }
                // Item1 replaces the target path so the next call removes from this result; Item2
                // is sent with the stage 3 event.
                SetTargetPath(rem.Item1);
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(3, 100, null, rem.Item2, GetTargetPath(), null, false, null));
                maxResult = null;
                previewResult = null;
            }
            catch (Exception ex)
            {
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 100, null, null, null, null, false, ex));
            }
        }

        /// <summary>
        /// Shaped as an upload-completion handler: on success it asks NotifyUploadSuccess for the
        /// result URL, downloads it synchronously with a new WebClient and decodes it into
        /// resultBitmap.
        /// </summary>
        async void DownloadResult(object sender, UploadDataCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    // The underlying error is written to the log, while the event carries a
                    // generic message from the string table.
                    DiaryLog.WriteRecord(e.Error.Message, RecordType.Error);
                    ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 0, null, null, null, null, false, new Exception(StringTable.Lookup(1064))));
                    return;
                }
                var notify = await netCommunication.NotifyUploadSuccess(GetUploadedPath(), GetMark());
                using (var client = new WebClient())
                using (var stream = new MemoryStream(client.DownloadData(notify.Item2)))
                {
                    resultBitmap = new Bitmap(stream);
                }
                // Only this handler and OnDownloadDataCompleted report true for this flag,
                // signalling that CreateBitmap now returns the decoded image.
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(3, 100, GetUploadedPath(), null, null, null, true, null));
            }
            catch (Exception ex)
            {
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 0, null, null, null, null, false, ex));
            }
        }

        void OnDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            // On error the handler returns early, before e.Result would be read.
            if (e.Error != null)
            {
                DiaryLog.WriteRecord(e.Error.Message, RecordType.Error);
                ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(0, 0, null, null, null, null, false, new Exception(StringTable.Lookup(1052))));
                return;
            }
            using (var stream = new MemoryStream(e.Result))
            {
                resultBitmap = new Bitmap(stream);
            }
            ImageGenerated?.Invoke(this, new WatermarkProgressEventArgs(3, 100, GetUploadedPath(), null, null, null, true, null));
        }

        /// <summary>
        /// Returns at once; all results arrive through ImageGenerated. The thread is marked
        /// background so it does not keep the process alive.
        /// </summary>
        public override void Generate()
        {
            var thread = new System.Threading.Thread(RunRemoveMark);
            thread.IsBackground = true;
            thread.Start();
        }

        void RunRemoveMark()
        {
            // RemoveMark is async void, so this thread only runs it up to its first await; the
            // remaining steps continue wherever the awaited tasks resume.
            RemoveMark();
        }

        /// <summary>
        /// The downloaded result once ImageGenerated has reported stage 3 with success; null
        /// before that.
        /// </summary>
        public override Bitmap CreateBitmap()
        {
            return resultBitmap;
        }
    }
}
