/*
 * Removes marks from an image by first uploading the local image and an optional mark image, then
 * asking the server to process the uploaded copies. The two uploads run at the same time and are
 * awaited only afterwards. The result's first item is saved in sourceUrl, so the next RunAsync on
 * the same instance sends that URL and skips re-uploading the source.
 */
using MarkProgress;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using pelneza.Communication;
using pelneza;
using StringResources;
using Diary;
using pelneza.Models;
using RemoveMarkBase;

namespace RemoveMarkWorkflows
{
    /// <summary>
    /// 局部去水印接口
    /// </summary>
    internal class RemoveMarkTask : RemoveMarkTaskBase
    {
        /// <summary>
        /// An empty or null value means no mark image is uploaded, and an empty string goes to the
        /// server in its place.
        /// </summary>
        string logoPath;//水印图地址
        string sourceUrl;//要处理的新图片远程地址
        List<RecMark> marks;//去水印操作列表
        List<PathMark> pathMarks;//专用脚本去水印

        public RemoveMarkTask(string srcPath, string logo, List<RecMark> markList) : base(srcPath)
        {
            logoPath = logo;
            marks = markList;
        }

        /// <summary>
        /// 替换水印图地址和去水印列表
        /// </summary>
        /// <param name="logo">水印图地址</param>
        /// <param name="markList">给的列表去水印</param>
        public void UpdateMarks(string logo, List<RecMark> markList)
        {
            logoPath = logo;
            marks = markList;
        }

        /// <summary>
        /// 替换新文件地址
        /// </summary>
        /// <param name="NewPath"></param>
        public void SetSourceUrl(string NewPath)
        {
            sourceUrl = NewPath;
        }

        /// <summary>
        /// 去水印图片处理
        /// </summary>
        /// <returns></returns>
        public override Task RunAsync()
        {
            // ProcessAsync catches its own exceptions, so the returned task finishes normally and
            // callers must check ProgressChanged for errors.
            return Task.Run(ProcessAsync);
        }

        async Task ProcessAsync()
        {
            try
            {
                Task<bool> sourceUpload = null;
                Task<bool> logoUpload = null;
                string mergeRemove = "";
                string logoRemove = "";
                if (string.IsNullOrEmpty(sourceUrl))
                {
                    // Entered only when there is no remote copy yet, for example on the first run.
                    // Progress goes 20, then 30 after the upload target is obtained.
                    NetClient.GetTokenFunc();
                    ProgressChanged?.Invoke(this, new ProgressEventArgs(2, 20, "", "", null, null));
                    Tuple<string, string, ossClientInfo> uploadInfo = await NetClient
                       .TPostImageUpLoad(StartFunType.home, sourceUrl, "");
                    if (uploadInfo == null || string.IsNullOrEmpty(uploadInfo.Item1) || uploadInfo.Item2 == null)
                    {
                        ProgressChanged?.Invoke(this, new ProgressEventArgs(0, 100, "", "", null, new Exception(StringTable.Lookup(1146))));
                        return;
                    }

                    mergeRemove = uploadInfo.Item1;
                    ProgressChanged?.Invoke(this, new ProgressEventArgs(2, 30, "", "", null, null));
                    // The upload starts without being awaited, so the request for the logo's
                    // upload target runs while it is in flight.
                    sourceUpload = new OssStore(uploadInfo.Item3, GetTargetPath(), uploadInfo.Item2).PutObjectAsync();
                    DiaryLog.WriteRecord(StringTable.Lookup(1180), RecordType.Diary);
                }
                if (!string.IsNullOrEmpty(logoPath))//有水印图时上传水印图
                {
                    Tuple<string, string, ossClientInfo> uploadInfo = await NetClient
                    .TPostImageUpLoad(StartFunType.home, sourceUrl, "");
                    if (uploadInfo == null || string.IsNullOrEmpty(uploadInfo.Item1) || uploadInfo.Item2 == null)
                    {
                        ProgressChanged?.Invoke(this, new ProgressEventArgs(0, 100, "", "", null, new Exception(StringTable.Lookup(1196))));
                        return;
                    }

                    logoRemove = uploadInfo.Item1;
                    logoUpload = new OssStore(uploadInfo.Item3, logoPath, uploadInfo.Item2).PutObjectAsync();
                    DiaryLog.WriteRecord(StringTable.Lookup(1234), RecordType.Diary);
                }
                //开始去水印
                ProgressChanged?.Invoke(this, new ProgressEventArgs(2, 53, "", "", null, null));
                // A null task means that upload was never started, so the check is skipped rather
                // than treated as a failure.
                if (sourceUpload != null && (!await sourceUpload))
                {
                    ProgressChanged?.Invoke(this, new ProgressEventArgs(0, 100, "", "", null, new Exception(StringTable.Lookup(1250))));
                    return;
                }
                if (logoUpload != null && (!await logoUpload))
                {
                    ProgressChanged?.Invoke(this, new ProgressEventArgs(0, 100, "", "", null, new Exception(StringTable.Lookup(1250))));
                    return;
                }

                DiaryLog.WriteRecord(StringTable.Lookup(1268), RecordType.Diary);
                ProgressChanged?.Invoke(this, new ProgressEventArgs(2, 90, "", "", null, null));

                // For example, on a first run sourceUrl is empty, so mergeRemove is sent; on a
                // later run sourceUrl holds the previous result's Item1.
                var result = await NetClient
                    .TPostRatermarkRemove(string.IsNullOrEmpty(sourceUrl) ? mergeRemove : sourceUrl, logoRemove, marks);
                ProgressChanged?.Invoke(this, new ProgressEventArgs(2, 95, "", "", null, null));
                if (result == null)
                {
                    ProgressChanged?.Invoke(this, new ProgressEventArgs(0, 100, "", "", null, new Exception(StringTable.Lookup(1284))));
                    return;
                }
                // Stored so that a repeated run builds on the processed image instead of the
                // original file.
                sourceUrl = result.Item1;
                ProgressChanged?.Invoke(this, new ProgressEventArgs(3, 100, sourceUrl, result.Item2, null, null));
            }
            catch (Exception ex)
            {
                ProgressChanged?.Invoke(this, new ProgressEventArgs(0, 100, "", "", null, ex));
            }
        }
    }
}
