/*
 * Numeric helpers for clamping, range checks, rounding and turning numbers into display text. The
 * clamps come as AtLeast/AtMost pairs for each numeric type and can be chained to form a range.
 * The formatting methods build on NiceNumber, which uses the current culture's group and decimal
 * characters. ShortNum combines NiceNumber and AtMost to produce compact k/m/b strings.
 */
using System;
using System.Threading;

namespace Sidelines.App.Extensions
{
    public static class NumberExtensions
    {
        public static long AtLeast(
            this long l,
            long minValue)
        {
            return (l < minValue ? minValue : l);
        }

        public static long AtMost(
            this long l,
            long maxValue)
        {
            return (l > maxValue ? maxValue : l);
        }

        public static int AtLeast(
            this int i,
            int minValue)
        {
            return (i < minValue ? minValue : i);
        }

        public static int AtMost(
            this int i,
            int maxValue)
        {
            return (i > maxValue ? maxValue : i);
        }

        /// <summary>
        /// Both ends are inclusive: 5.IsBetween(1, 5) is true.
        /// </summary>
        public static bool IsBetween(
            this int i,
            int minValue,
            int maxValue)
        {
            return i >= minValue && i <= maxValue;
        }

        public static short AtLeast(
            this short s,
            short minVal)
        {
            return (s < minVal ? minVal : s);
        }

        public static short AtMost(
            this short s,
            short maxVal)
        {
            return (s > maxVal ? maxVal : s);
        }

        public static double AtLeast(
            this double d,
            double minValue)
        {
            return (d < minValue ? minValue : d);
        }

        public static double AtMost(
            this double d,
            double maxValue)
        {
            return (d > maxValue ? maxValue : d);
        }

        /// <summary>
        /// The byte overloads return int, so the result needs a cast before it can be assigned back
        /// to a byte.
        /// </summary>
        public static int AtLeast(
            this byte i,
            byte atLeastValue)
        {
            return (i < atLeastValue ? atLeastValue : i);
        }

        public static int AtMost(
            this byte i,
            byte atMostValue)
        {
            return (i > atMostValue ? atMostValue : i);
        }

        /// <summary>
        /// Pads the number's text to the given width, with zeros on the left by default: 7.Width(3)
        /// is "007". Text that is already longer than width is left as is.
        /// </summary>
        public static string Width(
            this int i,
            int width,
            bool padRight = false,
            char paddingChar = '0')
        {
            return padRight
                ? i.ToString().PadRight(width, paddingChar)
                : i.ToString().PadLeft(width, paddingChar);
        }

        public static string NiceWithPlusOrMinus(
            this int i)
        {
            // Zero and negative numbers get no plus sign; negatives keep the minus from
            // NiceNumber. With comma grouping, 1500 gives "+1,500".
            return i > 0 ? $"+{i.NiceNumber()}" : i.NiceNumber();
        }

        public static string NiceWithPlusOrMinus(
            this short s)
        {
            return s > 0 ? $"+{s.NiceNumber()}" : s.NiceNumber();
        }

        public static string NiceWithPlusOrMinus(
            this byte b)
        {
            return b > 0 ? $"+{b}" : $"{b}";
        }

        public static double Round(
            this double d,
            int numDecimals)
        {
            // Midpoints round away from zero: 2.5.Round(0) is 3, where Math.Round's default would
            // give 2.
            return Math.Round(d, numDecimals, MidpointRounding.AwayFromZero);
        }

        public static string PadLeftIf(
            this double d,
            bool condition,
            int padLength = 2,
            char padChar = '0')
        {
            // Pads the whole default ToString text, so 5 with padLength 2 becomes "05".
            return condition
                ? d.ToString().PadLeft(padLength, padChar)
                : $"{d}";
        }

        public static double MultiplierToPercent(
            this double d)
        {
            // A multiplier of 1.25 becomes 25, and 0.8 becomes about -20 because of floating-point
            // rounding.
            return (d - 1) * 100.0;
        }

        public static string PrefixPositiveNumberWithPlus(
            this double d)
        {
            // Zero counts as positive and is shown as "+0". NaN fails d >= 0 and is printed
            // without a sign.
            return !(d >= 0)
                ? $"{d}"
                : $"+{d}";
        }

        public static string PluralMaybe(
            this int i)
        {
            // Every count except exactly 1, including 0 and negatives, takes the plural suffix.
            return i != 1
                ? "s"
                : string.Empty;
        }

        public static int ToInt(
            this double d)
        {
            // Caps the value at int.MaxValue before converting. Convert rounds to the nearest
            // integer with ties to even, so 2.5 gives 2.
            return Convert.ToInt32(Math.Min(int.MaxValue, d));
        }

        public static long ToInt64(
            this double d)
        {
            return Convert.ToInt64(Math.Min(long.MaxValue, d));
        }

        public static string NiceNumber(
            this short number)
        {
            return number.ToString("N0");
        }

        public static string NiceNumber(
            this int number)
        {
            return number.ToString("N0");
        }

        public static string NiceNumber(
            this long number)
        {
            return number.ToString("N0");
        }

        public static string NiceNumber(
            this double number,
            int rounding = 1)
        {
            // Rounds away from zero first, so the N format shows the same digits that Round would.
            // With comma grouping, 1234.56 at rounding 1 gives "1,234.6".
            return Math.Round(number, rounding, MidpointRounding.AwayFromZero).ToString($"N{rounding}");
        }

        public static string ShortNum(
            this int value,
            int? decimals = null)
        {
            return ShortNum(Convert.ToInt64(value), decimals);
        }

        public static string ShortNum(
            this short value,
            int? decimals = null)
        {
            return ShortNum(Convert.ToInt64(value), decimals);
        }

        public static string ShortNum(
            this long value,
            int? maxNumDecimals = null)
        {
            // cover negative numbers
            if (value < 0)
                return "-" + ShortNum(Math.Abs(value), maxNumDecimals);

            // Values under 1000 stay the whole number formatted with grouping and no decimals.
            var curValue = (double)value;
            var str = curValue.NiceNumber(0);

            // Each tier divides by 1000 and chooses decimals by size: two below 10, one below 100,
            // none otherwise, capped by maxNumDecimals. Example: 1234567 becomes 1234.567,
            // formatted as "1,235k"; that value is still at least 1000, so it becomes 1.234567,
            // formatted as "1.23m".
            if (curValue >= 1000)
            {
                curValue *= 0.001;
                var numDecimals = curValue < 10
                    ? 2
                    : (curValue < 100 ? 1 : 0);
                var numDecimals2 = (numDecimals).AtMost(maxNumDecimals ?? 99);
                str = curValue.NiceNumber(numDecimals2) + "k";

                if (curValue >= 1000)
                {
                    curValue *= 0.001;
                    var numDecimals5 = curValue < 10
                        ? 2
                        : (curValue < 100 ? 1 : 0);
                    var numDecimals6 = (numDecimals5).AtMost(maxNumDecimals ?? 99);
                    str = curValue.NiceNumber(numDecimals6) + "m";

                    if (curValue >= 1000)
                    {
                        curValue *= 0.001;
                        var numDecimals7 = curValue < 10
                            ? 2
                            : (curValue < 100 ? 1 : 0);
                        var numDecimals8 = (numDecimals7).AtMost(maxNumDecimals ?? 99);
                        str = curValue.NiceNumber(numDecimals8) + "b";
                    }
                }
            }

            // Removes zero decimals left by the fixed-decimal format: 2000 goes from "2.00k" to
            // "2k", 10000 from "10.0k" to "10k", and 1500 from "1.50k" to "1.5k". The last three
            // branches drop a single zero only when a separator is present, so "100k" keeps its
            // zeros.
            if (str.EndsWith(DecimalSeparator + "00k"))
                str = str.Substring(0, str.Length - 4) + "k";
            else if (str.EndsWith(DecimalSeparator + "00m"))
                str = str.Substring(0, str.Length - 4) + "m";
            else if (str.EndsWith(DecimalSeparator + "00b"))
                str = str.Substring(0, str.Length - 4) + "b";
            else if (str.EndsWith(DecimalSeparator + "0k"))
                str = str.Substring(0, str.Length - 3) + "k";
            else if (str.EndsWith(DecimalSeparator + "0m"))
                str = str.Substring(0, str.Length - 3) + "m";
            else if (str.EndsWith(DecimalSeparator + "0b"))
                str = str.Substring(0, str.Length - 3) + "b";
            else if (str.Contains(DecimalSeparator) && str.EndsWith("0k"))
                str = str.Substring(0, str.Length - 2) + "k";
            else if (str.Contains(DecimalSeparator) && str.EndsWith("0m"))
                str = str.Substring(0, str.Length - 2) + "m";
            else if (str.Contains(DecimalSeparator) && str.EndsWith("0b"))
                str = str.Substring(0, str.Length - 2) + "b";

            return str;
        }

        /// <summary>
        /// Read once when the class is initialized, from the culture of the thread that triggers
        /// that initialization. The trimming in ShortNum matches against this value.
        /// </summary>
        static readonly string DecimalSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
    }
}
