/*
 * Declares an internal subclass of pelneza's SmartMarkData that adds no members.
 */
namespace RemoveMarkAva.Variants
{
    internal class SmartMarkVariant : pelneza.Models.SmartMarkData
    {
    }
}
