/*
 * Shows a template mark tree on a canvas as one editable control. Each text mark becomes a Grid
 * holding a TextBox and a TextBlock, and each other mark with a part becomes an Image. All of them
 * are placed flat on the inner ContentCanvas. Setting ModelMarK rebuilds that list and sizes the
 * control. ApplyLayout then walks the mark tree, adding each child's position to its parent's. The
 * width and height setters and the resize grip change the model through ScaleMark before laying
 * out again. Focusing a text makes it the target of the style properties, and the host hears of
 * deletes, edits, drags and picks through ModelMarkUserControlHandler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using pelneza.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace pelneza.UserController
{
    /// <summary>
    /// 提供给外部的控件数据
    /// </summary>
    public class ModelMarkUserControlCallBack : EventArgs
    {
        /// <summary>
        /// Code of the event; ModelMarkControl raises 0, 1, 2 and 4.
        /// </summary>
        public int ActionType;
        /// <summary>
        /// ModelMarkControl fills this only for type 4, holding the brush, the alignment and the
        /// font name in that order.
        /// </summary>
        public object[] Parmers;
        /// <summary>
        /// This constructor leaves Parmers null.
        /// </summary>
        public ModelMarkUserControlCallBack(int type)
        {
            ActionType = type;
        }

        public ModelMarkUserControlCallBack(int type, object[] parmers)
        {
            ActionType = type;
            Parmers = parmers;
        }
    }
}

namespace pelneza.UserController
{
    /// <summary>
    /// 模板控件: shows a ModelMark on the template canvas. Dragging moves it, the corner grip
    /// resizes it, and its texts are edited in place. Callbacks: 0 delete, 1 a text is being
    /// edited, 2 the mark is moved or resized, 4 a text was picked (brush, alignment, font name).
    /// </summary>
    public class ModelMarkControl : UserControl
    {
        /// <summary>
        /// Every raise uses ?.Invoke, so having no subscriber is fine.
        /// </summary>
        public EventHandler<ModelMarkUserControlCallBack> ModelMarkUserControlHandler;
        private ModelMark modelMark;
        // Every shown part with the mark it shows, so a resize only has to place them again.
        private readonly List<Tuple<ModelMark, Control>> parts = new List<Tuple<ModelMark, Control>>();
        /// <summary>
        /// Set together with activeTextGrid on focus and cleared together on rebuild; while they
        /// are null the text style setters do nothing.
        /// </summary>
        private TextMarkPart activeText;
        private Grid activeTextGrid;
        // 0 none, 1 moving, 2 resizing.
        private int dragState;
        /// <summary>
        /// Last pointer position in the parent's coordinates; each move takes the difference from
        /// it and then replaces it, so offsets are incremental.
        /// </summary>
        private Point dragPoint;

        public ModelMarkControl()
        {
            InitializeComponent();
            // Parent may not be a canvas until the control is attached, so centring is tried again
            // here.
            AttachedToVisualTree += (s, e) => PlaceInParent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// 获取/设置 模板数据. Setting it (also by undo) builds the parts again and puts the
        /// control at the mark's position and size.
        /// </summary>
        public ModelMark ModelMarK
        {
            get { return modelMark; }
            set
            {
                modelMark = value;
                var canvas = this.Get<Canvas>("ContentCanvas");
                // The old parts belong to the previous mark, so they and the active text are
                // dropped before rebuilding.
                canvas.Children.Clear();
                parts.Clear();
                activeText = null;
                activeTextGrid = null;
                AddPart(modelMark, canvas);
                PlaceInParent();
                ApplyLayout();
            }
        }

        public double MarkWidth
        {
            get { return modelMark.Size.Width; }
            set
            {
                // Width only: for example 200 set to 300 gives scaleX 1.5, so child X positions
                // grow by 1.5 and font sizes stay the same, because scaleY is 1.
                ScaleMark(modelMark, value / modelMark.Size.Width, 1);
                ApplyLayout();
            }
        }

        public double MarkHeight
        {
            get { return modelMark.Size.Height; }
            set
            {
                // Height only; since font size follows scaleY, a height going from 100 to 150
                // turns a font of 12 into 18.
                ScaleMark(modelMark, 1, value / modelMark.Size.Height);
                ApplyLayout();
            }
        }

        /// <summary>
        /// Opacity of the template's content (0..1); the edit frame keeps its own.
        /// </summary>
        public double ContentOpacity
        {
            get { return this.Get<Canvas>("ContentCanvas").Opacity; }
            set { this.Get<Canvas>("ContentCanvas").Opacity = value; }
        }

        /// <summary>
        /// Colour of the text picked last; it is kept in that text's part.
        /// </summary>
        public SolidColorBrush TextForeground
        {
            // Reads the colour of the TextBox (child 0) and returns a new brush with it, so
            // changing the returned brush changes nothing until it is set back.
            get { return activeTextGrid == null ? null : new SolidColorBrush(((ISolidColorBrush)(activeTextGrid.Children[0] as TextBox).Foreground).Color); }
            set
            {
                if (activeText == null || value == null)
                {
                    return;
                }
                // Stored as a colour string, which ApplyTextStyle parses back with
                // SolidColorBrush.Parse.
                activeText.Color = value.Color.ToString();
                ApplyTextStyle(activeText, activeTextGrid);
            }
        }

        public TextAlignment TextAlignment
        {
            // Left when no text has been picked.
            get { return activeText == null ? TextAlignment.Left : activeText.Alignment; }
            set
            {
                if (activeText == null)
                {
                    return;
                }
                activeText.Alignment = value;
                ApplyTextStyle(activeText, activeTextGrid);
            }
        }

        public string TextFontName
        {
            get { return activeText?.FontName; }
            set
            {
                if (activeText == null)
                {
                    return;
                }
                activeText.FontName = value;
                ApplyTextStyle(activeText, activeTextGrid);
            }
        }

        /// <summary>
        /// true shows the edit frame, delete button and resize grip; false hides them.
        /// </summary>
        public void ChangeClothes(bool isEditing)
        {
            this.Get<Border>("EditBorder").IsVisible = isEditing;
            this.Get<Button>("DeleteButton").IsVisible = isEditing;
            this.Get<Border>("ResizeGrip").IsVisible = isEditing;
        }

        /// <summary>
        /// Shows the texts as text blocks, so a render of the canvas has no caret or selection.
        /// </summary>
        public Task TextboxToTextBlock()
        {
            foreach (var part in parts)
            {
                if (part.Item2 is Grid grid)
                {
                    // Child 0 is the TextBox and child 1 the TextBlock, an order fixed by AddPart.
                    grid.Children[1].IsVisible = true;
                    grid.Children[0].IsVisible = false;
                }
            }
            // Laid out now, so a render right after the call already shows the text blocks.
            UpdateLayout();
            // The work is done synchronously; the returned task is already complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Undoes TextboxToTextBlock so the texts can be edited again.
        /// </summary>
        public void TextBlockToTextBox()
        {
            foreach (var part in parts)
            {
                if (part.Item2 is Grid grid)
                {
                    grid.Children[0].IsVisible = true;
                    grid.Children[1].IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Depth first, with a parent added before its children, so children come later on the
        /// canvas; a mark without a part adds no control but its children are still visited.
        /// </summary>
        private void AddPart(ModelMark mark, Canvas canvas)
        {
            Control control = null;
            if (mark.Part is TextMarkPart text)
            {
                // Borderless, transparent and with zero padding and minimum sizes, so the box fits
                // exactly inside the mark's area and can shrink with it.
                var box = new TextBox() { Text = text.Text, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Padding = new Thickness(0), MinHeight = 0, MinWidth = 0, BorderThickness = new Thickness(0), Background = Brushes.Transparent };
                var block = new TextBlock() { IsVisible = false, TextWrapping = TextWrapping.Wrap };
                var grid = new Grid();
                grid.Children.Add(box);
                grid.Children.Add(block);
                // Each text change is copied both to the model and to the TextBlock, so a switch
                // to text blocks shows the latest text.
                box.PropertyChanged += (s, e) =>
                {
                    if (e.Property == TextBox.TextProperty)
                    {
                        text.Text = box.Text;
                        block.Text = box.Text;
                    }
                };
                box.GotFocus += (s, e) => OnTextFocused(text, grid);
                ApplyTextStyle(text, grid);
                block.Text = text.Text;
                control = grid;
            }
            else if (mark.Part != null)
            {
                // Self images keep their aspect ratio; other images are stretched to fill the
                // mark's box.
                var image = new Image() { Stretch = mark.Part is SelfImageMarkPart ? Stretch.Uniform : Stretch.Fill };
                // The source comes from the part type; any other part gives null, and LoadImage
                // then returns at once.
                LoadImage(image, mark.Part switch
                {
                    ParentMarkPart p => p.Url,
                    ImageMarkPart i => i.Url,
                    SelfImageMarkPart self => self.Path,
                    _ => null
                });
                control = image;
            }
            if (control != null)
            {
                canvas.Children.Add(control);
                parts.Add(new Tuple<ModelMark, Control>(mark, control));
            }
            foreach (var child in mark.Children)
            {
                AddPart(child, canvas);
            }
        }

        /// <summary>
        /// async void: AddPart does not wait, so the image stays empty until the download finishes,
        /// and on failure it stays empty and the url and message are logged.
        /// </summary>
        private async void LoadImage(Image image, string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            try
            {
                var data = await new WebClient().DownloadDataTaskAsync(url);
                image.Source = new Bitmap(new MemoryStream(data));
            }
            catch (Exception ex)
            {
                Diary.DiaryLog.WriteRecord(url + " " + ex.Message, RecordType.Diary);
            }
        }

        /// <summary>
        /// Colour, font and size go to both children through TextElement attached properties; an
        /// empty colour or font name or a size of zero or less leaves the earlier value in place,
        /// while alignment is always set.
        /// </summary>
        private static void ApplyTextStyle(TextMarkPart text, Grid grid)
        {
            var fontFamily = string.IsNullOrEmpty(text.FontName) ? null : new RemoveMarkFontFamily(text.FontName).FontFamily;
            foreach (var child in grid.Children)
            {
                if (!string.IsNullOrEmpty(text.Color))
                {
                    child.SetValue(TextElement.ForegroundProperty, SolidColorBrush.Parse(text.Color));
                }
                if (fontFamily != null)
                {
                    child.SetValue(TextElement.FontFamilyProperty, fontFamily);
                }
                if (text.FontSize > 0)
                {
                    child.SetValue(TextElement.FontSizeProperty, text.FontSize);
                }
            }
            (grid.Children[0] as TextBox).TextAlignment = text.Alignment;
            (grid.Children[1] as TextBlock).TextAlignment = text.Alignment;
        }

        /// <summary>
        /// The active text is set before reading TextForeground, so callback 4 carries this text's
        /// values, and it is raised before callback 1.
        /// </summary>
        private void OnTextFocused(TextMarkPart text, Grid grid)
        {
            activeText = text;
            activeTextGrid = grid;
            ChangeClothes(true);
            ModelMarkUserControlHandler?.Invoke(this, new ModelMarkUserControlCallBack(4, new object[] { TextForeground, text.Alignment, text.FontName }));
            ModelMarkUserControlHandler?.Invoke(this, new ModelMarkUserControlCallBack(1));
        }

        /// <summary>
        /// A root at (-1, -1) is centred in its canvas once it has one.
        /// </summary>
        private void PlaceInParent()
        {
            if (modelMark == null)
            {
                return;
            }
            // (-1, -1) marks a root that has not been placed yet. Example: a canvas of 800x600 and
            // a mark of 200x100 give (300, 250). Max(0, …) pins a mark larger than the canvas at
            // 0. Writing the position back to the model means this centring happens only once.
            if (modelMark.Position == new Point(-1, -1))
            {
                if (!(Parent is Canvas canvas))
                {
                    // Not in a canvas yet: nothing is placed, and the attach handler calls again
                    // later.
                    return;
                }
                modelMark.Position = new Point(Math.Max(0, (canvas.Bounds.Width - modelMark.Size.Width) / 2), Math.Max(0, (canvas.Bounds.Height - modelMark.Size.Height) / 2));
            }
            Canvas.SetLeft(this, modelMark.Position.X);
            Canvas.SetTop(this, modelMark.Position.Y);
        }

        /// <summary>
        /// Places every part from the marks; a child's position is inside its parent.
        /// </summary>
        private void ApplyLayout()
        {
            // The control takes the root mark's size; the root's own Position places the control
            // in its parent instead.
            Width = modelMark.Size.Width;
            Height = modelMark.Size.Height;
            ApplyLayout(modelMark, new Point(0, 0));
        }

        /// <summary>
        /// origin is the mark's offset inside the control; for example a child at (10, 20) under a
        /// child at (5, 5) of the root lands at (15, 25). Each mark scans the whole parts list, and
        /// texts are restyled because scaling may have changed their font size.
        /// </summary>
        private void ApplyLayout(ModelMark mark, Point origin)
        {
            foreach (var part in parts)
            {
                if (part.Item1 == mark)
                {
                    Canvas.SetLeft(part.Item2, origin.X);
                    Canvas.SetTop(part.Item2, origin.Y);
                    part.Item2.Width = mark.Size.Width;
                    part.Item2.Height = mark.Size.Height;
                    if (mark.Part is TextMarkPart text)
                    {
                        ApplyTextStyle(text, part.Item2 as Grid);
                    }
                }
            }
            foreach (var child in mark.Children)
            {
                ApplyLayout(child, origin + child.Position);
            }
        }

        /// <summary>
        /// Scales a mark and its children; a text's font size follows the height.
        /// </summary>
        private static void ScaleMark(ModelMark mark, double scaleX, double scaleY)
        {
            // The mark's own Position is not scaled, only its children's, so scaling keeps the
            // root's top-left corner fixed.
            mark.Size = new Size(mark.Size.Width * scaleX, mark.Size.Height * scaleY);
            if (mark.Part is TextMarkPart text)
            {
                text.FontSize *= scaleY;
            }
            foreach (var child in mark.Children)
            {
                child.Position = new Point(child.Position.X * scaleX, child.Position.Y * scaleY);
                ScaleMark(child, scaleX, scaleY);
            }
        }

        private void OnMovePressed(object sender, PointerPressedEventArgs e)
        {
            StartDrag(1, e);
        }

        private void OnResizePressed(object sender, PointerPressedEventArgs e)
        {
            StartDrag(2, e);
            // Handled, so the press does not reach further handlers of the same event.
            e.Handled = true;
        }

        private void StartDrag(int state, PointerPressedEventArgs e)
        {
            dragState = state;
            // Measured against the parent, because the control itself moves during the drag.
            dragPoint = e.GetPosition(Parent as Visual);
            // Captured so moves and the release still arrive after the pointer leaves the control.
            e.Pointer.Capture(this.Get<Grid>("RootGrid"));
            ChangeClothes(true);
            // Raised once per press, before any change is made.
            ModelMarkUserControlHandler?.Invoke(this, new ModelMarkUserControlCallBack(2));
        }

        private void OnDragMoved(object sender, PointerEventArgs e)
        {
            if (dragState == 0)
            {
                return;
            }
            var point = e.GetPosition(Parent as Visual);
            var offset = point - dragPoint;
            dragPoint = point;
            if (dragState == 1)
            {
                // The model and the canvas position are updated together, so the model always
                // holds where the control is.
                modelMark.Position += offset;
                Canvas.SetLeft(this, modelMark.Position.X);
                Canvas.SetTop(this, modelMark.Position.Y);
                return;
            }
            // The grip keeps the template's shape; it never gets narrower than 20.
            var scale = Math.Max(20, modelMark.Size.Width + offset.X) / modelMark.Size.Width;
            // Uniform scale: for example a width of 200 dragged by +50 gives 1.25, and the height
            // and fonts grow by 1.25 as well.
            ScaleMark(modelMark, scale, scale);
            ApplyLayout();
        }

        private void OnDragReleased(object sender, PointerReleasedEventArgs e)
        {
            // Clearing the state makes later moves return early.
            dragState = 0;
            e.Pointer.Capture(null);
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            // The control does not remove itself; the handler does that.
            ModelMarkUserControlHandler?.Invoke(this, new ModelMarkUserControlCallBack(0));
        }
    }
}
