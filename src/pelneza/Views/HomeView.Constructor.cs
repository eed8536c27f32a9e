using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using pelneza.Models;
using pelneza.UserController;
using RemoveMark;

namespace pelneza.Views
{
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// The template control placed last on the template canvas; undo and the edit panel act on it.
        /// </summary>
        private ModelMarkControl CurrentModelControl { get; set; }

        /// <summary>
        /// Index in the template list of the template placed last; "next" moves on from it.
        /// </summary>
        private int pickedModelIndex = -1;

        /// <summary>
        /// Shows or hides the panel that edits the current template (next template, close).
        /// </summary>
        private bool EditModelOpen
        {
            get { return this.Get<Grid>("EditModelGrid").IsVisible; }
            set { this.Get<Grid>("EditModelGrid").IsVisible = value; }
        }

        public HomeView()
        {
            LoadView();
            editState = new RemoveMarkViewModel();
            DataContext = editState;
            editState.StatusChanged = OnStatusChanged;
            undoStack.PropertyChanged += OnUndoStackChanged;
            // The tip follows the pointer, so it must not take the press that starts a rectangle.
            drawTip = new DrawRecTipControl() { IsHitTestVisible = false };
            brushSize = (int)(this.Get<Slider>("templateSizeBar").Value * 8);

            AddHandler(DragDrop.DragEnterEvent, HandleDragEnter);
            AddHandler(DragDrop.DragOverEvent, HandleDragOver);
            AddHandler(DragDrop.DragLeaveEvent, HandleDragLeave);
            AddHandler(DragDrop.DropEvent, HandleFileDrop);
            // These three take no event arguments, so they are wired here rather than in the view.
            this.Get<RadioButton>(UiId.BodyRB).Click += (s, e) => SwitchToSmartMark();
            this.Get<Button>("StartRemoveBT").Click += (s, e) => OnStartRemoveClick();
            this.Get<Button>("FinishBT").Click += (s, e) => ShowContrast();
        }

        /// <summary>
        /// Status messages of the view model may come from any thread; each is handled on the UI thread.
        /// </summary>
        private void OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            InvokeOnUiThread(e);
        }

        /// <summary>
        /// With stroke drawing on, a press starts a stroke: a PathMarkControl at the canvas origin
        /// whose path begins at the press point.
        /// </summary>
        private void OnPathPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            Canvas canvas = sender as Canvas;
            if (this.Get<CheckBox>(UiId.BabyBT).IsChecked != true || canvas == null || editState.OrgImage == null)
            {
                return;
            }
            lastPoint = e.GetPosition(canvas);
            // Scral is displayed size over pixel size, e.g. 500 shown for 2000 pixels gives 0.25.
            var scral = this.Get<Image>(UiId.ImageView).Bounds.Width / editState.OrgImage.PixelSize.Width;
            activePathControl = new PathMarkControl();
            activePathControl.PathMarkInfo = new PathMark(lastPoint, FormattableString.Invariant($"M {lastPoint.X},{lastPoint.Y} L {lastPoint.X},{lastPoint.Y}"), brushSize, scral);
            // The control shows the brush size; the mark keeps it in image pixels, as
            // RenderSmearImageAsync reads it.
            activePathControl.PathMarkInfo.StrokeWidth = brushSize / scral;
            canvas.Children.Add(activePathControl);
            isDrawingPath = true;
        }

        private void OnPathPointerMoved(object? sender, PointerEventArgs e)
        {
            if (!isDrawingPath || activePathControl == null)
            {
                return;
            }
            lastPoint = e.GetPosition(sender as Canvas);
            activePathControl.Data += FormattableString.Invariant($" L {lastPoint.X},{lastPoint.Y}");
        }

        /// <summary>
        /// The text panel's colour, alignment, opacity and font go to the current template's
        /// picked text; undo restores them through the ModelMarK copy pushed when the text was picked.
        /// </summary>
        private void OnTextColorSelected(object? sender, SelectionChangedEventArgs e)
        {
            if (CurrentModelControl != null && (sender as ListBox).SelectedItem is SolidColorBrush brush)
            {
                CurrentModelControl.TextForeground = brush;
            }
        }

        private void OnTextAlignChecked(object? sender, RoutedEventArgs e)
        {
            if (CurrentModelControl != null)
            {
                CurrentModelControl.TextAlignment = (TextAlignment)(sender as RadioButton).Tag;
            }
        }

        private void OnTextOpacityChanged(object? sender, RangeBaseValueChangedEventArgs e)
        {
            if (CurrentModelControl != null)
            {
                // The slider works in percent, e.g. 35 gives 0.35.
                CurrentModelControl.ContentOpacity = e.NewValue / 100;
            }
        }

        private void OnTextFontSelected(object? sender, SelectionChangedEventArgs e)
        {
            if (CurrentModelControl != null)
            {
                CurrentModelControl.TextFontName = (sender as FontComboBox).CurrentFontName;
            }
        }

        private sealed partial class ModelMarkLoader
        {
            internal HomeView Host;
            // Index of the picked template; 0 with the "all" group is the default one.
            internal int Index;
        }

        private sealed class HandleParamsContext
        {
            public StatusChangedEventArgs Args;
            public HomeView ParentView;

            internal Task HandleAsync()
            {
                return ParentView.HandleParams(Args);
            }
        }

        private sealed class MessageContext
        {
            public static readonly MessageContext Instance = new MessageContext();
            public static Func<Task> CachedNoOp;

            internal Task RunNoOpAsync()
            {
                return Task.CompletedTask;
            }
        }
    }

    /// <summary>
    /// Names of the HomeView controls that the code finds under more than one name; each value is
    /// the name the view gives the control, read through StringTable where the name is hidden.
    /// </summary>
    public static class UiId
    {
        public static readonly string MaskCanvas = StringResources.StringTable.Lookup(9076);
        public static readonly string SmartModeCanvas = StringResources.StringTable.Lookup(9148);
        public static readonly string ImageView = StringResources.StringTable.Lookup(9224);
        public static readonly string ResultImageView = StringResources.StringTable.Lookup(9182);
        public static readonly string SmartModelBT = StringResources.StringTable.Lookup(9126);
        public static readonly string BabyBT = StringResources.StringTable.Lookup(9106);
        public static readonly string BackUndoBT = StringResources.StringTable.Lookup(9048);
        public static readonly string FaceRB = StringResources.StringTable.Lookup(9400);
        public static readonly string RecCanvas = StringResources.StringTable.Lookup(9330);
        public static readonly string OtherMarkCanvas = StringResources.StringTable.Lookup(9354);
        public static readonly string RemoveWaterMarkSec = StringResources.StringTable.Lookup(9492);
        public const string BodyRB = "pathMarkSec";
        public const string LcaolImageLoadBorder = "LcaolImageLoadBorder";
        public const string RetangleOutDrawLine = "RetangleOutDrawLine";
        public const string MaskCanvasContainGrid = "MaskCanvasContainGrid";
    }

    /// <summary>
    /// The edit modes as RemoveMarkViewModel.EditType holds them: none (remove watermark),
    /// templates, smart marks.
    /// </summary>
    public static class Position
    {
        public const int None = 0;
        public const int Face = 1;
        public const int Body = 2;
    }

    /// <summary>
    /// Status codes of HomeWinCallbackArgs that HomeView raises to the main window.
    /// </summary>
    public static class HomeWinCallbackType
    {
        // The finished picture: parmers is (original path, result URL or order number, group
        // name), or null when composing it failed.
        public const int ToContrastWin = 0;
    }
}
