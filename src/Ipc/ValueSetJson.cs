using System.Collections;
using System.Linq;
using Newtonsoft.Json.Linq;
using Windows.Foundation.Collections;

namespace Brimerix.Ipc
{
    /// <summary>
    /// The pipe's mapping between JSON and value sets: an integer is an int, another number a
    /// double, an object a ValueSet, an array of numbers a double[] and another array an object[].
    /// </summary>
    public static class ValueSetJson
    {
        public static ValueSet ToValueSet(JObject json)
        {
            var valueSet = new ValueSet();
            foreach (var property in json.Properties())
            {
                valueSet.Add(property.Name, ToValue(property.Value));
            }
            return valueSet;
        }

        public static JObject ToJson(ValueSet valueSet)
        {
            var json = new JObject();
            foreach (var entry in valueSet)
            {
                json.Add(entry.Key, ToToken(entry.Value));
            }
            return json;
        }

        private static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Integer:
                    return token.Value<int>();
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Object:
                    return ToValueSet((JObject)token);
                case JTokenType.Array:
                    var items = (JArray)token;
                    if (items.All(item => item.Type == JTokenType.Integer || item.Type == JTokenType.Float))
                    {
                        return items.Select(item => item.Value<double>()).ToArray();
                    }
                    return items.Select(ToValue).ToArray();
                default:
                    return ((JValue)token).Value;
            }
        }

        private static JToken ToToken(object value)
        {
            switch (value)
            {
                case ValueSet valueSet:
                    return ToJson(valueSet);
                case string text:
                    return new JValue(text);
                case IEnumerable items:
                    return new JArray(items.Cast<object>().Select(ToToken));
                default:
                    return new JValue(value);
            }
        }
    }
}
