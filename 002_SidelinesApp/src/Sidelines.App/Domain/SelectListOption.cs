/*
 * One option in a selection list, keyed by both an int and a guid, with display text, an optional
 * description, a bold flag and a reason shown when it is not selectable.
 */
using System;

namespace Sidelines.App.Domain
{
    public class SelectListOption
    {
        public int IntKey { get; set; }

        public Guid GuidKey { get; set; }

        public string DisplayName { get; set; }

        public string ExtraDescription { get; set; }

        public string ReasonNotSelectable { get; set; }

        public bool Bold { get; set; }

        /// <summary>
        /// Options are selectable unless this is set to false; neither constructor changes it.
        /// </summary>
        public bool IsSelectable { get; set; } = true;

        public SelectListOption()
        { }

        public SelectListOption(int intKey, Guid guidKey, string displayName, string extraDescription = null)
        {
            IntKey = intKey;
            GuidKey = guidKey;
            DisplayName = displayName;
            ExtraDescription = extraDescription;
        }
    }
}
