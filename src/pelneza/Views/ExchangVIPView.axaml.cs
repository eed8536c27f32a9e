/*
 * A control for entering a redemption code that asks the server about the code while the user
 * types and shows its reply in TipTextBlock. The check runs only when the previous text change was
 * more than a second earlier, and both typing handlers share the last-change time in tme. The
 * button redeems the code, and the close image reports back, both through
 * ExchangeVipCallbackAEventHandler with an ExchangeVipCallbackStatus cast to int.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using pelneza.Communication;
using pelneza.Net_Modle;
using System;

namespace pelneza.Views
{
    /// <summary>
    /// Status holds an ExchangeVipCallbackStatus value as an int, and the object and exception are
    /// optional.
    /// </summary>
    public class ExchangeVipCallbackArgs : EventArgs
    {
        public int status = 0;
        public object parmers;
        public Exception Error = null;

        //constructor
        public ExchangeVipCallbackArgs(int status, object obj = null, Exception ex = null)
        {
            this.status = status;
            this.parmers = obj;
            this.Error = ex;
        }
    }
    public class ExchangVIPView : UserControl
    {
        /// <summary>
        /// A public delegate field rather than an event; it is invoked with Succeed, Failed or
        /// Close.
        /// </summary>
        public EventHandler<ExchangeVipCallbackArgs> ExchangeVipCallbackAEventHandler;

        public ExchangVIPView()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Only Text changes count. tme is updated after every non-empty change, checked or not, so
        /// while keys come faster than once a second only the first change after a pause is
        /// checked.
        /// </summary>
        private async void TextBox_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property == TextBox.TextProperty)
            {
                var box = sender as TextBox;
                if (string.IsNullOrEmpty(box.Text))
                {
                    this.FindControl<TextBlock>("TipTextBlock").Text = "";
                }
                else
                {
                    // tme starts at construction time, so a change within a second of creation
                    // skips the check.
                    TimeSpan ts = DateTime.Now - tme;
                    if (ts.TotalMilliseconds > 1000)
                    {
                        var text = box.Text?.Trim();
                        if (!string.IsNullOrEmpty(text))
                        {
                            var v = await NetCommunication.netCommunication.CheckRedemptionCode(text);
                            // A null or empty reply clears the tip.
                            this.FindControl<TextBlock>("TipTextBlock").Text = string.IsNullOrEmpty(v) ? "" : v;
                        }
                    }
                    tme = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Time of the last text change seen by either handler.
        /// </summary>
        DateTime tme = DateTime.Now;

        private async void TextBox_TextInput(object sender, Avalonia.Input.TextInputEventArgs e)
        {
            var box = sender as TextBox;
            // Emptying the box clears the tip and restarts the one-second window.
            if (string.IsNullOrEmpty(box.Text))
            {
                this.FindControl<TextBlock>("TipTextBlock").Text = "";
                tme = DateTime.Now;
                return;
            }
            TimeSpan ts = DateTime.Now - tme;
            if (ts.TotalMilliseconds > 1000)
            {
                var text = box.Text?.Trim();
                if (!string.IsNullOrEmpty(text))
                {
                    var tip = this.FindControl<TextBlock>("TipTextBlock");
                    tip.Text = await NetCommunication.netCommunication.CheckRedemptionCode(text);
                }
            }
            tme = DateTime.Now;
        }
        /// <summary>
        /// An empty box does nothing. An empty reply from ReceiveRedemptionCode counts as success
        /// and any other string as failure, and the reply text is not passed on. An exception is
        /// reported as Failed with the exception attached.
        /// </summary>
        private async void Button_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            var code = this.FindControl<TextBox>("CDKEY_TextBox");
            if (!string.IsNullOrEmpty(code.Text))
            {
                try
                {
                    var key = code.Text.Trim();
                    var rste = await NetCommunication.netCommunication.ReceiveRedemptionCode(key);
                    if (string.IsNullOrEmpty(rste))
                    {
                        ExchangeVipCallbackAEventHandler?.Invoke(this, new ExchangeVipCallbackArgs((int)ExchangeVipCallbackStatus.Succeed));
                    }
                    else
                    {
                        ExchangeVipCallbackAEventHandler?.Invoke(this, new ExchangeVipCallbackArgs((int)ExchangeVipCallbackStatus.Failed, null));
                    }
                }
                catch (Exception ex)
                {
                    ExchangeVipCallbackAEventHandler?.Invoke(this, new ExchangeVipCallbackArgs((int)ExchangeVipCallbackStatus.Failed, null, ex));
                }


            }
        }

        /// <summary>
        /// Releasing the image reports Close and leaves removing the control to the handler.
        /// </summary>
        private void Image_PointerReleased(object sender, Avalonia.Input.PointerReleasedEventArgs e)
        {
            ExchangeVipCallbackAEventHandler?.Invoke(this, new ExchangeVipCallbackArgs((int)ExchangeVipCallbackStatus.Close));
        }
    }
}
