/*
 * Passes a line to the handler and returns true when the line contains the fixed pattern; null
 * lines never match.
 */
using System;

namespace drabevan.EventRedirector.LogFile
{
    public class FixStrLogDataFilter : AbstractLogDataFilter
    {
        public FixStrLogDataFilter(string pattern, FilterHandler handler)
            : base(handler)
        {
            this.pattern_ = pattern;
        }

        public override bool DoFilter(string fileName, string lineData)
        {
            // Case-sensitive ordinal substring test; an empty pattern matches every non-null line.
            if ((lineData != null) && (lineData.Contains(pattern_)))
            {
                this.filterHandler_(fileName, lineData);
                return true;
            }
            return false;
        }

        private string pattern_;
    }
}
