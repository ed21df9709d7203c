/*
 * Builds short, readable type names for diagnostics. Generic types are written in C# angle-bracket
 * form by recursing into their arguments through one shared StringBuilder.
 */
using System;
using System.Linq;
using System.Text;

namespace Talnovia.ServiceModel
{
    public static class DiagnosticUtils
    {
        public static string FormatType(Type type, bool includeNamespace = false)
        {
            if (type == null)
            {
                // A null type stands for every type, so it prints as ALL.
                return "ALL";
            }
            else
            {
                StringBuilder result = new StringBuilder();
                FormatType(result, type, includeNamespace);
                return result.ToString();
            }
        }

        private static void FormatType(StringBuilder result, Type type, bool includeNamespace)
        {
            if (includeNamespace)
            {
                result.Append(type.Namespace).Append('.');
            }

            if (type.IsGenericType)
            {
                // Drops the backtick arity suffix, so List`1 becomes List.
                result.Append(type.GetGenericTypeDefinition().Name.Split('`')[0]);
                result.Append('<');

                Type[] args = type.GetGenericArguments();
                for (int i = 0; i < args.Length; i++)
                {
                    if (i > 0)
                    {
                        result.Append(',');
                    }
                    // Only constructed types print their arguments, so an open definition prints
                    // empty slots: Dictionary`2 gives Dictionary<,>.
                    if (type.IsConstructedGenericType)
                    {
                        DiagnosticUtils.FormatType(result, args[i], includeNamespace);
                    }
                }
                result.Append('>');
            }
            else
            {
                result.Append(type.Name);
            }
        }

        /// <summary>
        /// Wraps the runtime type name in brackets, for example [List&lt;String&gt;]. obj must not
        /// be null.
        /// </summary>
        internal static string FormatObject<TObj>(TObj obj) where TObj : class
        {
            Type type = obj.GetType();
            return "[" + DiagnosticUtils.FormatType(type) + "]";
        }
    }
}
