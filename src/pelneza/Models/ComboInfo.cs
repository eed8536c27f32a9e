/*
 * Bindable record for a combo: its name, an integer balance, an end time kept as a string, a
 * count, and three boolean flags named ShowCount, ShowTime and ShowForever. All setters notify
 * through RaiseAndSetIfChanged.
 */
using pelneza.ViewModels;

namespace pelneza.Models
{
   public class ComboInfo : ViewModelBase
    {

        private string combname;
        public string ComboName
        {
            get { return combname; }
            set
            {

                this.RaiseAndSetIfChanged(ref combname, value);
            }
        }


        private int balance;
        public int Balance
        {
            get { return balance; }
            set
            {

                this.RaiseAndSetIfChanged(ref balance, value);
            }
        }


        /// <summary>
        /// EndTime is held as text, not a date, so it is shown exactly as supplied and nothing here
        /// parses or compares it.
        /// </summary>
        private string endTime;

        public string EndTime
        {
            get { return endTime; }
            set
            {

                this.RaiseAndSetIfChanged(ref endTime, value);
            }
        }

        private int comboCount;
        public int ComboCount
        {
            get { return comboCount; }
            set
            {

                this.RaiseAndSetIfChanged(ref comboCount, value);
            }
        }


        private bool showCount;

        public bool ShowCount
        {
            get { return showCount; }
            set
            {

                this.RaiseAndSetIfChanged(ref showCount, value);
            }
        }


        private bool showTime;
        public bool ShowTime
        {
            get { return showTime; }
            set
            {

                this.RaiseAndSetIfChanged(ref showTime, value);
            }
        }


        /// <summary>
        /// The three Show flags are independent fields. Nothing here keeps them exclusive, so
        /// several can be true at once.
        /// </summary>
        private bool showForever;
        public bool ShowForever
        {
            get { return showForever; }
            set
            {

                this.RaiseAndSetIfChanged(ref showForever, value);
            }
        }

    }
}
