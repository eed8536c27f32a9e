using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using jalrorio_remove_mark_ava.Views;
using Avalonia.Platform;
using Avalonia.Controls.ApplicationLifetimes;

namespace jalrorio_remove_mark_ava
{
    public class App : Application
    {
        public static MainWindow mainWindow;
        public static int PlatformStatus;
        public static IApplicationLifetime CurrentApplicationLifetime;
        private RuntimePlatformInfo runtimeInfo;

        /// <summary>
        /// Runs before OnFrameworkInitializationCompleted, which reads runtimeInfo, so it must be
        /// assigned here.
        /// </summary>
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
            runtimeInfo = AvaloniaLocator.Current.GetService<IRuntimePlatform>().GetRuntimeInfo();

            // Kept static so CloseApplication can reach the lifetime without an App instance.
            CurrentApplicationLifetime = ApplicationLifetime;
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Operating systems other than these three leave PlatformStatus at its default 0, the
            // same value as WinNT.
            switch (runtimeInfo.OperatingSystem)
            {
                case OperatingSystemType.WinNT:
                    PlatformStatus = 0;
                    break;
                case OperatingSystemType.OSX:
                    PlatformStatus = 1;
                    break;
                case OperatingSystemType.Linux:
                    PlatformStatus = 2;
                    break;

                default:
                    break;
            }

            // Created whatever the lifetime, so App.mainWindow is set even when no desktop
            // lifetime takes it.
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
            // With any other lifetime type this does nothing.
            if (CurrentApplicationLifetime is IClassicDesktopStyleApplicationLifetime)
            {
                ((IClassicDesktopStyleApplicationLifetime)CurrentApplicationLifetime).Shutdown();
            }
        }
    }
}
