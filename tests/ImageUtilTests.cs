/*
 * Checks ImageUtil's resize, watermark, thumbnail, crop, pixel-format and metadata helpers. Each
 * test builds small pictures in code, writes them into one shared temporary directory, runs a
 * helper, then reads sizes and sampled pixel colours back. Halves makes a two-colour picture, so a
 * known seam shows whether content was scaled or moved correctly. AssertColour compares one pixel
 * to the expected colour. Every file name is used once across the tests, so they do not overwrite
 * each other's inputs or results.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using pelneza;
using Xunit;

namespace Tests
{
    public class ImageUtilTests
    {
        /// <summary>
        /// Created once when the class is first used; each file name below is distinct, so tests
        /// can share it.
        /// </summary>
        private static readonly string dir = Directory.CreateTempSubdirectory("imageutil").FullName;

        /// <summary>A w x h picture, left half red and right half blue.</summary>
        private static Bitmap Halves(int w, int h)
        {
            var bmp = new Bitmap(w, h);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Red);
                // The blue part starts at w / 2 and is w - w / 2 wide, so odd widths are fully
                // covered: for w = 5, red fills x 0..1 and blue fills x 2..4.
                g.FillRectangle(Brushes.Blue, w / 2, 0, w - w / 2, h);
            }
            return bmp;
        }

        private static string Save(Bitmap bmp, string name)
        {
            string path = Path.Combine(dir, name);
            bmp.Save(path, ImageFormat.Png);
            return path;
        }

        private static void AssertColour(Color expected, Bitmap bmp, int x, int y, int tolerance = 0)
        {
            Color c = bmp.GetPixel(x, y);
            // The tolerance applies to each colour channel separately. Alpha must be exactly 255,
            // so any transparency fails even when a tolerance is given.
            Assert.True(System.Math.Abs(c.R - expected.R) <= tolerance && System.Math.Abs(c.G - expected.G) <= tolerance
                && System.Math.Abs(c.B - expected.B) <= tolerance && c.A == 255, $"({x},{y}) is {c}, not {expected}");
        }

        [Fact]
        public async Task ResizesFilesAndBitmapsToSizeAndBound()
        {
            string target = Path.Combine(dir, "resized.png");
            // A 40x20 picture halved to 20x10 puts the seam at x 10. Points 3 and 16 sit well away
            // from it, so blending along the seam does not matter.
            ImageUtil.ChangeImgSize(Save(Halves(40, 20), "org.png"), target, 20, 10);
            using (var file = new Bitmap(target))
            {
                Assert.Equal(new Size(20, 10), file.Size);
                AssertColour(Color.Red, file, 3, 5);
                AssertColour(Color.Blue, file, 16, 5);
            }

            var source = Halves(40, 20);
            using (var sized = await ImageUtil.ChangedSizeBtAsync(source, 80, 10))
            {
                Assert.Equal(new Size(80, 10), sized.Size);
                Assert.Equal(source.PixelFormat, sized.PixelFormat);
                // Stretching 40 to 80 moves the seam from x 20 to x 40. Points 30 and 50 each lie
                // 10 pixels from it.
                AssertColour(Color.Red, sized, 30, 5);
                AssertColour(Color.Blue, sized, 50, 5);
            }

            // The longer side reaches the bound, the other keeps the proportion; a picture inside
            // the bound is handed back itself.
            using (var wide = ImageUtil.ChangeImgMaxSize(source, 10))
            {
                // A bound of 10 on 40x20 gives the factor 10 / 40 = 0.25, hence 10x5 with the seam
                // at x 5.
                Assert.Equal(new Size(10, 5), wide.Size);
                AssertColour(Color.Red, wide, 2, 2);
                AssertColour(Color.Blue, wide, 7, 2);
            }
            using (var high = ImageUtil.ChangeImgMaxSize(source, 100, 10))
            {
                // With bounds of 100 and 10 on 40x20, the second bound is tighter: 10 / 20 = 0.5
                // gives 20x10.
                Assert.Equal(new Size(20, 10), high.Size);
            }
            Assert.Same(source, ImageUtil.ChangeImgMaxSize(source, 41, 21));
            // An indexed picture (one that can't be drawn into) is brought within the bound too.
            using (var indexed = new Bitmap(40, 20, PixelFormat.Format8bppIndexed))
            using (var bounded = ImageUtil.ChangeImgMaxSize(indexed, 10))
            {
                Assert.Equal(new Size(10, 5), bounded.Size);
            }
        }

        [Fact]
        public async Task DrawsTheMarkOverThePicture()
        {
            var picture = new Bitmap(20, 20);
            using (var g = Graphics.FromImage(picture))
                g.Clear(Color.Lime);
            var mark = new Bitmap(20, 20);
            using (var g = Graphics.FromImage(mark))
                g.FillRectangle(Brushes.Red, 5, 5, 5, 5);
            string result = Path.Combine(dir, "marked.png");

            // The mark is transparent apart from a red square at x and y 5..9. The checks below
            // show that the transparent parts leave the picture visible.
            await ImageUtil.DrawMarkAsync(Save(picture, "picture.png"), Save(mark, "mark.png"), result);

            using (var marked = new Bitmap(result))
            {
                Assert.Equal(new Size(20, 20), marked.Size);
                AssertColour(Color.Red, marked, 7, 7);
                AssertColour(Color.Lime, marked, 2, 2);
                AssertColour(Color.Lime, marked, 15, 15);
            }
        }

        [Fact]
        public void ThumbnailFitsAndCentresAndCropCutsTheRectangle()
        {
            // 40x20 into a 30 high, 30 wide box: 30x15, drawn from y 7 on a WhiteSmoke ground.
            string thumb = Path.Combine(dir, "thumb.jpg");
            Assert.True(ImageUtil.GetThumbnail(Save(Halves(40, 20), "big.png"), thumb, 30, 30));
            using (var fitted = new Bitmap(thumb))
            {
                Assert.Equal(new Size(30, 30), fitted.Size);
                // The wider tolerances absorb JPEG compression. Rows 3 and 26 fall in the ground
                // bands above and below the picture, and row 14 falls inside it.
                AssertColour(Color.WhiteSmoke, fitted, 15, 3, 12);
                AssertColour(Color.Red, fitted, 5, 14, 40);
                AssertColour(Color.Blue, fitted, 25, 14, 40);
                AssertColour(Color.WhiteSmoke, fitted, 15, 26, 12);
            }

            // The rectangle spans x 15..24 of a picture whose seam is at x 20, so in the crop the
            // seam lands at x 5.
            using (var crop = ImageUtil.CropImage(Halves(40, 20), new Rectangle(15, 5, 10, 10)))
            {
                Assert.Equal(new Size(10, 10), crop.Size);
                AssertColour(Color.Red, crop, 4, 0);
                AssertColour(Color.Blue, crop, 5, 9);
            }
        }

        [Fact]
        public void ConvertsPixelFormatAndCopiesMetadata()
        {
            var source = Halves(10, 10);
            using (var rgb = ImageUtil.ConvertPixelFormat(source, PixelFormat.Format24bppRgb, false))
            {
                Assert.Equal(PixelFormat.Format24bppRgb, rgb.PixelFormat);
                AssertColour(Color.Red, rgb, 2, 5);
                AssertColour(Color.Blue, rgb, 7, 5);
                // A second conversion to the format the bitmap already has returns null rather
                // than a copy.
                Assert.Null(ImageUtil.ConvertPixelFormat(rgb, PixelFormat.Format24bppRgb, false));
            }

            // A saved PNG carries gamma and chromaticity items; a saved JPEG carries none.
            string jpeg = Path.Combine(dir, "plain.jpg");
            source.Save(jpeg, ImageFormat.Jpeg);
            using (var png = new Bitmap(Save(source, "meta.png")))
            using (var dest = new Bitmap(jpeg))
            {
                Assert.NotEmpty(png.PropertyIdList);
                Assert.Empty(dest.PropertyIdList);
                ImageUtil.CopyPropertyItem(png, dest);
                Assert.Equal(png.PropertyIdList, dest.PropertyIdList);
                // Comparing one item's bytes shows that values are copied, not only the ids.
                Assert.Equal(png.GetPropertyItem(0x301).Value, dest.GetPropertyItem(0x301).Value);
            }
        }
    }
}
