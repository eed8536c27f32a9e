/*
 * Resizes, crops, thumbnails, overlays and re-formats System.Drawing images, reading them from
 * paths, from URLs or from Bitmap objects in memory. Every drawing method creates its target on a
 * pixel format chosen by GetDrawablePixelFormat, so a Graphics can be opened on it, and most take
 * their rendering settings from GetHQGraphicsFromImage. Methods that return a Bitmap hand the new
 * object to the caller, and dispose the source only when asked. On failure, several of them return
 * the source unchanged. The async methods run on the thread pool and log failures through
 * DiaryLog: ChangedSizeBtAsync then yields null, while DrawMarkAsync rethrows.
 */
using Aliyun.OSS.Common;
using Diary;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace pelneza
{
    /// <summary>
    /// Holds no state. Callers own every Graphics and Bitmap these methods hand back and must
    /// dispose them.
    /// </summary>
    public static class ImageUtil
    {
        #region Static
        /// <summary>
        /// GDI+ PixelFormat32bppCMYK
        /// </summary>
        private const int PixelFormat32bppCmyk = 8207;

        /// <summary>
        /// 修改图片的大小，使用图片源文件的PixelFormat生成新图片，并释放原始图片
        /// </summary>
        /// <param name="orgPath">原始图片路径</param>
        /// <param name="targetPath">目标图片路径</param>
        /// <param name="width">修改后的宽</param>
        /// <param name="height">修改后的高</param>
        public static void ChangeImgSize(string orgPath, string targetPath, int width, int height)
        {
            // Image.FromFile keeps the source file open until this block ends, and the save
            // happens inside it, so targetPath must not be orgPath.
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(orgPath))
            {
                // The new bitmap keeps the source pixel format. Indexed formats cannot back a
                // Graphics object, so such sources give a 32bpp ARGB bitmap.
                Bitmap finalBitmap = new Bitmap(width, height, GetDrawablePixelFormat(image.PixelFormat));
                // A zero resolution is not copied, so the new bitmap keeps its default DPI.
                if (image.HorizontalResolution != 0 && image.VerticalResolution != 0)
                {
                    finalBitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                }
                Graphics finalGraph = GetHQGraphicsFromImage(finalBitmap);
                // Stretches to exactly width by height without keeping the aspect ratio, so
                // 800x600 drawn to 100x100 comes out distorted.
                finalGraph.DrawImage(image, 0, 0, width, height);
                finalGraph.Dispose();
                finalBitmap.Save(targetPath);
                finalBitmap.Dispose();
            }
        }
        /// <summary>
        /// 异步 修改图片大小 ，目标大小
        /// </summary>
        /// <param name="orgbt"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="delte"></param>
        /// <returns></returns>
        public static Task<Bitmap> ChangedSizeBtAsync(Bitmap orgbt, int width, int height, bool delte = false)
        {
            // The work runs on a thread-pool thread that reads orgbt, so orgbt should not be drawn
            // on or changed elsewhere until the task completes.
            return Task.Run(() =>
            {
                try
                {
                    // orgbt is never disposed here. The caller keeps it and also owns the returned
                    // bitmap.
                    Bitmap finalBitmap = new Bitmap(width, height, GetDrawablePixelFormat(orgbt.PixelFormat));  //保持orgbt的像素格式
                    if (orgbt.HorizontalResolution != 0 && orgbt.VerticalResolution != 0)
                    {
                        finalBitmap.SetResolution(orgbt.HorizontalResolution, orgbt.VerticalResolution);
                    }

                    using (Graphics finalGraph = ImageUtil.GetHQGraphicsFromImage(finalBitmap))
                    {
                        finalGraph.DrawImage(orgbt, 0, 0, width, height);
                        finalGraph.Dispose();


                        return finalBitmap;
                    }

                }
                catch (Exception ex)
                {
                    DiaryLog.WriteRecord("修改图片大小 异常：" + ex.Message + " Source:" + ex.Source, RecordType.Diary);
                    // A null result means failure. The cause is only in the log.
                    return null;
                }
            });
           
        }
        /// <summary>
        /// 异步画布追加图
        /// 第一个图片放在下层 ，第二个图片到上层
        /// </summary>
        /// <param name="orgPath"></param>
        /// <param name="markPath"></param>
        /// <param name="resPath"></param>
        /// <returns></returns>
        public static Task DrawMarkAsync(string orgPath, string markPath, string resPath)
        {
            // The async lambda makes Task.Run return a task that completes only after both
            // downloads and the save.
            return Task.Run(async () =>
            {
                try
                {
                    byte[] buff;

                    using var client = new WebClient();
                    // WebClient downloads both images, in order, into byte arrays that are decoded
                    // from memory streams.
                    buff = await client.DownloadDataTaskAsync(orgPath);

                    // finalBitmap uses the default 32bpp ARGB format, so the saved result can keep
                    // transparency from either layer.
                    using (System.Drawing.Image image = new System.Drawing.Bitmap(new System.IO.MemoryStream(buff)))
                    using (Bitmap finalBitmap = new Bitmap(image.Width, image.Height))
                    {
                        if (image.HorizontalResolution != 0 && image.VerticalResolution != 0)
                        {
                            finalBitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                        }

                        buff = await client.DownloadDataTaskAsync(markPath);

                        using (Bitmap image2 = new System.Drawing.Bitmap(new System.IO.MemoryStream(buff)))
                        {
                            if (image.HorizontalResolution != 0 && image.VerticalResolution != 0)
                            {
                                // A DrawImage call without a destination size scales by the ratio
                                // of resolutions. Giving the mark the base's DPI makes it draw
                                // pixel for pixel over the base.
                                image2.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                            }

                            Graphics finalGraph = GetHQGraphicsFromImage(finalBitmap);
                            // The base image is drawn first and the mark second, so the mark's
                            // opaque pixels cover the base. Both use a source rectangle the size
                            // of the base, so any part of the mark beyond the base's width or
                            // height is clipped.
                            finalGraph.DrawImage(image, 0, 0, new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                            //将图2画在当前图上，用x，y指定在当前图片上画图片的位置  
                            finalGraph.DrawImage(image2, 0, 0, new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                            finalGraph.Dispose();

                            finalBitmap.Save(resPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DiaryLog.WriteRecord("图片水印 异常：" + ex.Message + " Source:" + ex.Source, RecordType.Diary);

                    // The failure is logged and rethrown, so the task returned to the caller
                    // faults.
                    throw ex;
                }
            });
        }
        /// <summary>
        /// The format to draw a picture of the given format into: indexed formats can't back a
        /// Graphics object, so they give 32bpp ARGB; any other format is kept.
        /// </summary>
        public static PixelFormat GetDrawablePixelFormat(PixelFormat pixelFormat)
        {
            // The Indexed flag bit is set in every palette format, such as Format8bppIndexed, so
            // one mask test catches them all.
            return (pixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : pixelFormat;
        }

        /// <summary>
        /// Create a higher quality graphics object from image
        /// </summary>
        /// <param name="bitmap">bitmap based on which to create graphics object</param>
        /// <returns>Higher quality graphics object</returns>
        public static System.Drawing.Graphics GetHQGraphicsFromImage(System.Drawing.Image bitmap)
        {
            // create a new 'higher' quality version of the image (a new graphics object)
            Graphics g = Graphics.FromImage(bitmap);
            // InterpolationMode stays at Default here, while GetThumbnail sets HighQualityBicubic
            // on its own Graphics.
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.InterpolationMode = InterpolationMode.Default;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            return g;
        }

        /// <summary>
        /// 无损压缩图片
        /// </summary>
        /// <param name="sourceFile">原图片</param>
        /// <param name="destFile">压缩后保存位置</param>
        /// <param name="destHeight">压缩图片高度</param>
        /// <param name="destWidth">压缩图片宽度</param>
        /// <returns></returns>
        public static bool GetThumbnail(string sourceFile, string destFile, int destHeight, int destWidth)
        {
            // This load is outside the try, so a missing or unreadable source throws instead of
            // returning false.
            System.Drawing.Image imgSource = System.Drawing.Image.FromFile(sourceFile);

            System.Drawing.Imaging.ImageFormat thisFormat = imgSource.RawFormat;

            int sW = 0, sH = 0;
            //按比例缩放 
            int sWigth = imgSource.Width;
            int sHeight = imgSource.Height;
            // Example with an 800x600 source and a 200x200 target: 800*200 is greater than
            // 600*200, so the width limits the scale, giving sW=200 and sH=200*600/800=150. Images
            // that already fit keep their own size and are never enlarged.
            if (sHeight > destHeight || sWigth > destWidth)
            {
                if ((sWigth * destHeight) > (sHeight * destWidth))
                {
                    sW = destWidth;
                    sH = (destWidth * sHeight) / sWigth;
                }
                else
                {
                    sH = destHeight;
                    sW = (sWigth * destHeight) / sHeight;
                }
            }
            else
            {
                sW = sWigth;
                sH = sHeight;
            }

            //写入.
            Bitmap outBmp = new Bitmap(destWidth, destHeight);
            Graphics g = System.Drawing.Graphics.FromImage(outBmp);
            g.Clear(System.Drawing.Color.WhiteSmoke);
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            //设置画布的描绘质量         
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // The scaled image is centred on a canvas of exactly destWidth by destHeight. In the
            // example above it is offset by (0, 25), and the bands left uncovered stay WhiteSmoke.
            g.DrawImage(imgSource, new System.Drawing.Rectangle((destWidth - sW) / 2, (destHeight - sH) / 2, sW, sH), 0, 0, imgSource.Width, imgSource.Height, System.Drawing.GraphicsUnit.Pixel);
            g.Dispose();

            //设置压缩质量 无损 
            EncoderParameters ep = new EncoderParameters();
            long[] qy = new long[1];
            qy[0] = 100;
            // Quality 100 is the highest setting the JPEG encoder takes.
            ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);

            try
            {
              
                ImageCodecInfo[] arrayICI = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo jpegICIinfo = null;
                for (int x = 0; x < arrayICI.Length; x++)
                {
                    // The JPEG encoder is found by its format description. If no encoder matches,
                    // the canvas is saved in the source's own format and the quality parameter
                    // goes unused.
                    if (arrayICI[x].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrayICI[x];
                        break;
                    }
                }
                if (jpegICIinfo != null)
                {
                    outBmp.Save(destFile, jpegICIinfo, ep);
                }
                else
                {
                    outBmp.Save(destFile, thisFormat);
                }
                // Only failures in finding an encoder or saving are reported as false.
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                imgSource.Dispose();
                outBmp.Dispose();
            }
        }
        /// <summary>
        /// 按照宽高比例修改图片，原始图片的宽高比例应该大于或者等于设定的宽高比例 
        /// </summary>
        /// <param name="sourceImage"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="disposeSourceImage"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap ChangeImgMaxSize(System.Drawing.Bitmap sourceImage, int width, int height = -1, bool disposeSourceImage = false)
        {
            // A negative height means a square bound, so ChangeImgMaxSize(bmp, 400) limits both
            // sides to 400.
            if (height < 0)
                height = width;

            System.Drawing.Bitmap targetImage;
            // The source is returned as the same object only when both sides are strictly under
            // the bound. Then disposeSourceImage is ignored, and the caller must not dispose the
            // source separately from the result.
            if (sourceImage.Width < width && sourceImage.Height < height)
            {
                targetImage = sourceImage;
            }
            else
            {
                var wbi = sourceImage.Width / (double)width;
                var hbi = sourceImage.Height / (double)height;
                // The side that overshoots its bound by more sets the scale. Example: 1000x500
                // with a 400x400 bound gives wbi=2.5 and hbi=1.25, so the result is
                // 400x(int)(500/2.5)=400x200.
                if (wbi > hbi)
                {
                    targetImage = ChangeImgSize(sourceImage, width, (int)(sourceImage.Height / wbi), disposeSourceImage: disposeSourceImage);
                }
                else
                {
                    targetImage = ChangeImgSize(sourceImage, (int)(sourceImage.Width / hbi), height, disposeSourceImage: disposeSourceImage);
                }
            }
            return targetImage;
        }
        /// <summary>
        /// 修改图片的大小
        /// </summary>
        /// <param name="sourceImage">原始图片</param>
        /// <param name="width">修改后的宽</param>
        /// <param name="height">修改后的高</param>
        /// <param name="pixelFormat">生成图片的像素格式，Undefined：使用图片源格式</param>
        /// <param name="disposeSourceImage">是否释放原始图片</param>
        /// <returns></returns>
        public static System.Drawing.Bitmap ChangeImgSize(System.Drawing.Bitmap sourceImage, int width, int height, PixelFormat pixelFormat = PixelFormat.Undefined, bool disposeSourceImage = false)
        {
            try
            {
                // PixelFormat.Undefined means the source format is kept; an indexed one, which
                // can't be drawn into, gives 32bpp ARGB.
                Bitmap finalBitmap = new Bitmap(width, height, pixelFormat == PixelFormat.Undefined ? GetDrawablePixelFormat(sourceImage.PixelFormat) : pixelFormat);
                // A plain Graphics is used here, without the settings from GetHQGraphicsFromImage.
                using (Graphics finalGraph = Graphics.FromImage(finalBitmap))
                {
                    finalGraph.DrawImage(sourceImage, 0, 0, width, height);
                    finalGraph.Dispose();
                }
                if (disposeSourceImage)
                {
                    sourceImage.Dispose();
                }

                return finalBitmap;
            }
            catch (Exception)
            {
                // On failure the source comes back undisposed even when disposal was requested, so
                // callers cannot tell a failed resize from the source by reference alone.
                return sourceImage;
            }
        }
        /// <summary>
        /// 裁剪图片
        /// </summary>
        /// <param name="sourceImage">源图</param>
        /// <param name="rectangle">矩形区域</param>
        public static System.Drawing.Bitmap CropImage(System.Drawing.Bitmap sourceImage, System.Drawing.Rectangle rectangle, bool disposeSourceImage = false)
        {
            // The crop rectangle is in source pixels, and the cut-out region is drawn at the
            // origin of a bitmap that is exactly its size.
            Bitmap bitmap = new Bitmap(rectangle.Width, rectangle.Height, GetDrawablePixelFormat(sourceImage.PixelFormat));
            Graphics graphics = GetHQGraphicsFromImage(bitmap);
            graphics.DrawImage(sourceImage, new Rectangle(0, 0, rectangle.Width, rectangle.Height), rectangle, GraphicsUnit.Pixel);

            graphics.Dispose();
            if (disposeSourceImage)
            {
                sourceImage.Dispose();
            }
            return bitmap;
        }

        public static Bitmap ConvertPixelFormat(Bitmap srcBmp, PixelFormat destFormat, bool disposeSrcBmp)
        {
            try
            {
                Bitmap destBmp = null;
                // The source is disposed only inside this branch, that is, only when a conversion
                // was actually made.
                if (srcBmp.PixelFormat != destFormat)
                {
                    // CMYK sources are converted by redrawing them instead of calling Clone.
                    // So are non-indexed targets: libgdiplus's Clone keeps the source format.
                    if ((int)srcBmp.PixelFormat == PixelFormat32bppCmyk || (destFormat & PixelFormat.Indexed) == 0)
                    {
                        destBmp = new Bitmap(srcBmp.Width, srcBmp.Height, destFormat);
                        using (Graphics graph = GetHQGraphicsFromImage(destBmp))
                        {
                            graph.DrawImage(srcBmp, 0, 0, srcBmp.Width, srcBmp.Height);
                        }
                    }
                    else
                        destBmp = srcBmp.Clone(new Rectangle(0, 0, srcBmp.Width, srcBmp.Height), destFormat);

                    if (disposeSrcBmp)
                    {
                        srcBmp.Dispose();
                    }
                }
                return destBmp;
            }
            catch (Exception)
            {
                // If a conversion fails, srcBmp is returned, and it may have been disposed already
                // when disposeSrcBmp is true.
                return srcBmp;
            }
        }

        public static void CopyPropertyItem(Bitmap source, Bitmap dest)
        {
            // Copies each metadata property item of the source onto dest. Items with the same id
            // on dest are overwritten.
            foreach (var item in source.PropertyItems)
            {
                dest.SetPropertyItem(item);
            }
        }

        #endregion
    }
}
