/*
 * Holds an image's path together with its width and height as plain get/set values, with no checks
 * or change notification.
 */
namespace pelneza.Models
{
    public class OrgImgInfo
    {
        private string imgPath;
        private double imgWidth;
        private double imgHeight;

        public string ImgPath { get => imgPath; set => imgPath = value; }

        public double ImgWidth 
        {
            get => imgWidth;
            set => imgWidth = value;
        }
        public double ImgHeight 
        {
            get => imgHeight;
            set => imgHeight = value;
        }
    }
}
