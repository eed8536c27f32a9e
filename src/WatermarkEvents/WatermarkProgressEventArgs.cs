/*
 * Carries progress and result data for the watermark upload events: a status code, a percentage,
 * optional addresses and keys, a message and any exception. In the shown callers, status 2 means
 * working, 3 means success with RemoteUrl set, and 0 means failure.
 */
using System;

namespace WatermarkEvents
{
    [Obsolete("2.0.1之后不再使用,使用LeqiEditImageFactory", false)]
    internal class WatermarkProgressEventArgs : EventArgs
    {
        /// <summary>
        /// 状态值
        /// </summary>
        public int Status;
        public string ObjectKey;

        public string Message;

        /// <summary>
        /// 异常信息
        /// </summary>
        public Exception Error;

        public string ImageUrl;

        /// <summary>
        /// 进度
        /// </summary>
        public int Percent;
        /// <summary>
        /// 水印图远程地址
        /// </summary>
        public string RemoteUrl;

        /// <summary>
        /// In the shown callers it is set true only together with status 3.
        /// </summary>
        public bool IsSuccess;

        /// <summary>
        /// 创建进度值
        /// </summary>
        /// <param name="status">状态值</param>
        /// <param name="percent">进度</param>
        /// <param name="remoteUrl">水印图远程地址</param>
        /// <param name="isSuccess">是否成功</param>
        /// <param name="error">异常信息</param>
        public WatermarkProgressEventArgs(int status, int percent = 0, string imageUrl = null, string objectKey = null, string remoteUrl = null, string message = null, bool isSuccess = false, Exception error = null)
        {
            Status = status;
            ObjectKey = objectKey;
            Message = message;
            Error = error;
            ImageUrl = imageUrl;
            RemoteUrl = remoteUrl;
            Percent = percent;
            IsSuccess = isSuccess;
        }
    }
}
