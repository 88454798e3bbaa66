/*
 * Builds a cast request as a nested command instead of converting any value itself.
 */
namespace Ralvevex.Netcore.Utils
{
    public class ExplicitCast
    {
        public object Value { get; private set; }
        public string TargetType { get; private set; }

        public static Command Cast(object value, string type)
        {
            // The type name goes in as an inner GetType command, so it is resolved when the
            // command runs.
            return new Command(RuntimeName.MOCK, CommandType.Cast, new object[] { value, new Command(RuntimeName.MOCK, CommandType.GetType, new object[] { type }) });
        }
    }
}
