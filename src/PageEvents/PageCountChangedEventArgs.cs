/*
 * Event data holding a page index, an optional payload and an optional exception; the history view
 * model sends its page count as payload.
 */
using System;

namespace PageEvents
{
    class PageCountChangedEventArgs:EventArgs
    {
        public int PageIndex;
        public object Data;
        public Exception Error;
        public PageCountChangedEventArgs(int pageIndex,object data=null,Exception ex=null)
        {
            this.PageIndex = pageIndex;
            this.Data = data;
            this.Error = ex;
        }
    }
}
