// Stand-in for the AvaloniaGif library (not served on NuGet): GifImage decodes every frame of a
// GIF with SkiaSharp, draws the current one stretched like Image does, and plays the frames on a
// DispatcherTimer; BgWorkerState plays or pauses it.
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using SkiaSharp;

namespace AvaloniaGif
{
    public enum BgWorkerCommand
    {
        Play,
        Pause
    }

    public class GifImage : Control
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        private Bitmap[] _frames;
        private int[] _durations;
        private int _current;
        private Stream _sourceStream;
        private Stretch _stretch = Stretch.Uniform;
        private BgWorkerCommand _state = BgWorkerCommand.Pause;

        public GifImage()
        {
            _timer.Tick += (s, e) => NextFrame();
        }

        /// <summary>
        /// AutoStart, Stretch and SourceStream are plain properties in this stub, so they take
        /// values but not bindings or styles, unlike AvaloniaGif, where they are styled properties.
        /// </summary>
        public bool AutoStart { get; set; }

        public Stretch Stretch
        {
            get { return _stretch; }
            set
            {
                _stretch = value;
                InvalidateMeasure();
                InvalidateVisual();
            }
        }

        public Stream SourceStream
        {
            get { return _sourceStream; }
            set
            {
                _sourceStream = value;
                Decode(value);
                if (AutoStart)
                    _state = BgWorkerCommand.Play;
                BgWorkerState = _state;
                InvalidateMeasure();
                InvalidateVisual();
            }
        }

        /// <summary>Play starts or resumes the animation, Pause stops it on the current frame.</summary>
        public BgWorkerCommand BgWorkerState
        {
            get { return _state; }
            set
            {
                _state = value;
                _timer.Stop();
                if (_state == BgWorkerCommand.Play && _frames != null && _frames.Length > 1)
                {
                    _timer.Interval = System.TimeSpan.FromMilliseconds(_durations[_current]);
                    _timer.Start();
                }
            }
        }

        private void Decode(Stream stream)
        {
            _frames = null;
            _current = 0;
            if (stream == null)
                return;
            using (var data = SKData.Create(stream))
            using (var codec = SKCodec.Create(data))
            {
                if (codec == null)
                    return;
                var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
                var frameInfo = codec.FrameInfo;
                int count = System.Math.Max(frameInfo.Length, 1);
                var decoded = new SKBitmap[count];
                _frames = new Bitmap[count];
                _durations = new int[count];
                for (int i = 0; i < count; i++)
                {
                    // A frame that builds on an earlier one is decoded over a copy of that frame.
                    int prior = frameInfo.Length > 0 ? frameInfo[i].RequiredFrame : -1;
                    var bmp = prior >= 0 ? decoded[prior].Copy() : new SKBitmap(info);
                    if (prior < 0)
                        bmp.Erase(SKColors.Transparent);
                    codec.GetPixels(info, bmp.GetPixels(), new SKCodecOptions(i, prior));
                    decoded[i] = bmp;
                    _frames[i] = new Bitmap(PixelFormat.Bgra8888, AlphaFormat.Premul, bmp.GetPixels(),
                        new PixelSize(info.Width, info.Height), new Vector(96, 96), bmp.RowBytes);
                    // Like browsers, a frame of 10 ms or less is shown for 100 ms.
                    int duration = frameInfo.Length > 0 ? frameInfo[i].Duration : 0;
                    _durations[i] = duration <= 10 ? 100 : duration;
                }
                foreach (var bmp in decoded)
                    bmp.Dispose();
            }
        }

        private void NextFrame()
        {
            _current = (_current + 1) % _frames.Length;
            _timer.Interval = System.TimeSpan.FromMilliseconds(_durations[_current]);
            InvalidateVisual();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (_frames == null)
                return new Size();
            return Stretch.CalculateSize(availableSize, _frames[0].Size);
        }

        public override void Render(DrawingContext context)
        {
            if (_frames == null)
                return;
            var frame = _frames[_current];
            var viewPort = new Rect(Bounds.Size);
            var scale = Stretch.CalculateScaling(Bounds.Size, frame.Size);
            var destRect = viewPort.CenterRect(new Rect(frame.Size * scale)).Intersect(viewPort);
            var sourceRect = new Rect(frame.Size).CenterRect(new Rect(destRect.Size / scale));
            context.DrawImage(frame, sourceRect, destRect);
        }
    }
}
