using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AvaloniaGif;
using pelneza;
using pelneza.Models;
using pelneza.UserController;
using pelneza.Views;
using RemoveMark;
using Xunit;
using Color = System.Drawing.Color;
using Path = System.IO.Path;

namespace Tests
{
    /// <summary>
    /// The HomeView inside the program's main window, driven with the pointer as a
    /// user drives it, against the stand-in server.
    /// </summary>
    public class HomeViewTests
    {
        [AvaloniaFact]
        public async Task GuidesPlayOnHoverAndPicturesLoadFromTheDialogsOrByDrop()
        {
            var (home, vm) = await Open("");
            // Hovering a guide pane plays its GIF; moving on pauses it.
            GifImage gif = null;
            foreach (Panel pane in home.Get<Grid>("EmptyArea").GetVisualDescendants().OfType<WrapPanel>().Single().Children)
            {
                Move(pane, 50, 50);
                Assert.Equal(BgWorkerCommand.Pause, gif?.BgWorkerState ?? BgWorkerCommand.Pause);
                gif = Assert.Single(pane.Children.OfType<GifImage>());
                Assert.Equal(BgWorkerCommand.Play, gif.BgWorkerState);
                Assert.True(gif.DesiredSize.Width > 0);
            }
            Move(home.Get<Button>("UpLoadBT"), 5, 5);
            Assert.Equal(BgWorkerCommand.Pause, gif.BgWorkerState);

            // A click on the empty area asks for a picture, and so does the upload button.
            Picker.Answer = Picture("first", 640, 480, Color.SteelBlue);
            Click(home.Get<Grid>("EmptyArea"));
            await Wait.Until(() => vm.DisplayImage?.PixelSize.Width == 640);
            Click(home.Get<CheckBox>("#009126"));
            Drag(home.Get<Canvas>("#009330"), 50, 50, 150, 120);
            Assert.Single(vm.RecMarkCollection);
            var second = Picker.Answer = Picture("second", 500, 400, Color.Olive);
            Click(home.Get<Button>("UpLoadBT"));
            await Wait.Until(() => vm.DisplayImage?.PixelSize.Width == 500);
            Assert.Empty(vm.RecMarkCollection);
            Assert.Empty(home.Get<Canvas>("#009330").Children);
            Assert.False(home.Get<Button>("#009048").IsEnabled);

            // A dropped picture loads; a file of another type is refused.
            var text = Path.ChangeExtension(second, ".txt");
            File.WriteAllText(text, "not a picture");
            Drop(home, text);
            Assert.Equal(second, vm.OrgImagePath);
            Drop(home, Picture("third", 300, 200, Color.Maroon));
            Assert.Equal(300, vm.DisplayImage.PixelSize.Width);
        }

        [AvaloniaFact]
        public async Task RectanglesAndStrokesAreDrawnEditedAndUndoneStepByStep()
        {
            var (home, vm) = await Open(Picture("marks", 800, 600, Color.Gray));
            var undo = home.Get<Button>("#009048");
            var rects = home.Get<Canvas>("#009330");
            Rect Mark() { var m = Assert.Single(vm.RecMarkCollection); return new Rect(m.LeftTop, m.Size); }

            // A rectangle is drawn (5 or less is a stray click), moved, resized by its right edge, deleted.
            Click(home.Get<CheckBox>("#009126"));
            Drag(rects, 10, 10, 14, 14);
            Assert.Empty(vm.RecMarkCollection);
            Assert.False(undo.IsEnabled);
            Drag(rects, 100, 100, 200, 180);
            Assert.Equal(new Rect(100, 100, 100, 80), Mark());
            var rect = Assert.Single(rects.Children.OfType<MaskRecangleControl>());
            Drag(rects, 150, 140, 170, 150);
            Assert.Equal(new Rect(120, 110, 100, 80), Mark());
            Drag(rects, 218, 150, 248, 150);
            Assert.Equal(new Rect(120, 110, 130, 80), Mark());
            Assert.Equal(130, rect.Bounds.Width);
            Click(rect.Get<Button>("DeleteButton"));
            Assert.Empty(vm.RecMarkCollection);
            Assert.Empty(rects.Children);

            // A stroke of the slider's brush size (8 a step) is drawn and recorded.
            Click(home.Get<CheckBox>("#009106"));
            home.Get<Slider>("templateSizeBar").Value = 5;
            var strokes = home.Get<Canvas>("#009354");
            Drag(strokes, 300, 300, 400, 320);
            var stroke = Assert.Single(vm.PathMarkCollection);
            Assert.Equal(40, Assert.Single(strokes.Children.OfType<PathMarkControl>()).Get<Avalonia.Controls.Shapes.Path>("pathView").StrokeThickness);
            Assert.Equal(40 * 800 / home.Get<Image>("#009224").Bounds.Width, stroke.StrokeWidth, 6);
            Assert.Equal(new Rect(300, 300, 100, 20), Geometry.Parse(stroke.Data).Bounds);

            // Each step is undone in turn; then there is nothing left to undo.
            Click(undo);
            Assert.Empty(vm.PathMarkCollection);
            Assert.Empty(strokes.Children);
            Click(undo);
            Assert.Same(rect, Assert.Single(rects.Children));
            Assert.Equal(new Rect(120, 110, 130, 80), Mark());
            Click(undo);
            Assert.Equal(new Rect(120, 110, 100, 80), Mark());
            Click(undo);
            Assert.Equal(new Rect(100, 100, 100, 80), Mark());
            Assert.True(undo.IsEnabled);
            Click(undo);
            Assert.Empty(vm.RecMarkCollection);
            Assert.Empty(rects.Children);
            Assert.False(undo.IsEnabled);
        }

        [AvaloniaFact]
        public async Task RemovalShowsTheServersResultWithProgressOrItsFailure()
        {
            var picture = Picture("remove", 400, 300, Color.Green, new System.Drawing.Rectangle(50, 50, 60, 40), new System.Drawing.Rectangle(250, 207, 30, 6));
            var (home, vm) = await Open(picture);
            var scale = home.Get<Image>("#009224").Bounds.Width / 400;
            Click(home.Get<CheckBox>("#009126"));
            Drag(home.Get<Canvas>("#009330"), 40 * scale, 40 * scale, 120 * scale, 100 * scale);
            Click(home.Get<CheckBox>("#009106"));
            home.Get<Slider>("templateSizeBar").Value = 3;
            Drag(home.Get<Canvas>("#009354"), 255 * scale, 210 * scale, 275 * scale, 210 * scale);
            var progress = new List<double>();
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(vm.ProgressValue)) progress.Add(vm.ProgressValue); };

            // The rectangle goes to the server as a mark, the stroke as the rendered mask.
            Click(home.Get<Button>("StartRemoveBT"));
            await Wait.Until(() => vm.ResultImage != null, 30000);
            Assert.Contains(progress, p => p > 0 && p < 100);
            Assert.Equal(100, progress.Last());
            Assert.Same(vm.ResultImage, vm.DisplayImage);
            Assert.Empty(home.Get<Canvas>("#009330").Children);
            vm.ResultImage.Save(Path.ChangeExtension(picture, ".result.png"));
            using (var result = new System.Drawing.Bitmap(Path.ChangeExtension(picture, ".result.png")))
            {
                Assert.Equal(Color.Green.ToArgb(), result.GetPixel(200, 150).ToArgb());
                Assert.True(IsGreen(result.GetPixel(80, 70)) && IsGreen(result.GetPixel(265, 210)));
            }

            // Pressing the picture shows the original, releasing it the result.
            var point = At(home.Get<Image>("#009224"), 400, 300);
            Win.MouseDown(point, MouseButton.Left);
            Pump();
            Assert.Same(vm.OrgImage, vm.DisplayImage);
            Win.MouseUp(point, MouseButton.Left);
            Pump();
            Assert.Same(vm.ResultImage, vm.DisplayImage);

            // Recognition after a removal works on the result, through its order number.
            Assert.Equal(2, (await vm.GetSmartMarkResInfosAsync())?.Count);

            // Undoing the removal brings the marks and the original back.
            Click(home.Get<Button>("#009048"));
            Assert.Null(vm.ResultImage);
            Assert.Single(vm.RecMarkCollection);
            Assert.Single(home.Get<Canvas>("#009354").Children);

            // A picture that can't be uploaded ends as a failed result, which a click puts away.
            var broken = Picture("broken", 300, 200, Color.Navy);
            (home, vm) = await Open(broken);
            Click(home.Get<CheckBox>("#009126"));
            Drag(home.Get<Canvas>("#009330"), 20, 20, 80, 80);
            File.Delete(broken);
            Click(home.Get<Button>("StartRemoveBT"));
            await Wait.Until(() => vm.CreatImgEnd && !App.mainWindow.AppLoadingWinIsVisiable, 30000);
            Assert.Same(PermanentData.Creatfailed, vm.CurrentCreatResult);
            Assert.Null(vm.ResultImage);
            var panel = (Control)home.Get<Image>("#011064").Parent.Parent;
            Assert.True(panel.IsEffectivelyVisible);
            Click(panel);
            Assert.False(panel.IsVisible);

            // A result that can't be downloaded (the server went away once it had answered) ends
            // as a failed result.
            System.ComponentModel.PropertyChangedEventHandler stop = (s, e) =>
            {
                if (e.PropertyName == nameof(vm.ProgressValue) && vm.ProgressValue == 95)
                    Task.Run(Server.StopAsync).Wait();
            };
            (home, vm) = await Open(picture);
            Click(home.Get<CheckBox>("#009126"));
            Drag(home.Get<Canvas>("#009330"), 20, 20, 80, 80);
            vm.PropertyChanged += stop;
            try
            {
                Click(home.Get<Button>("StartRemoveBT"));
                await Wait.Until(() => vm.CreatImgEnd && !App.mainWindow.AppLoadingWinIsVisiable, 30000);
                Assert.Same(PermanentData.Creatfailed, vm.CurrentCreatResult);
                Assert.Null(vm.ResultImage);
            }
            finally
            {
                vm.PropertyChanged -= stop;
                Server.Start();
            }
        }

        [AvaloniaFact]
        public async Task TemplatesArePlacedEditedDeletedAndSavedThroughTheUploadTask()
        {
            var (home, vm) = await Open(Picture("template", 600, 450, Color.Black));
            await Wait.Until(() => vm.ModelMarks?.Count > 2);
            var undo = home.Get<Button>("#009048");
            var canvas = home.Get<Canvas>("#009076");
            var list = home.Get<ListBox>("templateListBox");
            ModelMarkControl Template() => canvas.Children.OfType<ModelMarkControl>().SingleOrDefault();

            // The default template asks for a picture of one's own; a server template
            // replaces it, and "next" moves on to the template after it.
            Click(home.Get<RadioButton>("#009400"));
            Assert.Equal(Position.Face, vm.EditType);
            Picker.Answer = Picture("own", 60, 60, Color.Red);
            Click(list.ContainerFromIndex(0));
            await Wait.Until(() => Template()?.ModelMarK.MarkType == MarkType.selfimage);
            Assert.Null(Picker.Answer);
            Click(list.ContainerFromIndex(1));
            await Wait.Until(() => Template()?.ModelMarK.ID == vm.ModelMarks[1].ID);
            var frame = Template();
            Click(home.Get<Grid>("EditModelGrid").Children[0]);
            await Wait.Until(() => Template()?.ModelMarK.ID == vm.ModelMarks[2].ID);
            Click(undo);
            Assert.Same(frame, Template());

            // Its text's colour, alignment, opacity and font are edited from the panel.
            var box = frame.GetVisualDescendants().OfType<TextBox>().First(b => b.IsVisible);
            Click(box);
            var colour = ((ISolidColorBrush)box.Foreground).Color;
            var colours = home.Get<ListBox>("textcolorselect");
            Click(colours.ContainerFromIndex(5));
            Assert.Equal(((ISolidColorBrush)colours.SelectedItem).Color, ((ISolidColorBrush)box.Foreground).Color);
            Assert.NotEqual(colour, ((ISolidColorBrush)box.Foreground).Color);
            Click(home.Get<RadioButton>("HomeTextAlignRight"));
            Assert.Equal(TextAlignment.Right, box.TextAlignment);
            home.Get<Slider>("text_opacityslider").Value = 40;
            Assert.Equal(0.4, frame.ContentOpacity, 3);
            var fonts = home.Get<FontComboBox>("font_box");
            fonts.SelectedIndex = 1;
            Assert.Equal(fonts.SelectedItem, frame.TextFontName);

            // It deletes; undo brings it back, then undoes the text's edits.
            Click(frame.Get<Button>("DeleteButton"));
            Assert.Empty(canvas.Children);
            Click(undo);
            Assert.Same(frame, Template());
            Click(undo);
            Assert.Equal(colour, ((ISolidColorBrush)frame.GetVisualDescendants().OfType<TextBox>().First().Foreground).Color);

            // The template is composed over the picture, processed by MarkUploadTask, and
            // the main window saves the finished picture through DownLoadWin.
            var saved = Path.Combine(Path.GetTempPath(), "homeview_saved.png");
            File.Delete(saved);
            // As on a fresh machine, the program's temp folder is not there yet.
            if (Directory.Exists(PermanentData.TempPath)) Directory.Delete(PermanentData.TempPath, true);
            var payload = await Finish(home, saved, () => File.Exists(saved) && new FileInfo(saved).Length > 0 && !Win.OwnedWindows.Any());
            Assert.Equal(vm.OrgImagePath, payload.Item1);
            Assert.Equal(vm.GetImageRemoveUrl(), payload.Item2);
            var finished = await new HttpClient().GetByteArrayAsync(payload.Item2);
            Assert.Equal(finished, File.ReadAllBytes(saved));
            using (var picture = new System.Drawing.Bitmap(new MemoryStream(finished)))
            {
                Assert.True(Brightness(picture.GetPixel(3, 3)) < 10 && Brightness(picture.GetPixel(300, 225)) > 20);
            }

            // Undo goes back through both picks to the mode the template mode was entered from.
            for (int i = 0; i < 5 && undo.IsEnabled; i++)
            {
                Click(undo);
            }
            Assert.False(undo.IsEnabled);
            Assert.Empty(canvas.Children);
            Assert.Equal(Position.None, vm.EditType);
            Assert.True(home.Get<RadioButton>("#009492").IsChecked);
        }

        [AvaloniaFact]
        public async Task SmartMarksAreRecognisedToggledPickedAndFinishedThroughRecognition()
        {
            var (home, vm) = await Open(Picture("smart", 600, 450, Color.Black));
            await Wait.Until(() => vm.SmartMarkCollection?.Count > 0);
            var canvas = home.Get<Canvas>("#009148");

            // One SmartModelControl on each region the server found, placed to scale.
            Click(home.Get<RadioButton>("pathMarkSec"));
            await Wait.Until(() => canvas.Children.Count > 1);
            var marks = canvas.Children.OfType<SmartModelControl>().ToList();
            Assert.Equal(2, marks.Count);
            var scale = home.Get<Image>("#009224").Bounds.Width / 600;
            foreach (var mark in marks)
            {
                Assert.Equal(new Point(mark.ResInfo.LeftPoint.X, mark.ResInfo.LeftPoint.Y) * scale, new Point(Canvas.GetLeft(mark), Canvas.GetTop(mark)));
            }

            // A click toggles a mark (and is undone), a double click makes one the active mark,
            // and the smart mark picked from the list goes to the active one.
            Pump();
            Click(marks[0]);
            await Wait.Until(() => !marks[0].ImageIsVisible);
            Click(home.Get<Button>("#009048"));
            Assert.True(marks[0].ImageIsVisible);
            Click(marks[1], 2);
            await Task.Delay(300);
            Pump();
            Assert.True(marks[1].EditBorderIsVisible && marks[1].ImageIsVisible);
            var list = home.GetVisualDescendants().OfType<ListBox>().Single(l => l.ItemsSource == vm.SmartMarkCollection);
            Click(list.ContainerFromIndex(0));
            await Wait.Until(() => marks[1].SmartMark != null);
            Assert.Same(vm.SmartMarkCollection[0], marks[1].SmartMark);
            Assert.Null(marks[0].SmartMark);

            // A pos3d mark is stretched from the cheeks to the chin, its foot point on the cheek centre.
            Click(marks[0], 2);
            await Task.Delay(300);
            var pos3d = vm.SmartMarkCollection.First(m => m.MarkType == "pos3d");
            Click(list.ContainerFromIndex(vm.SmartMarkCollection.IndexOf(pos3d)));
            await Wait.Until(() => marks[0].SmartMark == pos3d);
            var image = marks[0].Get<Image>("Image");
            var cheek = ((HeadSmartMarkResInfoData)marks[0].ResInfo.Data).CheekCenter;
            var foot = ((CheekMarkData)pos3d.Data).GetFootPoint();
            Assert.Equal((cheek.X - marks[0].ResInfo.LeftPoint.X) * scale, image.Margin.Left + foot.X * image.Width / pos3d.MarkSize.Width, 6);
            Assert.Equal((cheek.Y - marks[0].ResInfo.LeftPoint.Y) * scale, image.Margin.Top + foot.Y * image.Height / pos3d.MarkSize.Height, 6);

            // The same smart mark is picked again; with the server gone its picture can't be had,
            // and the mark shows none.
            await Server.StopAsync();
            try
            {
                Click(list.ContainerFromIndex(0));
                await Wait.Until(() => marks[0].SmartMark == vm.SmartMarkCollection[0]);
                await Task.Delay(500);
                Pump();
                Assert.Null(image.Source);
            }
            finally
            {
                Server.Start();
            }
            Click(list.ContainerFromIndex(0));
            await Wait.Until(() => image.Source != null);

            // With smart marks only, the finished picture comes through MarkRecognitionTask.
            var payload = await Finish(home, null, () => true);
            Assert.Equal(vm.GetModelRemoveUrl(), payload.Item2);
            using (var picture = new System.Drawing.Bitmap(new MemoryStream(await new HttpClient().GetByteArrayAsync(payload.Item2))))
            {
                var face = marks[0].ResInfo;
                Assert.True(Brightness(picture.GetPixel(3, 3)) < 10 && Brightness(picture.GetPixel(face.LeftPoint.X + face.MarkWidth / 2, face.LeftPoint.Y + face.MarkHeight / 2)) > 20);
            }

            // A recognition that finds nothing (the picture can't be uploaded) ends as a failed
            // result, with the loading window hidden.
            Click(home.Get<RadioButton>("#009492"));
            var unreadable = Picture("unreadable", 300, 200, Color.Black);
            (home, vm) = await Open(unreadable);
            File.Delete(unreadable);
            Click(home.Get<RadioButton>("pathMarkSec"));
            await Wait.Until(() => vm.CreatImgEnd && !App.mainWindow.AppLoadingWinIsVisiable);
            Assert.Same(PermanentData.Creatfailed, vm.CurrentCreatResult);
        }

        private static Window Win => App.mainWindow;

        /// <summary>
        /// The main window's HomeView (each test has its own app) with the picture loaded ("" for none).
        /// </summary>
        private static async Task<(HomeView, RemoveMarkViewModel)> Open(string picture)
        {
            Picker.Install();
            Win.Show();
            var home = Win.Get<HomeView>("HomeView");
            var vm = (RemoveMarkViewModel)home.DataContext;
            vm.OrgImagePath = picture;
            await Wait.Until(() => picture == "" || home.Get<Image>("#009224").Bounds.Width > 0);
            Pump();
            return (home, vm);
        }

        /// <summary>
        /// Clicks Finish and returns what HomeView hands to the main window, once done() holds.
        /// </summary>
        private static async Task<Tuple<string, string, string>> Finish(HomeView home, string saveTo, Func<bool> done)
        {
            Tuple<string, string, string> payload = null;
            EventHandler<HomeWinCallbackArgs> seen = (s, e) => payload = e.parmers as Tuple<string, string, string>;
            home.HomeWinCallbackHandler += seen;
            Picker.Answer = saveTo;
            Click(home.Get<Button>("FinishBT"));
            await Wait.Until(() => payload != null && done(), 30000);
            home.HomeWinCallbackHandler -= seen;
            Assert.StartsWith(Server.Address.ToString(), payload.Item2);
            return payload;
        }

        private static string Picture(string name, int width, int height, Color ground, params System.Drawing.Rectangle[] white)
        {
            var path = Path.Combine(Path.GetTempPath(), "homeview_" + name + ".png");
            using var bitmap = new System.Drawing.Bitmap(width, height);
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.Clear(ground);
                foreach (var r in white)
                    g.FillRectangle(System.Drawing.Brushes.White, r);
            }
            bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            return path;
        }

        private static bool IsGreen(Color c) => c.G > 90 && c.R < 40 && c.B < 40;

        private static int Brightness(Color c) => (c.R + c.G + c.B) / 3;

        private static void Pump()
        {
            Dispatcher.UIThread.RunJobs();
            Win.UpdateLayout();
            Dispatcher.UIThread.RunJobs();
        }

        private static Point At(Visual v, double x, double y) => v.TranslatePoint(new Point(x, y), Win).Value;

        private static void Move(Visual v, double x, double y)
        {
            Win.MouseMove(At(v, x, y));
            Pump();
        }

        private static void Drag(Visual v, double x0, double y0, double x1, double y1)
        {
            Move(v, x0, y0);
            Win.MouseDown(At(v, x0, y0), MouseButton.Left);
            Pump();
            Move(v, (x0 + x1) / 2, (y0 + y1) / 2);
            Move(v, x1, y1);
            Win.MouseUp(At(v, x1, y1), MouseButton.Left);
            Pump();
        }

        private static void Click(Control c, int times = 1)
        {
            var p = At(c, c.Bounds.Width / 2, c.Bounds.Height / 2);
            Win.MouseMove(p);
            for (int i = 0; i < times; i++)
            {
                Win.MouseDown(p, MouseButton.Left);
                Win.MouseUp(p, MouseButton.Left);
            }
            Pump();
        }

        private static void Drop(Visual target, string path)
        {
            var data = new DataObject();
            data.Set(DataFormats.Files, new[] { Picker.File(path) });
            var p = At(target, 20, 20);
            Win.DragDrop(p, RawDragEventType.DragEnter, data, DragDropEffects.Copy);
            Win.DragDrop(p, RawDragEventType.Drop, data, DragDropEffects.Copy);
            Pump();
        }
    }

    /// <summary>
    /// Answers the program's file dialogs as the user would: an open dialog picks Answer (once), a
    /// save dialog saves to Answer; null cancels. Avalonia lets no class implement IStorageProvider
    /// and offers no public way to give a window another one, so this proxy of it is put in the
    /// main window's provider field.
    /// </summary>
    public class Picker : DispatchProxy
    {
        public static string Answer;
        // The headless provider, which finds files by their paths.
        private static IStorageProvider files;

        /// <summary>
        /// Avalonia registers the dialogs' service in a static constructor, so only for the first
        /// test that opens a dialog (each test has its own services); run at load, it is there for all.
        /// </summary>
        [ModuleInitializer]
        internal static void RegisterDialogs() => RuntimeHelpers.RunClassConstructor(typeof(SystemDialog).TypeHandle);

        public static void Install()
        {
            files ??= App.mainWindow.StorageProvider;
            typeof(TopLevel).GetField("_storageProvider", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(App.mainWindow, Create<IStorageProvider, Picker>());
        }

        public static IStorageFile File(string path) => files.TryGetFileFromPathAsync(new Uri(path)).Result;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var answer = Answer;
            switch (method.Name)
            {
                case "get_CanOpen":
                case "get_CanSave":
                    return true;
                case nameof(IStorageProvider.OpenFilePickerAsync):
                    Answer = null;
                    return Task.FromResult<IReadOnlyList<IStorageFile>>(answer == null ? new IStorageFile[0] : new[] { File(answer) });
                case nameof(IStorageProvider.SaveFilePickerAsync):
                    if (answer != null)
                        System.IO.File.Create(answer).Dispose();
                    return Task.FromResult(answer == null ? null : File(answer));
            }
            return method.Invoke(files, args);
        }
    }
}
