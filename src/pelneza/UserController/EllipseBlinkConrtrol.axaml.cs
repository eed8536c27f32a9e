/*
 * Code-behind for a user control whose whole content comes from its paired XAML; the class only
 * loads that markup when it is constructed.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Shapes;
using Avalonia.Styling;
using Avalonia.Animation.Easings;

namespace pelneza.UserController
{
    public class EllipseBlinkConrtrol : UserControl
    {
        public EllipseBlinkConrtrol()
        {
            // Without this call the control shows none of its XAML-defined content.
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
