/*
 * Code-behind for the guide page. The constructor loads the page's XAML markup; every other method
 * here has an empty body.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
namespace pelneza.Views
{
    public class GuidePage : UserControl
    {
        public GuidePage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Nothing wires these empty handlers; GuidePage.axaml declares no events.
        /// </summary>
        private void BgViewsLoaded(object sender, VisualTreeAttachmentEventArgs e)
        {
        }
        /// <summary>
        /// Loads GuidePage.axaml into this control, which is why the constructor calls it first.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private void BgViewsLoaded1(object sender, VisualTreeAttachmentEventArgs e)
        {
        }

        private void InvatePanelClkClk(object sender, Avalonia.Controls.PixelPointEventArgs e)
        {
        }

        private void MainViewCloseBtnClk(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Show and Close have empty bodies, so calling them neither displays nor removes the page.
        /// </summary>
        public void Show()
        {
        }

        public void Close()
        {
        }
    }
}
