/*
 * Names runtime kinds as explicitly numbered byte values, zero through nine.
 */
namespace Ralvevex.Clr.Utils
{
    /// <summary>
    /// The byte base type stores each value in one byte.
    /// </summary>
    public enum RuntimeName : byte
    {
        Clr = 0,
        Go = 1,
        Jvm = 2,
        Netcore = 3,
        Perl = 4,
        Python = 5,
        Ruby = 6,
        Nodejs = 7,
        Lua = 8,
        MOCK = 9
    }
}
