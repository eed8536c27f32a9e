namespace StringResources
{
    /// <summary>
    /// Stand-in for the program's hidden string table, which is not in the source. It gives no
    /// text: each key maps to a placeholder made from the key alone, "#" and the key in six
    /// digits, which serves as a control name, a file name and a colour.
    /// </summary>
    public static class StringTable
    {
        public static string Lookup(int key)
        {
            return "#" + key.ToString("D6");
        }
    }
}
