/*
 * Handles the image-editing page's drag-and-drop, pointer and button events by writing state into
 * the editState view model and by toggling the visibility and stacking order of named controls.
 * Undoable edits are kept on undoStack as lists of RecoverModelBase entries. OnConfirmClick pushes
 * one list when a face or body edit type is active, and OnUndoClick pops the newest list and calls
 * Recover on each entry. Both handlers then work out the same two things again: whether the
 * compare button is enabled, and whether the small result preview is shown. Both depend on
 * OutTradeNo and on the child counts of MaskCanvas and SmartModeCanvas.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using pelneza.Models;
using pelneza.UserController;
using RemoveMark;

namespace pelneza.Views
{
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// 处理业务逻辑的数据管理类
        /// </summary>
        private RemoveMarkViewModel editState;

        /// <summary>
        /// Each element is one undo step: a list of recover entries that are restored together when
        /// the step is popped.
        /// </summary>
        private StackNotifyCollection<List<RecoverModelBase>> undoStack =
            new StackNotifyCollection<List<RecoverModelBase>>();

        public EventHandler<HomeWinCallbackArgs> HomeWinCallbackHandler;

        private Popup tipPopup;

        private Grid overlayGrid;

        private static Action<object> uiThreadAction;

        /// <summary>
        /// Loads the XAML markup that creates the named children found by the Get&lt;T&gt; lookups
        /// below, so it must run before any handler here uses them.
        /// </summary>
        private void LoadView()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Reads Count on every notification rather than the kind of change, so the undo button is
        /// enabled exactly while at least one step remains.
        /// </summary>
        private void OnUndoStackChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (undoStack.Count > 0)
            {
                this.Get<Button>(UiId.BackUndoBT).IsEnabled = true;
            }
            else
            {
                this.Get<Button>(UiId.BackUndoBT).IsEnabled = false;
            }
        }

        /// <summary>
        /// 撤销操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUndoClick(object sender, RoutedEventArgs e)
        {
            // Entries of the popped step are recovered in the order they were added to its list.
            foreach (var item in undoStack.Pop())
            {
                item.Recover();
            }

            if (this.Get<Canvas>(UiId.MaskCanvas).Children.Count <= 0)
            {
                CurrentModelControl = null;
            }
            else
            {
                // An undone delete or replacement puts a template back; it is the current one again.
                CurrentModelControl = this.Get<Canvas>(UiId.MaskCanvas).Children[^1] as ModelMarkControl;
            }

            this.Get<CheckBox>(UiId.BabyBT).IsChecked = false;
            this.Get<CheckBox>(UiId.SmartModelBT).IsChecked = false;

            // SmartModeCanvas must hold more than one child to count, so a canvas with a single
            // child is treated as having no smart-mode edits.
            if (!string.IsNullOrEmpty(editState.OutTradeNo) || this.Get<Canvas>(UiId.MaskCanvas).Children.Count > 0 ||
                this.Get<Canvas>(UiId.SmartModeCanvas).Children.Count > 1)
            {
                editState.ContrastBTEnabled = true;
            }
            else
            {
                editState.ContrastBTEnabled = false;
            }

            // For example, a main image 1000 px wide gives a 200 px preview. The preview can only
            // appear when there are no masks, no trade number and smart-mode edits exist. Even
            // then it is visible only if some SmartModelControl has ImageIsVisible set.
            if (this.Get<Canvas>(UiId.MaskCanvas).Children.Count <= 0 && string.IsNullOrEmpty(editState.OutTradeNo) &&
                this.Get<Canvas>(UiId.SmartModeCanvas).Children.Count > 1)
            {
                this.Get<Image>(UiId.ResultImageView).Width =
                    this.Get<Image>(UiId.ImageView).Bounds.Width / 5;
                bool anyMarkVisible = false;
                // The scan stops at the first visible smart model; children that are not
                // SmartModelControl are skipped.
                for (int i = 0; i < this.Get<Canvas>(UiId.SmartModeCanvas).Children.Count; i++)
                {
                    if (this.Get<Canvas>(UiId.SmartModeCanvas).Children[i] is SmartModelControl item &&
                        item.ImageIsVisible)
                    {
                        anyMarkVisible = true;
                        break;
                    }
                }

                this.Get<Image>(UiId.ResultImageView).IsVisible = anyMarkVisible;
            }
            else
            {
                this.Get<Image>(UiId.ResultImageView).IsVisible = false;
            }

            // Undo hides the edit border but, unlike OnConfirmClick, keeps the activeSmartModel
            // reference.
            if (activeSmartModel != null)
            {
                activeSmartModel.EditBorderIsVisible = false;
            }

            // The null-conditional call covers the case where undo left MaskCanvas empty.
            CurrentModelControl?.ChangeClothes(false);
            EditModelOpen = false;
        }

        private MaskRecangleControl? activeMaskControl;
        private Point drawStartPoint;
        private Point endPoint;
        private bool isDrawing = false;
        private bool isCreatingRect = false;

        private int drawState;
        private Rectangle drawingRectangle;
        private DrawRecTipControl drawTip;
        private int brushSize;
        private bool isDrawingPath;
        private Point lastPoint;
        private Point pathStartPoint;
        private PathMarkControl activePathControl;
        private Ellipse brushCursor;
        private Point cursorPoint;
        private Point previousPoint;
        private int editMode;
        private bool editPending;
        private ModelMarkControl modelMarkControl;
        private bool isEditingModel;
        /// <summary>
        /// Smart model whose edit border is shown; undo only hides the border, while confirm hides
        /// it and clears this reference.
        /// </summary>
        private SmartModelControl activeSmartModel;

        private void HandleDragOver(object? sender, DragEventArgs e)
        {
            // The highlight border replaces the outline rectangle only when GetDropEffect accepts
            // the payload. Marking the event handled keeps it from bubbling to parent controls.
            e.DragEffects = GetDropEffect(e);
            if (e.DragEffects != DragDropEffects.None)
            {
                this.Get<Border>(UiId.LcaolImageLoadBorder).IsVisible = true;
                this.Get<Rectangle>(UiId.RetangleOutDrawLine).IsVisible = false;
            }

            e.Handled = true;
        }

        private void HandleDragLeave(object? sender, DragEventArgs e)
        {
            // Restores the normal drop area on every leave, whatever was being dragged.
            this.Get<Border>(UiId.LcaolImageLoadBorder).IsVisible = false;
            this.Get<Rectangle>(UiId.RetangleOutDrawLine).IsVisible = true;
        }

        private void HandleDragEnter(object? sender, DragEventArgs e)
        {
            // Enter reuses the over logic so the feedback appears as soon as the drag arrives.
            HandleDragOver(sender, e);
        }

        /// <summary>
        /// 拖拽加载本地图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleFileDrop(object? sender, DragEventArgs e)
        {
            // The highlight is reset before any check, so it clears even when the drop is refused.
            this.Get<Border>(UiId.LcaolImageLoadBorder).IsVisible = false;
            this.Get<Rectangle>(UiId.RetangleOutDrawLine).IsVisible = true;
            // Avalonia 11 hands the dropped files over as storage items on every platform; only the
            // first file is taken, and a file of another type is refused.
            dynamic? filename = e.Data.GetFiles()?.FirstOrDefault()?.TryGetLocalPath();
            // The effect is recomputed so a dropped file passes the same extension rule that was
            // applied while dragging.
            if (filename is null || GetDropEffect(e) == DragDropEffects.None)
            {
                return;
            }

            // Only the path is handed to the view model; nothing else is done with the file here.
            editState.OrgImagePath = filename.ToString();
        }

        private DragDropEffects GetDropEffect(DragEventArgs e)
        {
            // Only file payloads are considered, and with several files only the first one decides
            // the result.
            if (e.Data.Contains(DataFormats.Files))
            {
                string filename = e.Data.GetFiles()?.FirstOrDefault()?.TryGetLocalPath();
                // Lowercasing lets ".PNG" and ".png" match the same entry; without a local path,
                // GetExtension returns null and that null is looked up as is.
                var extension = System.IO.Path.GetExtension(filename)?.ToLower();
                if (PermanentData.SupportedFileExtensionsaddPoint.Contains(extension))
                {
                    // Copy tells the drag source the drop will be accepted.
                    return DragDropEffects.Copy;
                }
            }

            return DragDropEffects.None;
        }

        private void CommitMaskOnRelease(object? sender, PointerReleasedEventArgs e)
        {
            editState.PickImageAsync();
        }

        private void ShowOverlay(object? sender, PointerReleasedEventArgs e)
        {
            this.Get<Grid>(UiId.MaskCanvasContainGrid).IsVisible = true;
        }

        private void HideOverlay(object? sender, PointerReleasedEventArgs e)
        {
            this.Get<Grid>(UiId.MaskCanvasContainGrid).IsVisible = false;
        }

        private void EnableDrawTool(object? sender, PointerReleasedEventArgs e)
        {
            editState.CreatImgEnd = false;
            editState.DrawToolVisiable = true;
        }

        private void OnSmartMarkRelease(object? sender, PointerReleasedEventArgs e)
        {
            if (editState.SmartMarkCheckBoxChecked)
            {
                // Flips the opacity between x and 1 - x: 1 becomes 0 and back, while 0.3 would
                // alternate with 0.7.
                this.Get<Image>(UiId.ResultImageView).Opacity = 1 - this.Get<Image>(UiId.ResultImageView).Opacity;
            }
        }

        private void OnCanvasRaise(object? sender, RoutedEventArgs e)
        {
            this.Get<CheckBox>(UiId.BabyBT).IsChecked = false;
            // The baby check box is cleared before the canvas found through the string table is
            // raised to ZIndex 10, above siblings left at 0.
            this.Get<Canvas>(StringResources.StringTable.Lookup(9330)).ZIndex = 10;
        }

        private void OnCanvasLower(object? sender, RoutedEventArgs e)
        {
            this.Get<Canvas>(StringResources.StringTable.Lookup(9330)).ZIndex = 0;
        }

        private void OnCheckBoxChecked(object? sender, RoutedEventArgs e)
        {
            this.Get<CheckBox>(UiId.SmartModelBT).IsChecked = false;
            // Clearing the smart model check box keeps the two mode check boxes from being checked
            // together.
            this.Get<Canvas>(StringResources.StringTable.Lookup(9354)).ZIndex = 10;
            var Ctrols = (sender as CheckBox).GetSelfAndVisualAncestors();
        }


        private void OnCheckBoxUnchecked(object? sender, RoutedEventArgs e)
        {
            this.Get<Canvas>(StringResources.StringTable.Lookup(9354)).ZIndex = 0;
        }

        private void OnResultImageReleased(object? sender, PointerReleasedEventArgs e)
        {
            // Without a result image, the current DisplayImage stays unchanged.
            if (editState.ResultImage != null)
            {
                editState.DisplayImage = editState.ResultImage;
            }

            // Drops ImageView back from the ZIndex 100 that OnOriginalImagePressed gives it.
            this.Get<Image>(UiId.ImageView).ZIndex = 0;
        }

        private void OnOriginalImagePressed(object? sender, PointerPressedEventArgs e)
        {
            // Together with OnResultImageReleased, pressing shows the original on top and
            // releasing brings the result back.
            editState.DisplayImage = editState.OrgImage;
            this.Get<Image>(UiId.ImageView).ZIndex = 100;
        }

        private void OnCompareClick(object? sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so only an explicit false counts here; a null state on
            // either box lets the result be shown.
            if (this.Get<CheckBox>(UiId.SmartModelBT).IsChecked == false &&
                this.Get<CheckBox>(UiId.BabyBT).IsChecked == false)
            {
                return;
            }

            editState.DisplayImage = editState.ResultImage;
        }

        private void OnConfirmClick(object? sender, RoutedEventArgs routedEventArgs)
        {
            // Without an image path nothing happens, not even an undo step.
            if (string.IsNullOrEmpty(editState.OrgImagePath))
            {
                return;
            }

            // Records how to get back to the edit type being confirmed: the matching radio button
            // checked again and EditType restored.
            if (editState.EditType != Position.None)
            {
                List<RecoverModelBase> list = new List<RecoverModelBase>();
                // For an EditType other than Face or Body the pushed list is empty, so undoing
                // that step recovers nothing.
                if (editState.EditType == Position.Face)
                {
                    // Undo replays these in order: the radio button is checked first, then
                    // EditType is set back.
                    list.Add(new RecoverModelBase(this.Get<RadioButton>(UiId.FaceRB),
                        RecoverType.Property, new RecoverProperty(
                            ToggleButton.IsCheckedProperty.Name, true)));
                    list.Add(new RecoverModelBase(editState, RecoverType.Property,
                        new RecoverProperty(nameof(RemoveMarkViewModel.EditType), Position.Face)));
                }
                else if (editState.EditType == Position.Body)
                {
                    list.Add(new RecoverModelBase(this.Get<RadioButton>(UiId.BodyRB),
                        RecoverType.Property, new RecoverProperty(
                            ToggleButton.IsCheckedProperty.Name, true)));
                    list.Add(new RecoverModelBase(editState, RecoverType.Property,
                        new RecoverProperty(nameof(RemoveMarkViewModel.EditType), Position.Body)));
                }

                // Pushed before EditType is reset, so the step holds the value being left.
                undoStack.Push(list);
            }

            // Confirm always ends the edit mode, whether or not an undo step was pushed.
            editState.EditType = Position.None;

            // Same rules as in OnUndoClick: a trade number, any mask, or more than one smart-mode
            // child enables the compare button.
            if (!string.IsNullOrEmpty(editState.OutTradeNo) || this.Get<Canvas>(UiId.MaskCanvas).Children.Count > 0 ||
                this.Get<Canvas>(UiId.SmartModeCanvas).Children.Count > 1)
            {
                editState.ContrastBTEnabled = true;
            }
            else
            {
                editState.ContrastBTEnabled = false;
            }

            if (this.Get<Canvas>(UiId.MaskCanvas).Children.Count <= 0 && string.IsNullOrEmpty(editState.OutTradeNo) &&
                this.Get<Canvas>(UiId.SmartModeCanvas).Children.Count > 1)
            {
                this.Get<Image>(UiId.ResultImageView).Width =
                    this.Get<Image>(UiId.ImageView).Bounds.Width / 5;
                bool anyMarkVisible = false;
                for (int i = 0; i < this.Get<Canvas>(UiId.SmartModeCanvas).Children.Count; i++)
                {
                    if (this.Get<Canvas>(UiId.SmartModeCanvas).Children[i] is SmartModelControl item &&
                        item.ImageIsVisible)
                    {
                        anyMarkVisible = true;
                        break;
                    }
                }

                this.Get<Image>(UiId.ResultImageView).IsVisible = anyMarkVisible;
            }
            else
            {
                this.Get<Image>(UiId.ResultImageView).IsVisible = false;
            }

            if (activeSmartModel != null)
            {
                activeSmartModel.EditBorderIsVisible = false;
            }

            // Clearing the reference means the next edit starts with no active smart model, which
            // undo does not do.
            activeSmartModel = null;
            EditModelOpen = false;
        }
    }
}
