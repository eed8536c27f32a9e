/*
 * Draws a mark image onto the target into a temp file and uploads that file through NetClient and
 * OssStore. On success it raises ProgressChanged with kind 3 and the key returned by the server.
 * On a failed request or upload it raises kind 0. Any exception, including one from a parameter
 * list with fewer than two entries, is logged and deletes the mark file. Listeners then get it as
 * kind 0 with the exception, rather than the awaiting caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Diary;
using MarkProgress;
using RemoveMarkBase;
using pelneza;
using pelneza.Communication;
using pelneza.Models;

namespace MarkUpload
{
    /// <summary>
    /// Draws the mark picture at MarkImgPath over the target picture and uploads the result,
    /// reporting the stored key on success.
    /// </summary>
    class MarkUploadTask : RemoveMarkTaskBase
    {
        /// <summary>
        /// Deleted after an attempt that reaches the upload and after any exception, so the file
        /// does not survive a run. It is kept only when the server reply is empty.
        /// </summary>
        private string MarkImgPath;
        private string ResImgName;

        private System.Collections.Generic.List<ParmaInfos> ParmeterList;
        public MarkUploadTask(string targetPath, string markPath) : base(targetPath)
        {
            MarkImgPath = markPath;
        }

        /// <summary>
        /// 加水印参数配置
        /// </summary>
        /// <param name="parameters"></param>
        public void SetParameters(System.Collections.Generic.List<ParmaInfos> parameters)
        {
            ParmeterList = parameters;
        }

        private void ResImgPath(string resNm)
        {
            ResImgName = resNm;
        }
        public override Task RunAsync()
        {
            return Task.Run(async () =>
            {
                var tempPath = Path.Combine(PermanentData.TempPath, "TempImage.jpg");
                try
                {
                    NetClient.GetTokenFunc();
                    ProgressChanged?.Invoke(this, new ProgressEventArgs(2, 20));
                    // Needs at least two parameters. Item1 of the reply is the key reported on
                    // success, and Item2 and Item3 configure the storage upload.
                    var ossInfo = await NetClient.TPostImageUpLoad(2, ResImgName, "", ParmeterList[0], ParmeterList[1]);
                    if (ossInfo != null && !string.IsNullOrEmpty(ossInfo.Item1) && ossInfo.Item2 != null)
                    {
                        // Drawing happens only after usable upload info arrives, so an empty reply
                        // skips both drawing and upload.
                        await ImageUtil.DrawMarkAsync(GetTargetPath(), MarkImgPath, tempPath);
                        if(await new OssStore(ossInfo.Item3, tempPath, ossInfo.Item2).PutObjectAsync())
                        {
                            ProgressChanged?.Invoke(this, new ProgressEventArgs(3, 100, ossInfo.Item1));
                        }
                        else
                        {
                            ProgressChanged?.Invoke(this, new ProgressEventArgs(0, 100));
                        }
                        // The mark picture is deleted whether or not the upload succeeded.
                        if (File.Exists(MarkImgPath))
                        {
                            File.Delete(MarkImgPath);
                        }
                        ossInfo = null;
                    }
                    else
                        ProgressChanged?.Invoke(this, new ProgressEventArgs(0, 100, "", "", null, new Exception("返回数据为空！！！")));
                    return;
                }
                catch (Exception ex)
                {
                    // The log text names token retrieval, but this catch covers every step in the
                    // try block, including drawing and upload.
                    DiaryLog.WriteRecord("获得Token异常：" + ex.Message, RecordType.Diary);
                    if (File.Exists(MarkImgPath))
                    {
                        File.Delete(MarkImgPath);
                    }
                    ProgressChanged?.Invoke(this, new ProgressEventArgs(0, 100, "", "", null, ex));
                }
            });
        }
    }
}
