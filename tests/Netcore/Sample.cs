/*
 * Gathers test targets of many member kinds in one class: static and instance fields, properties,
 * two events, overloads, generic methods, ref, out and optional parameters, delegate arguments and
 * tasks. Raise fires both events, and the static Record and Notice methods match the signatures of
 * their handlers.
 */
using System;
using System.Threading.Tasks;

namespace Ralvevex.Tests.Netcore
{
    /// <summary>
    /// Members that the bridge tests reach by name through the Receiver.
    /// </summary>
    public class Sample
    {
        public static int StaticField = 1;
        /// <summary>
        /// Starts at 0 and holds the last value passed to Record or Notice.
        /// </summary>
        public static int EventValue;

        public int Field;

        public Sample(int field, string name)
        {
            Field = field;
            Name = name;
        }

        public static string StaticProperty { get; set; } = "initial";

        public string Name { get; set; }

        public event Action<int> Changed;

        public event EventHandler<int> Announced;

        public int Add(int value)
        {
            return Field + value;
        }

        public void Raise(int value)
        {
            // With no subscribers, the null-conditional calls do nothing; Changed always fires
            // before Announced.
            Changed?.Invoke(value);
            Announced?.Invoke(this, value);
        }

        public T Echo<T>(T value)
        {
            return value;
        }

        public static string Greet(string name, string greeting = "Hello")
        {
            return greeting + ", " + name;
        }

        public static void AddTen(ref int value, out int doubled)
        {
            // Doubled is taken before the add, so value 4 yields doubled 8 and value 14.
            doubled = value * 2;
            value += 10;
        }

        public static void Bump(ref int value, int by = 5)
        {
            value += by;
        }

        public static void BumpAround(ref int value, Func<int, int> function, int by = 5)
        {
            // The delegate gets by, not value: value 1, Twice and the default by give 1 + 10 = 11.
            value += function(by);
        }

        public static string Describe(string value)
        {
            return "string";
        }

        public static string Describe(Uri value)
        {
            return "uri";
        }

        public static string Pair<TFirst, TSecond>(TFirst first, TSecond second)
        {
            // Pair(1, "a") infers Int32 and String and returns "Int32,String".
            return typeof(TFirst).Name + "," + typeof(TSecond).Name;
        }

        public static string NameOf<T>()
        {
            return typeof(T).Name;
        }

        public static int Twice(int value)
        {
            return value * 2;
        }

        public static int Apply(Func<int, int> function, int value)
        {
            return function(value);
        }

        public static void Record(int value)
        {
            EventValue = value;
        }

        public static void Notice(object sender, int value)
        {
            EventValue = value;
        }

        public static Task<int> AnswerAsync()
        {
            return Task.Run(() => 42);
        }

        public static async Task WaitAsync()
        {
            await Task.Delay(1);
        }
    }
}
