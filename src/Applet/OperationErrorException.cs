/*
 * Exception whose Message is the given text alone, shown to users without a stack trace.
 */
using System;

namespace drabevan.EventRedirector.Applet
{
    public class OperationErrorException : Exception
    {
        public OperationErrorException(string message)
        {
            message_ = message;
        }

        public override string Message
        {
            get { return message_; }
        }

        private string message_;
    }
}
