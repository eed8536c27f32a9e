/*
 * Lists font asset names, valued 0 to 6 by declared order.
 */
namespace pelneza.Models
{
    public enum FontAssetsName
    {
        /// <summary>
        /// Being first, this member is the enum's default value.
        /// </summary>
        默认,
        郑庆科黄油体,
        小微LOGO体,
        手书体,
        品如手写体,
        TheNightWatch,
        MiSans
    }
}
