/*
 * Sends single commands through Bridge to the .NET receiver and checks each kind of answer: echoed
 * values, library loading, type lookup, static and instance members, arrays and collections,
 * enums, casts, rebuilt exceptions and the handlers not available in .NET. The last test drives
 * ReceiverExternal through unmanaged memory as a native host would, calling CreateInstance, then
 * SendCommand and ReadResponse in that order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Ralvevex.Clr.Core;
using Ralvevex.Netcore.Core;
using Xunit;
using static Ralvevex.Tests.Netcore.Bridge;

namespace Ralvevex.Tests.Netcore
{
    public class ReceiverTests
    {
        private const string SampleType = "Ralvevex.Tests.Netcore.Sample";

        /// <summary>
        /// Creates a Sample through the receiver and returns a Reference command for its id, ready
        /// to pass as a target.
        /// </summary>
        private static Command NewSample(int field, string name)
        {
            var reply = Send(CommandType.CreateClassInstance, TypeOf(SampleType), field, name);
            Assert.Equal(CommandType.Reference, reply.CommandType);
            return Ref(reply);
        }

        [Fact]
        public void ValueComesBackAsSent()
        {
            var reply = Send(CommandType.Value, "zażółć");

            Assert.Equal(CommandType.Value, reply.CommandType);
            Assert.Equal(RuntimeName.Netcore, reply.RuntimeName);
            Assert.Equal(new object[] { "zażółć" }, reply.Payload);
        }

        [Fact]
        public void LoadLibraryByNameAndByPath()
        {
            Assert.Equal(0, Result(CommandType.LoadLibrary, "System.Web.HttpUtility"));
            Assert.Equal(CommandType.Reference, Send(TypeOf("System.Web.HttpUtility")).CommandType);

            var path = Path.Combine(AppContext.BaseDirectory, "SetupHost.dll");
            Assert.Equal(0, Result(CommandType.LoadLibrary, path));
            Assert.Equal(0, Result(CommandType.LoadLibrary, path));
            Assert.Equal(CommandType.Reference, Send(TypeOf("Ralvevex.Tests.SetupHost.Setup")).CommandType);

            // A path to a file that is not there gives an Exception reply rather than a thrown
            // error.
            var missing = Send(CommandType.LoadLibrary, Path.Combine(AppContext.BaseDirectory, "Missing.dll"));
            Assert.Contains("does not exist", Error(missing));
        }

        [Fact]
        public void GetTypeResolvesNamesAndGenericTypes()
        {
            var dictionaryType = Send(TypeOf("System.Collections.Generic.Dictionary`2", TypeOf("System.String"), TypeOf("System.Int32")));

            // GetInstanceField also reads properties: FullName of the resolved Type object shows
            // the closed generic.
            var name = Send(CommandType.GetInstanceField, Ref(dictionaryType), "FullName");
            Assert.StartsWith("System.Collections.Generic.Dictionary`2[[System.String", (string)name.Payload[0]);
            Assert.Contains("Type No.Such.Type not found", Error(Send(TypeOf("No.Such.Type"))));
        }

        [Fact]
        public void StaticMethodsAndFields()
        {
            Assert.Equal(7, Result(CommandType.InvokeStaticMethod, TypeOf("System.Math"), "Max", 3, 7));
            Assert.Equal("Hello, Ann", Result(CommandType.InvokeStaticMethod, TypeOf(SampleType), "Greet", "Ann"));
            Assert.Equal("Hi, Ann", Result(CommandType.InvokeStaticMethod, TypeOf(SampleType), "Greet", "Ann", "Hi"));

            Assert.Equal(0, Result(CommandType.SetStaticField, TypeOf(SampleType), "StaticField", 11));
            Assert.Equal(11, Result(CommandType.GetStaticField, TypeOf(SampleType), "StaticField"));
            // SetStaticField and GetStaticField work on properties too, here StaticProperty.
            Assert.Equal(0, Result(CommandType.SetStaticField, TypeOf(SampleType), "StaticProperty", "changed"));
            Assert.Equal("changed", Result(CommandType.GetStaticField, TypeOf(SampleType), "StaticProperty"));
            Assert.Contains("Available fields", Error(Send(CommandType.GetStaticField, TypeOf(SampleType), "Nothing")));

            // A call with only the type and no method name fails the handler's argument count
            // check.
            Assert.Contains("InvokeStaticMethodHandler parameters mismatch", Error(Send(CommandType.InvokeStaticMethod, TypeOf("System.Math"))));
            var wrongName = Error(Send(CommandType.InvokeStaticMethod, TypeOf("System.Math"), "Maximum", 3, 7));
            Assert.Contains("Method Maximum not found in class Math", wrongName);
            // The not-found message lists the existing methods with their signatures.
            Assert.Contains("Max(Int32 val1, Int32 val2)", wrongName);
        }

        [Fact]
        public void InstanceMembersThroughAReferenceUntilItIsDestructed()
        {
            var sample = NewSample(5, "five");

            Assert.Equal(7, Result(CommandType.InvokeInstanceMethod, sample, "Add", 2));
            Assert.Equal(0, Result(CommandType.SetInstanceField, sample, "Field", 9));
            Assert.Equal(9, Result(CommandType.GetInstanceField, sample, "Field"));
            Assert.Equal("five", Result(CommandType.GetInstanceField, sample, "Name"));
            Assert.Equal(0, Result(CommandType.SetInstanceField, sample, "Name", "nine"));
            Assert.Equal("nine", Result(CommandType.GetInstanceField, sample, "Name"));
            Assert.Contains("Available properties", Error(Send(CommandType.SetInstanceField, sample, "Nothing", 1)));

            // DestructReference answers true when it removes the id and false for an id already
            // removed. Any use of the id in between fails.
            Assert.True((bool)Result(CommandType.DestructReference, sample.Payload[0]));
            Assert.Contains("Reference not found", Error(Send(CommandType.GetInstanceField, sample, "Field")));
            Assert.False((bool)Result(CommandType.DestructReference, sample.Payload[0]));
        }

        [Fact]
        public void ArraysListsAndDictionaries()
        {
            // An Array command sent on its own creates an array on the receiver and answers with a
            // reference to it. RetrieveArray later copies the values back as an Array command.
            var array = Ref(Send(CommandType.Array, 1, 2, 3));
            Assert.Equal(2, Result(CommandType.ArrayGetItem, array, 1));
            Assert.Equal(0, Result(CommandType.ArraySetItem, array, 1, 20));
            Assert.Equal(3, Result(CommandType.ArrayGetSize, array));
            Assert.Equal(1, Result(CommandType.ArrayGetRank, array));
            var retrieved = Send(CommandType.RetrieveArray, array);
            Assert.Equal(CommandType.Array, retrieved.CommandType);
            Assert.Equal(new object[] { 1, 20, 3 }, retrieved.Payload);

            var grid = Ref(Send(CommandType.InvokeStaticMethod, TypeOf("System.Array"), "CreateInstance", TypeOf("System.Int32"), 2, 3));
            // For several dimensions, ArraySetItem takes the indices grouped in an Array command,
            // while ArrayGetItem takes them as separate items; cell [1,2] is set to 9.
            Assert.Equal(0, Result(CommandType.ArraySetItem, grid, Make(CommandType.Array, 1, 2), 9));
            Assert.Equal(9, Result(CommandType.ArrayGetItem, grid, 1, 2));
            Assert.Equal(3, Result(CommandType.ArrayGetSize, grid, 1));
            // Without a dimension, ArrayGetSize counts every element, 2 × 3 = 6; with dimension 1
            // it gives that dimension's length, 3.
            Assert.Equal(6, Result(CommandType.ArrayGetSize, grid));
            Assert.Equal(2, Result(CommandType.ArrayGetRank, grid));

            var list = Ref(Send(CommandType.CreateClassInstance, TypeOf("System.Collections.Generic.List`1", TypeOf("System.Int32"))));
            Send(CommandType.InvokeInstanceMethod, list, "Add", 5);
            // The same item and size commands also accept a List, and below a Dictionary indexed
            // by key.
            Assert.Equal(0, Result(CommandType.ArraySetItem, list, 0, 6));
            Assert.Equal(6, Result(CommandType.ArrayGetItem, list, 0));
            Assert.Equal(1, Result(CommandType.ArrayGetSize, list));

            var dictionary = Ref(Send(CommandType.CreateClassInstance,
                TypeOf("System.Collections.Generic.Dictionary`2", TypeOf("System.String"), TypeOf("System.Int32"))));
            Assert.Equal(0, Result(CommandType.ArraySetItem, dictionary, "a", 1));
            Assert.Equal(1, Result(CommandType.ArrayGetItem, dictionary, "a"));
            // A plain string as the target is refused with an Exception reply.
            Assert.Contains("Cannot get element", Error(Send(CommandType.ArrayGetItem, "text", 0)));
        }

        [Fact]
        public void EnumItemsNamesAndValues()
        {
            var byName = Send(CommandType.GetEnumItem, TypeOf("System.DayOfWeek"), "Friday");
            var byValue = Send(CommandType.GetEnumItem, TypeOf("System.DayOfWeek"), 2);

            Assert.Equal("Friday", Result(CommandType.GetEnumName, Ref(byName)));
            // Friday has the value 5 and value 2 names Tuesday, as in System.DayOfWeek, which
            // starts with Sunday at 0.
            Assert.Equal(5, Result(CommandType.GetEnumValue, Ref(byName)));
            Assert.Equal("Tuesday", Result(CommandType.GetEnumName, Ref(byValue)));
            Assert.Contains("Enum", Error(Send(CommandType.GetEnumName, "Friday")));
        }

        [Fact]
        public void CastAndConvertType()
        {
            // 3.7 is expected to come back as 4, so the cast rounds rather than truncates.
            Assert.Equal(4, Result(CommandType.Cast, TypeOf("System.Int32"), 3.7));

            // Casting to an array type converts each element: 1.2 and 2.0 become 1 and 2.
            var ints = Send(CommandType.Cast, TypeOf("System.Int32[]"), Make(CommandType.Array, 1.2, 2.0));
            Assert.Equal(new object[] { 1, 2 }, Send(CommandType.RetrieveArray, Ref(ints)).Payload);

            // ConvertType maps a short name such as Int to a .NET type; a name it does not know,
            // such as Decimal, is an error.
            var intType = Send(CommandType.ConvertType, "Int");
            Assert.Equal("System.Int32", Result(CommandType.GetInstanceField, Ref(intType), "FullName"));
            Assert.Contains("Unknown type Decimal", Error(Send(CommandType.ConvertType, "Decimal")));
        }

        [Fact]
        public void ThrowingCallIsRebuiltAsTheMappedException()
        {
            // A fresh GUID name ensures that the file does not exist, so ReadAllText must throw.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");

            var reply = Send(CommandType.InvokeStaticMethod, TypeOf("System.IO.File"), "ReadAllText", path);

            Assert.Equal(CommandType.Exception, reply.CommandType);
            // ExceptionThrower turns the Exception reply back into the matching .NET exception
            // type, keeping the message with the path.
            var rebuilt = ExceptionThrower.throwException(reply);
            Assert.IsType<FileNotFoundException>(rebuilt);
            Assert.Contains(path, rebuilt.Message);
        }

        [Theory]
        [InlineData(CommandType.ArrayReference, "ArrayReferenceHandler")]
        [InlineData(CommandType.AsKwargs, "AsKwargsHandler")]
        [InlineData(CommandType.Exception, "ExceptionHandler")]
        [InlineData(CommandType.GenerateLib, "GenerateLibHandler")]
        [InlineData(CommandType.InvokeGlobalFunction, "InvokeGlobalFunctionHandler")]
        public void CommandsNotImplementedInDotnetAnswerWithAnException(CommandType commandType, string handlerName)
        {
            // Each listed command is answered with an Exception reply naming its handler.
            Assert.StartsWith(handlerName + " is not implemented in .NET.", Error(Send(commandType, 1)));
        }

        [Fact]
        public void ReceiverExternalServesANativeHost()
        {
            // Called first, with a zero pointer and length, before any command is sent.
            ReceiverExternal.CreateInstance(IntPtr.Zero, 0);
            var message = new CommandEncoder().Encode(Make(CommandType.InvokeStaticMethod, TypeOf("System.Math"), "Max", 3, 7));
            var messagePointer = Marshal.AllocHGlobal(message.Length);
            try
            {
                Marshal.Copy(message, 0, messagePointer, message.Length);
                // SendCommand returns the reply's length; the reply itself is fetched separately
                // with ReadResponse.
                var length = ReceiverExternal.SendCommand(messagePointer, message.Length);
                Assert.Equal(7, new CommandDecoder(ReadResponse(length)).Decode().Payload[0]);

                // HeartBeat answers 2. Its two response bytes are expected to be the message's
                // byte at offset 11 and the byte at offset 12 reduced by 2.
                Assert.Equal(2, ReceiverExternal.HeartBeat(messagePointer, message.Length));
                Assert.Equal(new[] { message[11], (byte)(message[12] - 2) }, ReadResponse(2));
            }
            finally
            {
                Marshal.FreeHGlobal(messagePointer);
            }
        }

        /// <summary>
        /// Allocates unmanaged memory of the given length, has ReceiverExternal fill it, copies it
        /// into a managed array and frees the memory in finally even if the read fails.
        /// </summary>
        private static byte[] ReadResponse(int length)
        {
            var responsePointer = Marshal.AllocHGlobal(length);
            try
            {
                ReceiverExternal.ReadResponse(responsePointer, length);
                var response = new byte[length];
                Marshal.Copy(responsePointer, response, 0, length);
                return response;
            }
            finally
            {
                Marshal.FreeHGlobal(responsePointer);
            }
        }
    }
}
