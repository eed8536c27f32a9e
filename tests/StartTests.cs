/*
 * Starts the program's App headless and checks that the main window has a MainWindowViewModel. It
 * then waits, within Wait.Until's timeout, for the home view's RemoveMarkViewModel to fill both
 * title lists.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using pelneza;
using pelneza.ViewModels;
using pelneza.Views;
using RemoveMark;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [AvaloniaFact]
        public async Task AppOpensMainWindowWithHomeViewAndLoadsTemplatesAndSmartMarks()
        {
            var window = App.mainWindow;
            Assert.NotNull(window);
            Assert.IsType<MainWindowViewModel>(window.DataContext);
            window.Show();
            var home = window.Get<HomeView>("HomeView");
            var vm = (RemoveMarkViewModel)home.DataContext;
            await Wait.Until(() => vm.ModelMarkTitle?.Count > 0 && vm.SmartMarkTitle?.Count > 0);
        }
    }
}
