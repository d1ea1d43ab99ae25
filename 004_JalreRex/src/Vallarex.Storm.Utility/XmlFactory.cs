/*
 * Adds XPath read and write helpers to an XmlDocument, remembers the file it was loaded from or
 * saved to, and reuses the last node selection. Get reads the first match's text and Set
 * overwrites every match; loading clears the cached selection.
 */
using System.Xml;

namespace vallarex.storm.utility
{
    public class XmlFactory : XmlDocument
    {
        private XmlNodeList _list;
        private string _xpath;
        private string _fileName;
        private readonly object _o = new object();

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public void Set(string xpath, object value)
        {
            GetList(xpath);
            if (!_list.Count.Equals(0))
            {
                foreach (XmlNode node in _list)
                {
                    node.InnerText = value.ToString();
                }
            }
        }

        public string Get(string xpath)
        {
            // Stays null when no node matches.
            string valueRet = null;
            GetList(xpath);
            if (!_list.Count.Equals(0))
            {
                valueRet = _list[0].InnerText;
            }
            return valueRet;
        }

        private void GetList(string xpath)
        {
            // Only a path containing no "//" gets it prepended, so "name" becomes "//name" and
            // matches at any depth.
            xpath = xpath.IndexOf("//").Equals(-1) ? "//" + xpath : xpath;
            // A cached, nonempty list for the same path is reused without querying again.
            if (_list == null || (_list.Count.Equals(0) || !_xpath.Equals(xpath)))
            {
                _list = SelectNodes(xpath);
                _xpath = xpath;
            }
        }

        public new void Save(string fileName)
        {
            _fileName = fileName;
            // Serializes saves made through this instance only.
            lock (_o)
            {
                base.Save(fileName);
            }
        }

        public void Save()
        {
            Save(_fileName);
        }

        public void Load()
        {
            Load(_fileName);
        }

        public new void Load(string fileName)
        {
            _fileName = fileName;
            _list = null;
            // Load errors are caught and not rethrown, so callers get no failure signal.
            try { base.Load(fileName); }
            catch { }
        }
    }
}
