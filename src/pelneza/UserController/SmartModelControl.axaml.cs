/*
 * Shows one sticker picture inside a grid, sized and positioned from resource info multiplied by a
 * scale factor given at construction. Setting ResInfo loads the resource's default picture at
 * once. Setting SmartMark runs init, which picks a URL and, for pos and pos3d marks on a 2d
 * resource, sizes the image from face landmarks and offsets it so the mark's foot point lands on
 * the eye or cheek centre. Both routes fetch the picture through DownloadScaledBitmapAsync, which
 * shrinks large pictures on a worker thread. ResInfo must be set before SmartMark, since init
 * reads it.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia;
using pelneza.Models;
using System.Drawing.Drawing2D;
using System.Drawing;
using Avalonia.Animation;
using Bitmap = Avalonia.Media.Imaging.Bitmap;
using Image = Avalonia.Controls.Image;
using Color = System.Drawing.Color;

namespace pelneza.UserController
{
    /// <summary>
    /// 贴纸控件
    /// </summary>
    public partial class SmartModelControl : UserControl
    {
        /// <summary>
        /// Multiplies every resource width, height and landmark offset into display units; it is
        /// set only by the second constructor.
        /// </summary>
        private double scale = 0;
        /// <summary>
        /// Raised on clicks with code 0 and the new hidden state for a single click, or code 1 and
        /// null for a double click.
        /// </summary>
        public EventHandler<SmartMarkControlCallBackEventArgs> SmartMarkControlEventHandler;
        public SmartModelControl() : base()
        {
            InitializeComponent();
        }
        public SmartModelControl(double Scral) : base()
        {
            InitializeComponent();
            scale = Scral;
        }

        SmartMark smartMark;

        public SmartMark SmartMark
        {
            get => smartMark;
            // A null mark is stored but ignored, leaving the current picture in place; any other
            // value rebuilds the image through init.
            set
            {
                smartMark = value;
                if (smartMark == null)
                {
                    return;
                }
                init(smartMark);
            }
        }
        SmartMarkResInfo resInfo;
        public SmartMarkResInfo ResInfo
        {
            get => resInfo;
            // A null value is stored without touching the image; a non-null one starts loading the
            // default picture at once.
            set
            {
                resInfo = value;
                if (resInfo == null)
                {
                    return;
                }
                LoadResInfoImage();
            }
        }
        public bool EditBorderIsVisible
        {
            // The border and image are looked up by their XAML names on every access.
            get => this.Get<Border>("Border").IsVisible;
            set => this.Get<Border>("Border").IsVisible = value;
        }
        public bool ImageIsVisible
        {
            get => this.Get<Image>("Image").IsVisible;
            set => this.Get<Image>("Image").IsVisible = value;
        }
        private async void LoadResInfoImage()
        {
            Grid grid = this.Get<Grid>("Panel");
            Image image = this.Get<Image>("Image");
            image.Width = ResInfo.MarkWidth * scale;
            image.Height = ResInfo.MarkHeight * scale;
            // The grid is kept 5 units larger than the image in each direction.
            grid.Height = image.Height + 5;
            grid.Width = image.Width + 5;
            // A picture that can't be had leaves the region without one.
            image.Source = await DownloadScaledBitmapAsync(ResInfo.Default_url);
            if (ResInfo.MarkType == "2d")
            {
                // Only 2d resources are rotated, by the negative of their roll.
                grid.RenderTransform = new RotateTransform(0 - ResInfo.Roll);
            }
            if (ResInfo.keep_proportion)
            {
                image.Stretch = Avalonia.Media.Stretch.Uniform;
            }
            else
            {
                image.Stretch = Avalonia.Media.Stretch.Fill;
            }
        }

        /// <summary>
        /// The picture at url, scaled by ScaleBitmapAsync; null, with the error logged, when it
        /// can't be downloaded or read.
        /// </summary>
        private async Task<Bitmap> DownloadScaledBitmapAsync(string url)
        {
            try
            {
                using var client = new WebClient();
                var data = await client.DownloadDataTaskAsync(url);
                return await ScaleBitmapAsync(new Avalonia.Media.Imaging.Bitmap(new MemoryStream(data)));
            }
            catch (Exception ex)
            {
                Diary.DiaryLog.WriteRecord(ex.Message, RecordType.Error);
                return null;
            }
        }

        private async Task<Bitmap> ScaleBitmapAsync(Bitmap source)
        {
            // The drawing work runs off the calling thread; the picture passes through a
            // System.Drawing bitmap by being saved into a memory stream and read back.
            return await Task.Run(async () =>
            {
                using MemoryStream ms = new MemoryStream();
                source.Save(ms);
                using System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(ms);
                // The checks run from small to large thresholds, so the last one passed wins and
                // the larger side decides. A 600 by 300 picture passes 200 and 500, giving 0.8 and
                // 480 by 240; a 1600 by 900 one reaches 0.1 and becomes 160 by 90; pictures up to
                // 200 keep their size.
                var radio = 1.0;
                if (bitmap.Width > 200 || bitmap.Height > 200)
                {
                    radio = 0.95;
                }
                if (bitmap.Width > 500 || bitmap.Height > 500)
                {
                    radio = 0.8;
                }
                if (bitmap.Width > 800 || bitmap.Height > 800)
                {
                    radio = 0.6;
                }
                if (bitmap.Width > 1000 || bitmap.Height > 1000)
                {
                    radio = 0.4;
                }
                if (bitmap.Width > 1200 || bitmap.Height > 1200)
                {
                    radio = 0.2;
                }
                if (bitmap.Width > 1500 || bitmap.Height > 1500)
                {
                    radio = 0.1;
                }
                using System.Drawing.Bitmap scaled = new System.Drawing.Bitmap((int)(bitmap.Width * radio), (int)(bitmap.Height * radio));
                Graphics g = Graphics.FromImage(scaled);
                g.CompositingQuality = CompositingQuality.HighQuality;

                g.InterpolationMode = InterpolationMode.Default;

                //设置高质量,低速度呈现平滑程度
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // The canvas is first filled with a fully transparent colour before the source is
                // drawn over it.
                using (var brush = new SolidBrush(Color.FromArgb(0, 0, 0, 0)))
                    g.FillRectangle(brush, new Rectangle(0, 0, scaled.Width, scaled.Height));
                g.DrawImage(bitmap, 0, 0, scaled.Width, scaled.Height);
                g.Dispose();
                // The scaled picture goes to a uniquely named file under the temp path, is read
                // back as bytes and the file is deleted. The returned bitmap is built from those
                // bytes, so it doesn't need the file.
                var bitmapPath = Path.Combine(PermanentData.TempPath, Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".jpg");
                scaled.Save(bitmapPath);
                using var client = new WebClient();
                var bt = await client.DownloadDataTaskAsync(bitmapPath);
                if (File.Exists(bitmapPath))
                {
                    File.Delete(bitmapPath);
                }
                return  new Avalonia.Media.Imaging.Bitmap(new MemoryStream(bt));
            });
        }

        public async void init(SmartMark CurrentSmartMark)
        {
            var Image = this.Get<Image>("Image");
            // The old picture is cleared first, so it isn't shown while the new one downloads.
            Image.Source = null;
            Image.Width = ResInfo.MarkWidth * scale;
            Image.Height = ResInfo.MarkHeight * scale;
            Image.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            Image.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            Image.Margin = new Avalonia.Thickness(0);
            string url = "";
            if (CurrentSmartMark.keep_proportion)
            {
                Image.Stretch = Avalonia.Media.Stretch.Uniform;
            }
            else
            {
                Image.Stretch = Avalonia.Media.Stretch.Fill;
            }
            // Only an exactly named 图片 mark on a quadrilateral resource with its default flag set
            // uses the resource's default URL. The other type tests below ignore case.
            if (CurrentSmartMark.MarkType == "图片" && ResInfo.Is_quadrilateral == 1 && CurrentSmartMark.Is_Defult)
            {
                url = ResInfo.Default_url;
            }
            else
            {
                if (CurrentSmartMark.MarkType.ToLower() == "2d")
                {
                    var data = CurrentSmartMark.Data as MarkDataSource;
                    // A 2d mark's URL is its data URL with the resource's pose appended, when both
                    // are non-empty; otherwise it uses the mark's real URL.
                    if (!string.IsNullOrEmpty(data.GetUrl()) && !string.IsNullOrEmpty(ResInfo.Pose))
                    {
                        url = data.GetUrl() + ResInfo.Pose;
                    }
                    else
                    {
                        url = CurrentSmartMark.RealUrl;
                    }
                }
                else if (CurrentSmartMark.MarkType.ToLower() == "pos")
                {
                    if (ResInfo.MarkType.ToLower() == "2d")
                    {
                        var data = CurrentSmartMark.Data as MutilSmartMarkResInfoData;
                        var markdata = ResInfo.Data as HeadSmartMarkResInfoData;
                        Image.Width = (markdata.RightCheek.X - markdata.LeftCheek.X) * scale;
                        // The width spans cheek to cheek, and the height keeps the mark's own
                        // aspect ratio. With cheeks 100 apart, scale 2 and a 400 by 300 mark, the
                        // width is 200 and the height is 300 * 100 / 400 * 2 = 150.
                        Image.Height = CurrentSmartMark.MarkSize.Height * (markdata.RightCheek.X - markdata.LeftCheek.X) / CurrentSmartMark.MarkSize.Width * scale;
                        Image.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
                        Image.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                        // This ratio counts mark pixels per displayed unit, so dividing the foot
                        // point by it puts the point in display units. With mark width 400 and
                        // image width 200 it is 2, and a foot point at x 100 becomes 50. The
                        // margin then places that point on the eye centre, measured from the
                        // resource's left point.
                        var radio = CurrentSmartMark.MarkSize.Width / Image.Width;
                        Image.Margin = new Avalonia.Thickness((markdata.EyeCenterPoint.X - ResInfo.LeftPoint.X) * scale - data.GetFootPoint().X / radio, (markdata.EyeCenterPoint.Y - ResInfo.LeftPoint.Y) * scale - data.GetFootPoint().Y / radio, 0, 0);
                        url = CurrentSmartMark.RealUrl;
                    }
                }
                else if (CurrentSmartMark.MarkType.ToLower() == "pos3d")
                {
                    if (ResInfo.MarkType.ToLower() == "2d")
                    {
                        var data = CurrentSmartMark.Data as CheekMarkData;
                        var markdata = ResInfo.Data as HeadSmartMarkResInfoData;
                        Image.Width = (markdata.RightCheek.X - markdata.LeftCheek.X) * scale;
                        // Width and height here come from separate landmarks (cheek to cheek,
                        // cheek centre to chin), so the mark's aspect ratio isn't kept. Fill is
                        // forced below for that reason.
                        Image.Height = (markdata.Chin.Y - markdata.CheekCenter.Y) * scale;
                        Image.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
                        Image.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                        var radio = CurrentSmartMark.MarkSize.Width / Image.Width;
                        // Fill stretches the height by its own ratio, so the foot point's height
                        // is converted with that one.
                        var radioY = CurrentSmartMark.MarkSize.Height / Image.Height;
                        Image.Margin = new Avalonia.Thickness((markdata.CheekCenter.X - ResInfo.LeftPoint.X) * scale - data.GetFootPoint().X / radio, (markdata.CheekCenter.Y - ResInfo.LeftPoint.Y) * scale - data.GetFootPoint().Y / radioY, 0, 0);
                        Image.Stretch = Avalonia.Media.Stretch.Fill;
                        url = CurrentSmartMark.RealUrl;
                    }
                }
                // Falls back to the mark's real URL whenever no branch above set one, for example
                // a pos mark on a resource that isn't 2d.
                if (string.IsNullOrEmpty(url))
                {
                    url = CurrentSmartMark.RealUrl;
                }
            }
            // A mark whose picture can't be had shows none.
            var bitmap = await DownloadScaledBitmapAsync(url);
            // A slower download for an earlier mark must not overwrite a newer one, so the picture
            // is applied only while this mark is still current.
            if (SmartMark == CurrentSmartMark)
            {
                Image.Source = bitmap;
            }
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
        bool isDoubleClicked = false;
        private async void Grid_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                // A single click waits 200 ms before acting. If a double click arrives in that
                // window, the flag is set and the toggle is skipped, so a double click never also
                // toggles visibility. A flag left by a later double click is cleared first.
                isDoubleClicked = false;
                await Task.Delay(200);
                if (!isDoubleClicked)
                {

                    ImageIsVisible = !ImageIsVisible;
                    // Code 0 carries true when the image has just been hidden.
                    SmartMarkControlEventHandler?.Invoke(this, new SmartMarkControlCallBackEventArgs(0, !ImageIsVisible));
                }
                else
                {
                    isDoubleClicked = false;
                }
            }
            else if (e.ClickCount == 2)
            {
                // Absorbs the pending single click and forces the image visible rather than
                // toggling it.
                isDoubleClicked = true;
                this.Get<Image>("Image").IsVisible = true;
                SmartMarkControlEventHandler?.Invoke(this, new SmartMarkControlCallBackEventArgs(1, null));
            }
            // Marked handled so the press doesn't bubble to parent controls.
            e.Handled = true;
        }
        private void ToggleImage_Click(object sender, RoutedEventArgs e)
        {
            this.Get<Image>("Image").IsVisible = !this.Get<Image>("Image").IsVisible;
        }
        private void ShowBorder_Click(object sender, RoutedEventArgs e)
        {
            // Only ever shows the border; hiding it goes through EditBorderIsVisible.
            this.Get<Border>("Border").IsVisible = true;
        }
        public Tuple<int, int, int, int> GetParmas()
        {
            Image image = this.Get<Image>("Image");
            // Returns the image's laid-out width, height, left and top, each truncated to an int,
            // so the values reflect the last layout pass and are zero before the first one.
            return new Tuple<int, int, int, int>((int)image.Bounds.Width, (int)image.Bounds.Height, (int)image.Bounds.Left, (int)image.Bounds.Top);
        }
    }
}
