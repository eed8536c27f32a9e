/*
 * Handles pointer and toggle events of the image editor: switching to face edit mode, stepping
 * through templates, drawing, moving and resizing rectangular mask marks, and finishing brush
 * paths. Each mark change pushes a list of RecoverModelBase entries onto undoStack before the
 * change is applied, pairing the affected control with a copy of the edit state's mark collection
 * so one step can restore both. Rectangle work shares isCreatingRect, isDrawing, drawState,
 * drawStartPoint and drawingRectangle across the press, move, release and cancel handlers. A press
 * starts a preview rectangle unless isDrawing is already set for an existing mask. Moves then
 * resize the preview or move that mask, and a release turns a large enough preview into a
 * MaskRecangleControl on the rectangle canvas. The rectangle handlers and OnMaskRectMoved do
 * nothing while the smart model check box is unchecked.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using pelneza.Models;
using System.Collections.ObjectModel;
using Avalonia.Styling;
using Avalonia.Threading;
using pelneza.UserController;

namespace pelneza.Views
{
    public partial class HomeView : UserControl
    {
        private void ApplyEditMode(object? sender, RoutedEventArgs e)
        {
            // Without a loaded original image there is nothing to edit, so the mode and the undo
            // history stay as they are.
            if (string.IsNullOrEmpty(editState.OrgImagePath))
            {
                return;
            }
            // Leaving another mode records how to get back: one entry re-checks that mode's radio
            // button and one restores EditType. When face mode is already active nothing is
            // pushed, so repeated calls add no undo steps.
            if (editState.EditType != Position.Face)
            {
                List<RecoverModelBase> list = new List<RecoverModelBase>();
                if (editState.EditType == Position.None)
                {
                    list.Add(new RecoverModelBase(this.Get<RadioButton>(UiId.RemoveWaterMarkSec), RecoverType.Property, new RecoverProperty(ToggleButton.IsCheckedProperty.Name, true)));
                    list.Add(new RecoverModelBase(editState, RecoverType.Property, new RecoverProperty(nameof(editState.EditType), Position.None)));
                }
                else if (editState.EditType == Position.Body)
                {
                    list.Add(new RecoverModelBase(this.Get<RadioButton>("pathMarkSec"), RecoverType.Property, new RecoverProperty(ToggleButton.IsCheckedProperty.Name, true)));
                    list.Add(new RecoverModelBase(editState, RecoverType.Property, new RecoverProperty(nameof(editState.EditType), Position.Body)));
                }
                undoStack.Push(list);
            }
            // Set only after the undo entries above have captured the previous EditType.
            editState.EditType = Position.Face;
            // SmartModeCanvas is compared with 1, not 0, because its first child is the result
            // thumbnail rather than a smart mark.
            if (!string.IsNullOrEmpty(editState.OutTradeNo) || (this.Get<Canvas>(UiId.MaskCanvas)).Children.Count > 0 || (this.Get<Canvas>(UiId.SmartModeCanvas)).Children.Count > 1)
            {
                editState.ContrastBTEnabled = true;
            }
            else
            {
                editState.ContrastBTEnabled = false;
            }
            // The result thumbnail is shown only when smart marks exist on their own, with no mask
            // drawn and no OutTradeNo. Its width is a fifth of the shown image, so a view 800 wide
            // gives 160. It appears only if some SmartModelControl reports a visible image.
            if ((this.Get<Canvas>(UiId.MaskCanvas)).Children.Count <= 0 && string.IsNullOrEmpty(editState.OutTradeNo) && (this.Get<Canvas>(UiId.SmartModeCanvas)).Children.Count > 1)
            {
                this.Get<Image>(UiId.ResultImageView).Width = (this.Get<Image>(UiId.ImageView)).Bounds.Width / 5;
                bool visible = false;
                for (int i = 0; i < (this.Get<Canvas>(UiId.SmartModeCanvas)).Children.Count; i++)
                {
                    if ((this.Get<Canvas>(UiId.SmartModeCanvas)).Children[i] is SmartModelControl && ((SmartModelControl)(this.Get<Canvas>(UiId.SmartModeCanvas)).Children[i]).ImageIsVisible)
                    {
                        visible = true;
                        break;
                    }
                }
                this.Get<Image>(UiId.ResultImageView).IsVisible = visible;
            }
            else
            {
                (this.Get<Image>(UiId.ResultImageView)).IsVisible = false;
            }

            // Clearing the reference hides the selected smart mark's edit border, so no smart mark
            // stays selected in face mode.
            if (activeSmartModel != null)
            {
                activeSmartModel.EditBorderIsVisible = false;
            }
            activeSmartModel = null;
        }

        private void SelectNextItem(object? sender, RoutedEventArgs e)
        {
            ListBox listBox = this.Get<ListBox>("templateListBox");
            // Moving past the last item goes back to the first. A pick clears the list's
            // selection, so the step starts from the template picked last.
            if (pickedModelIndex == listBox.ItemCount - 1)
            {
                listBox.SelectedIndex = 0;
                return;
            }
            listBox.SelectedIndex = pickedModelIndex + 1;
        }

        private void CloseEditModel(object sender, RoutedEventArgs e)
        {
            EditModelOpen = false;
        }

        /// <summary>
        /// Starts a new preview rectangle at the press point. If isDrawing is already true for an
        /// existing mask, it only resets the reference point from which OnCanvasPointerMoved
        /// measures drag deltas.
        /// </summary>
        private void OnCanvasPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (this.Get<CheckBox>(UiId.SmartModelBT).IsChecked == false)
            {
                return;
            }
            Canvas canvas = sender as Canvas;
            if (canvas == default(Canvas))
            {
                return;
            }

            // Both points start at the press, so the first move measures the size or the delta
            // from here.
            drawStartPoint = endPoint = e.GetPosition(canvas);
            if (isDrawing == false)
            {
                isCreatingRect = true;
                // The preview is not hit-test visible, so pointer events over it keep reaching the
                // canvas. It starts with no size, and moves set its Width and Height.
                drawingRectangle = new Rectangle() { IsHitTestVisible = false, StrokeThickness = 3, Stroke = Brush.Parse("#FFCB2334"), Fill = Brush.Parse("#19CB2334") };
                canvas.Children.Add(drawingRectangle);
                Canvas.SetLeft(drawingRectangle, drawStartPoint.X);
                Canvas.SetTop(drawingRectangle, drawStartPoint.Y);
            }
            // The hover hint goes away as soon as a press starts drawing.
            if (canvas.Children.IndexOf(drawTip) >= 0)
            {
                canvas.Children.Remove(drawTip);
            }
        }
        private void OnCanvasPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            if (this.Get<CheckBox>(UiId.SmartModelBT).IsChecked == false)
            {
                return;
            }
            // Both modes are cleared first, so no later move keeps resizing the preview or moving
            // a mask.
            isDrawing = false;
            isCreatingRect = false;
            // A rectangle of 5 units or less on either side counts as a stray click and is dropped
            // without a mark or an undo entry.
            if (drawingRectangle != default(Rectangle) && drawingRectangle.Width > 5 && drawingRectangle.Height > 5)
            {
                Canvas canvas = this.Get<Canvas>(UiId.RecCanvas);
                MaskRecangleControl maskRec = new MaskRecangleControl();
                // The last two RecMark arguments are the ratios of image pixels to displayed size.
                // For example, a 4000 px wide image shown 1000 wide gives 4, which maps the mark's
                // display units to image pixels.
                maskRec.RecMarkInfo = new RecMark(drawingRectangle.Bounds.TopLeft, drawingRectangle.Bounds.Size, 0, editState.OrgImage.PixelSize.Width / this.Get<Image>(UiId.ImageView).Bounds.Width, editState.OrgImage.PixelSize.Height / this.Get<Image>(UiId.ImageView).Bounds.Height);
                maskRec.MaskRecangleEvent = OnMaskRectMoved;
                canvas.Children.Add(maskRec);
                activeMaskControl = maskRec;
                //进行历史记录入栈
                List<RecoverModelBase> list = new List<RecoverModelBase>();
                list.Add(new RecoverModelBase(activeMaskControl, RecoverType.Creat, new RecoverCreatOrDelete(canvas, new Point(0, 0))));
                // The collection copy is taken before the new mark is added below, so restoring it
                // removes the mark again.
                list.Add(new RecoverModelBase(editState, RecoverType.Property, new RecoverProperty(nameof(editState.RecMarkCollection), new ObservableCollection<RecMark>(editState.RecMarkCollection))));
                undoStack.Push(list);
                editState.RecMarkCollection.Add(maskRec.RecMarkInfo);
            }
            //进行撤销记录数据的修改
            if (activeMaskControl != null && undoStack.Count > 0)
            {
                List<RecoverModelBase> list = undoStack.Peek();
                RecoverModelBase item = null;
                foreach (RecoverModelBase each in list)
                {
                    if (each.Operand is MaskRecangleControl && each.RType == RecoverType.Property && ((each.RecoverDataBase as RecoverProperty).CurrentValue as RecMark).Equals(activeMaskControl.RecMarkInfo))
                    {
                        item = each;
                        break;
                    }
                }
                if (item != null)
                {
                    list.Remove(item);
                    if (undoStack.Peek().Count <= 0)
                    {
                        undoStack.Pop();
                    }
                }
            }
            Canvas canvas1 = sender as Canvas;

            // The preview lives on the canvas that raised the event, while the finished mark goes
            // on the RecCanvas.
            if (canvas1.Children.IndexOf(drawingRectangle) >= 0)
            {
                canvas1.Children.Remove(drawingRectangle);
            }
            drawingRectangle = null;
        }

        private void OnCanvasPointerCancelled(object? sender, PointerEventArgs e)
        {
            // While a drag holds the pointer, Avalonia 11 reports leaving the pressed part as an
            // exit; only a pointer that is not dragging has really left the canvas.
            if (this.Get<CheckBox>(UiId.SmartModelBT).IsChecked == false || e.Pointer.Captured != null)
            {
                return;
            }

            // Ends drawing like a release but creates nothing: any preview is discarded and no
            // mark is added.
            isDrawing = false;
            isCreatingRect = false;
            Canvas canvas = sender as Canvas;
            if (canvas == default(Canvas))
            {
                return;
            }

            if (canvas.Children.IndexOf(drawingRectangle) >= 0)
            {
                canvas.Children.Remove(drawingRectangle);
            }
            drawingRectangle = null;
            //超出边界隐藏文本框示意画框
            if (canvas.Children.IndexOf(drawTip) >= 0)
            {
                canvas.Children.Remove(drawTip);
            }
        }

        private void OnCanvasPointerMoved(object? sender, PointerEventArgs e)
        {
            if (this.Get<CheckBox>(UiId.SmartModelBT).IsChecked == false)
            {
                return;
            }
            Canvas canvas = sender as Canvas;
            if (canvas == default(Canvas))
            {
                return;
            }

            // Before any mark exists and while nothing is being drawn, the hint follows the
            // pointer and the move does nothing else.
            if (drawingRectangle == default(Rectangle) && editState.RecMarkCollection.Count <= 0 && !isCreatingRect)
            {
                if (canvas.Children.IndexOf(drawTip) < 0)
                {
                    canvas.Children.Add(drawTip);
                }
                Point point = e.GetPosition(canvas);
                Canvas.SetLeft(drawTip, point.X);
                Canvas.SetTop(drawTip, point.Y);
                return;
            }
            if (canvas.Children.IndexOf(drawTip) >= 0)
            {
                canvas.Children.Remove(drawTip);
            }

            endPoint = e.GetPosition(canvas);
            //绘制矩形
            if (isCreatingRect == true && isDrawing == false)
            {
                // Crossing the right or bottom edge drops the preview. drawingRectangle then stays
                // null, so later moves change nothing and the release creates no mark.
                if (endPoint.X > canvas.Bounds.Width || endPoint.Y > canvas.Bounds.Height)
                {
                    canvas.Children.Remove(drawingRectangle);
                    drawingRectangle = null;
                    drawStartPoint = endPoint;
                    return;
                }
                else
                {
                    if (drawingRectangle != default(Rectangle))
                    {
                        // Only dragging right or down gives a size; the other direction clamps to
                        // 0. A start of (100, 50) and a pointer at (160, 40) give width 60 and
                        // height 0.
                        drawingRectangle.Width = endPoint.X > drawStartPoint.X ? endPoint.X - drawStartPoint.X : 0;
                        drawingRectangle.Height = endPoint.Y > drawStartPoint.Y ? endPoint.Y - drawStartPoint.Y : 0;
                    }

                }
                return;
            }
            //移动矩形
            if (isDrawing == false || activeMaskControl == default(MaskRecangleControl))
            {
                return;
            }
            //垂直、水平边界控制
            var topLetf = activeMaskControl.Bounds.TopLeft;
            var bottomRight = activeMaskControl.Bounds.BottomRight;
            // The deltas are measured from the previous move, not from the press, because
            // drawStartPoint is updated at the end of each move.
            double tempX = endPoint.X - drawStartPoint.X;
            double tempY = endPoint.Y - drawStartPoint.Y;
            double offsetX;
            double offsetY;
            // On each axis, a step that would bring an edge to or past the canvas border is
            // discarded whole rather than shortened. For example, a right edge at 495 on a 500
            // wide canvas with a step of +10 gives offsetX 0.
            if (topLetf.X + tempX <= 0 || bottomRight.X + tempX >= canvas.Bounds.Width)
            {
                offsetX = 0;
            }
            else
            {
                offsetX = tempX;
            }
            if (topLetf.Y + tempY <= 0 || bottomRight.Y + tempY >= canvas.Bounds.Height)
            {
                offsetY = 0;
            }
            else
            {
                offsetY = tempY;
            }
            // Cases 2 and 4 move the left or top edge: they shift the position and change the size
            // by the same amount, so the opposite edge stays put. For example, Left 100, width 200
            // and offset -10 in case 2 give Left 90 and width 210.
            switch (drawState)
            {
                //移动
                case 1:
                    activeMaskControl.Left = activeMaskControl.Left + offsetX;
                    activeMaskControl.Top = activeMaskControl.Top + offsetY;
                    break;
                //左移动调整宽高
                case 2:
                    activeMaskControl.RecWidth = activeMaskControl.RecWidth - offsetX;
                    activeMaskControl.Left = activeMaskControl.Left + offsetX;
                    break;
                //右移动调整宽高
                case 3:
                    activeMaskControl.RecWidth += offsetX;
                    break;
                //上移动调整高度
                case 4:
                    activeMaskControl.RectHeight = activeMaskControl.RectHeight - offsetY;
                    activeMaskControl.Top = activeMaskControl.Top + offsetY;
                    break;
                //下移动调整高度
                case 5:
                    activeMaskControl.RectHeight += offsetY;
                    break;
            }
            // The next move measures its delta from this point.
            drawStartPoint = endPoint;
        }

        /// <summary>
        /// Handles a mask's own actions. Action 0 deletes the mask and 10 ends a drag. Any other
        /// value starts a drag whose kind is kept in drawState for OnCanvasPointerMoved.
        /// </summary>
        private void OnMaskRectMoved(object? sender, MaskRecangleControl.SignMaskRecMoveREsultArgs e)
        {
            if (this.Get<CheckBox>(UiId.SmartModelBT).IsChecked == false)
            {
                return;
            }
            MaskRecangleControl tempRec = sender as MaskRecangleControl;
            if (tempRec == default(MaskRecangleControl))
            {
                return;
            }

            activeMaskControl = tempRec;
            if (e.ActionType == 0)
            {
                List<RecoverModelBase> list = new List<RecoverModelBase>();
                // The undo entries are pushed first, with the mask's current top-left and a copy
                // of the collection taken before removal, so undo can put the control back in
                // place and restore the mark.
                list.Add(new RecoverModelBase(activeMaskControl, RecoverType.Delete, new RecoverCreatOrDelete(this.Get<Canvas>(UiId.RecCanvas), activeMaskControl.Bounds.TopLeft)));
                list.Add(new RecoverModelBase(editState, RecoverType.Property, new RecoverProperty(nameof(editState.RecMarkCollection), new ObservableCollection<RecMark>(editState.RecMarkCollection))));
                undoStack.Push(list);
                editState.RecMarkCollection.Remove(activeMaskControl.RecMarkInfo);
                this.Get<Canvas>(UiId.RecCanvas).Children.Remove(activeMaskControl);
                activeMaskControl = default;
                return;
            }
            else if (e.ActionType == 10)
            {
                isDrawing = false;
                return;
            }
            drawState = e.ActionType;
            List<RecoverModelBase> list1 = new List<RecoverModelBase>();
            // A deep clone keeps the saved mark fixed while the drag changes the live RecMarkInfo.
            // The release handler drops this entry if the mark ends up unchanged.
            list1.Add(new RecoverModelBase(activeMaskControl, RecoverType.Property, new RecoverProperty(nameof(tempRec.RecMarkInfo), RecMark.DeepClone(tempRec.RecMarkInfo))));
            undoStack.Push(list1);
            isDrawing = true;
        }

        private void OnBrushSizeChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property == Slider.ValueProperty)
            {
                // The slider value times 8, truncated, so 2.5 gives 20.
                brushSize = (int)(this.Get<Slider>("templateSizeBar").Value * 8);
                // A new cursor ellipse is built on each change, filled in the same colour as its
                // outline.
                brushCursor = new Ellipse() { Stroke = Brush.Parse("#FFB13A9E"), Fill = Brush.Parse("#FFB13A9E"), Width = brushSize, Height = brushSize };
            }
        }

        private void OnPathPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            // Only a release that ends a stroke started on this canvas records anything.
            if (activePathControl == null)
            {
                return;
            }
            // The collection copy is taken before the new path mark is added, so undoing removes
            // that mark.
            List<RecoverModelBase> list = new List<RecoverModelBase>();
            list.Add(new RecoverModelBase(activePathControl, RecoverType.Creat, new RecoverCreatOrDelete(this.Get<Canvas>(UiId.OtherMarkCanvas), new Point(0, 0))));
            list.Add(new RecoverModelBase(editState, RecoverType.Property, new RecoverProperty(nameof(editState.PathMarkCollection), new ObservableCollection<PathMark>(editState.PathMarkCollection))));
            undoStack.Push(list);
            editState.PathMarkCollection.Add(activePathControl.PathMarkInfo);
            // The release point becomes pathStartPoint. Clearing activePathControl makes a second
            // release record nothing.
            pathStartPoint = e.GetPosition(this.Get<Canvas>(UiId.OtherMarkCanvas));
            isDrawingPath = false;
            activePathControl = null;
        }
    }
}
