/*
 * Supplies a builder for a fixed-width, top-aligned horizontal WrapPanel whose background brush is
 * parsed from a string-table entry. It also defines an event-argument type that bundles an integer
 * status, an arbitrary payload and an optional exception for callbacks.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using System.Reactive;
using Avalonia.ReactiveUI;
using ReactiveUI;
using pelneza.ViewModels;
using Avalonia.Media.Imaging;
using AvaloniaGif;

namespace pelneza.Views
{
    public partial class HomeView : UserControl
    {
        private class WrapPanelFactory
        {
            /// <summary>
            /// Returns a fresh panel on every call; the service provider argument is never read.
            /// </summary>
            public static object Build(IServiceProvider serviceProvider)
            {
                return new WrapPanel
                {
                    VerticalAlignment = VerticalAlignment.Top,
                    Width = 370D,
                    Background = Brush.Parse(StringResources.StringTable.Lookup(7822)),
                    Orientation = Orientation.Horizontal
                };
            }
        }
    }

    public class HomeWinCallbackArgs : EventArgs
    {
        public int status = 0;
        public object parmers = null;
        public Exception Error;

        /// <summary>
        /// The payload and exception default to null, so a status-only callback needs just the
        /// first argument.
        /// </summary>
        public HomeWinCallbackArgs(int status, object obj = null,Exception ex=null)
        {
            this.status = status;
            this.parmers = obj;
            this.Error = ex;
        }
    }

}
