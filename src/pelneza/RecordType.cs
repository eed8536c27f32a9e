/*
 * Lists record kinds; Diary, being first, is the default value.
 */
namespace pelneza
{
    public enum RecordType
    {
        Diary,
        Error,
        Warn  
    }
}
