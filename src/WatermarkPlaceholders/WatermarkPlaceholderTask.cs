/*
 * A BitmapGenerator whose two operations both throw NotSupportedException. An instance can be
 * created, but any generate or bitmap request fails.
 */
using System;
using Avalonia.Media.Imaging;
using BitmapGeneration;
using pelneza;

namespace WatermarkPlaceholders
{
    /// <summary>
    /// 网络编码
    /// </summary>
    [Obsolete("2.0.1之后不再使用,使用LeqiEditImageFactory", false)]
    internal class WatermarkPlaceholderTask : BitmapGenerator
    {
        public override void Generate()
        {
            throw new NotSupportedException();
        }

        public override Bitmap CreateBitmap()
        {
            throw new NotSupportedException();
        }

        public WatermarkPlaceholderTask()
        {
        }
    }
}
