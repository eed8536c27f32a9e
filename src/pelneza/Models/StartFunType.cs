namespace pelneza.Models
{
    /// <summary>
    /// 上传用途: what an uploaded picture is for, sent as an int with the request for an upload
    /// key. Callers pass these or the plain numbers: 2 a finished picture with a template, 3 a
    /// finished picture with smart marks.
    /// </summary>
    public static class StartFunType
    {
        /// <summary>
        /// A picture (or mask) that removal or recognition reads.
        /// </summary>
        public const int home = 0;

        /// <summary>
        /// A picture with a logo drawn on it (old local edit).
        /// </summary>
        public const int starryNight = 1;
    }
}
