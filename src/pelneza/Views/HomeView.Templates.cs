/*
 * Builds small Avalonia control trees in code, each returned as an object from a static factory
 * that takes an IServiceProvider, in the shape of template build callbacks. The factories share
 * BindToTemplatedParent, so sizes, backgrounds and content follow the control that the template is
 * applied to. When the provider supplies an INameScope, the named parts are registered in it so
 * they can be found by name once the template is applied. Names and brush strings come from
 * StringResources.StringTable.Lookup by numeric id, and Brush.Parse turns the looked-up text into
 * a brush.
 */
using System;


using System.IO.Compression;
using System.Net.Http;
using System.Net.Security;

using System.Security.Cryptography;


using System.Timers;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using pelneza.ViewModels;
using Newtonsoft.Json.Linq;
using Aliyun.OSS;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using Aliyun.OSS.Common;
using Avalonia.LogicalTree;

namespace pelneza.Views
{
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// Wraps templateProperty in a TemplateBinding and binds it to property on target, so
        /// target's value follows the templated parent's value. The binding resolves against the
        /// templated parent of target, so it only yields values inside an applied template.
        /// </summary>
        private static void BindToTemplatedParent(AvaloniaObject target, AvaloniaProperty property, AvaloniaProperty templateProperty)
        {
            IBinding binding = new TemplateBinding(templateProperty);
            target.Bind(property, binding);
        }

        private class HeaderTemplate
        {
            /// <summary>
            /// Stacks a rounded background and a centred icon-and-title row in one grid cell, sized
            /// to the templated parent. The name scope is null when the provider is null or offers
            /// no INameScope; registration is then skipped, but both parts still carry their Name.
            /// </summary>
            public static object CreateHeader(IServiceProvider serviceProvider)
            {
                var nameScope = serviceProvider?.GetService(typeof(INameScope)) as INameScope;

                // The grid has no row or column definitions, so every child shares its single cell
                // and later children draw over earlier ones.
                var grid = new Grid();
                BindToTemplatedParent(grid, Layoutable.WidthProperty, Layoutable.WidthProperty);
                BindToTemplatedParent(grid, Layoutable.HeightProperty, Layoutable.HeightProperty);

                var background = new Border
                {
                    CornerRadius = new CornerRadius(4, 4, 4, 4)
                };
                // The background is added before the content row so it draws beneath the icon and
                // title.
                BindToTemplatedParent(background, Border.BackgroundProperty, TemplatedControl.BackgroundProperty);
                grid.Children.Add(background);

                var content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                grid.Children.Add(content);

                // The same looked-up string is used as the Name and as the registration key, so
                // lookup by either route finds this image.
                var iconName = StringResources.StringTable.Lookup(16494);
                var icon = new Image
                {
                    Name = iconName,
                    Width = 30,
                    Height = 30
                };
                nameScope?.Register(iconName, icon);
                content.Children.Add(icon);

                var titleName = StringResources.StringTable.Lookup(16504);
                // The 6 px left margin separates the title from the 30 px icon.
                var title = new TextBlock
                {
                    Margin = new Thickness(6, 0, 0, 0),
                    Name = titleName,
                    FontSize = 20
                };
                nameScope?.Register(titleName, title);
                content.Children.Add(title);

                return grid;
            }
        }

        private class ContentBorderTemplate
        {
            /// <summary>
            /// Wraps a ContentPresenter in a border whose height and background follow the
            /// templated parent, while its width is left to layout. Brush.Parse throws if the
            /// looked-up text is not a valid brush string.
            /// </summary>
            public static object CreateContentBorder(IServiceProvider serviceProvider)
            {
                var border = new Border();
                BindToTemplatedParent(border, Layoutable.HeightProperty, Layoutable.HeightProperty);
                BindToTemplatedParent(border, Border.BackgroundProperty, TemplatedControl.BackgroundProperty);
                border.BorderBrush = Brush.Parse(StringResources.StringTable.Lookup(16526));

                // The presenter and its content are centred both ways, with 6 px of padding above
                // and below.
                var presenter = new ContentPresenter
                {
                    Padding = new Thickness(0, 6, 0, 6),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                // Binding Content makes whatever is set as the templated control's Content appear
                // inside this border.
                BindToTemplatedParent(presenter, ContentPresenter.ContentProperty, ContentControl.ContentProperty);
                border.Child = presenter;

                return border;
            }
        }

        private class StackPanelTemplate
        {
            /// <summary>
            /// Returns a left-aligned, vertically centred horizontal stack with a parsed background
            /// and no children.
            /// </summary>
            public static object CreateStackPanel(IServiceProvider serviceProvider)
            {
                return new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Background = Brush.Parse(StringResources.StringTable.Lookup(7822)),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Left
                };
            }
        }

        private class WrapPanelTemplate
        {
            /// <summary>
            /// The fixed 370 px width makes items wrap onto a new row once a row's total width
            /// would pass 370 px.
            /// </summary>
            public static object CreateWrapPanel(IServiceProvider serviceProvider)
            {
                var panel = new WrapPanel
                {
                    Width = 370,
                    VerticalAlignment = VerticalAlignment.Top,
                    Background = Brush.Parse(StringResources.StringTable.Lookup(7822)),
                    Orientation = Orientation.Horizontal
                };
                ScrollViewer.SetHorizontalScrollBarVisibility(panel, ScrollBarVisibility.Hidden);
                ScrollViewer.SetVerticalScrollBarVisibility(panel, ScrollBarVisibility.Hidden);
                return panel;
            }
        }

        private class ImageBorderTemplate
        {
            /// <summary>
            /// The border and its image both bind width and height to the templated parent, and the
            /// zero thickness, padding and margin leave no gap, so the image fills the border
            /// exactly.
            /// </summary>
            public static object CreateImageBorder(IServiceProvider serviceProvider)
            {
                var border = new Border();
                BindToTemplatedParent(border, Layoutable.WidthProperty, Layoutable.WidthProperty);
                border.Background = Brush.Parse(StringResources.StringTable.Lookup(7822));
                BindToTemplatedParent(border, Layoutable.HeightProperty, Layoutable.HeightProperty);
                border.BorderThickness = new Thickness(0, 0, 0, 0);
                border.Padding = new Thickness(0, 0, 0, 0);
                border.Margin = new Thickness(0, 0, 0, 0);

                var image = new Image();
                BindToTemplatedParent(image, Layoutable.WidthProperty, Layoutable.WidthProperty);
                BindToTemplatedParent(image, Layoutable.HeightProperty, Layoutable.HeightProperty);
                border.Child = image;

                return border;
            }
        }

        private class GridBorderTemplate
        {
            private class GridTemplate
            {
                /// <summary>
                /// Builds a full-cell track border with a 4 px high, vertically centred indicator
                /// above it; the indicator draws on top because it is added second. Both parts are
                /// named and registered when a name scope is available.
                /// </summary>
                public static object CreateGrid(IServiceProvider serviceProvider)
                {
                    var nameScope = serviceProvider?.GetService(typeof(INameScope)) as INameScope;

                    var grid = new Grid();

                    // Registration happens under the same looked-up string as the Name, matching
                    // the pattern used for the header parts.
                    var trackName = StringResources.StringTable.Lookup(16394);
                    var track = new Border
                    {
                        Name = trackName,
                        Background = Brush.Parse(StringResources.StringTable.Lookup(7822)),
                        Margin = new Thickness(0, 0, 0, 0)
                    };
                    nameScope?.Register(trackName, track);
                    grid.Children.Add(track);

                    var indicatorName = StringResources.StringTable.Lookup(16420);
                    var indicator = new Border
                    {
                        Name = indicatorName,
                        Background = Brush.Parse(StringResources.StringTable.Lookup(16608)),
                        CornerRadius = new CornerRadius(4, 4, 4, 4),
                        Height = 4,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    nameScope?.Register(indicatorName, indicator);
                    grid.Children.Add(indicator);

                    return grid;
                }
            }
        }

        private class CompactWrapPanelTemplate
        {
            /// <summary>
            /// Returns a 300 px wide centred wrap panel, offset 7 px from the top, so items wrap
            /// once a row would pass 300 px.
            /// </summary>
            public static object CreateCompactWrapPanel(IServiceProvider serviceProvider)
            {
                return new WrapPanel
                {
                    Orientation = Orientation.Horizontal,
                    Width = 300,
                    Margin = new Thickness(0, 7, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Top
                };
            }
        }

        private class ScrollWrapPanelTemplate
        {
            /// <summary>
            /// Returns a 40 px high horizontal wrap panel with a parsed background, vertically
            /// centred.
            /// </summary>
            public static object CreateScrollWrapPanel(IServiceProvider serviceProvider)
            {
                var panel = new WrapPanel
                {
                    Height = 40,
                    VerticalAlignment = VerticalAlignment.Center,
                    Background = Brush.Parse(StringResources.StringTable.Lookup(7822)),
                    Orientation = Orientation.Horizontal
                };
                // The horizontal scroll bar visibility is set to Auto as an attached property on
                // the panel itself.
                ScrollViewer.SetHorizontalScrollBarVisibility(panel, ScrollBarVisibility.Auto);
                return panel;
            }
        }
    }
}
