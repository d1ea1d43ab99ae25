/*
 * Holds a set of mutable settings: a flag, two endpoint addresses, a login and password pair, an
 * update-schedule code and a last-update value. Every property reads and writes its own backing
 * field directly, with no validation, so callers may store null or any string. Field initializers
 * supply the defaults until a caller assigns a property.
 */
namespace BrameVel
{
    public class InfoConfig
    {
        /// <summary>
        /// Starts as true, so the flag is on unless a caller sets UseCrl to false.
        /// </summary>
        private bool _useCrl = true;
        private string _urlcnipa = "http://www.cnipa.gov.it/site/_files/lista%20dei%20certificati.html";
        private string _urltsa = "https://marte.infocert.it/cdie/HttpService";
        /// <summary>
        /// The login and password start as empty strings rather than null.
        /// </summary>
        private string _login = string.Empty;
        private string _pwd = string.Empty;
        /// <summary>
        /// Starts as "G", and the setter stores any string without checking it.
        /// </summary>
        private string _updatewhen = "G";
        /// <summary>
        /// Empty until assigned; it is kept as a plain string, so nothing here parses or checks a
        /// date format.
        /// </summary>
        private string _lastupdate = string.Empty;
        public bool UseCrl
        {
            get
            {
                return _useCrl;
            }
            set
            {
                _useCrl = value;
            }
        }
        public string UrlCNIPA
        {
            get
            {
                return _urlcnipa;
            }
            set
            {
                _urlcnipa = value;
            }
        }
        public string UrlTSA
        {
            get
            {
                return _urltsa;
            }
            set
            {
                _urltsa = value;
            }
        }
        public string LoginTSA
        {
            get
            {
                return _login;
            }
            set
            {
                _login = value;
            }
        }
        public string PwdTSA
        {
            get
            {
                return _pwd;
            }
            set
            {
                _pwd = value;
            }
        }
        public string UpdateWhen
        {
            get
            {
                return _updatewhen;
            }
            set
            {
                _updatewhen = value;
            }
        }
        public string LastUpdate
        {
            get
            {
                return _lastupdate;
            }
            set
            {
                _lastupdate = value;
            }
        }
    }
}
