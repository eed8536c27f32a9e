namespace pelneza.Models
{
    /// <summary>
    /// 智能标记: one sticker that can be put on a recognised region.
    /// </summary>
    public class SmartMark
    {
        public int MarkId { get; set; }

        /// <summary>
        /// Position of the mark's group among the titles; 0 is never a group (it lists all).
        /// </summary>
        public int GroupID { get; set; }

        /// <summary>
        /// Order of the mark within its list.
        /// </summary>
        public int MarkIndex { get; set; }

        /// <summary>
        /// How the mark is placed: "2d" and "EasyStyle定制" read Data as MarkDataSource, "pos" as
        /// MutilSmartMarkResInfoData, "pos3d" as CheekMarkData; others have no Data.
        /// </summary>
        public string MarkType { get; set; }

        public bool Is_Defult { get; set; }

        public bool keep_proportion { get; set; }

        /// <summary>
        /// Address of the mark's own picture.
        /// </summary>
        public string RealUrl { get; set; }

        /// <summary>
        /// Pixel size of the mark's picture.
        /// </summary>
        public Avalonia.Size MarkSize { get; set; }

        public SmartMarkData Data { get; set; }

        /// <summary>
        /// Data is shared with the copy: nothing changes it after loading.
        /// </summary>
        public static SmartMark DeepClone(SmartMark org)
        {
            return (SmartMark)org.MemberwiseClone();
        }
    }

    /// <summary>
    /// Address a region's pose name is appended to, to get the mark's picture for that pose.
    /// </summary>
    public class MarkDataSource : SmartMarkData
    {
        public string Url { get; set; }

        public string GetUrl()
        {
            return Url;
        }

        /// <summary>
        /// EasyStyle marks call the same address their base address.
        /// </summary>
        public string GetBaseUrl()
        {
            return Url;
        }
    }

    /// <summary>
    /// Point of the mark's picture (in its pixels) that is put on the face's eye centre.
    /// </summary>
    public class MutilSmartMarkResInfoData : SmartMarkData
    {
        public System.Drawing.Point FootPoint { get; set; }

        public System.Drawing.Point GetFootPoint()
        {
            return FootPoint;
        }
    }

    /// <summary>
    /// Same as its base, but the foot point is put on the cheek centre.
    /// </summary>
    public class CheekMarkData : MutilSmartMarkResInfoData
    {
    }
}
