/*
 * Null-tolerant string helpers for trimming, slicing, case-insensitive comparison, pluralizing and
 * small word edits. Most of them return an empty string instead of throwing on null input. Several
 * are built on each other: DefaultTo serves Plur and WithoutEmailDomain, and IsEmpty serves
 * IsNotEmpty.
 */
using System;
using System.Linq;

namespace Sidelines.App.Extensions
{
    public static class StringExtensions
    {
        public static string WithoutEmailDomain(
            this string str)
        {
            var domainSepIdx = str.DefaultTo(string.Empty).IndexOf('@');
            // Keeps the text up to and including the '@', so "name@host" becomes "name@". The text
            // is returned unchanged when there is no '@', when '@' is the first character, or when
            // nothing follows it. Null stays null.
            return (domainSepIdx <= 0 || str.Length <= domainSepIdx + 1)
                ? str
                : str.Substring(0, domainSepIdx + 1 - 0);
        }

        public static string PrependWith(
            this string str,
            string text)
        {
            // Returns an empty string, not just the prefix, when str is null or empty. For
            // example, "5".PrependWith("#") is "#5".
            return string.IsNullOrEmpty(str)
                ? string.Empty
                : $"{text}{str}";
        }

        public static string OrEmpty(
            this string str)
        {
            return str ?? string.Empty;
        }

        public static string DefaultTo(
            this string str,
            string defaultValue)
        {
            // An empty string counts as missing as well as null, but whitespace does not.
            return (string.IsNullOrEmpty(str))
                ? defaultValue
                : str;
        }

        public static string Plur(
            this string text,
            int count,
            string pluralWordOverride = null)
        {
            // Without an override the word gets an "s": "goal".Plur(0) is "goals". An empty
            // override also falls back to this.
            return count == 1
                ? text
                : pluralWordOverride.DefaultTo(text + "s");
        }

        public static string ToLowerSafe(
            this string str)
        {
            return str?.ToLower() ?? string.Empty;
        }

        public static string ToUpperSafe(
            this string str)
        {
            return str?.ToUpper() ?? string.Empty;
        }


        public static string ReplaceSafe(
            this string str,
            string textToReplace,
            string replacement)
        {
            // Null input becomes an empty string. An empty search text or a null replacement
            // leaves the string unchanged.
            return str != null
                    ? !string.IsNullOrEmpty(textToReplace)
                        ? replacement != null
                            ? str.Replace(textToReplace, replacement)
                            : str
                        : str
                    : string.Empty;
        }

        public static string SubstrSafe(
            this string str,
            int startIdx,
            int length = -0)
        {
            // A length of 0 (the default) means "up to the end".
            if (string.IsNullOrEmpty(str))
                return string.Empty;

            // Example: "abcdef".SubstrSafe(2, 3) is "cde". When the range runs past the end, as in
            // "abc".SubstrSafe(2, 5), the result is "c". A start beyond the end gives an empty
            // string.
            if (str.Length <= length + startIdx)
                return startIdx > 0 ? str.Substring(Math.Min(startIdx, str.Length)) : str;

            return length > 0 ? str.Substring(startIdx, length) : str.Substring(startIdx);
        }

        public static bool IsEmpty(
            this string str)
        {
            // Whitespace-only text counts as empty.
            return string.IsNullOrEmpty(str) || str.Trim().Length < 1;
        }

        public static bool IsNotEmpty(
            this string str)
        {
            return !IsEmpty(str);
        }

        public static string Snip(
            this string str,
            int maxLengthIncludingSuffix,
            string suffix = "...")
        {
            // The suffix counts toward the limit, so "abcdefghij".Snip(6) is "abc...". A limit
            // shorter than the suffix gives just the suffix.
            return str == null || str.Length <= maxLengthIncludingSuffix
                ? str
                : str.Substring(0, Math.Max(0, maxLengthIncludingSuffix - suffix.Length)) + suffix;
        }

        public static bool EqualsCi(
            this string str1,
            string str2)
        {
            // Two nulls are equal, and a null never equals a non-null string.
            return
                (str1 == null && str2 == null)
                || (str1 != null && str2 != null && string.Equals(str1, str2, StringComparison.InvariantCultureIgnoreCase));
        }

        public static bool ContainsCi(
            this string str1,
            string str2)
        {
            // Null on either side gives false.
            return
                (str1 != null && str2 != null && str1.Contains(str2, StringComparison.InvariantCultureIgnoreCase));
        }

        public static bool StartsWithCi(
            this string str1,
            string str2)
        {
            return
                (str1 != null && str2 != null && str1.StartsWith(str2, StringComparison.InvariantCultureIgnoreCase));
        }

        public static string TrimSafe(
            this string str)
        {
            return str?.Trim() ?? string.Empty;
        }

        public static string FirstToUpper(
            this string str)
        {
            // Only the first character changes: "ball game" becomes "Ball game".
            return !string.IsNullOrEmpty(str)
                ? str[0].ToString().ToUpper() + str.Substring(1)
                : string.Empty;
        }

        public static string FirstWord(
            this string str)
        {
            // Splits on single spaces, so a leading space makes the first word empty.
            return str?.Split(' ').FirstOrDefault() ?? string.Empty;
        }

        public static string LastWord(
            this string str)
        {
            return str?.Split(' ').LastOrDefault() ?? string.Empty;
        }

        public static string RemoveWordAtIndex(
            this string str,
            int index)
        {
            if (str == null)
                return string.Empty;

            // Splitting drops empty entries, so the rebuilt string has single spaces: removing
            // index 1 from "a  b c" gives "a c". An out-of-range index returns the original text
            // untouched.
            var arr = str.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            if (index < 0 || index > arr.Length - 1)
                return str;

            var newStr = string.Empty;
            for (var j = 0; j < arr.Length; j++)
            {
                if (j == index)
                    continue;

                if (newStr.IsNotEmpty())
                    newStr += " ";

                newStr += arr[j];
            }

            return newStr;
        }

        public static string Genitive(
            this string owner)
        {
            // Names ending in a lowercase s or z get only an apostrophe: "James" gives "James'",
            // and "Tom" gives "Tom's".
            return owner != null
                ? owner.EndsWith("s") || owner.EndsWith("z") ? $"{owner}'" : $"{owner}'s"
                : string.Empty;
        }
    }
}
