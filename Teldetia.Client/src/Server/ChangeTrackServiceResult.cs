/*
 * Plain data holder with two strings and a flag, each exposed as a read/write property over its
 * own private field, with no checks on assigned values.
 */
namespace Teldetia.Client.Server
{
    public class ChangeTrackServiceResult
    {
        private string _token;

        public string Token
        {
            get { return _token; }
            set { _token = value; }
        }

        private string _result;

        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }

        /// <summary>
        /// Starts as false until a caller sets it.
        /// </summary>
        private bool _force;

        public bool Force
        {
            get { return _force; }
            set { _force = value; }
        }
    }
}
