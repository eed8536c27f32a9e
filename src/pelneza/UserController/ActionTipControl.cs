/*
 * Shows a tip text beside a blinking dot, above or below it, and stores in a public field the
 * width a caller should reserve for the tip.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace pelneza.UserController
{
    public class ActionTipControl : UserControl
    {
      /// <summary>
      /// Stays 0 until Init runs; then 30 for an empty tip, otherwise the grid's MinWidth.
      /// </summary>
      public  double actualWidth;
        public ActionTipControl()
        {
            InitializeComponent();
        }
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
        /// <summary>
        /// 提示方向 0显示在圆点上方 1显示在圆点下方
        /// </summary>
        public void Init(int dir,string text)
        {
            Grid _mainGrid = this.Get<Grid>("MainGrid");
            // An empty tip hides the text grid and reports a fixed width of 30.
            if (string.IsNullOrEmpty(text))
            {
                _mainGrid.IsVisible = false;
                actualWidth =30;
                return;
            }
            this.Get<TextBlock>("TextBlockText").Text = text;
            actualWidth = _mainGrid.MinWidth;
            // For dir 0, a bottom margin of 50 lifts the text above the dot, which is aligned to
            // the bottom; any dir other than 0 or 1 keeps the XAML layout.
            if (dir == 0)
            {
                _mainGrid.Margin = new Thickness(0,0,0,50);
                this.Get<Path>("PathRight").IsVisible = true;
                this.Get<EllipseBlinkConrtrol>("MyEllipse").VerticalAlignment= Avalonia.Layout.VerticalAlignment.Bottom;
            }
            if (dir == 1)
            {
                _mainGrid.Margin = new Thickness(0, 50, 0, 0);
                this.Get<Path>("PathLeft").IsVisible = true;
                this.Get<EllipseBlinkConrtrol>("MyEllipse").VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            }
        }
    }
}
