/*
 * Implements three helper classes nested in HomeView and a click handler. ModelMarkLoader puts one
 * model mark control on the template canvas. The control is either built from an image file the
 * user picks or cloned from the saved mark list, and the swap is recorded as one undo step.
 * ApplySmartMarkContext assigns a mark from the collection to the active smart model after pushing
 * its old values onto the undo stack. LoadParamsContext draws the downloaded image of each visible
 * smart model control, plus an optional badge, onto a bitmap the size of the original image, saves
 * it and returns the ids of the marks used. All of them work through the view's editState and
 * undoStack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Animation;
using System.Threading.Tasks;
using pelneza.Models;
using pelneza.UserController;
using Avalonia.Themes.Fluent;
using Avalonia.Controls.Shapes;
using System.Drawing.Drawing2D;
using pelneza.Views;
using System.Drawing;
using Avalonia.Utilities;
using Avalonia.Media;
using Avalonia.VisualTree;
using Path = System.IO.Path;
using Image = Avalonia.Controls.Image;
using Point = Avalonia.Point;
using Size = Avalonia.Size;
using Avalonia.Controls.Mixins;
using Avalonia.LogicalTree;
using ReactiveUI;
using static System.Net.WebRequestMethods;
using System.Net;
using Avalonia.Media.Imaging;
using System.Drawing.Imaging;
using DynamicData;
using Avalonia.Layout;

namespace pelneza.Views
{
    public partial class HomeView : UserControl
    {
        private sealed partial class ModelMarkLoader
        {
            /// <summary>
            /// Builds the new control first, then swaps it for the current one, so that the undo
            /// step holds both the removal and the creation.
            /// </summary>
            internal async Task LoadAsync()
            {
                var templateCanvas = this.Host.Get<Canvas>(StringResources.StringTable.Lookup(9076));
                ModelMarkControl template = new ModelMarkControl();

                // Only index 0 under title 0 builds a mark from a file the user picks; any other
                // case reuses the stored mark at Index.
                if (this.Index == 0 && this.Host.editState.TitleIndex == 0)
                {
                    var openFileDialog = new OpenFileDialog() { AllowMultiple = false };
                    openFileDialog.Filters = new List<FileDialogFilter>() { new FileDialogFilter() { Name = StringResources.StringTable.Lookup(5758), Extensions = PermanentData.SupportedFileExtensions } };
                    var selectedPaths = await openFileDialog.ShowAsync(App.mainWindow);
                    // A cancelled dialog or an empty first path ends the load without touching the
                    // canvas or the undo stack.
                    if (selectedPaths == null || selectedPaths.Length == 0 || string.IsNullOrEmpty(selectedPaths[0]))
                    {
                        return;
                    }
                    var path = selectedPaths[0];

                    var imageBounds = this.Host.Get<Image>(StringResources.StringTable.Lookup(9224)).Bounds;

                    var parmainfo = new ParentMarkPart(PermanentData.selfModelUrl, "模型自身");
                    List<ModelMark> modelMarks = new List<ModelMark>();
                    // The scale factors are displayed size over original pixel size, per axis: an
                    // image shown 500 wide from a 2000-pixel original gives 0.25. The child mark
                    // starts at the canvas origin and is a third of the canvas in each dimension.
                    modelMarks.Add(new ModelMark("模型控件创建时的参数信息", @"图片地址", MarkType.selfimage, new Size(templateCanvas.Bounds.Width / 3, templateCanvas.Bounds.Height / 3), new Point(0, 0), true, new SelfImageMarkPart(path, imageBounds.Width / this.Host.editState.OrgImage.PixelSize.Width, imageBounds.Height / this.Host.editState.OrgImage.PixelSize.Height)));
                    // The parent mark wraps the child list, is placed at (-1, -1) and gets false
                    // where the child got true.
                    template.ModelMarK = new ModelMark("模型控件创建时的参数信息", @"图片地址", MarkType.selfimage, new Size(templateCanvas.Bounds.Width / 3, templateCanvas.Bounds.Height / 3), new Point(-1, -1), false, parmainfo, modelMarks);
                }
                else
                {
                    // A deep clone keeps edits made through the control from changing the stored
                    // entry in ModelMarks.
                    template.ModelMarK = this.Host.editState.ModelMarks[this.Index].DeepClone();
                }

                // 给模型控件绑定点击回调
                template.ModelMarkUserControlHandler = this.Host.OnModelMarkCallBack;


                var recoverList = new List<RecoverModelBase>();
                // The old control's top-left is stored so that undoing can put it back where it
                // was.
                if (this.Host.CurrentModelControl != null)
                {
                    recoverList.Add(new RecoverModelBase(this.Host.CurrentModelControl, RecoverType.Delete, new RecoverCreatOrDelete(templateCanvas, this.Host.CurrentModelControl.Bounds.TopLeft)));
                    templateCanvas.Children.Remove(this.Host.CurrentModelControl);
                    this.Host.CurrentModelControl = null;
                }
                this.Host.CurrentModelControl = template;
                this.Host.pickedModelIndex = this.Index;
                templateCanvas.Children.Add(this.Host.CurrentModelControl);
                recoverList.Add(new RecoverModelBase(this.Host.CurrentModelControl, RecoverType.Creat, new RecoverCreatOrDelete(templateCanvas, new Point(0, 0))));
                // Both entries go onto the stack as one list, so a single undo reverses the
                // removal and the creation together.
                this.Host.undoStack.Push(recoverList);
            }
        }

        private sealed class ApplySmartMarkContext
        {
            public HomeView View;
            public int Index;

            /// <summary>
            /// SmartMarkIndex ends at -1 on both paths, including when no smart model is active.
            /// </summary>
            internal void ApplySmartMark()
            {
                if (this.View.activeSmartModel == null)
                {
                    this.View.editState.SmartMarkIndex = -1;
                    return;
                }
                var recoverList = new List<RecoverModelBase>();
                // A model still showing its default gets two undo entries, the null mark and a
                // clone of ResInfo; otherwise only a clone of the current mark is kept.
                if (this.View.activeSmartModel.SmartMark == null)
                {
                    recoverList.Add(new RecoverModelBase(this.View.activeSmartModel, RecoverType.Property, new RecoverProperty(StringResources.StringTable.Lookup(15824), null)));
                    recoverList.Add(new RecoverModelBase(this.View.activeSmartModel, RecoverType.Property, new RecoverProperty(StringResources.StringTable.Lookup(15846), SmartMarkResInfo.DeepClone(this.View.activeSmartModel.ResInfo))));
                }
                else
                {
                    recoverList.Add(new RecoverModelBase(this.View.activeSmartModel, RecoverType.Property, new RecoverProperty(StringResources.StringTable.Lookup(15824), SmartMark.DeepClone(this.View.activeSmartModel.SmartMark))));
                }
                this.View.undoStack.Push(recoverList);
                // The collection entry is assigned as is, without a clone.
                this.View.activeSmartModel.SmartMark = this.View.editState.SmartMarkCollection[this.Index];
                this.View.editState.SmartMarkIndex = -1;
            }
        }

        private sealed class LoadParamsContext
        {
            public HomeView View;
            public string SavePath;

            /// <summary>
            /// The output bitmap has the original image's pixel size and takes the source file's
            /// DPI only when both resolutions are nonzero.
            /// </summary>
            internal async Task<List<SmartMarkParmainfo>> CollectSmartMarkParams()
            {
                var smartCanvas = this.View.Get<Canvas>(StringResources.StringTable.Lookup(9148));
                var _Bitmap = new System.Drawing.Bitmap(this.View.editState.OrgImage.PixelSize.Width, this.View.editState.OrgImage.PixelSize.Height);
                using (System.Drawing.Bitmap bitmapTemp = new System.Drawing.Bitmap(this.View.editState.OrgImagePath))
                {
                    if (bitmapTemp.HorizontalResolution != 0.0f && bitmapTemp.VerticalResolution != 0.0f)
                    {
                        _Bitmap.SetResolution(bitmapTemp.HorizontalResolution, bitmapTemp.VerticalResolution);
                    }
                }
                Graphics g = ImageUtil.GetHQGraphicsFromImage(_Bitmap);
                List<SmartMarkParmainfo> parmainfos = new List<SmartMarkParmainfo>();
                // Children are drawn in canvas order, so later ones paint over earlier ones. The
                // returned ids follow the same order and leave out hidden smart controls.
                foreach (var control in smartCanvas.Children)
                {
                    if (control is SmartModelControl)
                    {
                        var smartcontrol = (SmartModelControl)control;
                        if (!smartcontrol.ImageIsVisible)
                        {
                            continue;
                        }

                        var url = "";

                        // A control with no mark draws its default image and reports its ResInfo
                        // ID; a control with a mark reports the mark's MarkId whichever url is
                        // chosen.
                        if (smartcontrol.SmartMark == null)//默认
                        {
                            url = smartcontrol.ResInfo.Default_url;
                            parmainfos.Add(new SmartMarkParmainfo(smartcontrol.ResInfo.ID));
                        }
                        else
                        {
                            // A custom mark on a quadrilateral region that is flagged as default
                            // still draws the default image.
                            if (smartcontrol.SmartMark.MarkType == "智能定制" && smartcontrol.ResInfo.Is_quadrilateral == 1 && smartcontrol.SmartMark.Is_Defult)//如果是其他的纹理，也用默认图片
                            {
                                url = smartcontrol.ResInfo.Default_url;
                            }
                            else if (smartcontrol.SmartMark.MarkType == "EasyStyle定制")
                            {
                                MarkDataSource esdata = smartcontrol.SmartMark.Data as MarkDataSource;
                                // An EasyStyle mark uses its base url plus the region's Pose only
                                // when both are non-empty; otherwise it falls back to RealUrl.
                                if (string.IsNullOrEmpty(esdata.GetBaseUrl()) || string.IsNullOrEmpty(smartcontrol.ResInfo.Pose))
                                {
                                    url = smartcontrol.SmartMark.RealUrl;
                                }
                                else
                                {
                                    url = esdata.GetBaseUrl() + smartcontrol.ResInfo.Pose;
                                }
                            }
                            else
                            {
                                url = smartcontrol.SmartMark.RealUrl;
                            }

                            parmainfos.Add(new SmartMarkParmainfo(smartcontrol.SmartMark.MarkId));
                        }

                        var _parma = smartcontrol.GetParmas();
                        var _imagesize = this.View.Get<Image>(StringResources.StringTable.Lookup(9224)).Bounds;
	// The rate turns display units into original pixels: at 0.25, a width of 100 becomes 400. Only
	// the horizontal ratio is taken, and it is applied to both axes.
	var _rate = _imagesize.Width / this.View.editState.OrgImage.PixelSize.Width;
                        // The await sits inside the loop, so the images are downloaded one after
                        // another.
                        var _bytelist = await new System.Net.WebClient().DownloadDataTaskAsync(url);
                        using var _sourceBitmap = new System.Drawing.Bitmap(new MemoryStream(_bytelist));
                        var _rotateBitmap = await ImageUtil.ChangedSizeBtAsync(_sourceBitmap, (int)(_parma.Item1 / (_rate)), (int)(_parma.Item2 / (_rate)), true);
                        var _rotateLeftPoint = new System.Drawing.Point((int)(_parma.Item3 / (_rate)), (int)(_parma.Item4 / (_rate)));
                        var transform = g.Transform;

                        // The pivot is the middle of the drawn rectangle in original pixels:
                        // LeftPoint plus the offset plus half the scaled size.
                        var centerx = (int)((double)smartcontrol.ResInfo.LeftPoint.X + _rotateLeftPoint.X + (_parma.Item1 / _rate) / 2);
                        var centery = (int)((double)smartcontrol.ResInfo.LeftPoint.Y + _rotateLeftPoint.Y + (_parma.Item2 / _rate) / 2);

	// RotateAt takes degrees, and Roll is negated so the drawing turns the opposite way to the
	// stored value.
	transform.RotateAt(0-(float)smartcontrol.ResInfo.Roll,new PointF(centerx,centery));

                        // The rotated matrix has to be assigned back to the Graphics before it
                        // affects DrawImage.
                        g.Transform = transform;

                        g.DrawImage(_rotateBitmap, smartcontrol.ResInfo.LeftPoint.X + _rotateLeftPoint.X, smartcontrol.ResInfo.LeftPoint.Y + _rotateLeftPoint.Y, (int)(_parma.Item1 / (_rate)), (int)(_parma.Item2 / (_rate)));

                        // Resetting here keeps the next control from inheriting this control's
                        // rotation.
                        g.ResetTransform();
                        _rotateBitmap.Dispose();

                    }
                    else if (control is Image && control.IsVisible && control.Opacity == 1)
                    {
                        // The badge is a fifth of the original width, with its height keeping the
                        // badge's aspect ratio. For a 2000-pixel-wide image and a 200x100 badge
                        // this gives 400x200. The multiplication runs before the divisions, so
                        // integer rounding happens only at the end.
                        var _rotateBitmap = await ImageUtil.ChangedSizeBtAsync(PermanentData.SmartMarkBT, this.View.editState.OrgImage.PixelSize.Width / 5, this.View.editState.OrgImage.PixelSize.Width * PermanentData.SmartMarkBT.Height / PermanentData.SmartMarkBT.Width / 5, true);
                        // Places the badge in the bottom-right corner with a 10-pixel margin from
                        // both edges.
                        var point = new System.Drawing.Point(this.View.editState.OrgImage.PixelSize.Width - _rotateBitmap.Width - 10, this.View.editState.OrgImage.PixelSize.Height - _rotateBitmap.Height - 10);
                        g.DrawImage(_rotateBitmap, point.X, point.Y, _rotateBitmap.Width, _rotateBitmap.Height);
                        _rotateBitmap.Dispose();

                    }
                }

                // The Graphics is disposed only after every child has been drawn, and before the
                // bitmap is saved.
                g.Dispose();

                _Bitmap.Save(this.SavePath);

                _Bitmap.Dispose();

                return parmainfos;
            }
        }

        /// <summary>
        /// Runs the view's save-and-clear step when removal is started.
        /// </summary>
        private async void OnStartRemoveClick()
        {
            await this.SaveAndClearMarksOnUiThreadAsync();
        }
    }
}
