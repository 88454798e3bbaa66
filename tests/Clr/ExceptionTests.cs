/*
 * Round-trips exceptions through ExceptionSerializer and ExceptionThrower. A
 * FileNotFoundException, also passed through encoding and decoding, comes back as that type with
 * its message and the frames of the throwing method. A NullReferenceException also keeps its type.
 * An unmapped FormatException comes back as a plain Exception whose message starts with the
 * original text and contains the frame that threw it.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Ralvevex.Clr.Core;
using Xunit;

namespace Ralvevex.Tests.Clr
{
    public class ExceptionTests
    {
        [Fact]
        public void SerializedExceptionIsRebuiltAsTheMappedTypeWithMessageAndStack()
        {
            var call = new Command(RuntimeName.Clr, CommandType.InvokeStaticMethod, new object[] { "Open" });
            Command serialized;
            try
            {
                ThrowFromDepth(2);
                return;
            }
            catch (FileNotFoundException e)
            {
                serialized = ExceptionSerializer.serializeException(e, call);
            }

            Assert.Equal(CommandType.Exception, serialized.CommandType);
            Assert.Equal(2, serialized.Payload[0]);
            Assert.Equal(typeof(FileNotFoundException).FullName, serialized.Payload[2]);

            // Encoding and then decoding makes the exception get rebuilt from what actually
            // crosses the wire.
            var roundTripped = new CommandDecoder(new CommandEncoder().Encode(serialized)).Decode();
            var rebuilt = ExceptionThrower.throwException(roundTripped);

            Assert.IsType<FileNotFoundException>(rebuilt);
            Assert.Contains("no such file here", rebuilt.Message);
            Assert.Contains("ThrowFromDepth", rebuilt.Message);

            // This exception is never thrown and so has no stack trace; only its rebuilt type is
            // checked.
            var nullReference = ExceptionSerializer.serializeException(new NullReferenceException("no object"), call);
            Assert.IsType<NullReferenceException>(ExceptionThrower.throwException(nullReference));
        }

        [Fact]
        public void UnmappedExceptionBecomesAPlainExceptionWithItsOnlyFrame()
        {
            Command serialized;
            try
            {
                throw new FormatException("bad format");
            }
            catch (FormatException e)
            {
                serialized = ExceptionSerializer.serializeException(e, new Command(RuntimeName.Clr, CommandType.Value));
            }

            var rebuilt = ExceptionThrower.throwException(serialized);

            Assert.Equal(typeof(Exception), rebuilt.GetType());
            Assert.StartsWith("bad format", rebuilt.Message);
            // The expected frame text is "at", then the declaring type's full name, a dot, the
            // method name and empty parentheses.
            Assert.Contains("at " + typeof(ExceptionTests).FullName + "." + nameof(UnmappedExceptionBecomesAPlainExceptionWithItsOnlyFrame) + "()",
                rebuilt.Message);
        }

        /// <summary>
        /// NoInlining keeps each level as its own stack frame: depth 2 gives frames at 2, 1 and 0,
        /// and the throw happens at 0, so ThrowFromDepth shows up in the trace.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ThrowFromDepth(int depth)
        {
            if (depth == 0)
            {
                throw new FileNotFoundException("no such file here");
            }
            ThrowFromDepth(depth - 1);
        }
    }
}
