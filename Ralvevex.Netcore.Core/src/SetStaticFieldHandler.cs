/*
 * Sets a named public static field or property on a Type passed in the payload, checking fields
 * first, and returns 0 on success. If the type has no member with that name, it throws an
 * ArgumentException whose message lists the type's public field and property names, so the caller
 * can correct the name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    [ExcludeFromCodeCoverage]
    internal class SetStaticFieldHandler : AbstractHandler
    {
        /// <summary>
        /// The payload order is Type, member name, new value. A first element that is not a Type
        /// fails the cast with InvalidCastException.
        /// </summary>
        private int requiredParametersCount = 3;

        internal override dynamic Process(Command command)
        {
            try
            {
                if (command.Payload.Length < requiredParametersCount)
                {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }

                Type type = (Type) command.Payload[0];
                string fieldName = (string) command.Payload[1];
                object paramValue = command.Payload[2];

                try
                {
                    // The default lookup also matches public instance members. Setting one of
                    // those with a null target throws TargetException rather than the listing
                    // error.
                    FieldInfo field = type.GetField(fieldName);
                    if (field != null)
                    {
                        // Null target because the member is static.
                        field.SetValue(null, paramValue);
                        return 0;
                    }

                    PropertyInfo property = type.GetProperty(fieldName);
                    if (property != null)
                    {
                        property.SetValue(null, paramValue);
                        return 0;
                    }

                    // Thrown only to reach the handler that lists the available members.
                    throw new ArgumentException();
                }
                catch (ArgumentException) when (type.GetField(fieldName) == null && type.GetProperty(fieldName) == null)
                {
                    var fields = type.GetFields();
                    var properties = type.GetProperties();

                    StringBuilder sb = new StringBuilder(fieldName + " not found in class " + type.Name +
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
