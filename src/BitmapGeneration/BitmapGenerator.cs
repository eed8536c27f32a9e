/*
 * Declares an abstract bitmap-producing base whose subclasses supply Generate and CreateBitmap;
 * nothing here raises ImageGenerated or changes PendingCount.
 */
using Avalonia.Media.Imaging;
using System;

namespace BitmapGeneration
{
    /// <summary>
    /// 2.0.1之后不再使用
    /// 请使用LeqiEditImageFactory
    /// </summary>
    [Obsolete("2.0.1之后不再使用,使用LeqiEditImageFactory")]
    internal abstract class BitmapGenerator
    {
        /// <summary>
        /// Public field with no logic here, read and written directly by subclasses or callers.
        /// </summary>
        public int PendingCount;

        /// <summary>
        /// 图片加载回调事件
        /// </summary>
        public EventHandler<WatermarkEvents.WatermarkProgressEventArgs> ImageGenerated;

        public abstract void Generate();
        public abstract Bitmap CreateBitmap();
    }
}
