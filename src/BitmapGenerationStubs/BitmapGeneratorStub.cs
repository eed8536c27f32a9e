/*
 * Declares an empty abstract subclass of BitmapGenerator, so any concrete subclass must still
 * implement Generate and CreateBitmap.
 */
using ReactiveUI;
using System;
using BitmapGeneration;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using System.Security.Cryptography;
using Aliyun.OSS.Common;
using Aliyun.OSS;
using AvaloniaGif;
using Avalonia.Media;

namespace BitmapGenerationStubs
{
    [Obsolete("2.0.1之后不再使用,使用LeqiEditImageFactory")]
    internal abstract class BitmapGeneratorStub : BitmapGeneration.BitmapGenerator
    {
    }
}
