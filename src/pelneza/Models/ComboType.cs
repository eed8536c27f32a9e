/*
 * Enumerates combo kinds with explicit values; NoPackage is zero, so it is the default.
 */
namespace pelneza.Models
{
    /// <summary>
    /// 套餐类型
    /// </summary>
    public enum ComboType
    {
        NoPackage = 0,
        Frequency = 1,
        Duration = 2,
        Forever = 3
    }
}
