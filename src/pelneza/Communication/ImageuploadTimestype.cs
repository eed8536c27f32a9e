/*
 * Upload types selecting which upload-info request TPostImageUpLoad makes.
 */
namespace pelneza.Communication
{
    public enum ImageuploadTimestype
    {
        CopyRight,
        common_video_edit_waterkmark_filetype,
        common_image_edit_waterkmark_filetype,
        image_convert2_30wtimes
    }
}
