using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.ReactiveUI;
using System;

namespace Bootstrap
{
    /// <summary>
    /// The entry point only builds the app and starts it with the classic desktop lifetime.
    /// UseReactiveUI makes ReactiveUI's scheduler run on the Avalonia UI thread.
    /// </summary>
    class Program
    {
        // Initialization code. Don't use any Avalonia, third-party APIs or any
        // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
        // yet and stuff might break.
        [STAThread]
        public static void Main(string[] args) => CreateAppBuilder()
            .StartWithClassicDesktopLifetime(args);

        // Avalonia configuration.
        public static AppBuilder CreateAppBuilder()
            => AppBuilder.Configure<pelneza.App>()
                .UsePlatformDetect()
                .LogToTrace()
                .UseReactiveUI();
    }
}
