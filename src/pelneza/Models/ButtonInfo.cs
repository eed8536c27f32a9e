/*
 * Bindable description of a button: its image, text, enabled flag, display flag and size. Each
 * setter goes through RaiseAndSetIfChanged, so a bound view updates when one of these values is
 * replaced by a different one.
 */
using pelneza.ViewModels;
using Avalonia.Media.Imaging;

namespace pelneza.Models
{
    public class ButtonInfo : ViewModelBase
    {
        /// <summary>
        /// Bitmap here is Avalonia's imaging type, so it can be bound directly as an image source.
        /// </summary>
        private Bitmap imageSourse;
        public Bitmap ImageSourse
        {
            get { return imageSourse; }
            set
            {
                this.RaiseAndSetIfChanged(ref imageSourse, value);
            }
        }

        private string content;
        public string Content
        {
            get { return content; }
            set
            {
                this.RaiseAndSetIfChanged(ref content, value);
            }
        }


        private bool isEnable;
        public bool IsEnable
        {
            get { return isEnable; }
            set
            {
                this.RaiseAndSetIfChanged(ref isEnable, value);

            }

        }


        /// <summary>
        /// Display is kept apart from IsEnable, so a button can be shown but disabled, or hidden
        /// whatever its enabled state.
        /// </summary>
        private bool display;
        public bool Display
        {
            get { return display; }
            set
            {
                this.RaiseAndSetIfChanged(ref display, value);
            }
        }


        /// <summary>
        /// Width and Height stay 0 until a value is assigned.
        /// </summary>
        private double width;
        public double Width
        {
            get { return width; }
            set
            {
                this.RaiseAndSetIfChanged(ref width, value);
            }
        }


        private double height;
        public double Height
        {
            get { return height; }
            set
            {
                this.RaiseAndSetIfChanged(ref height, value);
            }
        }
    }
}
