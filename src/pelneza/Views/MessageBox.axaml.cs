/*
 * A dialog window, built from its XAML, that shows a title and message and closes with result 1
 * from the confirm button or 0 from the cancel button. Callers pick the button layout with the
 * nested integer constants.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using System.IO;
using Avalonia;
using Newtonsoft.Json;
using File = System.IO.File;
using Avalonia.Styling;

namespace pelneza.Views
{
    public class MessageBox : Window
    {
        public MessageBox()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML is loaded and the named controls
        /// exist before Get looks them up. Any buttons value other than YesNo relabels the confirm
        /// button.
        /// </summary>
        public MessageBox(string title, string message, int buttons) : this()
        {
            this.Get<TextBlock>("TitleText").Text = title;
            this.Get<TextBlock>("MessageText").Text = message;
            // OK shows the confirm button alone, YesNo shows the cancel button beside it.
            if (buttons == MessageBoxButtons.YesNo)
                this.Get<Button>("NoButton").IsVisible = true;
            else
                this.Get<Button>("YesButton").Content = "确定";
        }

        public static class MessageBoxButtons
        {
            public const int OK = 1, YesNo = 2;
        }
        /// <summary>
        /// Handler for the confirm button.
        /// </summary>
        private void Close_Yes(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            this.Close(1);
        }

        /// <summary>
        /// Handler for the cancel button.
        /// </summary>
        private void Close_No(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            this.Close(0);
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
