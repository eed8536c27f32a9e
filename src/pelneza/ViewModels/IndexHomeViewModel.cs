/*
 * Declares a view model whose only member is a public handler field, and an argument type that
 * passes status, parameter and exception to its base constructor.
 */
using ReactiveUI;
using System;

namespace pelneza.ViewModels
{
    public class IndexHomeViewModel : ViewModelBase
    {
        public EventHandler<IndexHomeViewModelCallBackArgs> IndexHomeViewModelEventHandler =null;
    }
    public class IndexHomeViewModelCallBackArgs : PermanentData.BaseEventArgs
    {
        public IndexHomeViewModelCallBackArgs(int status, Object parm = null, Exception ex = null) : base(status, parm, ex)
        {

        }
    }
}
