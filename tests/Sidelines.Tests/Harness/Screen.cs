using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Sidelines.Tests.Harness
{
    /// <summary>One screen as the host program prints it: a header line "==== Page[ > top] ====", the texts in tree
    /// order, numbered items as "[N] text" at a line's start or "[N:text]" within a line, then the host's notes
    /// ("!! ..." exceptions, "?? ..." refused lines, "(toast) ...").</summary>
    public sealed class Screen
    {
        /// <summary>
        /// The title is everything between "==== " and " ====". A first line without that frame
        /// leaves Page empty and Top null.
        /// </summary>
        private static readonly Regex Header = new Regex(@"^==== (.*) ====$");
        /// <summary>
        /// Group 1 takes one or more leading "[N] " markers, so "[3] [4] OK" gives items 3 and 4
        /// the same text "OK".
        /// </summary>
        private static readonly Regex LineItems = new Regex(@"^((?:\[\d+\] )+)(.*)$");
        /// <summary>
        /// An inline item's text stops at the first ']', so it can never hold a closing bracket.
        /// </summary>
        private static readonly Regex InlineItem = new Regex(@"\[(\d+):([^\]]*)\]");

        public Screen(string text)
        {
            // Trailing whitespace and newlines are dropped, so the last entry of Lines is never an
            // empty line.
            Text = text.TrimEnd();
            Lines = Text.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            var header = Header.Match(Lines.FirstOrDefault() ?? "");
            var title = header.Success ? header.Groups[1].Value : "";
            // With no " > ", the whole title is the page. With several, only the part before the
            // first one is.
            Page = title.Split(" > ")[0];
            // Everything after the first " > " is kept: "A > B > C" gives Top "B > C".
            Top = title.Contains(" > ") ? title.Substring(title.IndexOf(" > ", StringComparison.Ordinal) + 3) : null;
            // The header is never scanned for items.
            foreach (var line in Lines.Skip(1))
            {
                var m = LineItems.Match(line);
                var rest = m.Success ? m.Groups[2].Value : line;
                if (m.Success)
                    foreach (Match n in Regex.Matches(m.Groups[1].Value, @"\d+"))
                        Items[int.Parse(n.Value)] = InlineItem.Replace(rest, "$2");
                // A number seen again later overwrites the earlier text.
                foreach (Match inline in InlineItem.Matches(rest))
                    Items[int.Parse(inline.Groups[1].Value)] = inline.Groups[2].Value;
            }
        }

        /// <summary>The whole screen as printed.</summary>
        public string Text { get; }

        public IReadOnlyList<string> Lines { get; }

        /// <summary>The lines below the header as read, without the items' numbers.</summary>
        public IEnumerable<string> Texts => Lines.Skip(1).Select(l => InlineItem.Replace(LineItems.Replace(l, "$2"), "$2"));

        /// <summary>The shown page's class name (e.g. "HomeTabOverview"; for tabs the current tab's page).</summary>
        public string Page { get; }

        /// <summary>What covers the page: "account chooser", a dialog kind ("alert", "confirm", "prompt",
        /// "actionsheet") or a popup's class name; null when the page itself is shown.</summary>
        public string Top { get; }

        /// <summary>The numbered items: number → text.</summary>
        public SortedDictionary<int, string> Items { get; } = new SortedDictionary<int, string>();

        public IEnumerable<string> Errors => Lines.Where(l => l.StartsWith("!! ") || l.StartsWith("?? "));

        /// <summary>
        /// 8 is the length of "(toast) ".
        /// </summary>
        public IEnumerable<string> Toasts => Lines.Where(l => l.StartsWith("(toast) ")).Select(l => l.Substring(8));

        /// <summary>
        /// Searches the whole text, header and host notes included, ignoring case.
        /// </summary>
        public bool Contains(string text) => Text.Contains(text, StringComparison.OrdinalIgnoreCase);

        /// <summary>The number of the item whose text is <paramref name="text"/> (ignoring case), else the first
        /// whose text contains it; null when there is none.</summary>
        public int? Find(string text)
        {
            // Only the exact match trims the item's text; the partial match tests it untrimmed.
            var exact = Items.Where(i => string.Equals(i.Value.Trim(), text, StringComparison.OrdinalIgnoreCase)).Select(i => (int?)i.Key);
            var part = Items.Where(i => i.Value.Contains(text, StringComparison.OrdinalIgnoreCase)).Select(i => (int?)i.Key);
            // Exact matches come first, then partial ones. Within each, the lowest number wins
            // because Items is sorted.
            return exact.Concat(part).FirstOrDefault();
        }

        /// <summary>The line after the first line containing <paramref name="text"/> (e.g. a value under its caption).</summary>
        public string LineAfter(string text)
        {
            // Gives null both when no line matches and when the match is the last line.
            var i = Lines.ToList().FindIndex(l => l.Contains(text, StringComparison.OrdinalIgnoreCase));
            return i >= 0 && i + 1 < Lines.Count ? Lines[i + 1] : null;
        }

        public override string ToString() => Text;
    }
}
