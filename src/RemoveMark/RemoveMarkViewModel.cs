/*
 * Backs a watermark-removal screen: it holds the chosen image, the shown image, the mark lists and
 * the enabled and visible flags that the view binds to. Marks are fetched once when the object is
 * built, and picking a new image resets all per-image state. Removal, upload and recognition each
 * run as a task kept in currentTask, and all of them report through OnTaskProgress. That handler
 * moves to the UI thread, updates progress and state, and raises StatusChanged with a numeric
 * code. Once a removal has finished, OutTradeNo and ResultRemoveMarkUrl are set, and later upload
 * and recognition runs use that result image instead of the local file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using ReactiveUI;
using pelneza;
using pelneza.Models;
using pelneza.ViewModels;
using pelneza.Communication;
using Diary;
using MarkProgress;
using MarkRecognition;
using MarkUpload;
using RemoveMarkBase;
using RemoveMarkWorkflows;

namespace RemoveMark
{
    /// <summary>
    /// Bindable state and commands for the mark-removal view; status codes are sent to listeners
    /// through the StatusChanged delegate field.
    /// </summary>
    internal class RemoveMarkViewModel : ViewModelBase
    {
        /// <summary>
        /// URL reported when a MarkUploadTask completes; cleared whenever a new image path is set.
        /// </summary>
        private string imageRemoveUrl;
        /// <summary>
        /// URL reported when a MarkRecognitionTask completes; cleared together with imageRemoveUrl.
        /// </summary>
        private string modelRemoveUrl;
        /// <summary>
        /// The task started most recently; OnTaskProgress picks its completion branch by this
        /// task's runtime type, so starting a new task changes how later reports are handled.
        /// </summary>
        private RemoveMarkTaskBase currentTask;
        /// <summary>
        /// Template marks keyed by group title, as returned by the server; TitleIndex ignores every
        /// change while this is null or empty.
        /// </summary>
        private Dictionary<string, List<ModelMark>> modelMarkGroups;
        /// <summary>
        /// Every smart mark from the server; SmartMarkTitleIndex filters this list into
        /// SmartMarkCollection and ignores changes while it is null or empty.
        /// </summary>
        private List<SmartMark> smartMarks;
        public EventHandler<StatusChangedEventArgs> StatusChanged;
        private string removeMarkTip;
        private string resultTip;
        private string smartMarkTip;
        private string orgImagePath;
        private Bitmap orgImage;
        private Bitmap resultImage;
        private Bitmap displayImage;
        private bool securityWatermarkIsVisiable;
        private bool drawToolVisiable;
        private bool contrastBTEnabled;
        private bool revocationBtEnabled;
        private bool removeMarkStartBTEnabled;
        private bool againMarkBtEnable;
        private bool removeMarkCheckBoxChecked;
        private int addModelMarkZIndex;
        private bool addMarkCheckBoxChecked;
        private int smartZIndex;
        private bool smartWaterMarkImageIsVisible;
        private bool smartMarkCheckBoxChecked;
        private AnimationChangePoint animationChange;
        private string rightTipText;
        private int modelMarksIndex;
        private ObservableCollection<ModelMark> modelMarks;
        private int titleIndex;
        private ObservableCollection<string> modelMarkTitle;
        private int smartMarkIndex;
        private ObservableCollection<SmartTitleInfo> smartMarkTitle;
        private int smartMarkTitleIndex;
        private ObservableCollection<SmartMark> smartMarkCollection;
        private List<SmartMarkResInfo> smartMarkResInfos;
        private ObservableCollection<RecMark> recMarkCollection;
        private ObservableCollection<PathMark> pathMarkCollection;
        private ObservableCollection<IBrush> colorSelectList;
        private double progressValue;
        private bool creatImgEnd;
        private CreatResult currentCreatResult;
        private string tipText;

        /// <summary>
        /// Set from the task URL when a removal completes; a non-empty value marks that a result
        /// exists, and later tasks then work on ResultRemoveMarkUrl and this key.
        /// </summary>
        public String OutTradeNo { get; set; }
        /// <summary>
        /// Address of the downloaded removal result; upload and recognition tasks use it as their
        /// source while OutTradeNo is non-empty.
        /// </summary>
        public String ResultRemoveMarkUrl { get; set; }

        public string GetImageRemoveUrl()
        {
            return imageRemoveUrl;
        }

        public void SetImageRemoveUrl(string value)
        {
            imageRemoveUrl = value;
        }

        public string GetModelRemoveUrl()
        {
            return modelRemoveUrl;
        }

        public void SetModelRemoveUrl(string value)
        {
            modelRemoveUrl = value;
        }

        public int EditType { get; set; }

        /// <summary>
        /// Starts with no image: the draw tool visible, the removal mode checked, and every list
        /// index at -1, meaning nothing is selected.
        /// </summary>
        public RemoveMarkViewModel()
        {
            removeMarkTip = "<免费模板_";
            resultTip = "<提取模板_";
            smartMarkTip = "<智能标记_";
            this.drawToolVisiable = true;
            this.removeMarkCheckBoxChecked = true;
            animationChange = new AnimationChangePoint();
            rightTipText = "";
            this.modelMarksIndex = -1;
            this.titleIndex = -1;
            this.smartMarkIndex = -1;
            this.smartMarkTitleIndex = -1;

            this.recMarkCollection = new ObservableCollection<RecMark>();
            this.pathMarkCollection = new ObservableCollection<PathMark>();
            // The first entry is an image brush and the rest are solid brushes parsed from hex
            // strings; the view offers them as mark colours.
            this.colorSelectList = new ObservableCollection<IBrush>
            {
                new ImageBrush(PermanentData.ColorCollection),
                SolidColorBrush.Parse("#99E53535"),
                SolidColorBrush.Parse("#99E5AE35"),
                SolidColorBrush.Parse("#9935D6E5"),
                SolidColorBrush.Parse("#992CE535"),
                SolidColorBrush.Parse("#9953B6FE"),
                SolidColorBrush.Parse("#994787EA"),
                SolidColorBrush.Parse("#99E57135"),
                SolidColorBrush.Parse("#9986E535"),
                SolidColorBrush.Parse("#99E53598"),
                SolidColorBrush.Parse("#99E53598"),
                SolidColorBrush.Parse("#99B825FC"),
                SolidColorBrush.Parse("#9987DABB"),
                SolidColorBrush.Parse("#99EB8BDA"),
                SolidColorBrush.Parse("#994AB090"),
                SolidColorBrush.Parse("#9915A378"),
                SolidColorBrush.Parse("#999DFF9D"),
                SolidColorBrush.Parse("#994A7C90"),
                SolidColorBrush.Parse("#99FE53B6"),
                SolidColorBrush.Parse("#9953FEB2"),
                SolidColorBrush.Parse("#99AB5612"),
                SolidColorBrush.Parse("#9990AB12"),
                SolidColorBrush.Parse("#99AB5616")
            };
            this.CurrentCreatResult = PermanentData.CreatSuccessed;
            // The returned task is not awaited, so the constructor returns before the template and
            // smart-mark lists are filled.
            StartLoadMarks();
        }
        private Task StartLoadMarks()
        {           
            // The load is not awaited by the constructor, and it resumes on the constructing (UI)
            // thread, where the lists it fills are bound. Its failures are logged inside
            // LoadMarksAsync, not thrown to the caller.
            return LoadMarksAsync();
        }

        #region 属性


        /// <summary>
        /// Setting a path resets every per-image value: the result, the trade key, both URLs, the
        /// current task, the mark collections and the recognition results.
        /// </summary>
        public string OrgImagePath
        {
            get => orgImagePath;
            set
            {
                this.RaiseAndSetIfChanged(ref orgImagePath, value);
                // Clearing the result first points DisplayImage back at the old OrgImage, and the
                // OrgImage assignment below then replaces it.
                ResultImage = null;
                OutTradeNo = "";
                ResultRemoveMarkUrl = "";
                SetImageRemoveUrl("");
                SetModelRemoveUrl("");
                currentTask = null;
                DrawToolVisiable = true;
                this.ContrastBTEnabled = false;
                this.RemoveMarkStartBTEnabled = false;
                this.SecurityWatermarkIsVisiable = false;
                // New empty collections are assigned, and their setters attach the change handlers
                // and recompute the start button and the security watermark; because
                // PathMarkCollection is assigned last, its setter leaves the final state with both
                // new collections empty.
                this.RecMarkCollection = new ObservableCollection<RecMark>();
                this.PathMarkCollection = new ObservableCollection<PathMark>();
                SetSmartMarkResInfos(null);

                // An empty path clears the image and returns before any status is raised.
                if (string.IsNullOrEmpty(orgImagePath))
                {
                    OrgImage = null;
                    return;
                }
                else
                {
                    OrgImage = new Bitmap(orgImagePath);
                }
                this.TipText = removeMarkTip;                
                // Code 0 is raised for each newly loaded image; when smart-mark mode is on, code 5
                // follows, and the smart tip replaces the removal tip.
                StatusChanged?.Invoke(this, new StatusChangedEventArgs(0, null, null));
                if(SmartMarkCheckBoxChecked)
                {
                    this.TipText = smartMarkTip;
                    StatusChanged?.Invoke(this, new StatusChangedEventArgs(5, null, null));
                }
            }
        }

        /// <summary>
        /// Raises no change notice of its own; the view sees the new image through DisplayImage,
        /// which this setter always overwrites.
        /// </summary>
        public Bitmap OrgImage
        {
            get => orgImage;
            set
            {
                orgImage = value;
                this.DisplayImage = orgImage;
            }
        }

        /// <summary>
        /// A non-null result enables the contrast button and is shown; null returns the display to
        /// the original image and restores the removal tip.
        /// </summary>
        public Bitmap ResultImage
        {
            get => resultImage;
            set
            {
                this.RaiseAndSetIfChanged(ref resultImage, value);
               
                if (resultImage != null)
                {
                    this.ContrastBTEnabled = true;
                    this.DisplayImage = resultImage;
                    this.TipText = resultTip;                    
                }
                else
                {
                    this.ContrastBTEnabled = false;
                    this.DisplayImage = OrgImage;
                    this.TipText = removeMarkTip;
                }
            }
        }
        
        public Bitmap DisplayImage
        {
            get => displayImage;
            set => this.RaiseAndSetIfChanged(ref displayImage, value);
        }

        public bool SecurityWatermarkIsVisiable
        {
            get => securityWatermarkIsVisiable;
            set => this.RaiseAndSetIfChanged(ref securityWatermarkIsVisiable, value);
        }

        public bool DrawToolVisiable
        {
            get => drawToolVisiable;
            set => this.RaiseAndSetIfChanged(ref drawToolVisiable, value);
        }

        public bool ContrastBTEnabled
        {
            get => contrastBTEnabled;
            set => this.RaiseAndSetIfChanged(ref contrastBTEnabled, value);
        }

        public bool RevocationBtEnabled
        {
            get => revocationBtEnabled;
            set => this.RaiseAndSetIfChanged(ref revocationBtEnabled, value);
        }

        public bool RemoveMarkStartBTEnabled
        {
            get => removeMarkStartBTEnabled;
            set => this.RaiseAndSetIfChanged(ref removeMarkStartBTEnabled, value);
        }

        public bool AgainMarkBtEnable
        {
            get => againMarkBtEnable;
            set => this.RaiseAndSetIfChanged(ref againMarkBtEnable, value);
        }

        /// <summary>
        /// Only checking the box does anything: it clears the right-hand tip, enables contrast only
        /// when a result image exists, and chooses the result tip once OutTradeNo has been set by a
        /// finished removal.
        /// </summary>
        public bool RemoveMarkCheckBoxChecked
        {
            get => removeMarkCheckBoxChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref removeMarkCheckBoxChecked, value);
                if (removeMarkCheckBoxChecked)
                {
                    this.RightTipText = "";
                    if (ResultImage == null)
                    {
                        this.ContrastBTEnabled = false;
                    }
                    else
                    {
                        this.ContrastBTEnabled = true;
                    }
                    this.TipText = string.IsNullOrEmpty(OutTradeNo) ? removeMarkTip : resultTip;
                }
            }
        }

        public int AddModelMarkZIndex
        {
            get => addModelMarkZIndex;
            set => this.RaiseAndSetIfChanged(ref addModelMarkZIndex, value);
        }

        /// <summary>
        /// Checking the box raises this layer to z-index 10 and selects title 0, which rebuilds
        /// ModelMarks as the full list; unchecking only lowers the layer to 0.
        /// </summary>
        public bool AddMarkCheckBoxChecked
        {
            get => addMarkCheckBoxChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref addMarkCheckBoxChecked, value);
                if (addMarkCheckBoxChecked)
                {
                    // Right-hand tip text comes from the string table by numeric id.
                    this.RightTipText = StringResources.StringTable.Lookup(5034);
                    this.AddModelMarkZIndex = 10;
                    this.TitleIndex = 0;
                }
                else
                {
                    this.AddModelMarkZIndex = 0;
                }
            }
        }

        public int SmartZIndex
        {
            get => smartZIndex;
            set => this.RaiseAndSetIfChanged(ref smartZIndex, value);
        }

        public bool SmartWaterMarkImageIsVisible
        {
            get => smartWaterMarkImageIsVisible;
            set => this.RaiseAndSetIfChanged(ref smartWaterMarkImageIsVisible, value);
        }
        /// <summary>
        /// Checking the box raises the smart layer to z-index 10 and shows the smart tip;
        /// unchecking only lowers the layer and leaves the tip as it was.
        /// </summary>
        public bool SmartMarkCheckBoxChecked
        {
            get => smartMarkCheckBoxChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref smartMarkCheckBoxChecked, value);
                if (smartMarkCheckBoxChecked)
                {
                    this.RightTipText = StringResources.StringTable.Lookup(5186);
                    this.SmartZIndex = 10;
                    this.TipText = smartMarkTip;                    
                }
                else
                {
                    this.SmartZIndex = 0;
                }
            }
        }
        public AnimationChangePoint AnimationChange
        {
            get => animationChange;
            set => this.RaiseAndSetIfChanged(ref animationChange, value);
        }
        public string RightTipText
        {
            get => rightTipText;
            set => this.RaiseAndSetIfChanged(ref rightTipText, value);
        }

        #region 自带模板tabbox
        /// <summary>
        /// A negative value only records that nothing is selected; a value of 0 or more raises
        /// status code 3 with the index as its payload.
        /// </summary>
        public int ModelMarksIndex
        {
            get => modelMarksIndex;
            set
            {
                this.RaiseAndSetIfChanged(ref modelMarksIndex, value);
                if (modelMarksIndex < 0)
                {
                    return;
                }
                StatusChanged?.Invoke(this, new StatusChangedEventArgs(3, modelMarksIndex, null));                
            }
        }

        public ObservableCollection<ModelMark> ModelMarks
        {
            get => modelMarks;
            set => this.RaiseAndSetIfChanged(ref modelMarks, value);
        }

        /// <summary>
        /// Index 0 shows every group's marks, and a higher index shows one group. ModelMarkTitle
        /// has "全部" inserted at position 0, so index i picks the group under key i-1 in Keys order:
        /// keys ["A","B"] give titles ["全部","A","B"], and index 2 shows group "B".
        /// </summary>
        public int TitleIndex
        {
            get => titleIndex;
            set
            {
                // The check comes before the assignment, so a value set before the groups have
                // loaded is dropped, not stored.
                if (modelMarkGroups == null || modelMarkGroups.Count <= 0)
                {
                    return;
                }
                this.RaiseAndSetIfChanged(ref titleIndex, value);
                if (titleIndex < 0)
                {
                    return;
                }
                if (titleIndex == 0)
                {
                    List<List<ModelMark>> groups = new List<List<ModelMark>>(modelMarkGroups.Values);
                    List<ModelMark> allMarks = new List<ModelMark>();
                    foreach (var item in groups)
                    {
                        allMarks.AddRange(item);
                    }
                    ModelMarks = new ObservableCollection<ModelMark>(allMarks);
                    // A built-in "默认" parent mark with one self-image child is put at the top of
                    // the combined list only; single-group views don't include it.
                    ModelMarks.Insert(0, new ModelMark("默认", "默认", MarkType.selfimage, new Size(180, 170), new Point(-1, -1), false, new ParentMarkPart(PermanentData.selfModelUrl, "default"), new List<ModelMark> {
                        new ModelMark("默认","默认",MarkType.selfimage,new Size(92,92),new Point(46, 59), true, new SelfImageMarkPart(PermanentData.selfModelUrl,1, 1),new List<ModelMark>())}));
                }
                else
                {
                    ModelMarks = new ObservableCollection<ModelMark>(modelMarkGroups[ModelMarkTitle[titleIndex]]);
                }
                // After a rebuild the selection is cleared to -1, which raises no status, because
                // the old index no longer matches the new list.
                this.ModelMarksIndex = -1;
            }
        }
        public ObservableCollection<string> ModelMarkTitle
        {
            get => modelMarkTitle;
            set => this.RaiseAndSetIfChanged(ref modelMarkTitle, value);
        }
        #endregion
        #region 智能标记tabbox
        /// <summary>
        /// Works like ModelMarksIndex, but a non-negative value raises status code 4.
        /// </summary>
        public int SmartMarkIndex
        {
            get => smartMarkIndex;
            set
            {
                this.RaiseAndSetIfChanged(ref smartMarkIndex, value);
                if (smartMarkIndex < 0)
                {
                    return;
                }
                StatusChanged?.Invoke(this, new StatusChangedEventArgs(4, smartMarkIndex, null));                
            }
        }
        public ObservableCollection<SmartTitleInfo> SmartMarkTitle
        {
            get => smartMarkTitle;
            set => this.RaiseAndSetIfChanged(ref smartMarkTitle, value);
        }
        /// <summary>
        /// Index 0 shows every smart mark ordered by MarkIndex; any other value shows the marks
        /// whose GroupID equals the index, so index 2 shows the GroupID 2 marks in MarkIndex order.
        /// </summary>
        public int SmartMarkTitleIndex
        {
            get => smartMarkTitleIndex;
            set
            {
                if (smartMarks == null || smartMarks.Count <= 0)
                {
                    return;
                }
                this.RaiseAndSetIfChanged(ref smartMarkTitleIndex, value);
                if (smartMarkTitleIndex == 0)
                {
                    SmartMarkCollection = new ObservableCollection<SmartMark>(smartMarks.OrderBy(m => m.MarkIndex));
                }
                else
                {
                    SmartMarkCollection = new ObservableCollection<SmartMark>(smartMarks.Where(res => res.GroupID == smartMarkTitleIndex).ToList().OrderBy(res => res.MarkIndex));
                }
                // Clearing the selection stops an old index from pointing into the new filtered
                // list.
                SmartMarkIndex = -1;
            }
        }
        public ObservableCollection<SmartMark> SmartMarkCollection { get => smartMarkCollection; set => this.RaiseAndSetIfChanged(ref smartMarkCollection, value); }

        /// <summary>
        /// Holds recognition results for the current image; a new image path resets it to null.
        /// </summary>
        public List<SmartMarkResInfo> GetSmartMarkResInfos()
        {
            return smartMarkResInfos;
        }

        public void SetSmartMarkResInfos(List<SmartMarkResInfo> value)
        {
            smartMarkResInfos = value;
        }

        /// <summary>
        /// Each assignment attaches OnRecMarksChanged to the new collection, so edits made later
        /// keep the start button and the security watermark up to date.
        /// </summary>
        public ObservableCollection<RecMark> RecMarkCollection
        {
            get => recMarkCollection;
            set
            {
                recMarkCollection = value;
                recMarkCollection.CollectionChanged += OnRecMarksChanged;
                // Removal can start only when at least one rectangle or path mark exists; while
                // both are empty the start button is disabled and the security watermark is shown.
                if (this.PathMarkCollection.Count<=0&&recMarkCollection.Count<=0)
                {
                    this.RemoveMarkStartBTEnabled = false;
                    this.SecurityWatermarkIsVisiable = true;
                }
                else
                {
                    this.RemoveMarkStartBTEnabled = true;
                    this.SecurityWatermarkIsVisiable = false;
                }
            }
        }
        /// <summary>
        /// Recomputes the same state as the setters after any add, remove or reset on the rectangle
        /// marks.
        /// </summary>
        private void OnRecMarksChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.PathMarkCollection.Count <= 0 && this.RecMarkCollection.Count <= 0)
            {
                this.RemoveMarkStartBTEnabled = false;
                this.SecurityWatermarkIsVisiable = true;
            }
            else
            {
                this.RemoveMarkStartBTEnabled = true;
                this.SecurityWatermarkIsVisiable = false;
            }
        }
        /// <summary>
        /// Mirrors RecMarkCollection for path marks, with the same rule for enabling the start
        /// button.
        /// </summary>
        public ObservableCollection<PathMark> PathMarkCollection
        {
            get => pathMarkCollection;
            set
            {
                pathMarkCollection = value;
                pathMarkCollection.CollectionChanged += OnPathMarksChanged;
                if (this.RecMarkCollection.Count <= 0 && this.pathMarkCollection.Count <= 0)
                {
                    this.RemoveMarkStartBTEnabled = false;
                    this.SecurityWatermarkIsVisiable = true;
                }
                else
                {
                    this.RemoveMarkStartBTEnabled = true;
                    this.SecurityWatermarkIsVisiable = false;
                }
            }
        }
        public ObservableCollection<IBrush> ColorSelectList
        {
            get => colorSelectList;
            set => this.RaiseAndSetIfChanged(ref colorSelectList, value);
        }

        /// <summary>
        /// Same check as OnRecMarksChanged, triggered by changes to the path marks.
        /// </summary>
        public void OnPathMarksChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.PathMarkCollection.Count <= 0 && this.RecMarkCollection.Count <= 0)
            {
                this.RemoveMarkStartBTEnabled = false;
                this.SecurityWatermarkIsVisiable = true;
            }
            else
            {
                this.RemoveMarkStartBTEnabled = true;
                this.SecurityWatermarkIsVisiable = false;
            }
        }
        #endregion

        public double ProgressValue
        {
            get => progressValue;
            set => this.RaiseAndSetIfChanged(ref progressValue, value);
        }
        #endregion

        #region 开始去水印
        /// <summary>
        /// 开始去水印
        /// </summary>
        public async Task SmearMarkAsync(string pathMarkPath, List<RecMark> recs)
        {
            // The removal always starts from the local original file plus the mark image and
            // rectangles; when an earlier removal exists, its trade key is passed as the source.
            currentTask = new RemoveMarkTask(OrgImagePath, pathMarkPath,recs);
            if(!string.IsNullOrEmpty(OutTradeNo))
            {
                ((RemoveMarkTask)currentTask).SetSourceUrl(OutTradeNo);
            }
            // The result does not come back through RunAsync; OnTaskProgress receives it, stores
            // OutTradeNo and downloads ResultRemoveMarkUrl.
            currentTask.ProgressChanged += OnTaskProgress;
            await currentTask.RunAsync();    
        }
        #endregion

        #region 交互主流程
        public async Task ProcessSmartMarkAsync(string path, params ParmaInfos[] parmas)
        {
            // Recognition runs on the last removal result when one exists and on the local file
            // otherwise; the trade key is attached only in the first case.
            currentTask = new MarkRecognitionTask(string.IsNullOrEmpty(OutTradeNo) ? OrgImagePath : ResultRemoveMarkUrl, path);
            if (!string.IsNullOrEmpty(OutTradeNo))
            {
                ((MarkRecognitionTask)currentTask).SetImageKey(OutTradeNo);
            }
            ((MarkRecognitionTask)currentTask).SetParameters(new List<ParmaInfos>(parmas));
            // On completion OnTaskProgress stores the reported URL by calling SetModelRemoveUrl,
            // because currentTask is a MarkRecognitionTask.
            currentTask.ProgressChanged += OnTaskProgress;
            await currentTask.RunAsync();
        }
        #endregion



        #region 智能标记
        /// <summary>
        /// 智能标记
        /// </summary>
        public async Task<List<SmartMarkResInfo>> GetSmartMarkResInfosAsync()
        {
            // Unlike ProcessSmartMarkAsync, this always passes the local original path, with an
            // empty mark path, and returns the recognised marks directly from RecognizeAsync.
            currentTask = new MarkRecognitionTask(OrgImagePath, "");
            if (!string.IsNullOrEmpty(OutTradeNo))
            {
                ((MarkRecognitionTask)currentTask).SetImageKey(OutTradeNo);
            }
            currentTask.ProgressChanged += OnTaskProgress;
            return await ((MarkRecognitionTask)currentTask).RecognizeAsync();
        }
        #endregion

        public bool CreatImgEnd
        {
            get => creatImgEnd;
            set => this.RaiseAndSetIfChanged(ref creatImgEnd, value);
        }

        public CreatResult CurrentCreatResult { get => currentCreatResult; set => this.RaiseAndSetIfChanged(ref currentCreatResult, value); }

        #region 反馈
        /// <summary>
        /// 反馈
        /// </summary>
        public string TipText { get => tipText; set => this.RaiseAndSetIfChanged(ref tipText, value); }
        #endregion

        #region 添加模板

        /// <summary>
        /// Opens the picker only while no image is loaded, so it cannot replace an image already
        /// chosen; UpLoadImg has no such check.
        /// </summary>
        public async void PickImageAsync()
        {
            if (!string.IsNullOrEmpty(OrgImagePath))
            {
                return;
            }
            var dr = new OpenFileDialog { AllowMultiple = false };
            dr.Filters = new List<FileDialogFilter>
                {
                    new FileDialogFilter()
                    {
                        Name = "支持的文件(*.jpg,*.png;*.bmp)",
                        Extensions=PermanentData.SupportedFileExtensions
                    }
                };
            // A null result or an empty first entry leaves every value unchanged; otherwise
            // OrgImagePath runs its full reset and load.
            var result = await dr.ShowAsync(pelneza.App.mainWindow);
            if (result != null)
            {
                if (result.Length == 0)
                {
                    return;
                }
                else
                {
                    if (string.IsNullOrEmpty(result[0]))
                    {
                        return;
                    }
                    OrgImagePath = result[0];
                    // CreatImgEnd is cleared after the path is set, so a finished state from a
                    // previous image does not carry over.
                    CreatImgEnd = false;
                }
            }
        }
        public async Task ProcessRemoveMarkAsync(string modelMarkPath, params ParmaInfos[] parmas)
        {
            // Upload uses the removal result as its source when OutTradeNo is set and the local
            // file otherwise; OnTaskProgress stores the URL it reports by calling
            // SetImageRemoveUrl.
            currentTask = new MarkUploadTask(string.IsNullOrEmpty(OutTradeNo) ? OrgImagePath : ResultRemoveMarkUrl, modelMarkPath);
            ((MarkUploadTask)currentTask).SetParameters(new List<ParmaInfos>(parmas));
            currentTask.ProgressChanged += OnTaskProgress;
            await currentTask.RunAsync();
        }


        private async void OnTaskProgress(object o, ProgressEventArgs arges)
        {
            // Tasks report from the thread pool; the bound properties are set on the UI thread,
            // and the task waits for that, so its caller reads the URLs once it has finished.
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Invoke(() => OnTaskProgress(o, arges));
                return;
            }
            // Any attached error ends the job whatever Kind says: progress is set to 100, the
            // failure result is shown, the draw tool comes back, the message is logged and status
            // code 1 is raised.
            if (arges.Error != null)
            {
                CreatImgEnd = true;
                CurrentCreatResult = PermanentData.Creatfailed;
                CurrentCreatResult.ErrorMsg = "服务器异常";
                this.ProgressValue = 100;
                DrawToolVisiable = true;   
                DiaryLog.WriteRecord(arges.Error.Message, RecordType.Error);
                StatusChanged?.Invoke(this, new StatusChangedEventArgs(1, null, null));
                return; 
            }
            switch (arges.Kind)
            {
                // Kind 0 ends the job as a failure in the same way as an error, but writes nothing
                // to the log.
                case 0:
                    CreatImgEnd = true;
                    CurrentCreatResult = PermanentData.Creatfailed;
                    CurrentCreatResult.ErrorMsg = "服务器异常";
                    this.ProgressValue = 100;
                    DrawToolVisiable = true;
                    StatusChanged?.Invoke(this, new StatusChangedEventArgs(1, null, null));
                    break;
                // Kind 2 is a progress step: it updates the percentage and keeps the job marked as
                // not finished.
                case 2:
                    CreatImgEnd = false;
                    this.ProgressValue = arges.Percent;
                    break;
                // Kind 3 is completion, handled by currentTask's type: a removal downloads and
                // shows its result, while an upload or a recognition only stores the reported URL.
                case 3:
                    this.ProgressValue = arges.Percent;
                    DrawToolVisiable = true;
                    if (currentTask is RemoveMarkTask)
                    {                        
                        // The trade key is stored before the result address is checked, so it is
                        // set even when the result turns out to be missing.
                        OutTradeNo = arges.Url;
                        // An empty Message means no result address was returned; this is treated
                        // as a failure and logged, and the image is not downloaded.
                        if(string.IsNullOrEmpty(arges.Message))
                        {
                            CreatImgEnd = true;
                            CurrentCreatResult = PermanentData.Creatfailed;
                            CurrentCreatResult.ErrorMsg = "服务器异常";
                            DiaryLog.WriteRecord("文件丢失", RecordType.Diary);
                            StatusChanged?.Invoke(this, new StatusChangedEventArgs(1, null, null));
                            return;
                        }
                        try
                        {
                            using (var resCreateResultEvent = new WebClient())
                            {
                                ResultRemoveMarkUrl = arges.Message;
                                resCreateResultEvent.DownloadDataAsync(new Uri(arges.Message));
                                using var webClient = new WebClient();
                                // The downloaded bytes are decoded into ResultImage; the
                                // ResultImage setter enables contrast, shows the result and
                                // switches to the result tip.
                                byte[] bytes = await webClient.DownloadDataTaskAsync(ResultRemoveMarkUrl);

                                using (var ms = new MemoryStream(bytes))
                                {
                                    ResultImage = new Bitmap(ms);
                                }
                                // Status code 1 is raised on success as well as on failure, after
                                // the security watermark is shown.
                                SecurityWatermarkIsVisiable = true;   
                                StatusChanged?.Invoke(this, new StatusChangedEventArgs(1, null, null));
                            }
                        }
                        catch (Exception exception)
                        {
                            // A result that can't be downloaded ends the job as a task error does.
                            OnTaskProgress(o, new ProgressEventArgs(0, 100, "", "", null, exception));
                            return;
                        }
                        // Runs only when the download and decode succeed, because the catch
                        // returns before reaching it.
                        this.TipText = resultTip;
                        DiaryLog.WriteRecord("成功得到去标记图片。", RecordType.Diary);
                    }
                    else if (currentTask is MarkUploadTask)
                    {
                        // An upload completes without changing the images or raising status; only
                        // the URL is kept, and GetImageRemoveUrl reads it back.
                        SetImageRemoveUrl(arges.Url);
                        DiaryLog.WriteRecord("图片添加水印成功。", RecordType.Diary);
                    }
                    else if(currentTask is MarkRecognitionTask)
                    {
                        SetModelRemoveUrl(arges.Url);
                        DiaryLog.WriteRecord("成功得到智能添加水印图片。", RecordType.Diary);
                    }
                    break;
            }            
        }
        /// <summary>
        /// 获取自带模板和智能标记
        /// </summary>
        /// <returns></returns>
        private async Task LoadMarksAsync()
        {
            try
            {
                // The template groups are stored in the field before TitleIndex is set, because
                // the TitleIndex setter ignores changes while the groups are empty.
                this.modelMarkGroups = await NetCommunication.netCommunication.TGetEditParams();
                if (modelMarkGroups != null)
                {
                    List<string> texts = new List<string>(modelMarkGroups.Keys);
                    // "全部" at position 0 is what makes title index 0 mean "all groups" and shifts
                    // every group title up by one.
                    texts.Insert(0, "全部");
                    // Titles are published before TitleIndex is set, so the TitleIndex setter can
                    // look up ModelMarkTitle for indexes above 0.
                    this.ModelMarkTitle = new ObservableCollection<string>(texts);
                    this.TitleIndex = 0;
                }
            }
            catch (Exception exception)
            {
                DiaryLog.WriteRecord("获取自带模板异常:" + exception.Message, RecordType.Diary);
            }

            // Smart marks load in a try block of their own, so a failure loading templates does
            // not stop them from loading.
            try
            {
                var res = await NetCommunication.netCommunication.TGetSmartParams();
                if (res != null)
                {
                    // The marks are stored before SmartMarkTitleIndex is set to 0, which fills
                    // SmartMarkCollection with every mark ordered by MarkIndex.
                    this.smartMarks = res.Item2;
                    this.SmartMarkTitle = new ObservableCollection<SmartTitleInfo>(res.Item1);
                    this.SmartMarkTitleIndex = 0;
                }
            }
            catch (Exception exception)
            {
                DiaryLog.WriteRecord("获取智能标记异常:" + exception.Message, RecordType.Diary);
            }
        }
        #endregion

        #region 启动文件对话框
        /// <summary>
        /// 启动文件对话框
        /// </summary>
        public async void UpLoadImg()
        {
            // Unlike PickImageAsync, this opens the picker even when an image is loaded, and
            // choosing a file replaces that image through the full OrgImagePath reset.
            var dr = new OpenFileDialog { AllowMultiple = false };
            dr.Filters = new List<FileDialogFilter>
            {
                new FileDialogFilter()
                {
                    Name = "支持的文件(*.jpg,*.png;*.bmp)",
                    Extensions=PermanentData.SupportedFileExtensions
                }
            };
            var result = await dr.ShowAsync(pelneza.App.mainWindow);
            if (result != null)
            {
                if (result.Length == 0)
                {
                    return;
                }
                else
                {
                    if (string.IsNullOrEmpty(result[0]))
                    {
                        return;
                    }
                    // A chosen file resets all per-image state and loads the new bitmap; a
                    // cancelled or empty choice leaves everything unchanged.
                    OrgImagePath = result[0];
                    CreatImgEnd = false;
                }
            }
        }
        #endregion
    }
}
