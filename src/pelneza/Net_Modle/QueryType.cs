/*
 * Tells which way a file transfer goes: download or upload.
 */
namespace pelneza.Net_Modle
{
    //传送方向
    public enum QueryType
    {
        DownLoad,
        UpLoad
    }
}
