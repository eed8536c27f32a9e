/*
 * Bindable outcome of an operation: a success flag, message content, an image, an error message,
 * and background and border brushes for display. Every setter raises a change notification through
 * RaiseAndSetIfChanged.
 */
using pelneza.ViewModels;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace pelneza.Models
{
   public class CreatResult:ViewModelBase
    {

        
        private string content;
        public string Content
        {
            get { return content; }
            set { this.RaiseAndSetIfChanged(ref content, value); }
        }


        private Bitmap img;
        public Bitmap Img
        {

            get { return img; }
            set { this.RaiseAndSetIfChanged(ref img, value); }

        }

        private bool result;
        public bool Result
        {

            get { return result; }
            set { this.RaiseAndSetIfChanged(ref result, value); }

        }


        /// <summary>
        /// Background and BorderColor hold Avalonia brushes, so the colours can be set per result
        /// and bound straight to a view.
        /// </summary>
        private Brush background;
        public Brush Background
        {

            get { return background; }
            set { this.RaiseAndSetIfChanged(ref background, value); }

        }


        private Brush borderColor;
        public Brush BorderColor
        {

            get { return borderColor; }
            set { this.RaiseAndSetIfChanged(ref borderColor, value); }

        }


        /// <summary>
        /// ErrorMsg is stored separately from Content, and nothing here ties either one to the
        /// value of Result.
        /// </summary>
        private string errormsg;
        public string ErrorMsg
        {

            get { return errormsg; }
            set { this.RaiseAndSetIfChanged(ref errormsg, value); }

        }

    }
}
