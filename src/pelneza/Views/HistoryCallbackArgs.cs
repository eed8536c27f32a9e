/*
 * Carries an integer status, an optional payload and an optional exception to callback handlers;
 * the history list raises it with status 0 on exit.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace pelneza.Views
{
    /// <summary>
    /// 已完成订单事件参数
    /// </summary>
    public class HistoryCallbackArgs : System.EventArgs
    {
        public int status;
        public object parmers;
        public System.Exception Error;

        /// <summary>
        /// Payload and exception default to null, so a bare status needs no extra data.
        /// </summary>
        public HistoryCallbackArgs(int status, object obj = null, System.Exception ex = null)
        {
            this.status = status;
            parmers = obj;
            this.Error = ex;
        }
    }
}
