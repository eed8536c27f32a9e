namespace AvaloniaGif { public class GifImage : Avalonia.Controls.Control {} public enum BgWorkerCommand { Null } }
