/*
 * Lists mark kinds valued 0 to 3 by position, so reordering changes them.
 */
namespace pelneza.Models
{
    //编辑类型

    public enum MarkType
    {
        container,
        text,
        image,
        selfimage
    }

}
