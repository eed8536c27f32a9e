/*
 * Carries an integer status and an optional untyped payload to network request callback handlers.
 */
using System;

namespace pelneza.Communication
{
    /// <summary>
    /// 网络请求回调参数
    /// </summary>
    public class NetWorkCallbackArgs : EventArgs
    {
        public int status;
        public Object parmers;
        /// <summary>
        /// The payload stays null when the caller passes only a status.
        /// </summary>
        public NetWorkCallbackArgs(int status,Object par =null)
        {
            this.status = status;
            this.parmers = par;
        }

    }

   
}
