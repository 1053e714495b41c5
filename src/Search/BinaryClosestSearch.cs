using System;

namespace Brimerix.Search
{
    public static class BinaryClosestSearch
    {
        /// <summary>
        /// Binary search of an ascending array for the element nearest to value; of two elements
        /// equally near, the smaller is taken.
        /// </summary>
        public static T FindClosestValue<T>(T[] sorted, T value) where T : IComparable<T>, IConvertible
        {
            // First index whose element is not below value.
            int low = 0;
            int high = sorted.Length;
            while (low < high)
            {
                int mid = low + (high - low) / 2;
                if (sorted[mid].CompareTo(value) < 0)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid;
                }
            }

            if (low == sorted.Length)
            {
                return sorted[low - 1];
            }
            if (low == 0)
            {
                return sorted[0];
            }
            double below = Convert.ToDouble(value) - Convert.ToDouble(sorted[low - 1]);
            double above = Convert.ToDouble(sorted[low]) - Convert.ToDouble(value);
            return below <= above ? sorted[low - 1] : sorted[low];
        }
    }
}
