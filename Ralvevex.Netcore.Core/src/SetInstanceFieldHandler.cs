/*
 * Sets a named public field or property on an object taken from the command payload and returns 0
 * on success. When the object's type has neither member, it throws an ArgumentException whose
 * message lists the type's public field and property names, so the caller can see which names
 * exist.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    [ExcludeFromCodeCoverage]
    internal class SetInstanceFieldHandler : AbstractHandler
    {
        /// <summary>
        /// The payload holds the target object, the member name and the new value, in that order.
        /// Any elements past the third are ignored.
        /// </summary>
        private int requiredParametersCount = 3;

        internal override dynamic Process(Command command)
        {
            try
            {
                if (command.Payload.Length < requiredParametersCount)
                {
                    throw new ArgumentException(GetType().FullName + " parameters mismatch");
                }

                // A null target makes GetType throw NullReferenceException, and the filtered
                // handler below does not catch it.
                object instance = command.Payload[0];
                string fieldName = (string) command.Payload[1];
                object paramValue = command.Payload[2];

                try
                {
                    // Fields are tried before properties, so a field wins when both share the
                    // name.
                    FieldInfo field = instance.GetType().GetField(fieldName);
                    if (field != null)
                    {
                        field.SetValue(instance, paramValue);
                        return 0;
                    }

                    PropertyInfo property = instance.GetType().GetProperty(fieldName);
                    if (property != null)
                    {
                        property.SetValue(instance, paramValue);
                        return 0;
                    }

                    // Thrown with no message only to reach the listing handler below.
                    throw new ArgumentException();
                }
                catch (ArgumentException) when (instance.GetType().GetField(fieldName) == null && instance.GetType().GetProperty(fieldName) == null)
                {
                    var fields = instance.GetType().GetFields();
                    var properties = instance.GetType().GetProperties();

                    StringBuilder sb = new StringBuilder(fieldName + " not found in class " + instance.GetType().Name +
                                                         ". Available fields:\n");
                    foreach (var field in fields)
                    {
                        sb.AppendLine(field.Name);
                    }

                    sb.AppendLine("Available properties:");

                    foreach (var property in properties)
                    {
                        sb.AppendLine(property.Name);
                    }

                    throw new ArgumentException(sb.ToString());
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
