/*
 * Shortens a Guid to its first and last showCharsCount characters joined by "..", or returns the
 * full string when the count is zero, negative or too large.
 */
using System;

namespace Resto.Front.Api.Plugins.Common.Extensions
{
    public static class GuidExtensions
    {
        public static string ToTrimString(this Guid orderId, int showCharsCount = 4)
        {
            var guidString = orderId.ToString();
            // Guid.ToString() gives 36 characters, so half is 18. A count of 4 yields 10
            // characters, and 18 or more returns the whole string.
            if (showCharsCount >= guidString.Length / 2 || showCharsCount <= 0)
            {
                return guidString;
            }
            return $"{guidString.Substring(0, showCharsCount)}..{guidString.Substring(guidString.Length - showCharsCount, showCharsCount)}";
        }
    }
}
