/*
 * Holds two bindable flags for a control, enabled and visible. Each setter goes through
 * RaiseAndSetIfChanged, so bound views are notified only when the stored value actually changes.
 */
using pelneza.ViewModels;

namespace ControlState
{
   internal class ControlStateModel : ViewModelBase
    {

        private bool isEnabled;
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {

                this.RaiseAndSetIfChanged(ref isEnabled, value);


            }
        }


        private bool isvisibled;
        public bool Isvisibled
        {

            get
            {
                return isvisibled;

            }
            set
            {

                this.RaiseAndSetIfChanged(ref isvisibled, value);


            }
        }
    }
}
