/*
 * Defines byte-sized runtime kinds with fixed explicit values from zero through seven.
 */
using System.Reflection.Emit;
using System.Runtime;

namespace Ralvevex.Netcore.Utils
{
    public enum Runtime : byte {
    Clr = 0,
    Go = 1,
    Jvm = 2,
    Netcore = 3,
    Perl = 4,
    Python = 5,
    Ruby = 6,
    Nodejs = 7
    }
}
