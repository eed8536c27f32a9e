/*
 * Carries an integer status, an optional payload and an optional exception in one EventArgs.
 */
using System;

namespace RemoveMark
{
    /// <summary>
    /// 可作为一个通用的传递参数用的回调参数。
    /// </summary>
    internal class StatusChangedEventArgs : EventArgs
    {
        //自定义一个状态码
        public int Status;
        //自定义一个消息对象
        public Object Payload;
        //自定义异常
        public Exception Error;

        /// <summary>
        /// Both optional arguments default to null, so passing only a status leaves Payload and
        /// Error empty.
        /// </summary>
        public StatusChangedEventArgs(int status, object message = null, Exception exception = null)
        {
            Status = status;
            Payload = message;
            Error = exception;
        }
    }
}
