/*
 * Event data for ProgressChanged in the mark tasks. It carries a kind code, a percentage, key or
 * URL text, a message, a payload and an exception. Constructor defaults let callers pass only the
 * fields they need.
 */
using System;

namespace MarkProgress
{
    /// <summary>
    /// 增加线程中处理事件数据交互类
    /// </summary>
    class ProgressEventArgs : EventArgs
    {
        public int Kind;
        public String Url;

        public String Message;

        public object Data;
        public int Percent;
        public Exception Error;

        public ProgressEventArgs(int kind, int percentage = 0, string url = "", string message = "", object data = null, 
            Exception ex = null)
        {
            this.Kind = kind;
            this.Percent = percentage;
            this.Message = message;
            this.Url = url;
            Data = data;
            Error = ex;
        }
    }
}
