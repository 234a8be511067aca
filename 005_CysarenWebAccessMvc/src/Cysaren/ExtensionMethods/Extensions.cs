using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Cysaren.ExtensionMethods
{
    public static class StringExtensions
    {
        public static string FormatString(this string pFormat, params object[] pArguments)
        {
            return string.Format(CultureInfo.InvariantCulture, pFormat, pArguments);
        }

        public static bool IsNullOrEmpty(this string pValue)
        {
            return string.IsNullOrEmpty(pValue);
        }
    }

    public static class CollectionExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> pItems, Action<T> pAction)
        {
            foreach (T lItem in pItems)
            {
                pAction(lItem);
            }
        }

        public static void AddRange<T>(this ICollection<T> pCollection, IEnumerable<T> pItems)
        {
            foreach (T lItem in pItems)
            {
                pCollection.Add(lItem);
            }
        }
    }

    public static class TimeSpanExtensions
    {
        /// <summary>
        /// A readable length of time, e.g. "3 days" or "3 d 4 h", from the largest non-zero unit on.
        /// </summary>
        /// <param name="pTimeSpan">The length of time.</param>
        /// <param name="pUnitCount">How many units are named at most.</param>
        /// <param name="pShortUnits">Whether units are abbreviated (d, h, min, s).</param>
        /// <param name="pSkipZeroUnits">Whether units with the value 0 are left out.</param>
        public static string ToString(this TimeSpan pTimeSpan, int pUnitCount, bool pShortUnits, bool pSkipZeroUnits)
        {
            TimeSpan lDuration = pTimeSpan.Duration();
            var lUnits = new[]
            {
                Tuple.Create(lDuration.Days, "d", "day"),
                Tuple.Create(lDuration.Hours, "h", "hour"),
                Tuple.Create(lDuration.Minutes, "min", "minute"),
                Tuple.Create(lDuration.Seconds, "s", "second"),
            };
            IEnumerable<Tuple<int, string, string>> lUsed = lUnits.SkipWhile(u => u.Item1 == 0);
            if (pSkipZeroUnits)
            {
                lUsed = lUsed.Where(u => u.Item1 != 0);
            }

            List<string> lParts = lUsed.Take(Math.Max(1, pUnitCount))
                .Select(u => u.Item1.ToString(CultureInfo.CurrentCulture) + " " + (pShortUnits ? u.Item2 : u.Item3 + (u.Item1 == 1 ? string.Empty : "s")))
                .ToList();
            return lParts.Count == 0 ? "0 " + (pShortUnits ? "s" : "seconds") : string.Join(" ", lParts);
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The exception at the end of the chain of inner exceptions.
        /// </summary>
        public static Exception GetInnermostException(this Exception pException)
        {
            Exception lException = pException;
            while (lException != null && lException.InnerException != null)
            {
                lException = lException.InnerException;
            }

            return lException;
        }
    }
}
