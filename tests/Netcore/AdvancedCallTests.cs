/*
 * Runs commands through Bridge, which encodes them, hands the bytes to a Receiver and decodes the
 * reply. The tests check the harder call paths: ref and out arguments, typed nulls, generic
 * methods, methods taken as delegates and passed back as callbacks, event listeners, async results
 * and update registration. References returned by one command are wrapped with Ref and fed into
 * later ones, so each test depends on the order of its sends.
 */
using System;
using Xunit;
using static Ralvevex.Tests.Netcore.Bridge;

namespace Ralvevex.Tests.Netcore
{
    public class AdvancedCallTests
    {
        private const string SampleType = "Ralvevex.Tests.Netcore.Sample";

        [Fact]
        public void RefAndOutArgumentsReceiveTheValuesTheMethodWrote()
        {
            // CreateRef holds an initial value and CreateOut only a type. Both come back as
            // references that the call then writes through.
            var refValue = Ref(Send(CommandType.CreateRef, 5));
            var outValue = Ref(Send(CommandType.CreateOut, TypeOf("System.Int32")));

            var reply = Send(CommandType.InvokeStaticMethod, TypeOf(SampleType), "AddTen", refValue, outValue);

            Assert.Equal(CommandType.Value, reply.CommandType);
            // AddTen is expected to raise the ref from 5 to 15 and set the out value to 10; both
            // are read back with GetRefValue.
            Assert.Equal(15, Result(CommandType.GetRefValue, refValue));
            Assert.Equal(10, Result(CommandType.GetRefValue, outValue));

            var bumped = Ref(Send(CommandType.CreateRef, 1));
            Send(CommandType.InvokeStaticMethod, TypeOf(SampleType), "Bump", bumped, 2);
            Assert.Equal(3, Result(CommandType.GetRefValue, bumped));
            // This call passes no step, and the ref is expected to grow from 3 to 8.
            Send(CommandType.InvokeStaticMethod, TypeOf(SampleType), "Bump", bumped);
            Assert.Equal(8, Result(CommandType.GetRefValue, bumped));

            // This call fails and its reply is not asserted on. The checks after it show that the
            // next call still works and that the ref keeps 8.
            Send(CommandType.InvokeStaticMethod, TypeOf(SampleType), "Missing", bumped);
            Assert.Equal("Hello, x", Result(CommandType.InvokeStaticMethod, TypeOf(SampleType), "Greet", "x"));
            Assert.Equal(8, Result(CommandType.GetRefValue, bumped));
        }

        [Fact]
        public void RefArgumentsOfACallMadeInsideAnotherAreKeptApart()
        {
            var inside = Send(CommandType.GetStaticMethodAsDelegate, TypeOf(typeof(AdvancedCallTests).FullName), nameof(BumpInside), TypeOf("System.Int32"));
            // PassDelegate takes the delegate id, the runtime as an int, then the parameter and
            // return types. The HashSet test below shows that the last type is the return type
            // (Int32 in, Boolean out).
            var passed = Send(CommandType.PassDelegate, inside.Payload[0], (int)RuntimeName.Netcore, TypeOf("System.Int32"), TypeOf("System.Int32"));
            var around = Ref(Send(CommandType.CreateRef, 1));

            Send(CommandType.InvokeStaticMethod, TypeOf(SampleType), "BumpAround", around, Ref(passed));

            // The expected 12 includes the 6 that BumpInside's own ref reaches (1 bumped to 6). If
            // ref values of the inner calls mixed with the outer call's, the sum would differ.
            Assert.Equal(1 + 5 + 6, Result(CommandType.GetRefValue, around));
        }

        /// <summary>
        /// Runs while BumpAround is under way on the same thread: a ref call that succeeds and one
        /// that fails.
        /// </summary>
        public static int BumpInside(int by)
        {
            var inner = Ref(Send(CommandType.CreateRef, 1));
            Send(CommandType.InvokeStaticMethod, TypeOf(SampleType), "Bump", inner);
            // This failing call runs while the outer call is still in progress, so its error must
            // not disturb the outer call's ref arguments.
            Send(CommandType.InvokeStaticMethod, TypeOf(SampleType), "Missing", inner);
            return by + (int)Result(CommandType.GetRefValue, inner);
        }

        [Fact]
        public void TypedNullPicksTheOverloadOfItsType()
        {
            // Built with Make, not Send, so the typed null travels inside the call's payload and
            // its declared type picks the overload.
            var typedNull = Make(CommandType.CreateNull, TypeOf("System.String"));

            Assert.Equal("string", Result(CommandType.InvokeStaticMethod, TypeOf(SampleType), "Describe", typedNull));
            Assert.Equal("uri", Result(CommandType.InvokeStaticMethod, TypeOf(SampleType), "Describe",
                Make(CommandType.CreateNull, TypeOf("System.Uri"))));
        }

        [Fact]
        public void GenericMethodsWithOneAndTwoTypeArguments()
        {
            var sample = Ref(Send(CommandType.CreateClassInstance, TypeOf(SampleType), 1, "one"));

            Assert.Equal("Int32", Result(CommandType.InvokeGenericStaticMethod, TypeOf(SampleType), "NameOf", TypeOf("System.Int32")));
            // Two type arguments are grouped in one Array command of GetType commands; a single
            // one is passed as a plain GetType command.
            Assert.Equal("String,Int64", Result(CommandType.InvokeGenericStaticMethod, TypeOf(SampleType), "Pair",
                Make(CommandType.Array, TypeOf("System.String"), TypeOf("System.Int64")), "a", 2L));
            Assert.Equal("echo", Result(CommandType.InvokeGenericMethod, sample, "Echo", TypeOf("System.String"), "echo"));

            Assert.Contains("Method Twice in class Sample is not generic",
                Error(Send(CommandType.InvokeGenericStaticMethod, TypeOf(SampleType), "Twice", TypeOf("System.Int32"), 2)));
        }

        [Fact]
        public void MethodsAsDelegatesAreInvokedByTheirId()
        {
            var twice = Send(CommandType.GetStaticMethodAsDelegate, TypeOf(SampleType), "Twice", TypeOf("System.Int32"));
            var sample = Ref(Send(CommandType.CreateClassInstance, TypeOf(SampleType), 4, "four"));
            // Instance methods are bound to the referenced object, so Add on the sample made with
            // 4 turns 6 into 10.
            var add = Send(CommandType.GetInstanceMethodAsDelegate, sample, "Add", TypeOf("System.Int32"));

            Assert.Equal(CommandType.Reference, twice.CommandType);
            Assert.Equal(12, Result(CommandType.InvokeDelegate, twice.Payload[0], 6));
            Assert.Equal(10, Result(CommandType.InvokeDelegate, add.Payload[0], 6));
            // A random GUID is not a cached delegate id, so this call must report the lookup
            // failure.
            Assert.Contains("Delegate not found in cache", Error(Send(CommandType.InvokeDelegate, Guid.NewGuid().ToString(), 1)));
        }

        [Fact]
        public void PassedDelegateCallsBackThroughTheInterpreter()
        {
            var twice = Send(CommandType.GetStaticMethodAsDelegate, TypeOf(SampleType), "Twice", TypeOf("System.Int32"));

            var passed = Send(CommandType.PassDelegate, twice.Payload[0], (int)RuntimeName.Netcore, TypeOf("System.Int32"), TypeOf("System.Int32"));

            Assert.Equal(CommandType.Reference, passed.CommandType);
            Assert.Equal(42, Result(CommandType.InvokeStaticMethod, TypeOf(SampleType), "Apply", Ref(passed), 21));

            // GetType arguments after the name close a generic type, here HashSet`1 over Int32.
            var set = Ref(Send(CommandType.CreateClassInstance, TypeOf("System.Collections.Generic.HashSet`1", TypeOf("System.Int32"))));
            var add = Send(CommandType.GetInstanceMethodAsDelegate, set, "Add", TypeOf("System.Int32"));
            var passedAdd = Send(CommandType.PassDelegate, add.Payload[0], (int)RuntimeName.Netcore, TypeOf("System.Int32"), TypeOf("System.Boolean"));
            Assert.True((bool)Result(CommandType.InvokeDelegate, passedAdd.Payload[0], 1));
        }

        [Fact]
        public void EventListenerIsCalledWhenTheEventIsRaised()
        {
            var sample = Ref(Send(CommandType.CreateClassInstance, TypeOf(SampleType), 0, "events"));
            var record = Send(CommandType.GetStaticMethodAsDelegate, TypeOf(SampleType), "Record", TypeOf("System.Int32"));

            // A successful AddEventListener answers 0. The listener then shows it was called by
            // writing the static field EventValue.
            Assert.Equal(0, Result(CommandType.AddEventListener, sample, "Changed", Ref(record)));
            Send(CommandType.InvokeInstanceMethod, sample, "Raise", 77);

            Assert.Equal(77, Result(CommandType.GetStaticField, TypeOf(SampleType), "EventValue"));
            Assert.Contains("Event 'Missing' not found", Error(Send(CommandType.AddEventListener, sample, "Missing", Ref(record))));
        }

        [Fact]
        public void ListenerOfAnotherDelegateTypeIsConvertedToTheEventsType()
        {
            var sample = Ref(Send(CommandType.CreateClassInstance, TypeOf(SampleType), 0, "announce"));
            // Notice takes an object and an int, so the receiver must convert it to the event's
            // own delegate type before subscribing.
            var notice = Send(CommandType.GetStaticMethodAsDelegate, TypeOf(SampleType), "Notice", TypeOf("System.Object"), TypeOf("System.Int32"));

            Assert.Equal(0, Result(CommandType.AddEventListener, sample, "Announced", Ref(notice)));
            Send(CommandType.InvokeInstanceMethod, sample, "Raise", 88);

            Assert.Equal(88, Result(CommandType.GetStaticField, TypeOf(SampleType), "EventValue"));
        }

        [Fact]
        public void AsyncOperationResults()
        {
            var answer = Send(CommandType.InvokeStaticMethod, TypeOf(SampleType), "AnswerAsync");
            var wait = Send(CommandType.InvokeStaticMethod, TypeOf(SampleType), "WaitAsync");

            // An async call answers with a reference. GetAsyncOperationResult yields the awaited
            // value, or an empty Value payload when the operation has no result.
            Assert.Equal(new object[] { 42 }, Send(CommandType.GetAsyncOperationResult, Ref(answer)).Payload);
            var done = Send(CommandType.GetAsyncOperationResult, Ref(wait));
            Assert.Equal(CommandType.Value, done.CommandType);
            Assert.Empty(done.Payload);
        }

        [Fact]
        public void RegisterForUpdateAnswersItsObject()
        {
            Assert.Equal("watched", Result(CommandType.RegisterForUpdate, "watched", Guid.NewGuid().ToString()));
        }
    }
}
