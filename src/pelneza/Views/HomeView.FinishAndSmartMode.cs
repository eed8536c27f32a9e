/*
 * Builds the comparison view for the home screen and switches the editor into smart-mark mode.
 * ShowContrast renders the 9076 canvas to a temporary file and resizes it to the original image's
 * pixel size. It then merges the mark image onto it and sends the result to either smart-mark or
 * remove-mark processing on editState. Finally it raises HomeWinCallbackHandler with the original
 * path, the result URL and a tag string. SwitchToSmartMark records an undo step, sets EditType to
 * Body, and recomputes the contrast button and the 9182 image from the same canvas child counts.
 * InvokeOnUiThread hands a status change to a HandleParamsContext and runs it on the UI thread.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using pelneza.UserController;
using System.IO;
using pelneza.Models;
using StringResources;
using Avalonia.Controls.Primitives;
using Avalonia.Media.Imaging;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Threading;
using Diary;
using RemoveMark;

namespace pelneza.Views
{
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// Shows the loading overlay for the whole run; both the success path and the catch block
        /// hide it again before raising the callback.
        /// </summary>
        async void ShowContrast()
        {
            App.mainWindow.AppLoadingWinIsVisiable = true;
            string resultUrl = "";
            if (!string.IsNullOrEmpty(editState.OutTradeNo))
            {
                // The main window saves the picture from this address, so the removal result's
                // URL is passed rather than its order number.
                resultUrl = editState.ResultRemoveMarkUrl;
            }
            // The active smart model is cleared here, but its edit border is not hidden here; the
            // loop over the 9148 canvas below hides the borders.
            activeSmartModel = null;
            // The temp folder is created on demand, because every intermediate image below is
            // written there.
            if (!Directory.Exists(PermanentData.TempPath))
            {
                Directory.CreateDirectory(PermanentData.TempPath);
            }
            string composedImagePath = Path.Combine(PermanentData.TempPath, StringTable.Lookup(15888));
            string markPath = Path.Combine(PermanentData.TempPath, StringTable.Lookup(15906));
            string savedImagePath = Path.Combine(PermanentData.TempPath, StringTable.Lookup(15944));
            string resizedRenderPath = Path.Combine(PermanentData.TempPath, StringTable.Lookup(15980));
            // The merge runs only when the 9076 canvas has any child or the 9148 canvas has more
            // than one. Otherwise the contrast view opens directly, and resultUrl stays the removal
            // result's URL or empty.
            if (this.Get<Canvas>(StringTable.Lookup(9076)).Children.Count > 0 || this.Get<Canvas>(StringTable.Lookup(9148)).Children.Count > 1)
            {
                try
                {
                    Canvas smartCanvas = this.Get<Canvas>(StringTable.Lookup(9148));
                    // Hides the edit border of each SmartModelControl on the 9148 canvas; other
                    // children are left as they are.
                    foreach (var item in smartCanvas.Children)
                    {
                        if (item is SmartModelControl)
                            ((SmartModelControl)item).EditBorderIsVisible = false;
                    }
                    List<SmartMarkParmainfo> smartMarkInfos = await LoadSmartMarkParamsAsync(markPath);
                    List<ModelMarkParmaInfo> modelMarkInfos = new List<ModelMarkParmaInfo>();
                    // Gives one model-mark entry when a model control is current. A selfimage mark
                    // uses a fixed looked-up key in place of the mark's ID. With no current model
                    // the list stays empty.
                    if (CurrentModelControl != null)
                    {
                        if (CurrentModelControl.ModelMarK.MarkType == MarkType.selfimage)
                        {
                            modelMarkInfos.Add(new ModelMarkParmaInfo(StringTable.Lookup(5358)));
                        }
                        else
                            modelMarkInfos.Add(new ModelMarkParmaInfo(CurrentModelControl.ModelMarK.ID));

                    }
                    // Clothes editing is switched off and the model editor closed before the
                    // render, so the snapshot is taken with the editor shut.
                    CurrentModelControl?.ChangeClothes(false);
                    EditModelOpen = false;

                    Canvas templateCanvas = this.Get<Canvas>(StringTable.Lookup(9076));
                    // Text boxes are turned into text blocks only for the render;
                    // TextBlockToTextBox after the save turns them back. These two calls must stay
                    // paired around the render.
                    if (CurrentModelControl != null)
                        await (CurrentModelControl?.TextboxToTextBlock());
                    // The bitmap uses the canvas bounds at a scale of one, so its pixel size
                    // follows the canvas's layout size rather than the original image's.
                    using (RenderTargetBitmap bitmap = new RenderTargetBitmap(PixelSize.FromSize(new Size(templateCanvas.Bounds.Width, templateCanvas.Bounds.Height), Vector.One)))
                    {
                        bitmap.Render(templateCanvas);
                        bitmap.Save(savedImagePath);
                    }
                    if (CurrentModelControl != null)
                        CurrentModelControl?.TextBlockToTextBox();

                    //将衣服和模特半身图合成一张
                    ImageUtil.ChangeImgSize(savedImagePath, resizedRenderPath, editState.OrgImage.PixelSize.Width, editState.OrgImage.PixelSize.Height);
                    // Writes the composed image from markPath and the resized render to
                    // composedImagePath. That file is the single input to the processing call
                    // below.
                    await ImageUtil.DrawMarkAsync(markPath, resizedRenderPath, composedImagePath);

                    // Smart processing runs only when the 9148 canvas has more than one child and
                    // the 9076 canvas is empty. For example, 3 and 0 children take the smart
                    // branch, while 3 and 1 take the remove branch.
                    if (this.Get<Canvas>(StringTable.Lookup(9148)).Children.Count > 1 && this.Get<Canvas>(StringTable.Lookup(9076)).Children.Count == 0)
                    {
                        var t = editState.ProcessSmartMarkAsync(composedImagePath, new ParmaInfos[] { new SmartMarkParmainfos(smartMarkInfos), new ModelMarkParmaInfos(modelMarkInfos) });
                        // The change call can return null, so it is awaited only when a task
                        // exists. GetModelRemoveUrl then runs after processing has finished.
                        if (t != null)
                            await t;

                        resultUrl = editState.GetModelRemoveUrl();
                    }
                    else
                    {
                        // Both branches pass the same two parameter sets; they differ only in
                        // which editState call processes them and which URL getter follows.
                        var t = editState.ProcessRemoveMarkAsync(composedImagePath, new ParmaInfos[] { new SmartMarkParmainfos(smartMarkInfos), new ModelMarkParmaInfos(modelMarkInfos) });
                        if (t != null)
                            await t;

                        resultUrl = editState.GetImageRemoveUrl();
                    }

                    // Deletes every temp file whose full path contains the 1578 string. The catch
                    // block repeats this cleanup so failed runs clear the same files.
                    var files = Directory.GetFiles(PermanentData.TempPath);
                    foreach (var item in files)
                    {
                        if (item.Contains(StringTable.Lookup(1578)))
                        {
                            File.Delete(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The log line joins the exception message and source between two looked-up
                    // labels.
                    DiaryLog.WriteRecord(StringTable.Lookup(16022) + ex.Message + StringTable.Lookup(16048) + ex.Source, RecordType.Diary);
                    // On failure, the loading overlay is hidden and the contrast callback still
                    // fires, but with a null payload, and the method returns early.
                    App.mainWindow.AppLoadingWinIsVisiable = false;
                    HomeWinCallbackHandler?.Invoke(this, new HomeWinCallbackArgs(HomeWinCallbackType.ToContrastWin, null, null));
                    var files = Directory.GetFiles(PermanentData.TempPath);
                    foreach (var item in files)
                    {
                        if (item.Contains(StringTable.Lookup(1578)))
                        {
                            File.Delete(item);
                        }
                    }
                    // Returning here skips the tag-building and the second callback, so the
                    // contrast view receives only the null-payload call.
                    return;
                }
            }
            // Also reached directly when neither canvas condition held, in which case no image was
            // rendered or processed.
            App.mainWindow.AppLoadingWinIsVisiable = false;
            // The tag is built from up to three looked-up pieces in a fixed order. For example, an
            // order number plus children on the 9076 canvas gives the 16076 piece followed by the
            // 16082 piece. With no condition met, it is empty.
            string gname = "";
            if (!string.IsNullOrEmpty(editState.OutTradeNo))
            {
                gname += StringTable.Lookup(16076);
            }
            if (this.Get<Canvas>(StringTable.Lookup(9076)).Children.Count > 0)
            {
                gname += StringTable.Lookup(16082);
            }
            if (this.Get<Canvas>(StringTable.Lookup(9148)).Children.Count > 1)
            {
                gname += StringTable.Lookup(16090);
            }
            // The tuple carries the original image path, the result URL (possibly empty) and the
            // tag, in that order.
            HomeWinCallbackHandler?.Invoke(this, new HomeWinCallbackArgs(HomeWinCallbackType.ToContrastWin, new Tuple<string, string, string>(editState.OrgImagePath, resultUrl, gname), null));
        }

        async void InvokeOnUiThread(StatusChangedEventArgs args)
        {
            // The holder carries the event args and this view, because HandleAsync takes no
            // parameters of its own.
            HandleParamsContext holder = new HandleParamsContext();
            holder.Args = args;
            holder.ParentView = this;
            // HandleAsync is run on the UI thread through the dispatcher. Because the method is
            // async void, callers cannot await it or catch its exceptions.
            await Dispatcher.UIThread.InvokeAsync(new Func<Task>(holder.HandleAsync));
        }

        /// <summary>
        /// Does nothing when no original image is loaded.
        /// </summary>
        async void SwitchToSmartMark()
        {
            if (!string.IsNullOrEmpty(editState.OrgImagePath))
            {
                // An undo entry is recorded only when leaving another mode. Re-entering Body mode
                // pushes nothing.
                if (editState.EditType != Position.Body)
                {
                    List<RecoverModelBase> recoverList = new List<RecoverModelBase>();
                    // For None and Face, the entry restores the matching radio button's checked
                    // state and editState's 9434 property. Any other EditType gets only the
                    // creation records below.
                    if (editState.EditType == Position.None)
                    {
                        recoverList.Add(new RecoverModelBase(this.Get<RadioButton>(StringTable.Lookup(9492)), RecoverType.Property, new RecoverProperty(ToggleButton.IsCheckedProperty.Name, true)));
                        recoverList.Add(new RecoverModelBase(editState, RecoverType.Property, new RecoverProperty(StringTable.Lookup(9434), Position.None)));
                    }
                    else if (editState.EditType == Position.Face)
                    {
                        recoverList.Add(new RecoverModelBase(this.Get<RadioButton>(StringTable.Lookup(9400)), RecoverType.Property, new RecoverProperty(ToggleButton.IsCheckedProperty.Name, true)));
                        recoverList.Add(new RecoverModelBase(editState, RecoverType.Property, new RecoverProperty(StringTable.Lookup(9434), Position.Face)));
                    }
                    // The smart-mark load is awaited before the canvas is enumerated, so the creation
                    // records cover every smart mark it placed (or found already placed).
                    await LoadSmartMarksOnUiThreadAsync();
                    Canvas canvasMark = this.Get<Canvas>(StringTable.Lookup(9148));
                    foreach (var item in canvasMark.Children)
                    {
                        if (item is SmartModelControl)
                        {
                            recoverList.Add(new RecoverModelBase(item, RecoverType.Creat, new RecoverCreatOrDelete(canvasMark, new Point(0, 0))));
                        }
                    }
                    // All records go onto the undo stack as one list, so a single undo reverses
                    // the whole switch.
                    undoStack.Push(recoverList);
                    recoverList = null;
                }

                // EditType is set after the undo entry is built, so the recorded restore values
                // describe the mode being left.
                editState.EditType = Position.Body;
                // The contrast button is enabled when there is an order number or either canvas
                // meets the same child-count test ShowContrast uses to merge.
                if (!string.IsNullOrEmpty(editState.OutTradeNo) || this.Get<Canvas>(StringTable.Lookup(9076)).Children.Count > 0 || this.Get<Canvas>(StringTable.Lookup(9148)).Children.Count > 1)
                {
                    editState.ContrastBTEnabled = true;
                }
                else
                {
                    editState.ContrastBTEnabled = false;
                }
                if (this.Get<Canvas>(StringTable.Lookup(9148)).Children.Count > 1)
                {
                    // If no smart model's image is currently visible, every child of the 9148
                    // canvas is made visible. Smart models use ImageIsVisible and other controls
                    // use IsVisible.
                    bool isvisiable = false;
                    foreach (var item in this.Get<Canvas>(StringTable.Lookup(9148)).Children)
                    {
                        if (item is SmartModelControl smartModel && smartModel.ImageIsVisible)
                        {
                            isvisiable = true;
                            break;
                        }
                    }
                    if (!isvisiable)
                    {
                        foreach (var item in this.Get<Canvas>(StringTable.Lookup(9148)).Children)
                        {
                            if (item is SmartModelControl smart)
                            {
                                smart.ImageIsVisible = true;
                            }
                            else
                            {
                                item.IsVisible = true;
                            }
                        }
                    }

                    // The 9182 image's visibility is recomputed after the forced reveal. So it is
                    // true whenever the canvas holds at least one SmartModelControl.
                    isvisiable = false;
                    for (int i = 0; i < this.Get<Canvas>(StringTable.Lookup(9148)).Children.Count; i++)
                    {
                        if (this.Get<Canvas>(StringTable.Lookup(9148)).Children[i] is SmartModelControl smartModel && smartModel.ImageIsVisible == true)
                        {
                            isvisiable = true;
                            break;
                        }
                    }
                    this.Get<Image>(StringTable.Lookup(9182)).IsVisible = isvisiable;
                }
                // This test overrides the value set above: the 9182 image stays visible only with
                // an empty 9076 canvas, no order number and more than one 9148 child. In every
                // other case it is hidden.
                if (this.Get<Canvas>(StringTable.Lookup(9076)).Children.Count <= 0 && string.IsNullOrEmpty(editState.OutTradeNo) && this.Get<Canvas>(StringTable.Lookup(9148)).Children.Count > 1)
                {
                    // Width is one fifth of the 9224 image's laid-out width; for example, a width
                    // of 1000 gives 200.
                    this.Get<Image>(StringTable.Lookup(9182)).Width = this.Get<Image>(StringTable.Lookup(9224)).Bounds.Width / 5;

                    bool isvisiable = false;
                    for (int i = 0; i < this.Get<Canvas>(StringTable.Lookup(9148)).Children.Count; i++)
                    {
                        if (this.Get<Canvas>(StringTable.Lookup(9148)).Children[i] is SmartModelControl smartModel && smartModel.ImageIsVisible == true)
                        {
                            isvisiable = true;
                            break;
                        }
                    }
                    this.Get<Image>(StringTable.Lookup(9182)).IsVisible = isvisiable;
                }
                else
                {
                    this.Get<Image>(StringTable.Lookup(9182)).IsVisible = false;
                }
                // The selected smart model is deselected and clothes editing closed, leaving no
                // control in edit state after the switch.
                if (activeSmartModel != null)
                    activeSmartModel.EditBorderIsVisible = false;
                activeSmartModel = null;
                CurrentModelControl?.ChangeClothes(false);
                EditModelOpen = false;
            }
        }
    }
}
