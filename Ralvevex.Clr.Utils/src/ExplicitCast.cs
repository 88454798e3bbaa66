/*
 * Packages a value and a type name into a CLR Cast command.
 */
namespace Ralvevex.Clr.Utils
{
    public class ExplicitCast
    {
        public object Value { get; private set; }
        public string TargetType { get; private set; }

        private ExplicitCast(object value, string type)
        {
            Value = value;
            TargetType = type;
        }

        public static Command Cast(object value, string type)
        {
            // The type name goes inside a nested GetType command, which becomes the second
            // argument after the value.
            return new Command(RuntimeName.Clr, CommandType.Cast, new object[] { 
                value, 
                new Command(RuntimeName.Clr, CommandType.GetType, new object[] { type }) 
            });
        }
    }
}
