/*
 * Base filter that keeps the handler its subclasses call for each log line they match.
 */
namespace drabevan.EventRedirector.LogFile
{
    public abstract class AbstractLogDataFilter : LogDataFilter
    {
        protected FilterHandler filterHandler_;

        public abstract bool DoFilter(string filename, string lineData);

        public AbstractLogDataFilter(FilterHandler handler)
        {
            this.filterHandler_ = handler;
        }
    }
}
