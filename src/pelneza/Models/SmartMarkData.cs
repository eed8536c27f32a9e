/*
 * A public model class with no members, which SmartMarkVariant derives from.
 */
namespace pelneza.Models
{
    public class SmartMarkData
    {
    }
}
