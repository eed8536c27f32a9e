/*
 * Avalonia application class that loads its XAML, records the platform as a number, and creates
 * the main window. It keeps the lifetime in a static field so CloseApplication can shut down a
 * classic desktop app from anywhere.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using pelneza.Views;
using Avalonia.Platform;
using Avalonia.Controls.ApplicationLifetimes;

namespace pelneza
{
    public class App : Application
    {
        public static MainWindow mainWindow;
        public static int PlatformStatus;
        public static IApplicationLifetime CurrentApplicationLifetime;

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);

            // Kept statically because CloseApplication has no instance. Before Initialize runs it
            // is null, and shutdown then does nothing.
            CurrentApplicationLifetime = ApplicationLifetime;
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Windows gives 0, macOS 1 and Linux 2; any other system keeps the default 0, the same
            // as Windows.
            if (OperatingSystem.IsWindows())
                PlatformStatus = 0;
            else if (OperatingSystem.IsMacOS())
                PlatformStatus = 1;
            else if (OperatingSystem.IsLinux())
                PlatformStatus = 2;

            mainWindow = new MainWindow();


            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = mainWindow;
            }

            base.OnFrameworkInitializationCompleted();
        }

        /// <summary>
        /// 彻底关闭应用程序
        /// </summary>
        public static void CloseApplication()
        {
            if (CurrentApplicationLifetime is IClassicDesktopStyleApplicationLifetime)
            {
                ((IClassicDesktopStyleApplicationLifetime)CurrentApplicationLifetime).Shutdown();
            }
        }
    }
}
