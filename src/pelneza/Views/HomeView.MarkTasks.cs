/*
 * Code-behind for the home view that snapshots mark state for undo, places smart-mark controls on
 * the canvas after recognition, renders freehand strokes into a mask image, and sends marks off
 * for removal. Undo entries are lists of RecoverModelBase records that hold a control or the
 * shared editState object, together with a position, a property value, or a delete record.
 * editState is shared by every method here: it caches recognition results, holds the mark
 * collections and the original image, and receives success or failure results. The loading overlay
 * on App.mainWindow is shown at the start of the async work and hidden again by
 * LoadSmartMarksAsync on each of its return paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using pelneza.Models;
using pelneza.UserController;
using Newtonsoft.Json;

namespace pelneza.Views
{
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// Builds one undo step that captures the current top-left position and size of the active
        /// mask control and the current model control, each only if present. The step also holds
        /// both radio buttons.
        /// </summary>
        private List<RecoverModelBase> BuildRecoverModels()
        {
            var Res = new List<RecoverModelBase>();
            if (activeMaskControl != null)
            {
                Res.Add(new RecoverModelBase(activeMaskControl,
                    RecoverType.Position, new RecoverPosition(new Point(activeMaskControl.Bounds.TopLeft.X, activeMaskControl.Bounds.TopLeft.Y), 0)));
                Res.Add(new RecoverModelBase(activeMaskControl,
                   RecoverType.Property, new RecoverProperty(nameof(activeMaskControl.RecWidth), activeMaskControl.RecWidth)));
                Res.Add(new RecoverModelBase(activeMaskControl,
                  RecoverType.Property, new RecoverProperty(nameof(activeMaskControl.RectHeight), activeMaskControl.RectHeight)));
            }
            if (CurrentModelControl != null)
            {
                Res.Add(new RecoverModelBase(CurrentModelControl,
                    RecoverType.Position, new RecoverPosition(new Point(CurrentModelControl.Bounds.TopLeft.X, CurrentModelControl.Bounds.TopLeft.Y), 0)));
                Res.Add(new RecoverModelBase(CurrentModelControl,
                   RecoverType.Property, new RecoverProperty(nameof(CurrentModelControl.MarkWidth), CurrentModelControl.MarkWidth)));
                Res.Add(new RecoverModelBase(CurrentModelControl,
                  RecoverType.Property, new RecoverProperty(nameof(CurrentModelControl.MarkHeight), CurrentModelControl.MarkHeight)));
            }

            // The radio entries record true rather than the buttons' present IsChecked, so
            // restoring this step selects radio1 and RadioOutput whatever they showed before.
            Res.Add(new RecoverModelBase(this.Get<RadioButton>("radio1"),
              RecoverType.Property, new RecoverProperty(RadioButton.IsCheckedProperty.Name, true)));
            Res.Add(new RecoverModelBase(this.Get<RadioButton>("RadioOutput"),
              RecoverType.Property, new RecoverProperty(RadioButton.IsCheckedProperty.Name, true)));
            return Res;
        }
        private void ResetDropHint()
        {
            // Passes no sender and no event args, so the drag-leave handler's reset runs outside
            // any real drag event.
            HandleDragLeave(null, null);
        }
        /// <summary>
        /// Lays out one SmartModelControl per recognized text region, fetching the recognition
        /// results only the first time and reusing the cached list after that.
        /// </summary>
        private async Task LoadSmartMarksAsync()
        {
            App.mainWindow.AppLoadingWinIsVisiable = true;

            // A null cache means no fetch has been done yet, so the async fetch runs and its
            // result, null included, is stored.
            if (editState.GetSmartMarkResInfos() == null)
            {
                var infos = await editState.GetSmartMarkResInfosAsync();
                editState.SetSmartMarkResInfos(infos);
            }
            if (editState.GetSmartMarkResInfos() != null)
            {
                if (editState.GetSmartMarkResInfos().Count > 0)
                {
                    var canvas = this.Get<Canvas>(UiId.SmartModeCanvas);
                    // More than one child means the canvas was filled by an earlier call, so the
                    // controls are not added a second time.
                    if (canvas.Children.Count > 1)
                    {
                        App.mainWindow.AppLoadingWinIsVisiable = false;
                        return;
                    }
                    // Ratio of displayed width to original pixel width; an image 1600 px wide
                    // shown 800 wide gives 0.5.
                    var scale = this.Get<Image>(UiId.ImageView).Bounds.Width / editState.OrgImage.PixelSize.Width;
                    foreach (var item in editState.GetSmartMarkResInfos())
                    {
                        var smartControl = new SmartModelControl(scale)
                        {
                            ResInfo = item,
                            EditBorderIsVisible = false
                        };
                        canvas.Children.Add(smartControl);
                        // Result coordinates are in original-image pixels; at scale 0.5 a
                        // LeftPoint of (200, 100) is placed at (100, 50) on the canvas.
                        Canvas.SetLeft(smartControl, item.LeftPoint.X * scale);
                        Canvas.SetTop(smartControl, item.LeftPoint.Y * scale);
                        smartControl.SmartMarkControlEventHandler = OnSmartMarkCallBack;
                    }
                    App.mainWindow.AppLoadingWinIsVisiable = false;
                }
                else
                {
                    // An empty recognition list ends the run as failed, with an error message set
                    // on the result.
                    editState.CreatImgEnd = true;
                    editState.CurrentCreatResult = PermanentData.Creatfailed;
                    editState.CurrentCreatResult.ErrorMsg = "识别文本为空！";
                    App.mainWindow.AppLoadingWinIsVisiable = false;
                }
            }
            else
            {
                // A recognition that failed gives no list at all; it ends as a failed run too.
                editState.CreatImgEnd = true;
                editState.CurrentCreatResult = PermanentData.Creatfailed;
                App.mainWindow.AppLoadingWinIsVisiable = false;
            }
        }

        /// <summary>
        /// Draws every path mark in red on the polygon canvas, saves a snapshot at canvas size,
        /// then resizes it to the original image size and returns the resized file's path.
        /// </summary>
        private async Task<string> RenderSmearImageAsync()
        {
            try
            {
                if (!Directory.Exists(PermanentData.TempPath))
                {
                    Directory.CreateDirectory(PermanentData.TempPath);
                }
                // Both temp file names come from the original image's file name, so each image
                // gets its own pair of files, and later runs for the same image overwrite them.
                var tmpPath1 = Path.Combine(PermanentData.TempPath, Path.GetFileNameWithoutExtension(editState
                    .OrgImagePath) + "_Tmp.png");
                var tmpPath2 = Path.Combine(PermanentData.TempPath, Path.GetFileNameWithoutExtension(editState
                .OrgImagePath) + "_Tmp2.png");
                // Canvas children and rendering belong to the UI thread, so that work is
                // marshalled there while the resize runs after it.
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    var canvas = this.FindControl<Canvas>("polygonCanvas");
                    // The first child is kept; only paths left from a previous render after it are
                    // removed.
                    if (canvas.Children.Count > 1)
                    {
                        canvas.Children.RemoveRange(1,
                            canvas.Children.Count - 1);
                    }
                    foreach (var item in editState.PathMarkCollection)
                    {
                        // Stroke widths are stored in original-image pixels: a width of 20 on a
                        // 1600 px image shown on an 800-wide canvas becomes 10, and the resize at
                        // the end restores it to about 20 px.
                        var path = new Avalonia.Controls.Shapes.Path()
                        {
                            Stroke = Brush.Parse("#ff0000"),
                            StrokeThickness = item.StrokeWidth *(canvas.Bounds.Width/ editState.OrgImage.PixelSize.Width),

                            Data = Geometry.Parse(item.Data),
                            StrokeLineCap = PenLineCap.Round,
                            StrokeJoin = PenLineJoin.Round
                        };
                        canvas.Children.Add(path);
                    }
                    // The new paths are laid out before the render, or they are drawn at no size.
                    canvas.UpdateLayout();
                    
                    using RenderTargetBitmap rtb = new RenderTargetBitmap(PixelSize.FromSize(new Size(canvas.Bounds.Width, canvas.Bounds.Height), Vector.One));
                    rtb.Render(canvas);
                    rtb.Save(tmpPath1);
                });

                // The snapshot only matches the original image's pixel grid after this resize to
                // the original width and height.
                ImageUtil.ChangeImgSize(tmpPath1, tmpPath2,editState.OrgImage.PixelSize.Width,editState.OrgImage.PixelSize.Height);
                return tmpPath2;
            }
            catch (Exception ex)
            {
                // Any failure in directory creation, rendering or resizing is logged, and an empty
                // string is returned in place of a path, so no exception reaches the caller.
                Diary.DiaryLog.WriteRecord(ex.Message, RecordType.Diary);
                return "";
            }
        }
        /// <summary>
        /// Records an undo step that covers every mark and result field it is about to change, then
        /// applies the smear and clears both mark canvases.
        /// </summary>
        private async Task SaveAndClearMarksAsync()
        {
            App.mainWindow.AppLoadingWinIsVisiable = true;
            var undlist = new List<RecoverModelBase>();
            foreach (var markControls in this.Get<Canvas>(UiId.RecCanvas).Children)
            {
                // Each child is recorded as deleted together with its parent canvas and top-left
                // position, so undo can put it back where it was.
                undlist.Add(new RecoverModelBase(markControls, 
                    RecoverType.Delete,
                    new RecoverCreatOrDelete(
                        this.Get<Canvas>(UiId.RecCanvas),
                        markControls.Bounds.TopLeft)));
            }
            foreach (var markControls in this.Get<Canvas>(UiId.OtherMarkCanvas).Children)
            {
                undlist.Add(new RecoverModelBase(markControls,
                    RecoverType.Delete,
                    new RecoverCreatOrDelete(
                        this.Get<Canvas>(UiId.OtherMarkCanvas),
                        markControls.Bounds.TopLeft)));
            }
            undlist.Add(new RecoverModelBase(editState,
               RecoverType.Property,
               new RecoverProperty(nameof(editState.ResultImage), editState.ResultImage)));
            undlist.Add(new RecoverModelBase(editState,
               RecoverType.Property,
               new RecoverProperty(nameof(editState.ResultRemoveMarkUrl), editState.ResultRemoveMarkUrl)));
            undlist.Add(new RecoverModelBase(editState,
                 RecoverType.Property,
                 new RecoverProperty(nameof(editState.OutTradeNo), editState.OutTradeNo)));
            // The collections are copied into new ObservableCollections so the snapshot keeps its
            // content when the live collections change later.
            undlist.Add(new RecoverModelBase(editState,
                 RecoverType.Property,
                 new RecoverProperty(nameof(editState.RecMarkCollection), new ObservableCollection<Models.RecMark>(editState.RecMarkCollection))));
            undlist.Add(new RecoverModelBase(editState,
               RecoverType.Property,
               new RecoverProperty(nameof(editState.PathMarkCollection), new ObservableCollection<PathMark>(editState.PathMarkCollection))));
            // The whole list goes on the stack as a single entry before anything changes, so one
            // undo restores all of it.
            undoStack.Push(undlist);
            editState.DrawToolVisiable = false;
            var smearMaskPath = await GetSmearImgPath();
            // The smear gets a copy of the rectangle marks, which keeps it apart from the live
            // collection.
            await editState.SmearMarkAsync(smearMaskPath, new List<RecMark>(editState.RecMarkCollection));
            // The canvases are cleared only after the smear call has finished.
            this.Get<Canvas>(UiId.RecCanvas).Children.Clear();
            this.Get<Canvas>(UiId.OtherMarkCanvas).Children.Clear();
        }
    }
}
