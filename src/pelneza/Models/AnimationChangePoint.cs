/*
 * Bindable holder for four offsets named top, left, right and bottom. Each setter raises a change
 * notification through RaiseAndSetIfChanged, so views bound to these values update.
 */
using pelneza.ViewModels;


namespace pelneza.Models
{


    public class AnimationChangePoint : ViewModelBase
    {



        /// <summary>
        /// Only the top offset is a double. Left, right and bottom are ints, so callers must
        /// convert fractional values before setting them.
        /// </summary>
        private double halftop;
        public double HalfTop
        {
            get { return halftop; }
            set
            {

                this.RaiseAndSetIfChanged(ref halftop, value);
            }
        }


        private int halfleft;
        public int HalfLeft
        {
            get { return halfleft; }
            set
            {

                this.RaiseAndSetIfChanged(ref halfleft, value);
            }
        }


        private int halfright;
        public int HalfRight
        {
            get { return halfright; }
            set
            {

                this.RaiseAndSetIfChanged(ref halfright, value);
            }
        }


        private int halfbottom;
        public int HalfBottom
        {
            get { return halfbottom; }
            set
            {

                this.RaiseAndSetIfChanged(ref halfbottom, value);
            }
        }

    }
}
