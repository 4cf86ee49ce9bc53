/*
 * Carries four pieces of error text, an exception message and type, a general message and a stack
 * trace, as settable properties that only store values.
 */
namespace Teldetia.Client.Server
{
    public class RestError
    {
        /// <summary>
        /// Unlike the other file's fields, these keep their property's capitalisation after the
        /// underscore.
        /// </summary>
        private string _ExceptionMessage;

        public string ExceptionMessage
        {
            get { return _ExceptionMessage; }
            set { _ExceptionMessage = value; }
        }

        private string _ExceptionType;

        public string ExceptionType
        {
            get { return _ExceptionType; }
            set { _ExceptionType = value; }
        }

        private string _Message;

        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }

        /// <summary>
        /// Every field stays null until assigned, so readers must handle absent values.
        /// </summary>
        private string _StackTrace;

        public string StackTrace
        {
            get { return _StackTrace; }
            set { _StackTrace = value; }
        }

    }
}
