namespace pelneza.Models
{
    /// <summary>
    /// 上传用途: what an uploaded picture is for, sent with the request for an upload key.
    /// </summary>
    public enum StartFunType
    {
        /// <summary>
        /// A picture (or mask) that removal or recognition reads.
        /// </summary>
        home = 0,
        /// <summary>
        /// A picture with a logo drawn on it (old local edit).
        /// </summary>
        starryNight = 1,
        /// <summary>
        /// A finished picture with a template on it.
        /// </summary>
        modelMark = 2,
        /// <summary>
        /// A finished picture with smart marks on it.
        /// </summary>
        smartMark = 3
    }
}
