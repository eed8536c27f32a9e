using System;

namespace pelneza.Communication
{
    /// <summary>
    /// oss 上传结果参数
    /// </summary>
    public class OssTransforResulterArgs : EventArgs
    {
        /// <summary>
        /// 状态码 200 通过  0正在上传  否则上传异常
        /// </summary>
        public Int32 State;
        public Exception Ex;
        /// <summary>
        /// Per the State comment, 200 means done, 0 means still uploading, and anything else is a
        /// failure that may carry Ex.
        /// </summary>
        public OssTransforResulterArgs(Int32 state,Exception ex=null)
        {
            this.State = state;
            this.Ex = ex;
        }

    }
}
