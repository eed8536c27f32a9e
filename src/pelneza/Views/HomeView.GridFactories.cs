/*
 * Builds, in code, the visual trees used as control-template content for HomeView's buttons. Each
 * factory's static Build creates a fresh Grid on every call, because a control can have only one
 * visual parent and each templated control needs its own tree. The TemplateBinding entries tie
 * size, background, content, foreground or enabled state to the control the template is applied
 * to, so those values only flow in once the tree is used as a template. The named-borders builder
 * also registers its two borders in a scope passed in by the caller, so they can be looked up by
 * name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace pelneza.Views
{
    public partial class HomeView: UserControl
    {
        #region ButtonXaml

        /// <summary>
        /// Produces a rounded panel that shows the templated control's Content centred inside it.
        /// The outer Grid copies Width and Height from that control, so the panel follows the
        /// control's size.
        /// </summary>
        private class BorderedContentFactory
        {
            public static Grid Build()
            {
                return new Grid
                {
                    [!Layoutable.WidthProperty] = new Avalonia.Data.TemplateBinding(Layoutable.WidthProperty),
                    [!Layoutable.HeightProperty] = new Avalonia.Data.TemplateBinding(Layoutable.HeightProperty),
                    Children =
                    {
                        new Border
                        {
                            // The fill comes from the templated control's Background, so any
                            // Background set on the control recolours this 4-unit rounded panel.
                            // The presenter inside is transparent, which lets this fill show
                            // through.
                            [!Border.BackgroundProperty] = new Avalonia.Data.TemplateBinding(TemplatedControl.BackgroundProperty),
                            CornerRadius = new Avalonia.CornerRadius(4,4,4,4),
                            Child = new ContentPresenter
                            {
                                Background = (Avalonia.Media.IBrush)(new BrushConverter().ConvertFrom("#00000000")),
                                [!ContentPresenter.ContentProperty] = new Avalonia.Data.TemplateBinding(ContentControl.ContentProperty),
                                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
                            }
                        }
                    }
                };
            }
        }

        private class NamedBordersFactory
        {
            private class BordersBuilder
            {
                /// <summary>
                /// Builds a two-layer Grid: a transparent back border that fills the cell, and a
                /// front border 11 units tall centred vertically. Both sit in the same cell, and
                /// the front one is added second, so it draws on top of the back one.
                /// </summary>
                public static Grid Build(INameScope nameScope)
                {
                    Border backBorder = new Border
                    {
                        Name = StringResources.StringTable.Lookup(16394),
                        Background = (Avalonia.Media.IBrush)(new BrushConverter().ConvertFrom("#00000000")),
                        Margin = new Avalonia.Thickness(0,0,0,0)
                    };
                    // The ?. skips registration when no scope is given. The borders are still
                    // built and returned, but they then cannot be found by name through a scope.
                    nameScope?.Register(backBorder.Name, backBorder);

                    // This border's fill comes from a looked-up string passed through
                    // BrushConverter, so the string has to parse as a brush for the border to get
                    // that fill.
                    Border frontBorder = new Border
                    {
                        Name = StringResources.StringTable.Lookup(16420),
                        Background = (Avalonia.Media.IBrush)(new BrushConverter().ConvertFrom(StringResources.StringTable.Lookup(16454))),
                        CornerRadius = new Avalonia.CornerRadius(11,11,11,11),
                        Height = 11,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
                    };
                    nameScope?.Register(frontBorder.Name, frontBorder);

                    return new Grid
                    {
                        Children =
                        {
                            backBorder,
                            frontBorder
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Produces an icon-above-label layout: a rounded background border, with a vertical stack
        /// centred over it in the same Grid cell. The stack holds a 24x24 image and a 12-point text
        /// block.
        /// </summary>
        private class IconLabelFactory
        {
            public static Grid Build()
            {
                return new Grid
                {
                    [!Layoutable.WidthProperty] = new Avalonia.Data.TemplateBinding(Layoutable.WidthProperty),
                    [!Layoutable.HeightProperty] = new Avalonia.Data.TemplateBinding(Layoutable.HeightProperty),
                    Children =
                    {
                        new Border
                        {
                            // The fill follows the templated control's Background. The border and
                            // the stack share one Grid cell, so the stack is drawn over the
                            // border.
                            [!Border.BackgroundProperty] = new Avalonia.Data.TemplateBinding(TemplatedControl.BackgroundProperty),
                            BorderThickness = new Avalonia.Thickness(1,1,1,1),
                            CornerRadius = new Avalonia.CornerRadius(4,4,4,4)
                        },
                        new StackPanel
                        {
                            Orientation = Avalonia.Layout.Orientation.Vertical,
                            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                            Children =
                            {
                                new Image
                                {
                                    // The image box stays 24x24 whatever size the grid is. The
                                    // text block below it is pushed 4 units down by its top margin
                                    // and takes its colour from the templated control's
                                    // Foreground.
                                    Width = 24,
                                    Height = 24
                                },
                                new TextBlock
                                {
                                    Margin = new Avalonia.Thickness(0,4,0,0),
                                    FontSize = 12,
                                    [!TextBlock.ForegroundProperty] = new Avalonia.Data.TemplateBinding(TemplatedControl.ForegroundProperty)
                                }
                            }
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Uses the same icon-above-label layout as IconLabelFactory, with three differences: the
        /// Grid also follows the templated control's IsEnabled, the border has a fixed 1-unit
        /// #ED935A outline, and the text block's foreground is not bound to the control.
        /// </summary>
        private class IconLabelBorderFactory
        {
            public static Grid Build()
            {
                return new Grid
                {
                    [!Layoutable.WidthProperty] = new Avalonia.Data.TemplateBinding(Layoutable.WidthProperty),
                    [!Layoutable.HeightProperty] = new Avalonia.Data.TemplateBinding(Layoutable.HeightProperty),
                    [!InputElement.IsEnabledProperty] = new Avalonia.Data.TemplateBinding(InputElement.IsEnabledProperty),
                    Children =
                    {
                        new Border
                        {
                            // Because IsEnabled is bound on the Grid, disabling the templated
                            // control also disables this whole subtree, including the border and
                            // the stack.
                            [!Border.BackgroundProperty] = new Avalonia.Data.TemplateBinding(TemplatedControl.BackgroundProperty),
                            BorderBrush = (Avalonia.Media.IBrush)(new BrushConverter().ConvertFrom("#ED935A")),
                            BorderThickness = new Avalonia.Thickness(1,1,1,1),
                            CornerRadius = new Avalonia.CornerRadius(4,4,4,4)
                        },
                        new StackPanel
                        {
                            Orientation = Avalonia.Layout.Orientation.Vertical,
                            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                            Children =
                            {
                                new Image
                                {
                                    // As in IconLabelFactory, the image is fixed at 24x24. The
                                    // text block gets a 4-unit top gap and a 12-point font, but
                                    // keeps whatever foreground it inherits from its parents.
                                    Width = 24,
                                    Height = 24
                                },
                                new TextBlock
                                {
                                    Margin = new Avalonia.Thickness(0,4,0,0),
                                    FontSize = 12
                                }
                            }
                        }
                    }
                };
            }
        }
        #endregion
    }
}
