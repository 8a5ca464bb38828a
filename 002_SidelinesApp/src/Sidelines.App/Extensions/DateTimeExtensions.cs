using System;

namespace Sidelines.App.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Displays time since in seconds
        /// </summary>
        /// <param name="d">The date time</param>
        /// <param name="rounding">Seconds to round to relative to d (not to DateTime.Now)</param>
        /// <returns></returns>
        public static double SecondsSince(this DateTime d, int rounding = 1)
        {
            // The result is negative when d lies in the future.
            return DateTime.Now.Subtract(d).TotalSeconds.Round(rounding);
        }
        
        /// <summary>
        /// Displays time since in minutes
        /// </summary>
        /// <param name="d">The date time</param>
        /// <param name="rounding">Minutes to round to relative to d (not to DateTime.Now)</param>
        /// <returns></returns>
        public static double MinutesSince(this DateTime d, int rounding = 1)
        {
            return DateTime.Now.Subtract(d).TotalMinutes.Round(rounding);
        }
        
        /// <summary>
        /// Returns the later of the two, and dt2 when they are equal. The comparison uses raw ticks
        /// and ignores Kind, so local and UTC values must not be mixed.
        /// </summary>
        public static DateTime AtLeast(this DateTime dt1, DateTime dt2)
        {
            return (dt1 > dt2) ? dt1 : dt2;
        }

        /// <summary>
        /// Will display elapsed time between the DateTime provided and DateTime.Now
        /// e.g. 11m 25s
        /// </summary>
        /// <param name="date">The date</param>
        /// <param name="noPrefix">Whether to supress "in" like "in 10m 20s"</param>
        /// <returns>String with built TimeSpan</returns>
        public static string TimeTo(this DateTime date, bool noPrefix = false)
        {
            // Meant for future dates. TimeSinceOrTo sends past dates to TimeSince instead.
            return $"{(noPrefix ? string.Empty : "in ")}{(date - DateTime.Now).BuildTimeToString()}";
        }

        /// <summary>
        /// Will display elapsed time since the DateTime provided
        /// e.g. 11m 25s
        /// </summary>
        /// <param name="date">The date</param>
        /// <param name="noPostfix">Whether to supress " ago" like "10m 20s ago"</param>
        /// <param name="padLeft">Whether to include 00: for balanced short time. If false will be unevenly spaced </param>
        /// <returns>String with built TimeSpan</returns>
        public static string TimeSince(this DateTime date, bool noPostfix = true, bool padLeft = false)
        {
            var suffix = noPostfix ? string.Empty : " ago";
            var span = DateTime.Now.Subtract(date);
            return $"{span.BuildTimeToString(padLeft)}{suffix}";
        }

        /// <summary>
        /// Since or To depending whether the date is larger than Now
        /// </summary>
        /// <param name="date">The date</param>
        /// <param name="noPrefix">Whether to supress the "in" in case of DateTime.Now being earlier than the date, e.g. "in 10m 20s"</param>
        /// <param name="noPostfix">Whether to supress the " ago" in case of DateTime.Now being later than the date,e.g. "10m 20s ago"</param>
        /// <returns></returns>
        public static string TimeSinceOrTo(this DateTime date, bool noPrefix = false, bool noPostfix = false)
        {
            // MinValue is treated as "not set" and shown as N/A rather than as a span of many
            // centuries.
            if (date == DateTime.MinValue) return "N/A";

            // A date equal to Now goes to the since branch, giving "0s ago". padLeft is never
            // passed on, so this path is always unpadded.
            return date > DateTime.Now ?
                TimeTo(date, noPrefix) :
                TimeSince(date, noPostfix);
        }


        /// <summary>
        /// The UTC variants compare against UtcNow, and Kind is not checked. The caller must pass a
        /// UTC value, or the span is off by the local offset.
        /// </summary>
        private static string TimeToUtc(this DateTime dateUtc, bool noPrefix = false)
        {
            return $"{(noPrefix ? string.Empty : "in ")}{(dateUtc - DateTime.UtcNow).BuildTimeToString()}";
        }

        private static string TimeSinceUtc(this DateTime dateUtc, bool noPostfix = true, bool padLeft = false)
        {
            var suffix = noPostfix ? string.Empty : " ago";
            var span = DateTime.UtcNow.Subtract(dateUtc);
            return $"{span.BuildTimeToString(padLeft)}{suffix}";
        }

        /// <summary>
        /// Rounds to nearest hour if the minute is one or two minutes off either way
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static DateTime RoundToNearestHourIfClose(this DateTime dateTime)
        {
            // Only minutes 58, 59, 1 and 2 are snapped. Seconds are zeroed, but milliseconds are
            // kept. Snapping from 23:58 or 23:59 moves the value into the next day. Example:
            // 14:59:30 becomes 15:00:00, and 14:02:45 becomes 14:00:00.
            if (dateTime.Minute == 59)
            {
                return dateTime.AddMinutes(1).AddSeconds(-(dateTime.Second));
            }
            if (dateTime.Minute == 58)
            {
                return dateTime.AddMinutes(2).AddSeconds(-(dateTime.Second));
            }
            if (dateTime.Minute == 1)
            {
                return dateTime.AddMinutes(-1).AddSeconds(-(dateTime.Second));
            }
            if (dateTime.Minute == 2)
            {
                return dateTime.AddMinutes(-2).AddSeconds(-(dateTime.Second));
            }
            else
            {
                return dateTime;
            }
        }

        /// <summary>
        /// Get the Short Date
        /// </summary>
        public static string ShortDate(this DateTime dateTime)
        {
            // The day is padded to two digits, as in "05 Jan". MMM follows the current culture's
            // month abbreviations.
            return $"{dateTime.Day.Width(2)} {dateTime:MMM}";
        }

        /// <summary>
        /// Get the long date e.g. 15 Jan 2002
        /// </summary>
        public static string LongDate(this DateTime dateTime)
        {
            return $"{dateTime.Day.Width(2)} {dateTime:MMM} {dateTime:yyyy}";
        }

        /// <summary>
        /// Format follows the current culture, so it can be 12h or 24h.
        /// </summary>
        public static string ShortTime(this DateTime dateTime) => dateTime.ToShortTimeString();

        /// <summary>
        /// Get the Short Date and Time
        /// </summary>
        public static string ShortDateTime(this DateTime dateTime)
        {
            return $"{dateTime.Day.Width(2)} {dateTime:MMM} {dateTime.ToShortTimeString()}";
        }

        /// <summary>
        /// Since or To depending whether the date is larger than Now in Utc
        /// </summary>
        /// <param name="dateUtc">The date in Utc</param>
        /// <param name="noPrefix">Whether to supress the "in" in case of DateTime.Now being earlier than the date, e.g. "in 10m 20s"</param>
        /// <param name="noPostfix">Whether to supress the " ago" in case of DateTime.Now being later than the date,e.g. "10m 20s ago"</param>
        /// <returns></returns>
        public static string TimeSinceOrToUtc(this DateTime dateUtc, bool noPrefix = false, bool noPostfix = false)
        {
            if (dateUtc == DateTime.MinValue) return "N/A";

            return dateUtc > DateTime.UtcNow ?
                TimeToUtc(dateUtc, noPrefix) :
                TimeSinceUtc(dateUtc, noPostfix);
        }

        /// <summary>
        /// Will build a useful TimeSpan such as 01h 02m 15s based on the passed in TimeSpan
        /// </summary>
        /// <param name="timeSpan">The TimeSpan</param>
        /// <param name="padAllLeft">Basically whether to have the left two padded to get even spacing - will display 00h?</param>
        /// <param name="padSecondsLeft">Same as above but for just the seconds</param>
        /// <returns></returns>
        public static string BuildTimeToString(this TimeSpan timeSpan, bool padAllLeft = false, bool padSecondsLeft = false)
        {
            // Seconds, minutes and hours are rounded and then rolled over so that they
            // never go beyond 59, 59 and 23 respectively.

            int CutDecimals(double g)
            {
                return Convert.ToInt32(Math.Floor(g));
            }


            // Each unit is the fractional part of the next larger unit, scaled down. Example:
            // 3735s is 0.0432292 days. That gives hours 1.0375, minutes 2.25 and seconds 15, so
            // the output is "1h 2m".
            double weeks = timeSpan.TotalDays / 7;
            // Rounding to 6 places at each step absorbs floating error. Without it, a value like
            // 2.9999999 would floor to 2 and lose a whole unit.
            double days = Math.Round((weeks - CutDecimals(weeks)) * 7, 6);
            double hours = Math.Round((days - CutDecimals(days)) * 24, 6);
            double minutes = Math.Round((hours - CutDecimals(hours)) * 60, 6);
            double seconds = Math.Round((minutes - CutDecimals(minutes)) * 60, 6);
            weeks = CutDecimals(weeks);
            days = CutDecimals(days);
            hours = CutDecimals(hours);
            minutes = CutDecimals(minutes);
            // Only seconds are rounded to the nearest whole number, so they can reach 60. The
            // rollovers below handle that.
            seconds = Math.Round(seconds, 0);
            var result = "";
            //Check for rollovers
            if (seconds > 59)
            {
                seconds = 0;
                minutes = Math.Floor(minutes + 1D);
            }
            if (minutes > 59)
            {
                minutes = 0;
                hours = Math.Floor(hours + 1D);
            }
            if (hours > 23)
            {
                hours = 0;
                days = Math.Floor(days + 1D);
            }
            //build up the string top down
            if (weeks > 0)
            {
                result = $"{weeks.PadLeftIf(padAllLeft)}w";
                result += $" {days.PadLeftIf(padAllLeft)}d";
            }
            else if (days > 0)
            {
                result = $"{days.PadLeftIf(padAllLeft)}d";
                result += $" {hours.PadLeftIf(padAllLeft)}h";
            }
            else if (hours > 0)
            {
                result = $"{hours.PadLeftIf(padAllLeft)}h";
                result += $" {minutes.PadLeftIf(padAllLeft)}m";
            }
            else if (minutes > 0)
            {
                result = $"{minutes.PadLeftIf(padAllLeft)}m";
                // padSecondsLeft only has an effect when the span is under an hour.
                result += $" {seconds.PadLeftIf(padAllLeft || padSecondsLeft)}s";
            }
            else
            {
                result = $"{seconds.PadLeftIf(padAllLeft || padSecondsLeft)}s";
            }
            return result;
        }
    }
}
