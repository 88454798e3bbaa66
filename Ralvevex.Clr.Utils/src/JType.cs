namespace Ralvevex.Clr.Utils
{
    /// <summary>
    /// The tag byte in front of every encoded value.
    /// </summary>
    public enum JType : byte
    {
        Boolean = 0,
        Byte = 1,
        Char = 2,
        Int = 3,
        Long = 4,
        Float = 5,
        Double = 6,
        String = 7,
        UnsignedLongLong = 8,
        UnsignedInt = 9,
        Command = 10
    }
}
