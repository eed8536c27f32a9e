/*
 * Models for regions recognised on a picture for smart masking, plus a title entry that loads its
 * picture from the web. A SmartMarkResInfo holds a region's geometry and a Data payload that is
 * either head data with face landmark points or the empty info data. DeepClone copies a region and
 * gives head data its own copy. SmartTitleInfo is a reactive view model: setting BtPath starts a
 * download, and on success the bitmap is built through the UI dispatcher and the entry is made
 * visible.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using pelneza.ViewModels;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.IO;

using Avalonia.Threading;
using System.Net;
using System.Reactive;

namespace pelneza.Models
{
    /// <summary>
    /// 智能打码，消除不必要元素集合数据
    /// </summary>
    public class SmartMarkResInfoDataBase
    {
        public SmartMarkResInfoDataBase()
        {

        }
    }

    /// <summary>
    /// 识别结果: one region the server recognised on the picture, in the picture's pixels.
    /// </summary>
    public class SmartMarkResInfo
    {
        public int ID { get; set; }

        /// <summary>
        /// Picture shown on the region until a smart mark is chosen.
        /// </summary>
        public string Default_url { get; set; }

        public int Is_quadrilateral { get; set; }

        /// <summary>
        /// Pose name appended to a mark's address to get its picture for this region.
        /// </summary>
        public string Pose { get; set; }

        public System.Drawing.Point LeftPoint { get; set; }

        /// <summary>
        /// Turn of the region in degrees.
        /// </summary>
        public double Roll { get; set; }

        public int MarkWidth { get; set; }
        public int MarkHeight { get; set; }

        /// <summary>
        /// "2d" for a face, whose Data is HeadSmartMarkResInfoData; other regions have
        /// InfoSmartMarkResInfoData.
        /// </summary>
        public string MarkType { get; set; }

        public bool keep_proportion { get; set; }

        public SmartMarkResInfoDataBase Data { get; set; }

        /// <summary>
        /// MemberwiseClone copies every property; Point is a struct and strings are immutable, so
        /// only Data needs more work. Data of any type other than HeadSmartMarkResInfoData is the
        /// same object in both copies.
        /// </summary>
        public static SmartMarkResInfo DeepClone(SmartMarkResInfo org)
        {
            var res = (SmartMarkResInfo)org.MemberwiseClone();
            if (org.Data is HeadSmartMarkResInfoData head)
            {
                res.Data = HeadSmartMarkResInfoData.DeepClone(head);
            }
            return res;
        }
    }

    /// <summary>
    /// 人体智能打码消除不需要元素信息
    /// </summary>
    public class InfoSmartMarkResInfoData : SmartMarkResInfoDataBase
    {
        public InfoSmartMarkResInfoData()
        {

        }
    }

    /// <summary>
    /// Face payload: a picture address plus landmark points for the eyes, cheeks, chin and nose
    /// bridge, each with its own centre point where named.
    /// </summary>
    public class HeadSmartMarkResInfoData:SmartMarkResInfoDataBase
    {
        public string Url { get; set; }

        public System.Drawing.Point LeftEyePoint { get; set; }
        public System.Drawing.Point RightEyePoint { get; set; }
        public System.Drawing.Point EyeCenterPoint { get; set; }

        public System.Drawing.Point LeftCheek { get; set; }
        public System.Drawing.Point RightCheek { get; set; }
        public System.Drawing.Point CheekCenter { get; set; }

        public System.Drawing.Point Chin { get; set; }

        public System.Drawing.Point BridgeNose { get; set; }

        /// <summary>
        /// Every property is a string or a System.Drawing.Point struct, so the new object shares
        /// nothing mutable with org. A null org throws a NullReferenceException.
        /// </summary>
        public static HeadSmartMarkResInfoData DeepClone(HeadSmartMarkResInfoData org)
        {

            return new HeadSmartMarkResInfoData()
            {
                Url = org.Url,
                LeftEyePoint = org.LeftEyePoint,
                RightEyePoint = org.RightEyePoint,
                EyeCenterPoint = org.EyeCenterPoint,
                LeftCheek = org.LeftCheek,
                RightCheek = org.RightCheek,
                CheekCenter = org.CheekCenter,
                Chin = org.Chin,
                BridgeNose = org.BridgeNose
            };
        }

        public HeadSmartMarkResInfoData()
        {

        }
    }

    public class SmartTitleInfo : ViewModelBase
    {
        private string btPath;
        public string BtPath
        {
            get
            {
                return btPath;
            }
            set
            {
                // The value is stored before the check, so a null or empty path clears BtPath but
                // leaves the old TitleBT and Visiable unchanged.
                btPath = value;

                if (string.IsNullOrEmpty(btPath))
                {
                    return;
                }

                // Each non-empty assignment creates its own WebClient and download.
                WebClient webClient = new WebClient();
                webClient.DownloadDataAsync(new Uri(btPath));

                webClient.DownloadDataCompleted += (sender, e) =>
                {
                    // A failed download changes nothing, so the entry keeps its earlier bitmap and
                    // visibility and no exception reaches the caller.
                    if (e.Error != null)
                    {
                        return;
                    }

                    // TitleBT and Visiable are bound properties, so they are set through the UI
                    // dispatcher.
                    Dispatcher.UIThread.InvokeAsync(
                         () =>
                         {
                             Stream dstream = new MemoryStream(e.Result);

                             TitleBT = new Bitmap(dstream);

                             // Visiable turns true only after a bitmap has been built from the
                             // downloaded bytes.
                             this.Visiable = true;

                         }, DispatcherPriority.Normal);

                };
            }
        }

        private bool _visiable;
        public bool Visiable
        {
            get { return _visiable; }
            // RaiseAndSetIfChanged stores the value and raises a change notification only when it
            // differs from the current one.
            set => this.RaiseAndSetIfChanged(ref _visiable, value);
        }

        private string tilteName;
        public string TitleName {
            get { return tilteName; }
            set => this.RaiseAndSetIfChanged(ref tilteName, value);
        }
       
        public int GroupID { get; set; }

        private Bitmap _titleBT;
        public Bitmap TitleBT { 
            get { return _titleBT; }
            set => this.RaiseAndSetIfChanged(ref _titleBT, value); 
        }

        /// <summary>
        /// BtPath is set last, after Visiable is set to false. A successful download later sets
        /// Visiable to true.
        /// </summary>
        public SmartTitleInfo(string name,string btPath,int id)
        {
            //初始化id
            this.GroupID = id;
            this.TitleName = name;
            this.Visiable = false;

            //赋值高亮图片
            this.BtPath = btPath;
        }
    }
}
