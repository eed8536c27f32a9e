/*
 * Code-behind for a user control built wholly from its paired XAML; construction does nothing but
 * load that markup.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
namespace pelneza.UserController
{
    public class DrawRecTipControl : UserControl
    {
        public DrawRecTipControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// AvaloniaXamlLoader finds the XAML for this type and fills this instance from it.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
