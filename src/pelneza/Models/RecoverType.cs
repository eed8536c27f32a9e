namespace pelneza.Models
{
    /// <summary>
    /// Undo action kind; implicit values 0 to 3 follow declaration order.
    /// </summary>
    public enum RecoverType
    {
        Position,
        Property,
        Creat,
        Delete
    }
}
