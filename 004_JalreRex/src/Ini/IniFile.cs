/*
 * Reads and writes Windows INI values through the kernel32 profile-string functions, using the
 * file path given to the constructor. Separately, it looks up one setting in a fixed XML
 * configuration file under the Program Files folder. The two INI methods are one-call wrappers,
 * and the path field is the only state they share. The XML lookup walks a fixed hierarchy: root,
 * product, section, key, then Attribute element. It compares names without regard to letter case
 * and reports a match through a ref parameter plus a found flag.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml;

namespace Ini
{
    public class IniFile
    {
        /// <summary>
        /// Target file for IniWriteValue and IniReadValue; Navigate does not read it. Because the
        /// field is public and writable, changing it redirects every later INI call on this
        /// instance.
        /// </summary>
        public string path;
        private const string LC_PRODUCT = "Product";
        private const string LC_SECTION = "Section";
        private const string LC_KEY = "Key";
        private const string LC_ATTRIBUTE = "Attribute";
        private const string LC_NAME = "name";
        private const string LC_VALUE = "value";
        /// <summary>
        /// Only this root element name is compared case-sensitively; the product, section, key and
        /// Attribute names below it are all compared after ToUpper.
        /// </summary>
        private const string XML_ROOT = "VallarexConfig";

        /// <summary>
        /// Under the Win32 contract, this creates the file if it does not exist and adds the
        /// section and key as needed.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
            string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
                 string key, string def, StringBuilder retVal,
            int size, string filePath);

        /// <summary>
        /// INIFile Constructor.
        /// </summary>
        /// <PARAM name="INIPath"></PARAM>
        public IniFile(string INIPath)
        {
            path = INIPath;
        }
        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// Section name
        /// <PARAM name="Key"></PARAM>
        /// Key Name
        /// <PARAM name="Value"></PARAM>
        /// Value Name
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // Per the Win32 contract, a null Value deletes the key and a null Key deletes the
            // whole section. The success result is discarded, so a failed write raises nothing
            // here.
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// <PARAM name="Key"></PARAM>
        /// <returns></returns>
        public string IniReadValue(string Section, string Key)
        {
            // The buffer holds 255 characters including the terminating null, so a stored value
            // longer than 254 characters comes back truncated.
            StringBuilder temp = new StringBuilder(255);
            // The empty default means that a missing file, section or key gives back an empty
            // string, exactly as a key that is present but empty would.
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            return temp.ToString();
        }

        /// <summary>
        /// Sets attributeValue and returns true when an Attribute element under the named product,
        /// section and key has a name attribute equal to attributeName and also has a value
        /// attribute; otherwise attributeValue keeps what the caller passed in. Example: for
        /// &lt;VallarexConfig&gt;&lt;Product name="A"&gt;&lt;Section name="S"&gt;&lt;Key
        /// name="K"&gt;&lt;Attribute name="X"
        /// value="1"/&gt;&lt;/Key&gt;&lt;/Section&gt;&lt;/Product&gt;&lt;/VallarexConfig&gt;,
        /// Navigate(0, "a", "s", "k", "x", ref v) sets v to "1" and returns true.
        /// </summary>
        public bool Navigate(int modality, string productName,
                                   string sectionName,
                                    string keyName,
                                    string attributeName,
                                    ref string attributeValue)
        {
            // This local hides the path field, so the lookup reads the fixed file under Program
            // Files whatever path the constructor received.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // Becomes true only when a value attribute is actually read; a name match without a
            // value attribute leaves it false.
            bool trovato = false;

            /* carica il documento di proprietà */
            if (File.Exists(path + @"\WKIQuatedor\wkisuite.config.xml"))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path + @"\WKIQuatedor\wkisuite.config.xml");

                // An XmlException thrown inside this block is swallowed, and the method then
                // returns whatever trovato holds at that point.
                try
                {
                    /* scorre tra i nodi figli del documento */
                    for (int rootIdx = 0; rootIdx < doc.ChildNodes.Count; rootIdx++)
                    {
                        XmlNode rootNode = doc.ChildNodes.Item(rootIdx);

                        /* controlla il tag radice */
                        if (rootNode.Name == IniFile.XML_ROOT)
                        {
                            for (int productIdx = 0;
                                 productIdx < rootNode.ChildNodes.Count;
                                 productIdx++)
                            {
                                XmlNode productNode = rootNode.ChildNodes.Item(productIdx);

                                /* product - nodo figlio, solo se il PRODOTTO ha figli (sezioni) */
                                if (productNode.HasChildNodes)
                                {
                                    // Elements without children are skipped before their name
                                    // attribute is read, so an empty product, section or key never
                                    // matches. Both sides go through ToUpper, so a request for "a"
                                    // matches name="A".
                                    if (productNode.Attributes.GetNamedItem(IniFile.LC_NAME).Value.ToUpper() ==
                                        productName.ToUpper())
                                    {
                                        for (int sectionIdx = 0;
                                             sectionIdx < productNode.ChildNodes.Count;
                                             sectionIdx++)
                                        {
                                            XmlNode sectionNode = productNode.ChildNodes.Item(sectionIdx);

                                            if (sectionNode.HasChildNodes)
                                            {
                                                if (sectionNode.Attributes.GetNamedItem(IniFile.LC_NAME).Value.ToUpper() ==
                                                sectionName.ToUpper())
                                                {
                                                    for (int keyIdx = 0;
                                                         keyIdx < sectionNode.ChildNodes.Count;
                                                         keyIdx++)
                                                    {
                                                        XmlNode keyNode = sectionNode.ChildNodes.Item(keyIdx);

                                                        if (keyNode.HasChildNodes)
                                                        {
                                                            if (keyNode.Attributes.GetNamedItem(IniFile.LC_NAME).Value.ToUpper() ==
                                                                keyName.ToUpper())
                                                            {
                                                                // Only children whose element name is Attribute, in
                                                                // any letter case, are examined.
                                                                for (int attributeIdx = 0; attributeIdx < keyNode.ChildNodes.Count; attributeIdx++)
                                                                {
                                                                    if (keyNode.ChildNodes.Item(attributeIdx).Name.ToUpper() ==
                                                                        IniFile.LC_ATTRIBUTE.ToUpper())
                                                                    {
                                                                        for (int i = 0; i < keyNode.ChildNodes.Item(attributeIdx).Attributes.Count; i++)
                                                                        {
                                                                            // The attribute called name, in any case, must hold
                                                                            // attributeName. The loops do not stop at a match,
                                                                            // so when several Attribute elements match, the last
                                                                            // one that has a value attribute decides the result.
                                                                            if (keyNode.ChildNodes.Item(attributeIdx).Attributes.Item(i).Value.ToUpper() ==
                                                                                attributeName.ToUpper() &&
                                                                                keyNode.ChildNodes.Item(attributeIdx).Attributes.Item(i).Name.ToUpper() ==
                                                                                IniFile.LC_NAME.ToUpper())
                                                                            {
                                                                                // GetNamedItem compares case-sensitively, so the
                                                                                // value attribute has to be spelled in lowercase
                                                                                // even though the name attribute is matched in any
                                                                                // case.
                                                                                if (keyNode.ChildNodes.Item(attributeIdx).Attributes.GetNamedItem(IniFile.LC_VALUE) != null)
                                                                                {
                                                                                    attributeValue =
                                                                                        keyNode.ChildNodes.Item(attributeIdx).Attributes.GetNamedItem(IniFile.LC_VALUE).Value;
                                                                                    trovato = true;
                                                                                }
                                                                                else
                                                                                {
                                                                                    keyNode.ChildNodes.Item(attributeIdx);
                                                                                }
                                                                            }

                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (XmlException) { }
            }
            // False when the file is missing, when no element path matches, or when the matching
            // Attribute has no value attribute.
            return trovato;
        }
    }
}
