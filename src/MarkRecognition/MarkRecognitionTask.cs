/*
 * Uploads a target image to object storage and fetches recognized marks for it, or draws a mark
 * image over the target and uploads the result. Both paths request a token, ask NetClient for
 * upload info, then hand Item3, a file path and Item2 to OssStore to put the file. ResImgName
 * links the two paths: RunAsync replaces it with the key the server returns, and RecognizeAsync
 * skips its own upload when that key is set. SetParameters must be given at least two entries
 * before RunAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Diary;
using MarkProgress;
using RemoveMarkBase;
using pelneza;
using pelneza.Communication;
using pelneza.Models;

namespace MarkRecognition
{
    internal class MarkRecognitionTask : RemoveMarkTaskBase
    {
        /// <summary>
        /// Key of a stored result. While it is null or empty, RecognizeAsync uploads the target
        /// image first.
        /// </summary>
        private string ResImgName;
        private string MarkImgPath;
        private List<ParmaInfos> ParmeterList;
        public MarkRecognitionTask(string targetPath, string markPath) : base(targetPath)
        {
            MarkImgPath = markPath;
        }

        public void SetImageKey(string key)
        {
            ResImgName = key;
        }

        /// <summary>
        /// 加水印参数配置
        /// </summary>
        /// <param name="parameters"></param>
        public void SetParameters(List<ParmaInfos> parameters)
        {
            ParmeterList = parameters;
        }

        public override Task RunAsync()
        {
            return Task.Run(async () =>
            {
                string tempPath = Path.Combine(PermanentData.TempPath, "TempImage1.jpg");
                NetClient.GetTokenFunc();
                ProgressChanged?.Invoke(this, new ProgressEventArgs(2, 20));
                // Uses kind 3 with the first two parameters. With fewer than two, the indexer
                // throws and the returned task faults, because this method has no catch.
                var ossInfo = await NetClient.TPostImageUpLoad(3, ResImgName, "", ParmeterList[0], ParmeterList[1]);
                if (ossInfo != null && !string.IsNullOrEmpty(ossInfo.Item1) && ossInfo.Item2 != null)
                {
                    // Stored before drawing, so the success event at 100 percent carries the new
                    // key and later RecognizeAsync calls reuse it without uploading.
                    ResImgName = ossInfo.Item1;
                    await ImageUtil.DrawMarkAsync(GetTargetPath(), MarkImgPath, tempPath);
                    if( await new OssStore(ossInfo.Item3, tempPath, ossInfo.Item2).PutObjectAsync())
                    {
                        ProgressChanged?.Invoke(this, new ProgressEventArgs(3, 100, ResImgName));
                    }
                    else
                    {
                        ProgressChanged?.Invoke(this, new ProgressEventArgs(0, 100));
                    }
                    // The mark file is removed after either upload outcome. It is kept when the
                    // upload-info request fails.
                    if (File.Exists(MarkImgPath))
                    {
                        File.Delete(MarkImgPath);
                    }
                }
                else
                    ProgressChanged?.Invoke(this, new ProgressEventArgs(0, 100, "", "", null, new Exception("返回数据为空！！！")));
            });
        }


        /// <summary>
        /// Uploads the original image (or, when ResImgName is set, uses that earlier result) and asks
        /// for recognized marks; returns null on any failure.
        /// </summary>
        public Task<List<SmartMarkResInfo>> RecognizeAsync()
        {
            return Task.Run(async () =>
            {
                string resMarkPath = "";
                if (string.IsNullOrEmpty(ResImgName))
                {
                    NetClient.GetTokenFunc();
                    var ossInfo = await NetClient.TPostImageUpLoad(StartFunType.home);
                    if (ossInfo == null || string.IsNullOrEmpty(ossInfo.Item1) || ossInfo.Item2 == null)
                    {
                        ProgressChanged?.Invoke(this, new ProgressEventArgs(0, 100, "", "", null, new Exception("返回数据为空！！！")));
                        return null;
                    }
                    resMarkPath = ossInfo.Item1;
                    Task<bool> upload = new OssStore(ossInfo.Item3, GetTargetPath(), ossInfo.Item2).PutObjectAsync();
                    DiaryLog.WriteRecord(":uoloading..", RecordType.Diary);
                    // A null task or a false result ends recognition with null and raises no
                    // progress event.
                    if (upload == null || !(await upload)) { return null; }
                    DiaryLog.WriteRecord("uploading oss success-------------", RecordType.Diary);
                }
                // With a key from an earlier result, that result is recognised without an upload.
                var result = await NetClient.TGetSmartMarkResInfo(string.IsNullOrEmpty(ResImgName) ? resMarkPath : ResImgName);
                // Only Item2 of the reply, the mark list, is returned.
                if (result != null) return result.Item2;
                return null;
            });
        }
    }
}
