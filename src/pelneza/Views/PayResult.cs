using System;

namespace pelneza.Views
{
    public class PayResult
    {
        public int result;
        public object parmers;
        public Exception exception;
        public PayResult(int result, object parmers = null, Exception ex=null)
        {
            // The result code is read by callers; keep these values stable.
            this.result = result;//0成功 1失败 2取消 3刷新 4关闭对话框 -1异常
            this.parmers = parmers;
            exception = ex;

        }
    }

    /// <summary>
    /// The PayResult codes of PayWinViewModel's BillPayCallBack that close the PayWindow.
    /// </summary>
    public static class PayResults
    {
        public const int Failed = -1, Success = 1, ScanPayOK = 3;
    }
}
