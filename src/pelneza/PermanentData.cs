using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using pelneza.Models;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace pelneza
{
    /// <summary>
    /// The static initializers load assets, so this class must not be touched before the
    /// Avalonia app is initialized.
    /// </summary>
    public static class PermanentData
    {
     

        /// <summary>
        /// 请求OutTime
        /// </summary>
        public static int OutTime = 100000;
        /// <summary>
        /// The event payload is fixed at construction, and the caller decides what status values
        /// mean.
        /// </summary>
        public class BaseEventArgs : EventArgs
        {
            /// <summary>
            /// 상태
            /// </summary>
            public int status;
            /// <summary>
            /// 파라미터
            /// </summary>
            public Object parmers;
            /// <summary>
            /// 예외
            /// </summary>
            public System.Exception Exception;
            /// <summary>
            /// 생성자,생성할때 바로 매개변수 넘겨줘야돼
            /// </summary>
            /// <param name="status"></param>
            /// <param name="parm"></param>
            /// <param name="ex"></param>
            public BaseEventArgs(int status, Object parm = null, System.Exception ex = null)
            {
                this.status = status;
                this.parmers = parm;
                this.Exception = ex;
            }
        }
        public const int DefaultJpgQuality = 100;

        public const int MaxUploadImageSize = 2000;

        public const string FontFamily = "Microsoft YaHei,Simsun,苹方-简,宋体-简";

        public static string Channel = "LK";
        /// <summary>
        /// Every asset URI below is built from this value, so it must match the name of the
        /// assembly that holds the resources.
        /// </summary>
        public static string AssemblyName = "jalrorio_remove_mark_ava";

        public readonly static IAssetLoader assets = new StandardAssetLoader();

        /// <summary>
        /// Version can be null when the assembly has no version set, and then this initializer
        /// throws.
        /// </summary>
        public static string App_Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// 　시스템 임시 디렉토리 아래 하위 디렉토리
        /// 　
        /// </summary>
        public static string TempPath = Path.Combine(Path.GetTempPath(), "jalrorio_remove_mark_ava");
        /// <summary>
        /// 이 프로그램으로 지원하는 파일명.관련 이미지 확장자
        /// </summary>
        public static List<String> SupportedFileExtensions = new List<String>()
        { "jpg", "jpeg", "bmp", "png"};
        /// <summary>
        /// 지원되는 파일 관련 이미지 확장명
        /// </summary>
        public static List<String> SupportedFileExtensionsaddPoint = new List<String>()
        { ".jpg", ".jpeg", ".bmp", ".png"};
        /// <summary>
        /// 시약 전용 마우스 이미지
        /// </summary>
        public static Cursor colorPickerCursor = new Cursor(new Bitmap(assets.Open(new Uri("avares://" + AssemblyName + "/Images/Cursors/eyedropper.cur"))), new PixelPoint(12, 12));

      
        #region UploadNoneState-업로드전 UploadingState-업로드중 UploadedState-업로드성공 UploadFailState-업로드실패
        /// <summary>
        /// 업로드 전
        /// </summary>
        public static Bitmap UploadState = new Bitmap(assets.Open(new Uri("avares://" + AssemblyName + "/Images/Buttons/UploadState.png")));
        /// <summary>
        /// 마스크제거 사용가능
        /// </summary>
        public static Bitmap StartRemoveMaskState = new Bitmap(assets.Open(new Uri("avares://" + AssemblyName + "/Images/Buttons/StartRemoveMaskState.png")));
        /// <summary>
        /// 마스크가 제거되기 직전에는 사용할 수 없으며 마스크 제거가 활성화됩니다.
        /// </summary>
        public static Bitmap StartRemoveMaskUnableState = new Bitmap(assets.Open(new Uri("avares://" + AssemblyName + "/Images/Buttons/StartRemoveMaskUnableState.png")));
        /// <summary>
        /// 로딩중+마스크 취소가능
        /// </summary>
        public static Bitmap LoadingRemoveMaskState = new Bitmap(assets.Open(new Uri("avares://" + AssemblyName + "/Images/Buttons/LoadingRemoveMaskState.png")));
        /// <summary>
        /// 이미지 다운로드 가능
        /// </summary>
        public static Bitmap DownState = new Bitmap(assets.Open(new Uri("avares://" + AssemblyName + "/Images/Buttons/DownState.png")));
        /// <summary>
        /// 누를 수 없는 다운로드 이미지
        /// </summary>
        public static Bitmap DownUnableState = new Bitmap(assets.Open(new Uri("avares://" + AssemblyName + "/Images/Buttons/DownUnableState.png")));
        /// <summary>
        /// 첨부 파일 전체를 삭제하고 클릭하면 여러 이미지를 업로드할 수 있습니다
        /// </summary>
        public static Bitmap UploadAgainState = new Bitmap(assets.Open(new Uri("avares://" + AssemblyName + "/Images/Buttons/UploadAgainState.png")));
        #endregion

        #region 画笔颜色
        /// <summary>
        /// 컬러 팔레트
        /// </summary>
        public static Bitmap ColorCollection = new Bitmap(assets.Open(new Uri("avares://" + AssemblyName + "/Images/or.png")));

        #endregion

        #region 画笔删除提取，前2历史，后1智能识别，后二缩小区域智能识别
        /// <summary>
        /// Unlike the Avalonia bitmaps above, this is a System.Drawing bitmap, so it can be passed
        /// to the ImageUtil helpers.
        /// </summary>
        public static System.Drawing.Bitmap SmartMarkBT = new System.Drawing.Bitmap(assets.Open(new Uri("avares://" + AssemblyName + "/Images/Marks/SmartMark.png")));
        #endregion

        public static string GifImg01 = "avares://" + AssemblyName + "/Images/Gift/Log.gif";
        public static string GifImg02 = "avares://" + AssemblyName + "/Images/Gift/Log_1.gif";
        public static string GifImg03 = "avares://" + AssemblyName + "/Images/Gift/Log@2x.gif";
        public static string GifImgLoading = "avares://" + AssemblyName + "/Images/Gift/load.gif";

        #region URL

        /// <summary>
        /// Both fields are empty by default and must be set before they are used.
        /// </summary>
        public static string selfModelUrl = "";
        public static string selfModelUrlX2 = "";
      
        #endregion
        /// <summary>
        /// These instances are shared and static, so changing one of their fields changes it
        /// everywhere they are shown.
        /// </summary>
        public static CreatResult CreatSuccessed = new CreatResult()
        {
            Img = new Bitmap(assets.Open(new Uri("avares://" + AssemblyName + "/Images/Picotures/SuccessedEmoji.png"))),
            Content = "分析成功",
            Background = Avalonia.Media.SolidColorBrush.Parse("#053B09"),
            BorderColor = Avalonia.Media.SolidColorBrush.Parse("#53DC4E")
        };
        public static CreatResult Creatfailed = new CreatResult()
        {
            Img = new Bitmap(assets.Open(new Uri("avares://" + AssemblyName + "/Images/Picotures/FailedEmoji.png"))),
            Content = "",
            Background = Avalonia.Media.SolidColorBrush.Parse("#3D1E28"),
            BorderColor = Avalonia.Media.SolidColorBrush.Parse("#FF3333"),
        };
        /// <summary>
        /// 获取缩放比
        /// </summary>
        public static double ScreenScaleX = 1;
        /// <summary>
        /// Both scale factors start at 1, meaning no scaling, until they are set from the screen.
        /// </summary>
        public static double ScreenScaleY = 1;
    }
}
