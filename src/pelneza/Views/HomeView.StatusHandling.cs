/*
 * Reacts to status notifications from the edit view model by resetting or updating the editing
 * surface, then recomputes whether the contrast control is enabled and whether one image overlay
 * is shown. An error replaces the view model with a fresh one and rewires its StatusChanged
 * callback. Otherwise the numeric status picks a branch that resets canvases and undo history,
 * saves, loads a model mark, applies a smart mark, or loads smart marks and records them for undo.
 * Every branch that runs to completion, including unknown statuses, falls through to the shared
 * button and overlay updates at the end.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using pelneza.Models;
using pelneza.UserController;
using Newtonsoft.Json;
using ReactiveUI;
using RemoveMark;
using StringResources;

namespace pelneza.Views
{
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// Status values 0 to 5 select a branch; any other value skips the switch and only runs the
        /// final enable and visibility checks.
        /// </summary>
        private async Task HandleParams(StatusChangedEventArgs args)
        {
            // On error the old view model is dropped and a new one becomes the DataContext.
            // StatusChanged must be reattached so later notifications still reach this view, and
            // the early return skips the final checks.
            if (args.Error != null)
            {
                this.editState = new RemoveMarkViewModel();
                this.DataContext = this.editState;
                this.editState.StatusChanged = this.OnStatusChanged;
                return;
            }
            switch (args.Status)
            {
                // Status 0 does a full reset first and then shares the lighter clearing done for
                // status 1.
                case 0:
                case 1:
                    if (args.Status == 0)
                    {
                        this.undoStack?.Clear();
                        // A new stack replaces the old one, and the change handler is subscribed
                        // on the new instance so undo-related UI follows it.
                        this.undoStack = new StackNotifyCollection<List<RecoverModelBase>>();
                        this.undoStack.PropertyChanged += this.OnUndoStackChanged;
                        this.Get<Canvas>(StringTable.Lookup(9330)).Children.Clear();
                        this.Get<Canvas>(StringTable.Lookup(9354)).Children.Clear();
                        this.Get<Canvas>(StringTable.Lookup(9076)).Children.Clear();
                        // Keeps only the first child of this canvas; with four children,
                        // RemoveRange(1, 3) leaves just index 0.
                        if (this.Get<Canvas>(StringTable.Lookup(9148)).Children.Count > 1)
                            this.Get<Canvas>(StringTable.Lookup(9148)).Children.RemoveRange(1, this.Get<Canvas>(StringTable.Lookup(9148)).Children.Count - 1);
                        this.Get<Button>(StringTable.Lookup(9048)).IsEnabled = false;
                        // A null-conditional Count compared with >= 0 is true only when the
                        // collection is non-null, so the title index is reset only when both
                        // collections exist.
                        if (this.editState.ModelMarks?.Count >= 0 && this.editState.ModelMarkTitle?.Count >= 0)
                            this.editState.TitleIndex = 0;
                        if (this.editState.SmartMarkCollection?.Count >= 0 && this.editState.SmartMarkTitle?.Count >= 0)
                            this.editState.SmartMarkTitleIndex = 0;
                        this.activeSmartModel = null;
                        this.CurrentModelControl = null;
                        this.activePathControl = null;
                        this.activeMaskControl = null;
                    }
                    App.mainWindow.AppLoadingWinIsVisiable = false;
                    this.editState.RecMarkCollection.Clear();
                    this.editState.PathMarkCollection.Clear();
                    this.Get<CheckBox>(StringTable.Lookup(9126)).IsChecked = false;
                    this.Get<CheckBox>(StringTable.Lookup(9106)).IsChecked = false;
                    this.Get<Canvas>(StringTable.Lookup(9330)).ZIndex = 0;
                    this.Get<Canvas>(StringTable.Lookup(9354)).ZIndex = 0;
                    if (this.editState?.ResultImage != null)
                    {
                        // Offsets come from the size difference between the two images. For
                        // example, bounds height 600 and image height 400 give HalfTop 100 and
                        // HalfBottom 200, while widths 801 and 400 give HalfLeft (int)401 / 2 =
                        // 200 by integer division and HalfRight 401.
                        this.editState.AnimationChange.HalfTop = (this.Get<Image>(StringTable.Lookup(9224)).Bounds.Height - this.Get<Image>(StringTable.Lookup(11064)).Height) / 2.0;
                        this.editState.AnimationChange.HalfBottom = (int) (this.Get<Image>(StringTable.Lookup(9224)).Bounds.Height - this.Get<Image>(StringTable.Lookup(11064)).Height);
                        this.editState.AnimationChange.HalfLeft = (int) (this.Get<Image>(StringTable.Lookup(9224)).Bounds.Width - this.Get<Image>(StringTable.Lookup(11064)).Width) / 2;
                        this.editState.AnimationChange.HalfRight = (int) (this.Get<Image>(StringTable.Lookup(9224)).Bounds.Width - this.Get<Image>(StringTable.Lookup(11064)).Width);
                        break;
                    }
                    break;
                case 2:
                    await this.SaveAndClearMarksOnUiThreadAsync();
                    break;
                case 3:
                    // Without a source image path the selection index is cleared and the method
                    // returns before the final checks.
                    if (string.IsNullOrEmpty(this.editState.OrgImagePath))
                    {
                        this.editState.ModelMarksIndex = -1;
                        return;
                    }
                    // The payload is converted to an int index. The edit model opens only if
                    // loading produced a current control, and the index is reset to -1 either way.
                    await this.LoadModelMarkAsync(Convert.ToInt32(args.Payload));
                    if (this.CurrentModelControl != null)
                        this.EditModelOpen = true;
                    this.editState.ModelMarksIndex = -1;
                    break;
                case 4:
                    if (string.IsNullOrEmpty(this.editState.OrgImagePath))
                    {
                        this.editState.SmartMarkIndex = -1;
                        return;
                    }
                    // Unlike status 3, the smart mark index is left unchanged after applying.
                    await this.ApplySmartMarkAsync(Convert.ToInt32(args.Payload));
                    break;
                case 5:
                    await this.LoadSmartMarksOnUiThreadAsync();
                    // Each SmartModelControl now on the canvas is recorded as a create operation,
                    // and all of them go into one list pushed as a single undo entry.
                    List<RecoverModelBase> recoverModelBaseList = new List<RecoverModelBase>();
                    foreach (Control child in this.Get<Canvas>(StringTable.Lookup(9148)).Children)
                    {
                        if (child is SmartModelControl)
                            recoverModelBaseList.Add(new RecoverModelBase(child, RecoverType.Creat, new RecoverCreatOrDelete(this.Get<Canvas>(StringTable.Lookup(9148)), new Point(0.0, 0.0))));
                    }
                    this.undoStack.Push(recoverModelBaseList);
                    break;
            }
            // This canvas needs more than one child to count, because status 0 keeps its first
            // child in place.
            if (!string.IsNullOrEmpty(this.editState.OutTradeNo) || this.Get<Canvas>(StringTable.Lookup(9076)).Children.Count > 0 || this.Get<Canvas>(StringTable.Lookup(9148)).Children.Count > 1)
                this.editState.ContrastBTEnabled = true;
            else
                this.editState.ContrastBTEnabled = false;
            if (this.Get<Canvas>(StringTable.Lookup(9076)).Children.Count <= 0 && string.IsNullOrEmpty(this.editState.OutTradeNo) && this.Get<Canvas>(StringTable.Lookup(9148)).Children.Count > 1)
            {
                // Width is one fifth of the reference image bounds, e.g. a bounds width of 1000
                // gives 200.
                this.Get<Image>(StringTable.Lookup(9182)).Width = this.Get<Image>(StringTable.Lookup(9224)).Bounds.Width / 5.0;
                // The overlay is shown only when at least one SmartModelControl on the canvas
                // reports ImageIsVisible; the loop stops at the first one it finds.
                bool anyMarkVisible = false;
                for (int index = 0; index < this.Get<Canvas>(StringTable.Lookup(9148)).Children.Count; ++index)
                {
                    if (this.Get<Canvas>(StringTable.Lookup(9148)).Children[index] is SmartModelControl && ((SmartModelControl) this.Get<Canvas>(StringTable.Lookup(9148)).Children[index]).ImageIsVisible)
                    {
                        anyMarkVisible = true;
                        break;
                    }
                }
                this.Get<Image>(StringTable.Lookup(9182)).IsVisible = anyMarkVisible;
            }
            else
                this.Get<Image>(StringTable.Lookup(9182)).IsVisible = false;
        }
    }
}
