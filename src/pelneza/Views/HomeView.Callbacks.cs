/*
 * Handles callbacks raised by mark controls on the home editing view, and the hover and async
 * helpers around them. Model-mark events delete a mark, load its text style into the side panel,
 * or open it for editing. Smart-mark events toggle a mark's image or select it. Most changes first
 * push a list of RecoverModelBase entries onto undoStack, then adjust the result thumbnail and the
 * contrast button from what is left on MaskCanvas and SmartModeCanvas. Loading, saving and message
 * work is marshalled onto the UI thread through Dispatcher, and grid hover handlers create GIF
 * previews on first use and reuse them afterwards.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Input;
using Avalonia.Interactivity;
using pelneza.Models;
using pelneza.UserController;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Media;
using AvaloniaGif;
using RemoveMark;

namespace pelneza.Views
{
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// ActionType 0 deletes the mark and 4 loads its style into the text panel; both return
        /// early. Every other value ends by opening the editor with a property undo entry, and only
        /// 1 and 2 also set editMode and editPending.
        /// </summary>
        private void OnModelMarkCallBack(object sender, ModelMarkUserControlCallBack e)
        {
            // Stored before branching so the undo entries and later panel handlers refer to the
            // control that raised the event.
            this.CurrentModelControl = sender as ModelMarkControl;
            if (e.ActionType == 0)
            {
                this.FindControl<Grid>("MainClickArea").IsVisible = false;

                var cm = new List<RecoverModelBase>();
                // The canvas and top-left position are captured before the control is removed, so
                // undo can put it back where it was. Each push is a list, so one undo step can
                // cover several changes.
                cm.Add(new RecoverModelBase(this.CurrentModelControl, RecoverType.Delete, new RecoverCreatOrDelete(this.FindControl<Canvas>(UiId.MaskCanvas), this.CurrentModelControl.Bounds.TopLeft)));
                this.undoStack.Push(cm);

                this.FindControl<Canvas>(UiId.MaskCanvas).Children.Remove(this.CurrentModelControl);
                this.CurrentModelControl = null;

                // Child 0 of SmartModeCanvas is the result thumbnail, not a mark, so
                // "> 1" means at least one smart mark exists besides it.
                if (!string.IsNullOrEmpty(this.editState.OutTradeNo) || this.FindControl<Canvas>(UiId.MaskCanvas).Children.Count > 0 || this.FindControl<Canvas>(UiId.SmartModeCanvas).Children.Count > 1)
                {
                    // Contrast stays available while there is an order number, any mask mark, or a
                    // smart mark besides the thumbnail.
                    this.editState.ContrastBTEnabled = true;
                }
                else
                {
                    this.editState.ContrastBTEnabled = false;
                }

                // The thumbnail is a candidate only when no mask marks and no order number remain
                // but smart marks do. Its width is a fifth of the main image, so an
                // 1000-pixel-wide ImageView gives a 200-pixel thumbnail.
                if (this.FindControl<Canvas>(UiId.MaskCanvas).Children.Count <= 0 && string.IsNullOrEmpty(editState.OutTradeNo) && this.FindControl<Canvas>(UiId.SmartModeCanvas).Children.Count > 1)
                {
                    this.FindControl<Image>(UiId.ResultImageView).Width = this.FindControl<Image>(UiId.ImageView).Bounds.Width / 5.0;
                    bool IsSelected = false;
                    // Starting at 0 is fine because the type test skips the non-mark child.
                    for (int i = 0; i < this.FindControl<Canvas>(UiId.SmartModeCanvas).Children.Count; i++)
                    {
                        if (this.FindControl<Canvas>(UiId.SmartModeCanvas).Children[i] is SmartModelControl && (this.FindControl<Canvas>(UiId.SmartModeCanvas).Children[i] as SmartModelControl).ImageIsVisible)
                        {
                            IsSelected = true;
                            break;
                        }
                    }
                    // Shown only if at least one smart mark still has its image visible.
                    this.FindControl<Image>(UiId.ResultImageView).IsVisible = IsSelected;
                }
                else
                {
                    this.FindControl<Image>(UiId.ResultImageView).IsVisible = false;
                }

                return;
            }
            else if (e.ActionType == 4)
            {
                // Parmers carries the brush at 0, the alignment at 1 and the font name at 2.
                var brush = e.Parmers[0] as SolidColorBrush;

                TextAlignment alignment = (TextAlignment)e.Parmers[1];

                if (brush == null)
                    return;

                int index = -1;
                // Slot 0 is never matched. Brushes are compared by Color value, so an equal colour
                // from a different brush object still finds its entry.
                for (int i = 1; i < this.editState.ColorSelectList.Count; i++)
                {
                    if (((SolidColorBrush)this.editState.ColorSelectList[i]).Color.Equals(brush.Color))
                    {
                        index = i;
                        break;
                    }
                }

                if (index >= 0)
                {
                    this.FindControl<ListBox>("textcolorselect").SelectedIndex = index;
                }
                else
                {
                    // New colours always go in at index 1. When the list already holds 25, the
                    // entry at 1 is replaced, so the count stays 25. Otherwise the insert pushes
                    // older colours down by one.
                    if (this.editState.ColorSelectList.Count >= 25)
                    {
                        this.editState.ColorSelectList.RemoveAt(1);
                        this.editState.ColorSelectList.Insert(1, brush);
                    }
                    else
                    {
                        this.editState.ColorSelectList.Insert(1, brush);
                    }

                    this.FindControl<ListBox>("textcolorselect").SelectedIndex = 1;
                }

                // Only Left, Right and Center check a radio button; any other alignment leaves the
                // current choice unchanged.
                if (alignment == TextAlignment.Left)
                {
                    this.FindControl<RadioButton>("HomeTextAlignLeft").IsChecked = true;
                }

                if (alignment == TextAlignment.Right)
                {
                    this.FindControl<RadioButton>("HomeTextAlignRight").IsChecked = true;
                }

                if (alignment == TextAlignment.Center)
                {
                    this.FindControl<RadioButton>("HomeTextAlignCenter").IsChecked = true;
                }

                this.FindControl<Grid>("MainClickArea").IsVisible = true;
                this.FindControl<TextBlock>("MainPanelTitleName").Text = "编辑";
                // ContentOpacity is multiplied by 100 for the slider, so 0.35 shows as 35.
                this.FindControl<Slider>("text_opacityslider").Value = this.CurrentModelControl.ContentOpacity * 100;
                this.FindControl<FontComboBox>("font_box").CurrentFontName = (string)e.Parmers[2];
                return;
            }

            if (e.ActionType == 1)
            {
                this.editMode = 1;
                this.editPending = true;
            }
            else if (e.ActionType == 2)
            {
                this.editMode = 2;
                this.editPending = true;
            }

            this.EditModelOpen = true;

            var pm = new List<RecoverModelBase>();
            // DeepClone snapshots the mark data before editing starts, so undo restores the
            // pre-edit values and not an object the editor goes on changing.
            pm.Add(new RecoverModelBase(this.CurrentModelControl, RecoverType.Property, new RecoverProperty("ModelMarK", this.CurrentModelControl.ModelMarK.DeepClone())));
            this.undoStack.Push(pm);
        }

        /// <summary>
        /// A press on the smart canvas clears every edit border and the active selection. Index 0
        /// is skipped because it holds the result thumbnail.
        /// </summary>
        private void OnSmartCanvasPointerPressed(object sender, PointerPressedEventArgs e)
        {
            var chs = this.FindControl<Canvas>(UiId.SmartModeCanvas).Children;

            for (int i = 1; i < chs.Count; i++)
            {
                if (chs[i] is SmartModelControl)
                {
                    (chs[i] as SmartModelControl).EditBorderIsVisible = false;
                }
            }

            activeSmartModel = null;
        }

        /// <summary>
        /// ActionType 0 toggles a mark's image and 1 selects the mark; other values do nothing.
        /// </summary>
        private void OnSmartMarkCallBack(object sender, SmartMarkControlCallBackEventArgs e)
        {
            if (e.ActionType == 0)
            {
                var cm = new List<RecoverModelBase>();
                // The bool from e.parmas is stored under ImageIsVisible, so undoing this entry
                // sets that property on the sender.
                cm.Add(new RecoverModelBase((SmartModelControl)sender, RecoverType.Property, new RecoverProperty("ImageIsVisible", (bool)e.parmas)));
                this.undoStack.Push(cm);

                // This rule matches the one used when deleting a model mark: an order number or
                // any mask mark hides the thumbnail regardless of smart marks.
                if (!string.IsNullOrEmpty(this.editState.OutTradeNo) ||
                    this.FindControl<Canvas>(UiId.MaskCanvas).Children.Count > 0)
                {
                    this.FindControl<Image>(UiId.ResultImageView).IsVisible = false;
                    return;
                }
                var anyMarkVisible = false;

                for (int i = 0; i < this.FindControl<Canvas>(UiId.SmartModeCanvas).Children.Count; i++)
                {
                    if (this.FindControl<Canvas>(UiId.SmartModeCanvas).Children[i] is SmartModelControl &&
                        (this.FindControl<Canvas>(UiId.SmartModeCanvas).Children[i] as SmartModelControl).ImageIsVisible)
                    {
                        anyMarkVisible = true;
                        break;
                    }
                }

                this.FindControl<Image>(UiId.ResultImageView).IsVisible = anyMarkVisible;
            }
            else if (e.ActionType == 1)
            {
                // Selecting a mark shows only its border; every other smart mark on the canvas has
                // its border hidden.
                this.activeSmartModel = sender as SmartModelControl;
                this.activeSmartModel.EditBorderIsVisible = true;
                foreach (var ctr in this.FindControl<Canvas>(UiId.SmartModeCanvas).Children)
                {
                    if (ctr != this.activeSmartModel)
                    {
                        if (ctr is SmartModelControl)
                        {
                            (ctr as SmartModelControl).EditBorderIsVisible = false;
                        }
                    }
                }
            }
        }

        private Task SaveAndClearMarksOnUiThreadAsync()
        {
            // The async method runs on the UI thread, and the returned task completes when that
            // method's task does.
            return Dispatcher.UIThread.InvokeAsync(new Func<Task>(SaveAndClearMarksAsync), DispatcherPriority.Normal);
        }

        private Task LoadModelMarkAsync(int index)
        {
            // The loader carries Host and Index so that its parameterless LoadAsync can be handed
            // to the dispatcher as a delegate.
            var loader = new ModelMarkLoader();
            loader.Host = this;
            loader.Index = index;
            return Dispatcher.UIThread.InvokeAsync(new Func<Task>(loader.LoadAsync), DispatcherPriority.Normal);
        }

        private Task LoadSmartMarksOnUiThreadAsync()
        {
            return Dispatcher.UIThread.InvokeAsync(new Func<Task>(LoadSmartMarksAsync), DispatcherPriority.Normal);
        }

        private Task ApplySmartMarkAsync(int index)
        {
            var context = new ApplySmartMarkContext();
            context.View = this;
            context.Index = index;
            // The Action overload returns a dispatcher operation, and GetTask turns it into a
            // plain Task for callers to await.
            return Dispatcher.UIThread.InvokeAsync(new Action(context.ApplySmartMark), DispatcherPriority.Normal).GetTask();
        }

        private Task<List<SmartMarkParmainfo>> LoadSmartMarkParamsAsync(string savePath)
        {
            var context = new LoadParamsContext();
            context.View = this;
            context.SavePath = savePath;
            // The parameter list is collected on the UI thread, and the returned task yields it to
            // a caller on any thread.
            return Dispatcher.UIThread.InvokeAsync<List<SmartMarkParmainfo>>(new Func<Task<List<SmartMarkParmainfo>>>(context.CollectSmartMarkParams), DispatcherPriority.Normal);
        }

        private Task ShowMessageAsync(string message)
        {
            // The delegate is created once and cached in MessageContext.CachedNoOp; the message
            // argument is not passed along.
            return Dispatcher.UIThread.InvokeAsync(MessageContext.CachedNoOp ?? (MessageContext.CachedNoOp = new Func<Task>(MessageContext.Instance.RunNoOpAsync)), DispatcherPriority.Normal);
        }

        /// <summary>
        /// The first hover creates, attaches and plays the GIF; later hovers reuse it, raising it
        /// above siblings and resuming playback. Returning after the first GifImage keeps one per
        /// grid.
        /// </summary>
        private void ShowFirstGif(object sender, PointerEventArgs e)
        {
            var grid = sender as Grid;
            foreach (var child in grid.Children)
            {
                if (child is GifImage)
                {
                    (child as GifImage).ZIndex = 1;
                    (child as GifImage).BgWorkerState = BgWorkerCommand.Play;
                    return;
                }
            }

            var gif = new GifImage();
            // The 386 by 261 box with Uniform stretch scales the GIF to fit while keeping its
            // aspect ratio.
            gif.Name = StringResources.StringTable.Lookup(10114);
            gif.Width = 386;
            gif.Height = 261;
            gif.Stretch = Stretch.Uniform;
            gif.AutoStart = true;
            // The stream is opened from the asset URI held in PermanentData.GifImg01 and handed to
            // the control, which starts on its own because AutoStart is set.
            gif.SourceStream = PermanentData.assets.Open(new Uri(PermanentData.GifImg01), null);
            grid.Children.Add(gif);
        }

        /// <summary>
        /// Leaving the grid pauses and lowers every GifImage in it rather than removing it, which
        /// is what lets the show handler reuse it next time.
        /// </summary>
        private void HideFirstGif(object sender, PointerEventArgs e)
        {
            foreach (var child in (sender as Grid).Children)
            {
                if (child is GifImage)
                {
                    (child as GifImage).BgWorkerState = BgWorkerCommand.Pause;
                    (child as GifImage).ZIndex = -1;
                }
            }
        }

        /// <summary>
        /// Same lazy create-or-resume pattern as ShowFirstGif, using the asset at
        /// PermanentData.GifImg02.
        /// </summary>
        private void ShowSecondGif(object sender, PointerEventArgs e)
        {
            var grid = sender as Grid;
            foreach (var child in grid.Children)
            {
                if (child is GifImage)
                {
                    (child as GifImage).ZIndex = 1;
                    (child as GifImage).BgWorkerState = BgWorkerCommand.Play;
                    return;
                }
            }

            var gif = new GifImage();
            gif.Name = StringResources.StringTable.Lookup(10114);
            gif.Width = 386;
            gif.Height = 261;
            gif.Stretch = Stretch.Uniform;
            gif.AutoStart = true;
            gif.SourceStream = PermanentData.assets.Open(new Uri(PermanentData.GifImg02), null);
            grid.Children.Add(gif);
        }

        /// <summary>
        /// Pauses every GIF in the grid and drops it to ZIndex -1, behind siblings, so the grid's
        /// own content shows again.
        /// </summary>
        private void HideSecondGif(object sender, PointerEventArgs e)
        {
            foreach (var child in (sender as Grid).Children)
            {
                if (child is GifImage)
                {
                    (child as GifImage).BgWorkerState = BgWorkerCommand.Pause;
                    (child as GifImage).ZIndex = -1;
                }
            }
        }

        /// <summary>
        /// Same lazy create-or-resume pattern as ShowFirstGif, using the asset at
        /// PermanentData.GifImg03.
        /// </summary>
        private void ShowThirdGif(object sender, PointerEventArgs e)
        {
            var grid = sender as Grid;
            foreach (var child in grid.Children)
            {
                if (child is GifImage)
                {
                    (child as GifImage).ZIndex = 1;
                    (child as GifImage).BgWorkerState = BgWorkerCommand.Play;
                    return;
                }
            }

            var gif = new GifImage();
            gif.Name = StringResources.StringTable.Lookup(10114);
            gif.Width = 386;
            gif.Height = 261;
            gif.Stretch = Stretch.Uniform;
            gif.AutoStart = true;
            gif.SourceStream = PermanentData.assets.Open(new Uri(PermanentData.GifImg03), null);
            grid.Children.Add(gif);
        }

        /// <summary>
        /// Pauses and lowers the third grid's GIF, keeping it for the next hover.
        /// </summary>
        private void HideThirdGif(object sender, PointerEventArgs e)
        {
            foreach (var child in (sender as Grid).Children)
            {
                if (child is GifImage)
                {
                    (child as GifImage).BgWorkerState = BgWorkerCommand.Pause;
                    (child as GifImage).ZIndex = -1;
                }
            }
        }

        public Task<string> GetSmearImgPath()
        {
            // RenderSmearImageAsync runs on the thread pool. Task.Run unwraps its inner task, so
            // callers await the path string directly.
            return Task.Run<string>(RenderSmearImageAsync);
        }

        public void ReponseActionTipPoniterPress(int action, object parms = null)
        {
        }
    }
}
