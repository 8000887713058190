// Internal helper of the DeltaDNA stand-in: turns event parameters into plain dictionaries and
// lists, and writes them as JSON for the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DeltaDNA
{
    /// <summary>A parameter value that has a plain (dictionary and list) form.</summary>
    internal interface IEventValue
    {
        object ToPlain();
    }

    internal static class EventJson
    {
        internal static object Plain(object value)
        {
            return value is IEventValue eventValue ? eventValue.ToPlain() : value;
        }

        internal static Dictionary<string, object> Plain(Dictionary<string, object> values)
        {
            return values.ToDictionary(pair => pair.Key, pair => Plain(pair.Value));
        }

        internal static string Write(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case string text:
                    return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                case bool flag:
                    return flag ? "true" : "false";
                case IDictionary<string, object> map:
                    return "{" + string.Join(",", map.Select(pair => Write(pair.Key) + ":" + Write(pair.Value))) + "}";
                case IEnumerable<object> list:
                    return "[" + string.Join(",", list.Select(Write)) + "]";
                case IFormattable number:
                    return number.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return Write(value.ToString());
            }
        }
    }
}
