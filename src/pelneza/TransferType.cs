/*
 * Lists transfer directions; download is 0 and the default, upload is 1.
 */
namespace pelneza
{
    //文件上传下载类型
    public enum TransferType
    {
        download,
        upload
    }
}
