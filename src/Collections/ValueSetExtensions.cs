using Windows.Foundation.Collections;

namespace Brimerix.Collections
{
    public static class ValueSetExtensions
    {
        /// <summary>
        /// True and the value when the key is there and holds a T; else false and default.
        /// </summary>
        public static bool TryGetValueTyped<T>(this ValueSet valueSet, string key, out T value)
        {
            if (valueSet.TryGetValue(key, out object found) && found is T typed)
            {
                value = typed;
                return true;
            }
            value = default;
            return false;
        }
    }
}
