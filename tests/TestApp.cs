using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The program's own App, started headless with Skia drawing so that rendering to bitmaps works,
    /// after the stand-in server, as a user starts the server before the program.
    /// </summary>
    public class TestApp
    {
        public static AppBuilder BuildAvaloniaApp()
        {
            Server.Start();
            return AppBuilder.Configure<pelneza.App>()
                .UseSkia()
                .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
                .UseReactiveUI();
        }
    }
}

namespace Tests
{
    public static class Wait
    {
        /// <summary>
        /// Runs the UI thread's jobs until the condition holds; fails the test after the timeout.
        /// </summary>
        public static async System.Threading.Tasks.Task Until(System.Func<bool> condition, int milliseconds = 15000)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out");
                Avalonia.Threading.Dispatcher.UIThread.RunJobs();
                await System.Threading.Tasks.Task.Delay(20);
            }
        }
    }
}
