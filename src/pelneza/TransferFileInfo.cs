using pelneza.Net_Modle;

namespace pelneza
{
    /// <summary>
    /// One file for DownLoadWin: downloaded from Url to Filename, or Filename uploaded to Url.
    /// </summary>
    public class TransferFileInfo
    {
        public QueryType Type { get; set; }
        public string Url { get; set; }
        public string Filename { get; set; }
    }
}
