/*
 * Passes a line to the handler and returns true when the regular expression, built once in the
 * constructor, matches anywhere in the line.
 */
using System.Text.RegularExpressions;

namespace drabevan.EventRedirector.LogFile
{
    public class RegExLogDataFilter : AbstractLogDataFilter
    {
        public RegExLogDataFilter(string pattern, FilterHandler handler)
            : base(handler)
        {
            // An invalid pattern throws here, at construction.
            this.dataRegEx_ = new Regex(pattern);
        }

        public override bool DoFilter(string fileName, string lineData)
        {
            Match match = dataRegEx_.Match(lineData);
            if ((match != null) && match.Success)
            {
                this.filterHandler_(fileName, lineData);
                return true;
            }
            return false;
        }

        private Regex dataRegEx_;
    }
}
