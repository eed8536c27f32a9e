/*
 * Lays out three ActionTipControls in a shown window and checks the visibility and positions of
 * their named parts. Init with 0 places the text bubble above the dot with the right-hand arrow;
 * Init with 1 places it below with the left-hand arrow; empty text shows only the dot.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Headless.XUnit;
using pelneza.UserController;
using Xunit;

namespace Tests
{
    public class ControlTests
    {
        [AvaloniaFact]
        public void ActionTipShowsTextAboveOrBelowItsDotOrOnlyTheDot()
        {
            var above = new ActionTipControl();
            var below = new ActionTipControl();
            var dotOnly = new ActionTipControl();
            above.Init(0, "above");
            below.Init(1, "below");
            dotOnly.Init(0, "");
            var window = new Window { Width = 400, Height = 600, Content = new StackPanel { Children = { above, below, dotOnly } } };
            window.Show();
            // Layout runs before any Bounds or TranslatePoint reading, since both need measured
            // sizes.
            window.UpdateLayout();

            // Top and bottom of a part in its tip's coordinates, and whether it is visible; the arrow's
            // box (in the bubble's coordinates) must stick out of the bubble towards the dot.
            double Top(ActionTipControl tip, string name) => tip.Get<Control>(name).TranslatePoint(new Point(), tip).Value.Y;
            double Bottom(ActionTipControl tip, string name) => Top(tip, name) + tip.Get<Control>(name).Bounds.Height;
            bool Shown(ActionTipControl tip, string name) => tip.Get<Control>(name).IsEffectivelyVisible;

            Assert.Equal("above", above.Get<TextBlock>("TextBlockText").Text);
            Assert.True(Shown(above, "TextBlockText") && Shown(above, "PathRight") && !Shown(above, "PathLeft"));
            // The arrow's bottom, in the bubble's coordinates, lies below the bubble's bottom,
            // which means it points down at the dot.
            Assert.True(Bottom(above, "MainGrid") <= Top(above, "MyEllipse") && above.Get<Path>("PathRight").Bounds.Bottom > Bottom(above, "MainGrid"));

            Assert.Equal("below", below.Get<TextBlock>("TextBlockText").Text);
            Assert.True(Shown(below, "TextBlockText") && Shown(below, "PathLeft") && !Shown(below, "PathRight"));
            // A negative top puts the arrow above the bubble, pointing up at the dot.
            Assert.True(Top(below, "MainGrid") >= Bottom(below, "MyEllipse") && below.Get<Path>("PathLeft").Bounds.Top < 0);

            Assert.True(Shown(dotOnly, "MyEllipse") && !Shown(dotOnly, "MainGrid"));
            // actualWidth is the dot's width when only the dot shows, and MainGrid's MinWidth for
            // a short text such as "above".
            Assert.Equal(dotOnly.Get<Control>("MyEllipse").Bounds.Width, dotOnly.actualWidth);
            Assert.Equal(above.Get<Grid>("MainGrid").MinWidth, above.actualWidth);
            window.Close();
        }
    }
}
