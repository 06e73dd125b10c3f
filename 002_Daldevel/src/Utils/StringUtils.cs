using System;
using System.Collections.Generic;

namespace Daldevel.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Every index at which value starts in text, overlapping matches included, compared
        /// ordinally; an empty value matches nowhere.
        /// </summary>
        public static int[] IndexOfAll(string text, string value)
        {
            var indexes = new List<int>();
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(value))
            {
                return indexes.ToArray();
            }

            for (var index = text.IndexOf(value, StringComparison.Ordinal); index != -1; index = text.IndexOf(value, index + 1, StringComparison.Ordinal))
            {
                indexes.Add(index);
            }

            return indexes.ToArray();
        }
    }
}
