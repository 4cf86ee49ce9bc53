/*
 * Carries a registration flag and status text as two independent settable properties with no
 * checks.
 */
namespace Teldetia.Client.Server
{
    public class RegistrationStatus
    {
        private bool _isRegistred;
        /// <summary>
        /// Null until assigned.
        /// </summary>
        private string _status;

        public bool IsRegistred
        {
            get => _isRegistred;
            set => _isRegistred = value;
        }

        public string Status
        {
            get => _status;
            set => _status = value;
        }
    }
}
