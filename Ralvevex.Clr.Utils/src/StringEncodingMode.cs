namespace Ralvevex.Clr.Utils
{
    /// <summary>
    /// Byte-backed with explicit values; renumbering changes what a stored byte means.
    /// </summary>
    public enum StringEncodingMode : byte
    {
        ASCII = 0,
        UTF_8 = 1,
        UTF_16 = 2,
        UTF_32 = 3
    }
}
