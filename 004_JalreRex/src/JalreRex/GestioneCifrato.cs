/*
 * Reads, downloads, checks and activates an encrypted licence file through a native protection
 * library reached via the iDll object and two SOAP licence services. Each licence method first
 * finds the licence folder from the application's ini file. Most of them then switch to an
 * integration folder plus "\WK" when one is configured. The native calls take StringBuilder
 * buffers and fill them in place. The AssignVal* switches copy the positional fields the library
 * returns onto LicenseInfo, LicModulesInfo and LicModule, and turn 8-character yyyyMMdd values
 * into dd/MM/yyyy. CheckModulo leaves expiry state in two fields that GetStatoLicenza reads right
 * after calling it, and AttivaProtezioneSW ends by calling GetCifrato; progress and errors go to a
 * size-capped text log in the product folder.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
#region Riferimenti ad aggiunte
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Xml;
using System.Net;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Ini;
using JalreRex.webinfo;
using JalreRex.webinfo_v2;
using vallarex.storm.BLL;
using vallarex.storm.utility;
#endregion

namespace JalreRex {
    /// <summary>
    /// Holds the per-instance state that the licence calls share: the licence path, endpoint URLs,
    /// proxy settings, the last error text and the expiry state. It is IDisposable so the object
    /// created by IDll.Crea is released in Dispose.
    /// </summary>
    public class GestioneCifrato : IDisposable {
        #region Import classe di controllo
        /// <summary>
        /// Created in the constructor and released in Dispose. Nearly every method below calls the
        /// native library through it, so it must not be used after Dispose.
        /// </summary>
        public IDll iDll;
        /// <summary>
        /// Win32 call that writes the short (8.3) form of a path into the buffer and returns its
        /// length. Callers pass the same StringBuilder as input text and output buffer, with its
        /// Capacity as the limit, so the licence path is rewritten in place before it reaches the
        /// library.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetShortPathName")]
        public static extern int GetShortPathName(string path,
            StringBuilder shortPath,
            int shortPathLength);
        #endregion
        #region Stringhe contenute nel file fisico "endpoint.xml"
        /// <summary>
        /// Product identifier sent as the product argument of both Logon54 and Logon54_CAC, and the
        /// starting value of _prodotto.
        /// </summary>
        private const string C_IDPRODOTTO = "WKICOMPL1";
        private const string C_ARKANA = "ARKANA";
        private const string C_ARKLOG = "ARKLOG";
        private const string C_ARKSPA = "ARKSPA";
        private const string C_ARKLOGAMM = "ARKLOGAMM";
        #endregion
        #region Numero elementi e posizioni nel cifrato
        /// <summary>
        /// Number of licence parameters GetDatiLicenza reads, positions 1 to 65, each handed to
        /// AssignValLic.
        /// </summary>
        public const int C_NUMELEMENTILICENZA = 65;
        /// <summary>
        /// Number of licence variables GetDatiLicenza reads into LicModulesInfo. CheckModulo also
        /// uses it as the width the module name is padded to and as the capacity of its return
        /// buffer.
        /// </summary>
        public const int C_NUMELEMENTIINFOMODULI = 10;
        /// <summary>
        /// Number of variables read per module in GetDatiLicenza, matching positions 1 to 9 in
        /// AssignValLicMod.
        /// </summary>
        private const int C_NUMELEMENTIMODULI = 9;
        /// <summary>
        /// Position of the licence-file expiry date among the licence variables, the same numbering
        /// AssignValLicModInfo uses.
        /// </summary>
        private const int C_POSDATASCADENZACIFRATO = 7;
        /// <summary>
        /// Position of the product name among the licence variables.
        /// </summary>
        private const int C_POSNOMEPRODOTTO = 8;
        /// <summary>
        /// Position of the module count among the licence variables; GetDatiLicenza loops over that
        /// many modules.
        /// </summary>
        private const int C_POSNUMEROMODULI = 3;
        /// <summary>
        /// Position of the information-system code among a module's variables, read for module 1 in
        /// GetStatoLicenza.
        /// </summary>
        private const int C_POSSISTEMAINFORMATIVO = 9;
        /// <summary>
        /// Position of the module name among a module's variables.
        /// </summary>
        private const int C_POSNOMEMODULO = 1;
        /// <summary>
        /// Position of the licence state among the licence parameters, as opposed to the variables.
        /// </summary>
        private const int C_POSSTATOLICENZA = 19;
        /// <summary>
        /// Position of the usage-type code among the licence parameters; GetDesLicenza expands this
        /// code into text.
        /// </summary>
        private const int C_POSTIPOLICENZA = 32;
        #endregion
        #region Stringhe sul nome dei file
        private string _UrlSoftware = string.Empty;
        private string _Url;
        private string _Proxy = string.Empty;
        private string _port = string.Empty;
        private string _user = string.Empty;
        private string _passwd = string.Empty;
        private string _domain = string.Empty;
        private string _deserror = string.Empty;
        /// <summary>
        /// Replaced at the start of every licence method, so this initial "." only lasts until the
        /// first call.
        /// </summary>
        private string _pathCifrato = "."; //in quanto se il cifrato non viene trovato si lavora in development.
        private string _keycode = string.Empty;
        /// <summary>
        /// Large value meaning no expiry is near. CheckModulo resets it to 999999, or to 0 for an
        /// expired licence, or to the day count it decodes from the library's return code.
        /// </summary>
        private int _numeroggascadenza = 999999;
        private string _prodotto = C_IDPRODOTTO;
        /// <summary>
        /// Default file name of the licence. It is joined to PathCifrato through the NomeCifrato
        /// property for every read, rewrite and delete of the file.
        /// </summary>
        private const string C_NOMECIFRATO = "wkibusark.dat";
        private string _nomecifrato = C_NOMECIFRATO;
        /// <summary>
        /// WriteToLogFile builds the log path from this constant directly.
        /// </summary>
        private const string C_NOMELOG = "LogProtezione.txt";
        private string _nomelog = C_NOMELOG;
        #endregion

        #region Properties
        /// <summary>
        /// Only stores a value; WriteToLogFile does not read it.
        /// </summary>
        public string NomeLog {
            get { return _nomelog; }
            set { _nomelog = value; }
        }

        /// <summary>
        /// File name joined to PathCifrato in every method that touches the licence file; changing
        /// it redirects reads, the checksum rewrite and the delete in GetCifrato alike.
        /// </summary>
        public string NomeCifrato {
            get { return _nomecifrato; }
            set { _nomecifrato = value; }
        }

        public string Prodotto {
            get { return _prodotto; }
            set { _prodotto = value; }
        }
        /// <summary>
        /// Local field per acquisizione URL Hardware
        /// </summary>
        public string URL {
            // Filled from GetParamEndPoint("HD") in the hardware branch of GetCifrato and then
            // assigned to the CosmoNET client's Url.
            get { return _Url; }
            set { _Url = value; }
        }
        /// <summary>
        /// Local field per acquisizione URL Software
        /// </summary>
        public string URLSW {
            // Filled from GetParamEndPoint("SW") before every CosmoNET_v2 call: in GetCifrato,
            // AttivaProtezioneSW and CheckStatusSW.
            get { return _UrlSoftware; }
            set { _UrlSoftware = value; }
        }

        /// <summary>
        /// Proxy host, reloaded from a database table before each web call. When empty, the client
        /// gets a WebProxy with no address and the default credentials.
        /// </summary>
        public string Proxy {
            get { return _Proxy; }
            set { _Proxy = value; }
        }

        /// <summary>
        /// Port appended after a colon to the proxy host; when empty the code appends ":8080"
        /// instead.
        /// </summary>
        public string PortaProxy {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// When empty the proxy uses CredentialCache.DefaultCredentials; when set, a
        /// NetworkCredential is built from it and PwdProxy.
        /// </summary>
        public string UserProxy {
            get { return _user; }
            set { _user = value; }
        }

        /// <summary>
        /// Logged only as asterisks in GetCifrato; AttivaProtezioneSW also writes it back into the
        /// database row it saves after activation.
        /// </summary>
        public string PwdProxy {
            get { return _passwd; }
            set { _passwd = value; }
        }

        /// <summary>
        /// When set together with UserProxy, the three-argument NetworkCredential with domain is
        /// used instead of the two-argument form.
        /// </summary>
        public string DomainProxy {
            get { return _domain; }
            set { _domain = value; }
        }
        /// <summary>
        /// Each licence method sets this from DeterminaPathCifrato and may then replace it with the
        /// integration path plus "\WK", so a value set from outside does not survive a call.
        /// </summary>
        public string PathCifrato {
            get { return _pathCifrato; }
            set { _pathCifrato = value; }
        }
        /// <summary>
        /// Holds the message of the last caught exception in the AssignVal* helpers and
        /// CheckModulo, or "Chiave assente" from GetCifrato. GetCifrato, GetStatoLicenza and
        /// GetDatiLicenza clear it first.
        /// </summary>
        public string DescrizioneErrore {
            get { return _deserror; }
            set { _deserror = value; }
        }
        /// <summary>
        /// Backed by the field that CheckModulo overwrites on every successful library call, so
        /// read it only after CheckModulo or GetStatoLicenza.
        /// </summary>
        public int NumeroGiorniAllaScadenza {
            get { return _numeroggascadenza; }
            set { _numeroggascadenza = value; }
        }

        /// <summary>
        /// Refreshed from WIsProtezioneSW by each licence method and set to true after a successful
        /// online activation.
        /// </summary>
        private bool _IsProtezSoftware = false;

        /// <summary>
        /// Written by CheckModulo, from the WarningLicenzaScaduta code or from the third digit of a
        /// four-digit return code. GetStatoLicenza may clear it afterwards for usage type "P".
        /// </summary>
        private bool _inscadenza = false;
        public bool InScadenza {
            get { return _inscadenza; }
            set { _inscadenza = value; }
        }
        #endregion
        #region "Costruttore / Distruttore"
        /// <summary>
        /// Gets the native library wrapper up front; everything else in the class depends on iDll
        /// being set.
        /// </summary>
        public GestioneCifrato() {
            iDll = IDll.Crea();
        }
        #endregion

        #region Metodi privati funzionali
        /// <summary>
        /// Returns the endpoint URL for tipoprot "HD" or "SW" from endpointws.xml in the product
        /// folder, creating the file's default entries when needed. It clears both URL fields
        /// first, and callers store the returned value back into one of them. Any failure is logged
        /// and leaves the result empty.
        /// </summary>
        private string GetParamEndPoint(string tipoprot) {
            string retUrl = string.Empty;
            string retUrlSW = string.Empty;
            string nomeFileXml = "endpointws.xml";
            try {
                XmlFactory xml = new XmlFactory();
                _Url = string.Empty;
                _UrlSoftware = string.Empty;
                // The XML lives in the folder DeterminaPathProdotto gives for the current
                // application caption, the same folder as the log.
                string wPath = Path.Combine(DeterminaPathProdotto(JalreRexClass.captionApplicativo), nomeFileXml);
                xml.Load(wPath);
                // An empty document gets an urlws root and the default entry for the requested
                // protection type only, so the other entry is added on a later call for that type.
                if (string.IsNullOrEmpty(xml.InnerXml)) {
                    xml.InnerXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><urlws></urlws>";
                    XmlNodeList nodeList = xml.SelectNodes("urlws");
                    // The match on tipoprot ignores case through ToUpper, so "hd" and "HD" behave
                    // the same.
                    if (tipoprot.ToUpper() == "HD" && string.IsNullOrEmpty(xml.Get("wkinfocifrato"))) {
                        XmlNode node1 = xml.CreateNode(XmlNodeType.Element, "wkinfocifrato", null);
                        node1.InnerText = @"https://licenze.example/xyamministrazione/cosmonet/cosmonet.asmx";
                        xml.DocumentElement.AppendChild(node1);
                    }
                    if (tipoprot.ToUpper() == "SW" && string.IsNullOrEmpty(xml.Get("wkinfocifratosoftware"))) {
                        XmlNode node2 = xml.CreateNode(XmlNodeType.Element, "wkinfocifratosoftware", null);
                        node2.InnerText = @"https://licenze.example/xyamministrazione/cosmonet/cosmonet_v2.asmx";
                        xml.DocumentElement.AppendChild(node2);
                    }
                    xml.Save();
                } else {
                    // On an existing document only a missing software entry is added; a missing
                    // hardware entry stays missing, and Get then returns whatever XmlFactory gives
                    // for an absent node.
                    if (tipoprot.ToUpper() == "SW" && string.IsNullOrEmpty(xml.Get("wkinfocifratosoftware"))) {
                        XmlNode node2 = xml.CreateNode(XmlNodeType.Element, "wkinfocifratosoftware", null);
                        node2.InnerText = @"https://licenze.example/xyamministrazione/cosmonet/cosmonet_v2.asmx";
                        xml.DocumentElement.AppendChild(node2);
                        xml.Save();
                    }
                }
                // The URL is read back through the same Get helper that checked for the entry, so
                // a value just appended above is returned on this same call.
                if (tipoprot.ToUpper() == "HD" && !string.IsNullOrEmpty(xml.InnerXml)) {
                    retUrl = xml.Get("wkinfocifrato");
                }
                if (tipoprot.ToUpper() == "SW" && !string.IsNullOrEmpty(xml.InnerXml)) {
                    retUrl = xml.Get("wkinfocifratosoftware");
                }
            } catch (Exception e) {
                WriteToLogFile(e.Message, "(ERRORES) GetParamEndPoint");
            }
            WriteToLogFile("Sito rilevato: " + retUrl, "(MESSAGE) GetParamEndPoint");
            return retUrl;
        }
        /// <summary>
        /// Determina il path di un prodotto tramite il nome Applicativo di CosmoNET
        /// </summary>
        /// <param name="Applicativo"> Nome dell'Applicativo CosmoNET</param>
        /// <returns>Ritorna una stringa con il contenuto del percorso</returns>
        public static string DeterminaPathProdotto(string Applicativo) {
            string strPath;
            Ini.IniFile ini = new IniFile(Applicativo + ".ini");
            strPath = string.Empty;
            // Compared in upper case, so any casing of the application name selects the special
            // branch.
            if (Applicativo.ToUpper() == "TUTTOMODELLI") {//caso a parte
                strPath = ini.IniReadValue("Parametri", "PathModelli");
                strPath += "\\P";
            } else {
                strPath = ini.IniReadValue("Pathnames", "HomeDir");
            }
            return strPath;
        }
        /// <summary>
        /// Determina il path del prodotto integrato leggendo la sezione SYSTEM/Complementary_Products/Integration/Path
        /// Ritorna una stringa valorizzata con il path correttamente formattato
        /// </summary>
        /// <returns>Ritorna una stringa con il contenuto del percorso</returns>
        private string PathBPointIntegrated() {
            string retval;
            IniFile ini = new IniFile("");
            retval = string.Empty;
            ini.Navigate(0, "SYSTEM", "Complementary_Products", "Integration", "Path", ref retval);
            if (!string.IsNullOrEmpty(retval)) {
                retval += "\\WK";
            }
            return retval;
        }
        /// <summary>
        /// Il metodo determina il path del cifrato correntemente utilizzabile
        /// Se la protezione è Hardware andrà a leggere il path dell'eseguibile, se protezione software il medesimo ma nel caso di prodotto integrato leggera il path nell'ini dell'elemento centrale di BPoint
        /// </summary>
        /// <param name="Applicativo"> Nome dell'Applicativo CosmoNET</param>
        /// <returns>Ritorna una stringa con il contenuto del percorso</returns>
        public string DeterminaPathCifrato(string Applicativo) {
            string strPath;
            Ini.IniFile ini = new IniFile(Applicativo + ".ini");
            strPath = string.Empty;
            if (Applicativo.ToUpper() == "TUTTOMODELLI") {//caso a parte
                strPath = ini.IniReadValue("Parametri", "PathModelli");
                strPath += "\\P";
            } else {
                strPath = ini.IniReadValue("Pathnames", "HomeDir");
            }
            // Prodotto.ini is written only when absent here, so an existing file in the product
            // folder keeps its old name even if it differs.
            if (!File.Exists(strPath + "\\Prodotto.ini")) {
                CreaFileIniProdotto(Applicativo.ToUpper(), strPath);
            }
            //verifico se protezione software/hardware (se software il path deve essere quello che dice il prodotto)
            if (Convert.ToBoolean(iDll.WIsProtezioneSW(strPath))) {
                string sPath = PathBPointIntegrated();
                if (!string.IsNullOrEmpty(sPath)) {
                    //se il file prodotto.ini è diverso dal prodotto richiesto (come nel caso di ritorno da un prodotto a un altro)
                    //lo cancello e lo lascio scrivere nuovamente con il prodotto corrente
                    if (File.Exists(sPath + "\\Prodotto.ini") &&
                        string.Compare((new IniFile(sPath + "\\Prodotto.ini")).IniReadValue("Prodotto", "Nome").ToUpper(), Applicativo.ToUpper()) != 0) {
                        File.Delete(sPath + "\\Prodotto.ini");
                    }
                    // Also covers the case where the file never existed, so after this block the
                    // integration folder always has a Prodotto.ini for the current application.
                    if (!File.Exists(sPath + "\\Prodotto.ini")) {
                        CreaFileIniProdotto(Applicativo.ToUpper(), sPath);
                    }
                }
            }
            return strPath;
        }

        /// <summary>
        /// Writes [Prodotto] Nome=&lt;NomeProdotto&gt;; both callers pass the name in upper case,
        /// which matches the case-insensitive comparison in DeterminaPathCifrato.
        /// </summary>
        private void CreaFileIniProdotto(string NomeProdotto, string Path) {
            IniFile ini = new IniFile(Path + "\\Prodotto.ini");
            ini.IniWriteValue("Prodotto", "Nome", NomeProdotto);
        }
        /// <summary>
        /// Scrivo in un file di log tutte le operazioni svolte da RifCifrato.dll
        /// </summary>
        /// <param name="pMessageText">Testo da inserire nel file</param>
        public void WriteToLogFile(string pMessageText, string pMessageType) {
            string mMessage = string.Empty;
            // The folder lookup runs before the try, so an exception while reading the
            // application's ini file reaches the caller instead of the message box.
            string sPathFile = DeterminaPathProdotto(JalreRexClass.captionApplicativo) + "\\" + C_NOMELOG;
            try {
                mMessage = @"LOG_V1";
                mMessage = mMessage + @"[" + DateTime.Now.ToShortDateString() + @" - " + DateTime.Now.ToLongTimeString() + @"]";
                mMessage = mMessage + @" (" + pMessageType + @")";
                mMessage = mMessage + @" >" + pMessageText;
                // Encoding to UTF-8 and back leaves well-formed text unchanged and replaces
                // unpaired surrogate characters with the replacement character.
                mMessage = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(mMessage));
                StreamWriter w;
                if (!File.Exists(sPathFile)) {
                    w = new StreamWriter(sPathFile);
                } else {
                    FileInfo fi = new FileInfo(sPathFile);
                    // Integer division in kilobytes: a 1,049,599-byte file gives 1024 and is
                    // appended to. A 1,049,600-byte file gives 1025 and is deleted and recreated,
                    // so the log stays near 1 MiB.
                    if (fi.Length / 1024 > 1024) {
                        File.Delete(sPathFile);
                        w = new StreamWriter(sPathFile);
                    } else {
                        w = File.AppendText(sPathFile);
                    }
                }
                w.WriteLine(mMessage);
                w.Close();
            } catch (Exception ex) {
                // Log write failures are shown to the user in a message box rather than thrown, so
                // a logging problem never aborts the licence operation that called it.
                MessageBox.Show("Errore non gestito: " + ex.Message);
            }
        }

        /// <summary>
        /// Restituisce la descrizione estesa del modo di utilizzo della licenza
        /// </summary>
        /// <param name="sModoUtilizzo">Sigla modo utilizzo: A,P,B,Q,R,S,T</param>
        /// <returns>Restituisce la descrizione della licenza</returns>
        private string GetDesLicenza(string sModoUtilizzo) {
            string retval = string.Empty;
            try {
                switch (sModoUtilizzo.Trim().ToUpper()) {
                    case "A":
                        retval = "Prodotto soggetto a licenza d'uso ordinaria, concesso in utilizzo a condizioni economiche normali";
                        break;
                    case "P":
                        retval = "Prodotto non rivendibile, concesso in utilizzo a titolo gratuito e ad uso esclusivo della rete dei concessionari di prodotti Editrice Esempio S.r.l";
                        break;
                    case "B1":
                    case "B5":
                    case "B9":
                        retval = "Prodotto soggetto a licenza d'uso secondaria, concesso in utilizzo a condizioni economiche agevolate";
                        break;
                    case "Q":
                        retval = "Prodotto soggetto a licenza d'uso speciale, concesso in utilizzo con funzioni limitate per motivi dimostrativi: (non a scopo di lucro diretto o indiretto) utilizzabile come valutazione del prodotto";
                        break;
                    case "R":
                        retval = "Prodotto soggetto a licenza d'uso speciale, concesso in utilizzo con funzioni limitate per motivi didattici (non a scopo di lucro diretto o indiretto) a scuole o organizzazioni didattiche in genere, soggetto a condizioni economiche agevolate.";
                        break;
                    case "S":
                        retval = "Prodotto soggetto a licenza d'uso speciale, concesso in utilizzo esclusivo alla Associazione Esempio del Lavoro (AEL) o a soggetti istituzionalmente collegati alla AEL.";
                        break;
                    case "T":
                        retval = "Prodotto soggetto a licenza d'uso speciale, concesso in utilizzo esclusivo alla Confederazione Esempio delle Imprese (CEI) o a soggetti regolarmente associati alla CEI.";
                        break;
                }
            } catch (Exception) {
                retval = string.Empty;
            }
            return retval;
        }


        /// <summary>
        /// Assegno il valore in funzione della posizione e struttura della classe LicModule
        /// (Ivi c'è una spiegazione dettagliata di tutti i valori dei campi/posizione restitutiti dalla dll Rif.Cifrato)
        /// </summary>
        /// <param name="licmod">Oggetto di tipo <see cref="LicModule"/> che contiene diverse informazioni sui servizi di un certo cliente titolare di una licenza </param>
        /// <param name="pos">Posizione all'interno della current line 1,...n</param>
        /// <param name="retValue">Informazione da assegnare in funzione della posizione</param>
        private void AssignValLicMod(LicModule licmod, int pos, StringBuilder retValue) {
            try {
                // The trimmed text is what every case assigns, so padding from the fixed-size
                // native buffer never reaches the object.
                string sData = retValue.ToString().Trim();
                switch (pos) {
                case C_POSNOMEMODULO:
                    licmod.Modulo = sData;
                    break;
                case 2:
                    licmod.DescrizioneModulo = sData;
                    break;
                case 3:
                    // Only the exact text "1" marks the module as quantity-based; any other value,
                    // including empty, sets false.
                    if (sData.Trim() == "1") {
                        licmod.ModuloQuantitativo = true;
                    } else {
                        licmod.ModuloQuantitativo = false;
                    }
                    break;
                case 4:
                    licmod.ArgomentoQuantitativo = sData;
                    break;
                case 5:
                    // A non-numeric quantity is swallowed here and leaves Quantita at its previous
                    // value instead of reaching the outer catch.
                    try {
                        licmod.Quantita = Convert.ToInt32(sData);
                    } catch { }
                    break;
                case 6:
                    // An 8-character value is read as yyyyMMdd and reordered, so "12345678"
                    // becomes "78/56/1234". Values of any other length, including empty, are
                    // stored unchanged.
                    if (sData.Length == 8) {
                        licmod.DataAttivazione = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licmod.DataAttivazione = sData;
                    }
                    break;
                case 7:
                    if (sData.Length == 8) {
                        licmod.DataDisattivazione = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licmod.DataDisattivazione = sData;
                    }
                    break;
                case 8:
                    try {
                        licmod.Livello = Convert.ToInt32(sData);
                    } catch { }
                    break;
                case C_POSSISTEMAINFORMATIVO:
                    licmod.SistemaInformativo = sData;
                    break;
                }

            } catch (Exception ex) {
                DescrizioneErrore = ex.Message;
                WriteToLogFile(DescrizioneErrore, "(ERRORES) AssignValLicMod");
            }
        }

        /// <summary>
        /// Assegno i valori in funzione della struttura (ed ordine) della classe LicenseInfo.
        /// (Ivi c'è una spiegazione dettagliata di tutti i valori dei campi/posizione restitutiti dalla dll Rif.Cifrato)
        /// </summary>
        /// <param name="licinfo">Oggetto di tipo <see cref="LicenseInfo"/> che contiene diverse informazioni su di un certo cliente titolare di una licenza d'uso del prodotto CosmoNET</param>
        /// <param name="pos">Posizione all'interno della current line 0,...n</param>
        /// <param name="retValue">Informazione da assegnare in funzione della posizione</param>
        private void AssignValLic(LicenseInfo licinfo, int pos, StringBuilder retValue) {
            try {
                string sData = retValue.ToString().Trim();
                switch (pos) {
                case 1:
                    licinfo.RagioneSociale = sData;
                    break;
                case 2:
                    licinfo.CodiceFiscale = sData;
                    break;
                case 3:
                    licinfo.PartitaIva = sData;
                    break;
                case 4:
                    licinfo.Indirizzo = sData;
                    break;
                case 5:
                    // The four recognised state texts are matched after upper-casing and trimming.
                    // Any other text leaves StatoCliente at whatever value it already had.
                    if (sData.ToUpper().Trim() == "SOSPESO")
                        licinfo.StatoCliente = StatoLicCli.Sospeso;
                    if (sData.ToUpper().Trim() == "ATTIVO")
                        licinfo.StatoCliente = StatoLicCli.Attivo;
                    if (sData.ToUpper().Trim() == "DISATTIVO")
                        licinfo.StatoCliente = StatoLicCli.Disattivo;
                    if (sData.ToUpper().Trim() == "DA RIABILITARE")
                        licinfo.StatoCliente = StatoLicCli.DaRiabilitare;
                    break;
                case 6:
                    if (sData.Length == 8) {
                        licinfo.DataAttivazioneCliente = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licinfo.DataAttivazioneCliente = sData;
                    }
                    break;
                case 7:
                    if (sData.Length == 8) {
                        licinfo.DataDisattivazioneCliente = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licinfo.DataDisattivazioneCliente = sData;
                    }
                    break;
                case 8:
                    if (sData.Length == 8) {
                        licinfo.DataSospensioneCliente = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licinfo.DataSospensioneCliente = sData;
                    }
                    break;
                case 9:
                    licinfo.RivenditoreVendita = sData;
                    break;
                case 10:
                    licinfo.EmailRivenditoreVendita = sData;
                    break;
                case 11:
                    licinfo.TelRivenditoreVendita = sData;
                    break;
                case 12:
                    licinfo.FaxRivenditoreVendita = sData;
                    break;
                case 13:
                    licinfo.IndirRivenditoreVendita = sData;
                    break;
                case 14:
                    licinfo.RivenditoreAssistenza = sData;
                    break;
                case 15:
                    licinfo.EmailRivenditoreAssistenza = sData;
                    break;
                case 16:
                    licinfo.TelRivenditoreAssistenza = sData;
                    break;
                case 17:
                    licinfo.FaxRivenditoreAssistenza = sData;
                    break;
                case 18:
                    licinfo.IndirRivenditoreAssistenza = sData;
                    break;
                // Licence state uses the same four texts as the customer state at position 5.
                case C_POSSTATOLICENZA:
                    if (sData.ToUpper().Trim() == "SOSPESO")
                        licinfo.StatoLicenza = StatoLicCli.Sospeso;
                    if (sData.ToUpper().Trim() == "ATTIVO")
                        licinfo.StatoLicenza = StatoLicCli.Attivo;
                    if (sData.ToUpper().Trim() == "DISATTIVO")
                        licinfo.StatoLicenza = StatoLicCli.Disattivo;
                    if (sData.ToUpper().Trim() == "DA RIABILITARE")
                        licinfo.StatoLicenza = StatoLicCli.DaRiabilitare;
                    break;
                case 20:
                    if (sData.Length == 8) {
                        licinfo.DataAttivazioneLicenza = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licinfo.DataAttivazioneLicenza = sData;
                    }
                    break;
                case 21:
                    if (sData.Length == 8) {
                        licinfo.DataDisattivazioneLicenza = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licinfo.DataDisattivazioneLicenza = sData;
                    }
                    break;
                case 22:
                    if (sData.Length == 8) {
                        licinfo.DataSospensioneLicenza = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licinfo.DataSospensioneLicenza = sData;
                    }
                    break;
                case 23:
                    licinfo.LicenzaPrincipale = sData;
                    break;
                case 24:
                    licinfo.RagsocStudioPrincipale = sData;
                    break;
                case 25:
                    licinfo.IndirStudioPrincipale = sData;
                    break;
                case 26:
                    // The counters at 26 to 29 ignore non-numeric text and keep their previous
                    // values.
                    try {
                        licinfo.NumeroPostiLavoro = Convert.ToInt32(sData);
                    } catch { }
                    break;
                case 27:
                    try {
                        licinfo.NumeroCedolini = Convert.ToInt32(sData);
                    } catch { }
                    break;
                case 28:
                    try {
                        licinfo.NumeroStampeRemote = Convert.ToInt32(sData);
                    } catch { }
                    break;
                case 29:
                    try {
                        licinfo.NumeroAziendeCondivise = Convert.ToInt32(sData);
                    } catch { }
                    break;
                case 30:
                    licinfo.IdCliente = sData;
                    break;
                case 31:
                    licinfo.CodiceSap = sData;
                    break;
                // Stores the raw usage code and also its long description from GetDesLicenza.
                case C_POSTIPOLICENZA:
                    licinfo.ModoUtilizzoLicenza = sData;
                    licinfo.DecrizioneLicenza = GetDesLicenza(sData);
                    break;
                case 34:
                    licinfo.RagioneSociale2 = sData;
                    break;
                case 35:
                    licinfo.CodiceFiscale2 = sData;
                    break;
                case 36:
                    licinfo.PartitaIva2 = sData;
                    break;
                case 37:
                    licinfo.Indirizzo2 = sData;
                    break;
                // Second-holder state follows the same text matching as positions 5 and 19.
                case 38:
                    if (sData.ToUpper().Trim() == "SOSPESO")
                        licinfo.StatoCliente2 = StatoLicCli.Sospeso;
                    if (sData.ToUpper().Trim() == "ATTIVO")
                        licinfo.StatoCliente2 = StatoLicCli.Attivo;
                    if (sData.ToUpper().Trim() == "DISATTIVO")
                        licinfo.StatoCliente2 = StatoLicCli.Disattivo;
                    if (sData.ToUpper().Trim() == "DA RIABILITARE")
                        licinfo.StatoCliente2 = StatoLicCli.DaRiabilitare;
                    break;
                case 39:
                    if (sData.Length == 8) {
                        licinfo.DataAttivazioneCliente2 = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licinfo.DataAttivazioneCliente2 = sData;
                    }
                    break;
                case 40:
                    if (sData.Length == 8) {
                        licinfo.DataDisattivazioneCliente2 = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licinfo.DataDisattivazioneCliente2 = sData;
                    }
                    break;
                case 41:
                    if (sData.Length == 8) {
                        licinfo.DataSospensioneCliente2 = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licinfo.DataSospensioneCliente2 = sData;
                    }
                    break;
                case 42:
                    licinfo.RivenditoreVendita2 = sData;
                    break;
                case 43:
                    licinfo.EmailRivenditoreVendita2 = sData;
                    break;
                case 44:
                    licinfo.TelRivenditoreVendita2 = sData;
                    break;
                case 45:
                    licinfo.FaxRivenditoreVendita2 = sData;
                    break;
                case 46:
                    licinfo.IndirRivenditoreVendita2 = sData;
                    break;
                case 47:
                    licinfo.RivenditoreAssistenza2 = sData;
                    break;
                case 48:
                    licinfo.EmailRivenditoreAssistenza2 = sData;
                    break;
                case 49:
                    licinfo.TelRivenditoreAssistenza2 = sData;
                    break;
                case 50:
                    licinfo.FaxRivenditoreAssistenza2 = sData;
                    break;
                case 51:
                    licinfo.IndirRivenditoreAssistenza2 = sData;
                    break;
                case 52:
                    if (sData.ToUpper().Trim() == "SOSPESO")
                        licinfo.StatoLicenza2 = StatoLicCli.Sospeso;
                    if (sData.ToUpper().Trim() == "ATTIVO")
                        licinfo.StatoLicenza2 = StatoLicCli.Attivo;
                    if (sData.ToUpper().Trim() == "DISATTIVO")
                        licinfo.StatoLicenza2 = StatoLicCli.Disattivo;
                    if (sData.ToUpper().Trim() == "DA RIABILITARE")
                        licinfo.StatoLicenza2 = StatoLicCli.DaRiabilitare;
                    break;
                case 53:
                    if (sData.Length == 8) {
                        licinfo.DataAttivazioneLicenza2 = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licinfo.DataAttivazioneLicenza2 = sData;
                    }
                    break;
                case 54:
                    if (sData.Length == 8) {
                        licinfo.DataAttivazioneLicenza2 = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licinfo.DataAttivazioneLicenza2 = sData;
                    }
                    break;
                case 55:
                    if (sData.Length == 8) {
                        licinfo.DataSospensioneLicenza2 = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licinfo.DataSospensioneLicenza2 = sData;
                    }
                    break;

                case 56:
                    licinfo.LicenzaPrincipale2 = sData;
                    break;
                case 57:
                    licinfo.RagsocStudioPrincipale2 = sData;
                    break;
                case 58:
                    licinfo.IndirStudioPrincipale2 = sData;
                    break;
                case 59:
                    try {
                        licinfo.NumeroPostiLavoro2 = Convert.ToInt32(sData);
                    } catch { }
                    break;
                case 60:
                    try {
                        licinfo.NumeroCedolini2 = Convert.ToInt32(sData);
                    } catch { }
                    break;
                case 61:
                    try {
                        licinfo.NumeroStampeRemote2 = Convert.ToInt32(sData);
                    } catch { }
                    break;
                case 62:
                    try {
                        licinfo.NumeroAziendeCondivise2 = Convert.ToInt32(sData);
                    } catch { }
                    break;
                case 63:
                    licinfo.IdCliente2 = sData;
                    break;
                case 64:
                    licinfo.CodiceSap2 = sData;
                    break;
                case 65:
                    licinfo.ModoUtilizzoLicenza2 = sData;
                    break;
                }
            } catch (Exception ex) {
                DescrizioneErrore = ex.Message;
                WriteToLogFile(DescrizioneErrore, "(ERRORES) AssignValLic");
            }
        }

        /// <summary>
        /// Assegno i valori in funzione della struttura (ed ordine) della classe LicModulesInfo che raccogli fondamenttalmente le informazioni su i singolo moduli
        /// come lo stato (attivo/disattivo), la data di scadenza, la data di ultimo accesso nel caso di moduli padre/figlio
        /// </summary>
        /// <param name="licmodInfo">Oggetto di tipo LicModulesInfo</param>
        /// <param name="pos">Posizione all'interno della current line 0,...n</param>
        /// <param name="retValue">Informazione da assegnare in funzione della posizione</param>
        private void AssignValLicModInfo(LicModulesInfo licmodInfo, int pos, StringBuilder retValue) {
            try {
                string sData = retValue.ToString().Trim();
                switch (pos) {
                case 1:
                    if (sData.Length == 8) {
                        licmodInfo.DataUltimoAccesso = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licmodInfo.DataUltimoAccesso = sData;
                    }
                    break;
                case 2:
                    licmodInfo.IdInterno = sData;
                    break;
                // NumeroModuli sets the bound of GetDatiLicenza's per-module loop; a non-numeric
                // value leaves it unchanged.
                case C_POSNUMEROMODULI:
                    try {
                        licmodInfo.NumeroModuli = Convert.ToInt32(sData);
                    } catch { }
                    break;
                case 4:
                    try {
                        licmodInfo.NumeroServizi = Convert.ToInt32(sData);
                    } catch { }
                    break;
                case 5:
                    licmodInfo.Versione = sData;
                    break;
                case 6:
                    licmodInfo.CodiceMarchio = sData;
                    break;
                // The expiry date follows the same 8-character reordering; GetStatoLicenza reads
                // this position separately and applies the same rule.
                case C_POSDATASCADENZACIFRATO:
                    if (sData.Length == 8) {
                        licmodInfo.DataScadenzaCifrato = sData.Substring(6, 2) + "/" + sData.Substring(4, 2) + "/" + sData.Substring(0, 4);
                    } else {
                        licmodInfo.DataScadenzaCifrato = sData;
                    }
                    break;
                case C_POSNOMEPRODOTTO:
                    licmodInfo.NomeProdotto = sData;
                    break;
                case 9:
                    licmodInfo.NumeroChiave = sData;
                    break;
                case 10:
                    licmodInfo.IndiceRicalcoloChiave = sData;
                    break;
                }
            } catch (Exception ex) {
                DescrizioneErrore = ex.Message;
                WriteToLogFile(DescrizioneErrore, "(ERROES) AssignValLicModInfo");
            }
        }
        #endregion
        #region Metodi pubblici funzionali
        /// <summary>
        /// Metodo personalizzato creato per il controllo di un certo modulo
        /// Tramite la chiamata del metodo GetKeyData va a determinare se la protezione è hardware o software
        /// se la protezione è software, viene determinato se la chiave è la medesima del cifrato presente nel path passato per parmetro
        /// </summary>
        /// <param name="sSistInfo">Digitare [0][XX][0] per l'archivio di partenza: [XX] per i due caratteri che identificano il sotto/prodotto (exp. CO per contabilità o pa per paghe) </param>
        /// <param name="sModulo">Modulo richiesto: 
        /// Elenco master: RUN,INV,BRW,AMZ,ACC,TCG,PCG,IMM,PAY,PAG,INT,BRM,TBP,WKT,ERG,SLI,CNL,DIC,Z54,TEN,ISP,COA,TTL
        /// Es.    HrRichiesto=HrCheckModulo("00CA0","TEN")
        /// </param>
        /// <param name="sLicenza">Parametro in uscita in cui la funzione restituisce la licenza d'uso corrente</param>
        /// <returns>Ritorna un valore enumerabile del tipo <see cref="KeyReturns"/></returns>
        /// <remarks>Ivi c'è una spiegazione dettagliata di tutti i valori restitutiti dalla dll Rif.Cifrato)</remarks>
        public KeyReturns CheckModulo(string sSistInfo, string sModulo, ref string sLicenza, ref int quantita) {
            // Path resolution must happen here because the method can be called on its own;
            // GetStatoLicenza relies on this and calls it after its own resolution.
            PathCifrato = DeterminaPathCifrato(JalreRexClass.captionApplicativo);
            _IsProtezSoftware = Convert.ToBoolean(iDll.WIsProtezioneSW(PathCifrato));
            if (_IsProtezSoftware) {
                IniFile iniBPoint = new IniFile("");
                string sPath = string.Empty;
                iniBPoint.Navigate(0, "SYSTEM", "Complementary_Products", "Integration", "Path", ref sPath);
                if (!string.IsNullOrEmpty(sPath)) {
                    PathCifrato = sPath + "\\WK";
                }
            }
            WriteToLogFile("Path cifrato=" + PathCifrato, "(MESSAGE) CheckModulo");
            KeyReturns retkX = KeyReturns.ErrSconosciuto; //default
            try {
                StringBuilder systInfo = new StringBuilder(sSistInfo);
                // The module name is padded with spaces to 10 characters, so "TEN" is sent as
                // "TEN" plus seven spaces.
                StringBuilder StrModulo = new StringBuilder(sModulo.PadRight(C_NUMELEMENTIINFOMODULI, ' '));
                StringBuilder StrFileLicenza = new StringBuilder(Path.Combine(PathCifrato, NomeCifrato));
                // The licence path is replaced in place by its short form before the native call;
                // the buffer's capacity, at least the long path's length, bounds the result.
                GetShortPathName(Convert.ToString(StrFileLicenza), StrFileLicenza, StrFileLicenza.Capacity);
                // Empty 10-character buffer that WGetModule2 fills with the licence text; its
                // content is returned through sLicenza.
                StringBuilder StrReturn = new StringBuilder("", C_NUMELEMENTIINFOMODULI);

                int iCheckModulo = iDll.WGetModule2(systInfo, StrModulo, StrFileLicenza, StrReturn);
                WriteToLogFile("WGetModule2=" + Convert.ToString(iCheckModulo), "(MESSAGE) CheckModulo");
                // A negative code is an error and returns at once. The expiry fields and sLicenza
                // keep their previous values in that case.
                if (iCheckModulo < 0) {
                    return (KeyReturns)iCheckModulo;
                }
                string strAmen = StrReturn.ToString().ToUpper().Trim();
                // "Q" marks a quantity: "Q25" sets quantita to 25. Without the prefix quantita
                // stays as the caller passed it, and a non-numeric rest throws into the catch
                // below.
                if (strAmen.StartsWith("Q")) {
                    strAmen = strAmen.Substring(1);
                    quantita = Convert.ToInt32(strAmen);
                }

                string ssxOut = iCheckModulo.ToString();
                retkX = (KeyReturns)iCheckModulo;
                // Starting values for the expiry state: an expired licence gives 0 days and the
                // flag set. Any other code gives 999999 days and the flag clear, and the digit
                // decoding below can still replace these.
                if (retkX == KeyReturns.WarningLicenzaScaduta) {
                    //Tipo di licenza
                    _numeroggascadenza = 0;
                    _inscadenza = true;
                } else {
                    //Tipo di licenza
                    _numeroggascadenza = 999999;
                    _inscadenza = false;
                }
                // A positive code of three or four digits packs extra data. The first two digits
                // are days to expiry, the third is the expiring flag and the fourth is the real
                // KeyReturns code. For example 1512 gives 15 days, expiring, code 2, and 305
                // becomes "0305", giving 3 days, not expiring, code 5. Codes of one or two digits
                // keep the starting values.
                if (ssxOut.Length == 3) ssxOut = "0" + ssxOut;
                if (ssxOut.Length == 4) {
                    _numeroggascadenza = Convert.ToInt32(ssxOut.Substring(0, 2));
                    if (ssxOut.Substring(2, 1) == "1") {
                        _inscadenza = true;
                    } else {
                        _inscadenza = false;
                    }
                    retkX = (KeyReturns)Convert.ToInt32(ssxOut.Substring(3, 1));
                }
                // sLicenza is set only after a successful call; on an exception it keeps the
                // caller's value.
                sLicenza = StrReturn.ToString();
            } catch (Exception e) {
                // Exceptions are logged and the method returns whatever retkX holds. That is
                // ErrSconosciuto if the failure happened before the library code was cast.
                DescrizioneErrore = e.Message;
                WriteToLogFile(DescrizioneErrore, "(ERRORES) CheckModulo");
            }
            WriteToLogFile("Valore ritorno= " + Convert.ToString(retkX), "(MESSAGE) CheckModulo");
            return retkX;
        }

        /// <summary>
        /// Scarica un nuovo cifrato in caso di sostituzione chiave e dopo il rinnovo della licenza d'uso (Protezione Hardware, Software in modalità Engineering (o Terzi o rivenditori), 
        /// Per quelli attivati online (CosmoNET) verificare il metodo AttivaProtezioneSW
        /// </summary>
        /// <returns>Valore booleano con il risultato dell'esecuzione</returns>
        public bool GetCifrato() {
            bool result = false;
            DescrizioneErrore = string.Empty;
            PathCifrato = DeterminaPathCifrato(JalreRexClass.captionApplicativo);

            // Key and data buffers of 256 characters that WGetKeyDataToShowGrafici fills; their
            // contents become the licensekey and licensedata arguments of the logon call.
            StringBuilder sCAC = new StringBuilder(256);
            StringBuilder strKey = new StringBuilder(256);
            // 25-character buffer for the CAC value read from, or written to, the licence
            // location.
            StringBuilder strShortFileCifrato = new StringBuilder(25);
            byte[] retstream = null;
            // Release code, MAC address and virtual-machine flag are sent to the service as empty
            // strings in both branches.
            string codRelease = string.Empty;
            string macAddress = string.Empty;
            string virtuale = string.Empty;
            string sret = string.Empty;
            string Trademark = string.Empty;
            string cac = string.Empty;
            try {
                WriteToLogFile("Verifica protezione SW in=" + PathCifrato, "(MESSAGE) getCifrato");
                // The software check is repeated here with the freshly resolved path and decides
                // which service and proxy table are used.
                _IsProtezSoftware = Convert.ToBoolean(iDll.WIsProtezioneSW(PathCifrato));
                if (_IsProtezSoftware) {
                    WriteToLogFile("ProtezioneSoftware rilevata=" + _IsProtezSoftware.ToString(), "(MESSAGE) GetCifrato");
                    AggiornamentoDB Agg = new AggiornamentoDB();
                    ArrayList ar = new ArrayList();
                    // The path is resolved a second time, then replaced by the integration folder
                    // plus "\WK" when that setting exists, matching where the other
                    // software-protection methods look.
                    PathCifrato = DeterminaPathCifrato(JalreRexClass.captionApplicativo);
                    WriteToLogFile("captionApplicativo=" + JalreRexClass.captionApplicativo, "(MESSAGE) GetCifrato");
                    IniFile iniBPoint = new IniFile("");
                    string sNewPath = string.Empty;
                    iniBPoint.Navigate(0, "SYSTEM", "Complementary_Products", "Integration", "Path", ref sNewPath);
                    if (!string.IsNullOrEmpty(sNewPath)) {
                        PathCifrato = sNewPath + "\\WK";
                    }
                    WriteToLogFile("Path cifrato=" + PathCifrato, "(MESSAGE) GetCifrato");
                    // The software endpoint is fetched from endpointws.xml, which also creates its
                    // default entry if missing, before the client is configured.
                    _UrlSoftware = GetParamEndPoint("SW");
                    webinfo_v2.CosmoNET_v2 wKInfo = new webinfo_v2.CosmoNET_v2();
                    wKInfo.Url = URLSW;
                    WriteToLogFile("URL Software=" + URLSW, "(MESSAGE) GetCifrato");
                    // Proxy settings are applied only to a client that has none yet. In the
                    // software branch they come from the "wkidatisw" table, whose columns 1 to 5
                    // hold host, port, domain, user and password.
                    if (wKInfo.Proxy == null) {
                        if (Agg.EsisteTabella("wkidatisw")) {
                            ar = Agg.LeggiDatiTabella();
                            Proxy = !string.IsNullOrEmpty(ar[1].ToString().Trim()) ? ar[1].ToString().Trim() : string.Empty;
                            PortaProxy = !string.IsNullOrEmpty(ar[2].ToString().Trim()) ? ar[2].ToString().Trim() : string.Empty;
                            DomainProxy = !string.IsNullOrEmpty(ar[3].ToString().Trim()) ? ar[3].ToString().Trim() : string.Empty;
                            UserProxy = !string.IsNullOrEmpty(ar[4].ToString().Trim()) ? ar[4].ToString().Trim() : string.Empty;
                            PwdProxy = !string.IsNullOrEmpty(ar[5].ToString().Trim()) ? ar[5].ToString().Trim() : string.Empty;
                        } else {
                            Proxy = string.Empty;
                            PortaProxy = string.Empty;
                            DomainProxy = string.Empty;
                            UserProxy = string.Empty;
                            PwdProxy = string.Empty;
                        }
                        // No stored host means a WebProxy with no address and the current Windows
                        // credentials. Otherwise the proxy is host:port, with local addresses
                        // bypassed, and credentials depend on which of user and domain are filled.
                        if (string.IsNullOrEmpty(Proxy)) {
                            wKInfo.Proxy = new WebProxy();
                            wKInfo.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                        } else {
                            string strUrl =
                            Proxy.Trim();
                            if (!string.IsNullOrEmpty(PortaProxy)) {
                                strUrl = strUrl + ":" + PortaProxy.Trim();
                            } else {
                                // Without a stored port, host "proxy1" becomes "proxy1:8080".
                                strUrl += ":8080"; //default porta proxy
                            }
                            wKInfo.Proxy = new WebProxy(strUrl, true);
                            if (string.IsNullOrEmpty(UserProxy)) {
                                wKInfo.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                            } else if (!string.IsNullOrEmpty(DomainProxy)) {
                                wKInfo.Proxy.Credentials = new NetworkCredential(UserProxy, PwdProxy, DomainProxy);
                            } else {
                                wKInfo.Proxy.Credentials = new NetworkCredential(UserProxy, PwdProxy);
                            }
                        }
                    }
                    if (wKInfo.Proxy != null) {
                        WriteToLogFile("Proxy URL" + Proxy, "(MESSAGE) GetCifrato");
                        WriteToLogFile("Proxy PORTA" + PortaProxy, "(MESSAGE) GetCifrato");
                        WriteToLogFile("Proxy USER" + UserProxy, "(MESSAGE) GetCifrato");
                        // The password is logged only as asterisks, and nothing is written when it
                        // is empty.
                        WriteToLogFile("Proxy PWD" + (string.IsNullOrEmpty(PwdProxy) ? string.Empty : "********"), "(MESSAGE) GetCifrato");
                        WriteToLogFile("Proxy DOMAIN" + DomainProxy, "(MESSAGE) GetCifrato");
                    }
                    StringBuilder sPathCifrato = new StringBuilder(Path.Combine(PathCifrato, NomeCifrato));
                    WriteToLogFile("PATH ROOT" + sPathCifrato, "(MESSAGE) GetCifrato");
                    // Reads the installed key and its data from the licence path. The returned
                    // code is only logged in this branch, unlike the hardware branch, which stops
                    // when it is not LetturaChiaveOK.
                    KeyReturns sKx = (KeyReturns)iDll.WGetKeyDataToShowGrafici(strKey, sCAC, sPathCifrato);
                    WriteToLogFile("Esito lettura chiave SW=" + Convert.ToString(sKx), "(MESSAGE) GetCifrato");
                    WriteToLogFile("Chiave SW rilevata=" + strKey, "(MESSAGE) GetCifrato");
                    WriteToLogFile("Trying to WGetCACGrafici with SpathRoot=" + sPathCifrato + " and sCac=" + strShortFileCifrato, "(MESSAGE) GetCifrato");
                    // The library reports whether a CAC value is stored for this licence path and
                    // returns it into strShortFileCifrato, which is later sent as the cac argument
                    // of Logon54_CAC.
                    bool bCACx = Convert.ToBoolean(iDll.WGetCACGrafici(sPathCifrato, strShortFileCifrato));
                    WriteToLogFile("Esito lettura CAC=" + bCACx.ToString(), "(MESSAGE) GetCifrato");
                    WriteToLogFile("CAC path=" + sPathCifrato, "(MESSAGE) GetCifrato");
                    WriteToLogFile("CAC value=" + strShortFileCifrato, "(MESSAGE) GetCifrato");
                    // When no CAC could be read, the current cac value is passed to
                    // AggiornamentoDB and to WSetCACGrafici. Failures in this step are only logged
                    // and the download goes on.
                    if (!bCACx) {
                        cac = string.Empty;
                        try {
                            WriteToLogFile("tentativo di ScriviCACNelFile", "(MESSAGE) GetCifrato");
                            Agg.ScriviCACNelFile(cac);
                            strShortFileCifrato = new StringBuilder(25);
                            strShortFileCifrato.Append(cac);
                            WriteToLogFile("tentativo di WSetCACGrafici", "(MESSAGE) GetCifrato");
                            int iSetCACx = iDll.WSetCACGrafici(sPathCifrato, strShortFileCifrato);
                            WriteToLogFile("Esito WSetCACGrafici=" + iSetCACx.ToString(), "(MESSAGE) GetCifrato");
                        } catch (Exception e) {
                            WriteToLogFile("Fallimento di WSetCACGrafici:" + e.Message, "(ERRORES) GetCifrato");
                        }
                    }
                    string strlicensekey = strKey.ToString();
                    string strlicensedata = sCAC.ToString();
                    WriteToLogFile("licensekey =" + strlicensekey, "(MESSAGE) GetCifrato->Logon54_CAC tentativo");
                    WriteToLogFile("licensedata=" + strlicensedata, "(MESSAGE) GetCifrato->Logon54_CAC tentativo");
                    WriteToLogFile("idprodotto =" + C_IDPRODOTTO, "(MESSAGE) GetCifrato->Logon54_CAC tentativo");
                    WriteToLogFile("codrelease =" + codRelease, "(MESSAGE) GetCifrato tentativo");
                    WriteToLogFile("macaddress =" + macAddress, "(MESSAGE) GetCifrato tentativo");
                    WriteToLogFile("virtuale   =" + virtuale, "(MESSAGE) GetCifrato tentativo");
                    try {
                        WriteToLogFile("Tentativo di wkiinfo_v2.Logon54_CAC #1", "(MESSAGE) GetCifrato");
                        // The v2 logon fills Trademark, retstream (the licence bytes) and cac
                        // through ref arguments. An empty sret means success; otherwise its first
                        // two characters are a numeric result code. A thrown exception is turned
                        // into code "99" followed by the message.
                        sret = wKInfo.Logon54_CAC(ref Trademark, strlicensekey, strlicensedata, C_IDPRODOTTO, ref retstream, codRelease, macAddress, virtuale, ref cac);
                    } catch (Exception e) {
                        WriteToLogFile(e.Message, "(ERRORES) GetCifrato->Logon54_CAC fallito");
                        sret = "99" + e.Message;
                    }
                    WriteToLogFile("Esito scarico cifrato=" + Convert.ToString(sret), "(MESSAGE) GetCifrato");
                    WriteToLogFile("trademark  =" + Trademark, "(MESSAGE) GetCifrato");
                    WriteToLogFile("retstream  =" + retstream, "(MESSAGE) GetCifrato");
                    WriteToLogFile("cac        =" + cac, "(MESSAGE) GetCifrato");
                    if (!string.IsNullOrEmpty(sret)) {
                        WriteToLogFile("Esito scarico cifrato negativo #1", "(WARNING) GetCifrato");
                        // Code 16 is logged as a misaligned key and gets one retry with the same
                        // arguments. If the retry still returns 16 the licence file is deleted,
                        // and any non-empty result on the retry makes the method return false.
                        if (Convert.ToInt32(sret.Substring(0, 2)) == 16) {
                            WriteToLogFile("La chiave è disallineata (esito=16): sret=" + Convert.ToString(sret), "(WARNING) GetCifrato");
                            try {
                                WriteToLogFile("Tentativo di wkiinfo_v2.Logon54_CAC #2", "(MESSAGE) GetCifrato");
                                sret = wKInfo.Logon54_CAC(ref Trademark, strlicensekey, strlicensedata, C_IDPRODOTTO, ref retstream, codRelease, macAddress, virtuale, ref cac);
                            } catch (Exception e) {
                                WriteToLogFile(e.Message, "(ERRORES) GetCifrato->Logon54_CAC fallito");
                                sret = "99" + e.Message;
                            }
                            if (!string.IsNullOrEmpty(sret)) {
                                WriteToLogFile("Esito scarico cifrato negativo #2", "(WARNING) GetCifrato");
                                if (Convert.ToInt32(sret.Substring(0, 2)) == 16) {
                                    WriteToLogFile("Cancellazione file CAC", "(WARNING) GetCifrato");
                                    File.Delete(Path.Combine(PathCifrato, NomeCifrato));
                                } else {
                                    WriteToLogFile("Errore generico #1", "(WARNING) GetCifrato");
                                }
                                WriteToLogFile("CHECKPOINT #1", "(MESSAGE) GetCifrato");
                                return false;
                            }
                        } else {
                            WriteToLogFile("Errore generico #2", "(WARNING) GetCifrato");
                        }
                        WriteToLogFile("CHECKPOINT #2", "(MESSAGE) GetCifrato");
                    }
                    WriteToLogFile("CHECKPOINT #3", "(MESSAGE) GetCifrato");
                } else {
                    // Hardware protection: the folder is always the product folder from
                    // DeterminaPathCifrato, with no integration override.
                    WriteToLogFile("ProtezioneHardware rilevata=" + _IsProtezSoftware.ToString(), "(MESSAGE) GetCifrato");
                    PathCifrato = DeterminaPathCifrato(JalreRexClass.captionApplicativo);
                    WriteToLogFile("Path cifrato=" + PathCifrato, "(MESSAGE) GetCifrato");
                    _Url = GetParamEndPoint("HD");
                    webinfo.CosmoNET wKInfo = new webinfo.CosmoNET();
                    wKInfo.Url = URL;
                    // Same proxy setup as the software branch, but the settings come from the
                    // "Credenziali" table.
                    if (wKInfo.Proxy == null) {
                        AggiornamentoDB Agg = new AggiornamentoDB();
                        ArrayList ar = new ArrayList();
                        if (Agg.EsisteTabella("Credenziali")) {
                            ar = Agg.LeggiDatiTabella();
                            Proxy = !string.IsNullOrEmpty(ar[1].ToString().Trim()) ? ar[1].ToString().Trim() : string.Empty;
                            PortaProxy = !string.IsNullOrEmpty(ar[2].ToString().Trim()) ? ar[2].ToString().Trim() : string.Empty;
                            DomainProxy = !string.IsNullOrEmpty(ar[3].ToString().Trim()) ? ar[3].ToString().Trim() : string.Empty;
                            UserProxy = !string.IsNullOrEmpty(ar[4].ToString().Trim()) ? ar[4].ToString().Trim() : string.Empty;
                            PwdProxy = !string.IsNullOrEmpty(ar[5].ToString().Trim()) ? ar[5].ToString().Trim() : string.Empty;
                        } else {
                            Proxy = string.Empty;
                            PortaProxy = string.Empty;
                            DomainProxy = string.Empty;
                            UserProxy = string.Empty;
                            PwdProxy = string.Empty;
                        }
                        if (string.IsNullOrEmpty(Proxy)) {
                            wKInfo.Proxy = new WebProxy();
                            wKInfo.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                        } else {
                            string strUrl = Proxy.Trim();
                            if (!string.IsNullOrEmpty(PortaProxy)) {
                                strUrl = strUrl + ":" + PortaProxy.Trim();
                            } else {
                                strUrl += ":8080"; //default porta proxy
                            }
                            wKInfo.Proxy = new WebProxy(strUrl, true);
                            if (string.IsNullOrEmpty(UserProxy)) {
                                wKInfo.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                            } else if (!string.IsNullOrEmpty(DomainProxy)) {
                                wKInfo.Proxy.Credentials = new NetworkCredential(UserProxy, PwdProxy, DomainProxy);
                            } else {
                                wKInfo.Proxy.Credentials = new NetworkCredential(UserProxy, PwdProxy);
                            }
                        }
                    }
                    //recupero i dati del cifrato
                    StringBuilder sPathCifrato = new StringBuilder(Path.Combine(PathCifrato, NomeCifrato));
                    KeyReturns sKx = (KeyReturns)iDll.WGetKeyDataToShowGrafici(strKey, sCAC, sPathCifrato);
                    WriteToLogFile("Chiave HW=" + Convert.ToString(sKx), "(MESSAGE) GetCifrato");
                    // In this branch a key that does not read as LetturaChiaveOK, including demo
                    // or expired states, ends the download with false and DescrizioneErrore set.
                    if (sKx != KeyReturns.LetturaChiaveOK) {
                        DescrizioneErrore = "Chiave assente";
                        WriteToLogFile(DescrizioneErrore, "(WARNING) GetCifrato");
                        return false;
                    }
                    string strlicensekey = strKey.ToString();
                    string strlicensedata = sCAC.ToString();
                    try {
                        WriteToLogFile("Tentativo di wkiinfo.Logon54 #1", "(MESSAGE) GetCifrato");
                        // The v1 logon has no CAC argument. Its sret is not checked before the
                        // checksum step; the result depends on retstream having been filled.
                        sret = wKInfo.Logon54(ref Trademark, strlicensekey, strlicensedata, C_IDPRODOTTO, ref retstream, codRelease, macAddress, virtuale);
                    } catch (Exception e) {
                        WriteToLogFile(e.Message, "(ERRORES) GetCifrato->Logon54 fallito");
                        sret = "99" + e.Message;
                    }
                }
                WriteToLogFile("Tentativo di iDll.WCheckSum", "(MESSAGE) GetCifrato");
                // WCheckSum fills a 16-byte checksum over the downloaded bytes and returns 1 when
                // it succeeds. Any other value aborts without touching the existing licence file.
                byte[] hChkSum = new byte[16];
                int sxCheck = iDll.WCheckSum(retstream, retstream.Length, hChkSum);
                if (sxCheck != 1) { //1 = tutto ok
                    WriteToLogFile("Generazione file cifrato con errore: " + sxCheck, "(WARNING) GetCifrato");
                    return false;
                }
                // FileMode.Create truncates any existing licence file. A 4,000-byte download
                // becomes a 4,016-byte file: the payload followed by the checksum.
                FileStream nFile = new FileStream(Path.Combine(PathCifrato, NomeCifrato), FileMode.Create, FileAccess.ReadWrite);
                WriteToLogFile("tentativo di scrittura del checksum", "(MESSAGE) GetCifrato");
                nFile.Write(retstream, 0, retstream.Length);
                nFile.Write(hChkSum, 0, hChkSum.Length);
                nFile.Flush();
                nFile.Close();
                WriteToLogFile("Scrittura checksum avvenuta con successo", "(MESSAGE) GetCifrato");
                result = true;
            } catch (UriFormatException uriex) {
                WriteToLogFile(uriex.Message, "(ERRORES 1) GetCifrato");
                if (uriex.InnerException != null) {
                    WriteToLogFile(uriex.InnerException.Message, "(ERRORES 1.1) GetCifrato");
                }
            } catch (Exception e) {
                WriteToLogFile(e.Message, "(ERRORES 2) GetCifrato");
                if (e.InnerException != null) {
                    WriteToLogFile(e.InnerException.Message, "(ERRORES 2.1) GetCifrato");
                }
            }
            WriteToLogFile("Valore ritorno finale= " + Convert.ToString(result), "(MESSAGE) GetCifrato");
            return result;
        }

        /// <summary>
        /// Metodo per acquisizione stato della licenza
        /// </summary>
        /// <param name="retLicStatus">Istanza della classe LicStatus</param>
        /// <returns>Bool con valore esito aggiornamento</returns>
        /// <remarks>Quest'ultima ritorna un oggetto con le informazioni relative allo stato in cui si trova il cliente/licenza.</remarks>
        public bool GetStatoLicenza(ref LicStatus retLicStatus) {
            retLicStatus = new LicStatus();
            PathCifrato = DeterminaPathCifrato(JalreRexClass.captionApplicativo);
            _IsProtezSoftware = Convert.ToBoolean(iDll.WIsProtezioneSW(PathCifrato));
            if (_IsProtezSoftware) {
                WriteToLogFile("Protezione Software rilevata", "(MESSAGE) GetStatoLicenza");
                IniFile iniBPoint = new IniFile("");
                string sPath = string.Empty;
                iniBPoint.Navigate(0, "SYSTEM", "Complementary_Products", "Integration", "Path", ref sPath);
                if (!string.IsNullOrEmpty(sPath)) {
                    PathCifrato = sPath + "\\WK";
                }
            }
            WriteToLogFile("Path cifrato=" + PathCifrato, "(MESSAGE) GetStatoLicenza");
            //inizializzo
            bool result = false;
            try {
                DescrizioneErrore = string.Empty;
                //controllo chiave. 
                StringBuilder strKey = new StringBuilder(256);
                StringBuilder sBlank2 = new StringBuilder(256);
                StringBuilder sFile1 = new StringBuilder(Path.Combine(PathCifrato, NomeCifrato));
                // A key that is not LetturaChiaveOK ends the method with false; only
                // WarningChiaveDemo also sets LicenzaDemo. NumeroChiave is filled before this
                // check, so it is present even on failure.
                KeyReturns retkX = (KeyReturns)iDll.WGetKeyDataToShowGrafici(strKey, sBlank2, sFile1);
                retLicStatus.NumeroChiave = strKey.ToString().Trim();
                if (retkX == KeyReturns.LetturaChiaveOK)
                    WriteToLogFile("Esito positivo lettura chiave (" + strKey + ") = " + Convert.ToString(retkX), "(MESSAGE) GetStatoLicenza");
                else {
                    WriteToLogFile("Esito negativo lettura chiave (" + strKey + ") = " + Convert.ToString(retkX), "(WARNING) GetStatoLicenza");
                    if (retkX == KeyReturns.WarningChiaveDemo) {
                        retLicStatus.LicenzaDemo = true;
                    }
                    return result;
                }

                //Stato licenza
                StringBuilder sRetVal = new StringBuilder("", 512);
                StringBuilder strFileLicenza = new StringBuilder();
                strFileLicenza.Append(Path.Combine(PathCifrato, NomeCifrato));
                GetShortPathName(Convert.ToString(strFileLicenza), strFileLicenza, strFileLicenza.Capacity);
                String sRetLast = String.Empty;
                // Licence state comes from the parameter table at position 19. The call needs the
                // short path built just above.
                KeyReturns retLastOP = (KeyReturns)iDll.WGetLicenseParameter(strFileLicenza, C_POSSTATOLICENZA, sRetVal);
                WriteToLogFile("WGetLicenseParameter (C_POSSTATOLICENZA)=" + Convert.ToString(sRetVal), "(MESSAGE) GetStatoLicenza");
                // When the library reports a corrupt file, the whole file is read, a new checksum
                // is computed over all of its bytes, and the file is rewritten as those bytes
                // followed by the 16 new checksum bytes. The state is then queried again; a
                // checksum failure returns false.
                if (retLastOP == KeyReturns.ErrFileCorrotto) {
                    //Rimetto a posto questo file corrotto....
                    byte[] fileContent = null;
                    using (BinaryReader binReader = new BinaryReader(File.Open(strFileLicenza.ToString(), FileMode.Open, FileAccess.Read))) {
                        fileContent = binReader.ReadBytes(Convert.ToInt32(new FileInfo(strFileLicenza.ToString()).Length));
                        binReader.Close();
                    }
                    byte[] hChkSum = new byte[16];
                    int sxCheck = iDll.WCheckSum(fileContent, fileContent.Length, hChkSum);
                    if (sxCheck != 1) {
                        WriteToLogFile("WCheckSum diverso da 1 (" + sxCheck + ")", "(WARNING) GetStatoLicenza");
                        return false;
                    }
                    FileStream nFile = new FileStream(Path.Combine(PathCifrato, NomeCifrato), FileMode.Create, FileAccess.ReadWrite);
                    nFile.Write(fileContent, 0, fileContent.Length);
                    nFile.Write(hChkSum, 0, hChkSum.Length);
                    nFile.Flush();
                    nFile.Close();
                    retLastOP = (KeyReturns)iDll.WGetLicenseParameter(strFileLicenza, C_POSSTATOLICENZA, sRetVal);
                    WriteToLogFile("File corrotto ma non si capisce perchè: " + Convert.ToString(sRetVal), "(WARNING) GetStatoLicenza");
                }
                // Any negative code left after the retry ends the method with false, with the
                // decoded text logged.
                if ((int)retLastOP < 0) {
                    WriteToLogFile("Altro errore strano..." + retLicStatus.NumeroChiave + ": " + DecodeKeyError(retLastOP), "(WARNING) GetStatoLicenza");
                    return false;
                }
                sRetLast = sRetVal.ToString().Trim();
                // Unrecognised state text leaves StatoLicenza at the LicStatus default.
                if (sRetLast.ToUpper().Trim() == "SOSPESO")
                    retLicStatus.StatoLicenza = StatoLicCli.Sospeso;
                if (sRetLast.ToUpper().Trim() == "ATTIVO")
                    retLicStatus.StatoLicenza = StatoLicCli.Attivo;
                if (sRetLast.ToUpper().Trim() == "DISATTIVO")
                    retLicStatus.StatoLicenza = StatoLicCli.Disattivo;
                if (sRetLast.ToUpper().Trim() == "DA RIABILITARE")
                    retLicStatus.StatoLicenza = StatoLicCli.DaRiabilitare;

                //Data scadenza cifrato
                sRetVal = new StringBuilder("", 512);
                // The expiry date, product name and module count come from the variable table
                // (WGetLicenseVariable), not the parameter table used for the state.
                retLastOP = (KeyReturns)iDll.WGetLicenseVariable(strFileLicenza, C_POSDATASCADENZACIFRATO, sRetVal);
                WriteToLogFile("Data Scadenza Cifrato (" + C_POSDATASCADENZACIFRATO + ")=" + Convert.ToString(sRetVal), "(MESSAGE) GetStatoLicenza");
                if ((int)retLastOP < 0) {
                    WriteToLogFile("retkX < 0: " + DecodeKeyError(retLastOP), "(WARNING) GetStatoLicenza");
                    return result;
                }
                sRetLast = sRetVal.ToString().Trim();
                if (sRetLast.Length == 8) {
                    retLicStatus.DataScadenzaCifrato = sRetLast.Substring(6, 2) + "/" + sRetLast.Substring(4, 2) + "/" + sRetLast.Substring(0, 4);
                } else {
                    retLicStatus.DataScadenzaCifrato = sRetLast;
                }
                //Nome Prodotto
                sRetVal = new StringBuilder("", 512);
                retLastOP = (KeyReturns)iDll.WGetLicenseVariable(strFileLicenza, C_POSNOMEPRODOTTO, sRetVal);
                WriteToLogFile("Nome prodotto (C_POSNOMEPRODOTTO)=" + Convert.ToString(sRetVal), "(MESSAGE) GetStatoLicenza");
                if ((int)retLastOP < 0) {
                    WriteToLogFile("retkX < 0 (" + DecodeKeyError(retLastOP), "(WARNING) GetStatoLicenza");
                    return false;
                }
                retLicStatus.NomeProdotto = sRetVal.ToString().Trim();

                //Moduli da analizzare./////////
                sRetVal = new StringBuilder("", 512);
                retLastOP = (KeyReturns)iDll.WGetLicenseVariable(strFileLicenza, C_POSNUMEROMODULI, sRetVal);
                WriteToLogFile("Numero moduli (" + C_POSNUMEROMODULI + ")=" + Convert.ToString(sRetVal), "(MESSAGE) GetStatoLicenza");
                if ((int)retLastOP < 0) {
                    WriteToLogFile("retkX < 0: " + DecodeKeyError(retLastOP), "(WARNING) GetStatoLicenza");
                    return false;
                }
                try {
                    // The module count must be numeric; otherwise the exception is caught by the
                    // inner handler below and the method still returns true without expiry
                    // details.
                    if (Convert.ToInt32(sRetVal.ToString().Trim()) > 0) {
                        string strSysInfo = string.Empty;
                        string strModulo = string.Empty;
                        //Sistema informativo
                        sRetVal = new StringBuilder("", 512);
                        // Only the first module is examined. Its information-system code (position
                        // 9) and name (position 1) are the arguments CheckModulo needs, and a
                        // failed read leaves the matching string empty so CheckModulo is skipped.
                        retLastOP = (KeyReturns)iDll.WGetModuleVariableByPos(strFileLicenza, 1, C_POSSISTEMAINFORMATIVO, sRetVal);
                        if ((int)retLastOP >= 0) {
                            strSysInfo = sRetVal.ToString().Trim();
                        }
                        //Nome del modulo
                        sRetVal = new StringBuilder("", 512);
                        retLastOP = (KeyReturns)iDll.WGetModuleVariableByPos(strFileLicenza, 1, C_POSNOMEMODULO, sRetVal);
                        if ((int)retLastOP >= 0) {
                            strModulo = sRetVal.ToString().Trim();
                        }
                        if (!string.IsNullOrEmpty(strModulo) && !string.IsNullOrEmpty(strSysInfo)) {
                            string strLicenza = string.Empty;
                            int q = 0;
                            // CheckModulo must run before the _inscadenza test: it resets
                            // _inscadenza and _numeroggascadenza from the library's return code.
                            // It also recomputes PathCifrato.
                            retLastOP = CheckModulo(strSysInfo, strModulo, ref strLicenza, ref q);
                            //cerco informazioni se la licenza è in scadenza...
                            if (_inscadenza) {
                                string strusoLicenza = string.Empty;
                                sRetVal = new StringBuilder("", 512);
                                retLastOP = (KeyReturns)iDll.WGetLicenseParameter(strFileLicenza, C_POSTIPOLICENZA, sRetVal);
                                WriteToLogFile("Posti licenza (" + C_POSTIPOLICENZA + ") = " + Convert.ToString(sRetVal), "(MESSAGE) GetStatoLicenza");
                                if ((int)retLastOP >= 0) {
                                    strusoLicenza = sRetVal.ToString().Trim();
                                }
                                // For usage type "P" the expiry warning is cleared when more than
                                // 19 days remain. With 25 days the flag becomes false; with 10
                                // days it stays true.
                                if (strusoLicenza == "P" && _numeroggascadenza > C_POSSTATOLICENZA) {
                                    _inscadenza = false;
                                }
                                // InScadenza and NumeroGiorniAllaScadenza are copied into the
                                // result only when CheckModulo reported an expiry; otherwise they
                                // keep the LicStatus defaults.
                                retLicStatus.InScadenza = _inscadenza;
                                retLicStatus.NumeroGiorniAllaScadenza = _numeroggascadenza;
                            }
                        }
                    }
                } catch (Exception e) {
                    WriteToLogFile(e.Message, "(ERRORES) GetStatoLicenza");
                }
                result = true;
            } catch (Exception e) {
                WriteToLogFile(e.Message, "(ERRORES) GetStatoLicenza");
            }
            WriteToLogFile("result=" + Convert.ToString(result), "(MESSAGE) GetStatoLicenza");
            return result;
        }

        /// <summary>
        /// Metodo pubblico, gestisce il recupero di informazioni tramite campo/valore (con organizzazione in privato <see cref="AssignValLic"/>, <see cref="AssignValLicMod"/>)
        /// </summary>
        /// <returns>Oggetto <see cref="LicenseInfo"/> con tutte le informazioni rigurdo ad un cliente con in maniera dettagliata sia i dettagli 
        /// sullo stato del prodotto (quindi cliente/licenza) che le informazione esponenziali sui singoli moduli del prodotto medesimo</returns>
        public LicenseInfo GetDatiLicenza() {
            PathCifrato = DeterminaPathCifrato(JalreRexClass.captionApplicativo);
            _IsProtezSoftware = Convert.ToBoolean(iDll.WIsProtezioneSW(PathCifrato));
            if (_IsProtezSoftware) {
                IniFile iniBPoint = new IniFile("");
                string sPath = string.Empty;
                iniBPoint.Navigate(0, "SYSTEM", "Complementary_Products", "Integration", "Path", ref sPath);
                if (!string.IsNullOrEmpty(sPath)) {
                    PathCifrato = sPath + "\\WK";
                }
            }
            WriteToLogFile("Path cifrato=" + PathCifrato, "(MESSAGE) GetDatiLicenza");
            LicenseInfo retlic = new LicenseInfo();
            DescrizioneErrore = string.Empty;
            try {
                StringBuilder strKey = new StringBuilder(256);
                StringBuilder sBlank2 = new StringBuilder(256);
                StringBuilder sFile1 = new StringBuilder(Path.Combine(PathCifrato, NomeCifrato));
                //Installazione Chiave
                KeyReturns retkX = (KeyReturns)iDll.WGetKeyDataToShowGrafici(strKey, sBlank2, sFile1);
                WriteToLogFile("Esito Lettura LICENSE KEY (" + strKey + ") =" + Convert.ToString(retkX), "(MESSAGE) GetDatiLicenza");
                retlic.ReturnKey = retkX; //stato della chiave
                retlic.Chiave = strKey.ToString();
                // A demo key returns at once with Demo set. An expired licence
                // (WarningLicenzaScaduta) goes on to read the data, and any other non-OK code
                // returns with only ReturnKey and Chiave filled.
                if (retkX != KeyReturns.LetturaChiaveOK) {
                    switch (retkX) {
                    case KeyReturns.WarningChiaveDemo:
                        retlic.Demo = true;
                        retlic.ReturnKey = retkX;
                        WriteToLogFile("Warning chiave demo: " + Convert.ToString(retlic.ReturnKey), "(WARNING) GetDatiLicenza");
                        return retlic; //Se demo esco subito
                    case KeyReturns.WarningLicenzaScaduta:
                        break;
                    default:
                        WriteToLogFile("non è chiave OK nè demo nè scaduta: " + DecodeKeyError(retkX), "(WARNING) GetDatiLicenza");
                        retlic.ReturnKey = retkX; //stato della chiave
                        return retlic; //tipi di errore
                    }
                }
                StringBuilder strFileLicenza = new StringBuilder();
                strFileLicenza.Append(Path.Combine(PathCifrato, NomeCifrato));
                GetShortPathName(Convert.ToString(strFileLicenza), strFileLicenza, strFileLicenza.Capacity);
                //Valore base
                WriteToLogFile("Lettura Elementi Licenza (MAX=" + C_NUMELEMENTILICENZA + ")", "(MESSAGE) GetDatiLicenza");
                // Parameters are read in position order; the first negative code stops the loop,
                // so later positions are left unset.
                for (int i = 1; i <= C_NUMELEMENTILICENZA; i++) { //lettura n-info
                    StringBuilder sRetVal = new StringBuilder("", 512);
                    KeyReturns retLastOP = (KeyReturns)iDll.WGetLicenseParameter(strFileLicenza, i, sRetVal);
                    WriteToLogFile("Esito Elemento " + i.ToString("00") + " (" + sRetVal + ")=" + DecodeKeyError(retLastOP), "(MESSAGE) GetDatiLicenza");
                    if ((int)retLastOP < 0) {
                        retlic.ReturnKey = retLastOP; //stato della chiave
                        break;
                    }
                    AssignValLic(retlic, i, sRetVal); //in base alla posizione (i) assegno il valore
                }
                //Informazioni moduli
                WriteToLogFile("Lettura Informazioni Moduli (MAX=" + C_NUMELEMENTIINFOMODULI + ")", "(MESSAGE) GetDatiLicenza");
                // Licence variables fill LicModuleInfo; position 3 sets NumeroModuli, which bounds
                // the module loop below.
                for (int i = 1; i <= C_NUMELEMENTIINFOMODULI; i++) {
                    //Va chiamata per ogni posizione (1,...xx) 
                    //leggo le info dei moduli ma non sui singoli modules/coups.
                    //per questo livello recupero intanto il numero generale di moduli/coups
                    StringBuilder strRetVal = new StringBuilder("", 512);
                    KeyReturns retLastOP = (KeyReturns)iDll.WGetLicenseVariable(strFileLicenza, i, strRetVal);
                    WriteToLogFile("Esito Modulo " + i.ToString("00") + " (" + strRetVal + ")=" + DecodeKeyError(retLastOP), "(MESSAGE) GetDatiLicenza");
                    if ((int)retLastOP < 0) {
                        retlic.ReturnKey = retLastOP; //stato della chiave
                        break;
                    }
                    AssignValLicModInfo(retlic.LicModuleInfo, i, strRetVal);
                }
                //Dati sui moduli della licenza
                for (int j = 1; j <= retlic.LicModuleInfo.NumeroModuli; j++) {
                    LicModule LM = new LicModule();
                    for (int i = 1; i <= C_NUMELEMENTIMODULI; i++) {
                        StringBuilder strRetVal = new StringBuilder("", 512);; //rimessa dimensione su 512 (sennò errori)
                        KeyReturns retLastOP = (KeyReturns)iDll.WGetModuleVariableByPos(strFileLicenza, j, i, strRetVal);
                        if ((int)retLastOP < 0) {
                            retlic.ReturnKey = retLastOP; //stato della chiave
                            WriteToLogFile("Lettura Info Moduli (" + j.ToString() + "," + i.ToString() + ":) " + DecodeKeyError(retLastOP), "(WARNING) GetDatiLicenza");
                            break;
                        }
                        AssignValLicMod(LM, i, strRetVal); //in base alla posizione (i) assegno il valore
                    }
                    retlic.LicArrModules.Add(LM); //Ogni modulo viene inserito in un arraylist 
                }
            } catch (Exception e) {
                WriteToLogFile(e.Message, "(ERRORES) GetDatiLicenza");
            }
            WriteToLogFile("FINALE VALUE RESULT" + Convert.ToString(retlic.ReturnKey), "(MESSAGE) GetDatiLicenza");
            return retlic;
        }


        /// <summary>
        /// Decodifica stringhe di ritorno chiave (Rif.Cifrato v12)
        /// </summary>
        /// <param name="kr"></param>
        /// <returns></returns>
        public string DecodeKeyError(KeyReturns kr) {
            string sRetVal = string.Empty;
            try {
                switch (kr) {
                case KeyReturns.LetturaChiaveOK:
                    sRetVal = string.Empty;
                    break;
                case KeyReturns.ErrAperturaFile:
                    sRetVal = "Errore Apertura File: Scaricare il file Licenza";
                    break;
                case KeyReturns.ErrChiaveAssente:
                    sRetVal = "Chiave Assente";
                    break;
                case KeyReturns.ErrChiaveNonValida:
                    sRetVal = "Chiave Non Valida";
                    break;
                case KeyReturns.ErrChiaveNoOsra:
                    sRetVal = "Chiave Non Osra";
                    break;
                case KeyReturns.WarningChiaveDemo:
                    sRetVal = "Modalità Demo";
                    break;
                case KeyReturns.ErrChiusuraChiave:
                    sRetVal = "Errore Chiusura Chiave";
                    break;
                case KeyReturns.ErrFileCorrotto:
                    sRetVal = "File danneggiato: Scaricare il file Licenza";
                    break;
                case KeyReturns.WarningLicenzaScaduta:
                    sRetVal = "Licenza Scaduta";
                    break;
                case KeyReturns.ErrLetturaDatiChiave:
                    sRetVal = "Errore Lettura Dati Chiave";
                    break;
                case KeyReturns.ErrMemoriaInsufficiente:
                    sRetVal = "Memoria Insufficiente";
                    break;
                case KeyReturns.ErrModuloAssente:
                    sRetVal = "Modulo Assente";
                    break;
                case KeyReturns.WarningModuloAbilitato:
                    sRetVal = "Modulo Abilitato";
                    break;
                case KeyReturns.ErrModuloDisattivato:
                    sRetVal = "Modulo Disattivato";
                    break;
                case KeyReturns.WarningModuloDisattivato:
                    sRetVal = "Modulo Disattivato";
                    break;
                case KeyReturns.ErrServizioAssente:
                    sRetVal = "Servizio Assente";
                    break;
                case KeyReturns.ErrVersioneNonValida:
                    sRetVal = "Versione Non Valida";
                    break;
                case KeyReturns.ErrSconosciuto:
                    sRetVal = "Errore generico";
                    break;
                }
            } catch (Exception e) {
                sRetVal = "Errore in decodifica codice ritorno chiave :" + e.Message;
                WriteToLogFile(sRetVal, "(ERRORES) DecodeKeyError");
            }
            return sRetVal;
        }

        /// <summary>
        /// Metodo per attivazione licenza software online 
        /// </summary>
        /// <param name="sChiave">Stringa con chiave online</param>
        /// <param name="sPartitaIva">Partita Iva del Cliente</param>
        /// <returns>Stringa con il risultato dell'aggiornamento stato della licenza</returns>
        public string AttivaProtezioneSW(string sChiave, string sPartitaIva) {
            string retVal = "99Errore generico";
            webinfo_v2.CosmoNET_v2 wKInfo = new webinfo_v2.CosmoNET_v2();
            AggiornamentoDB Agg = new AggiornamentoDB();
            ArrayList ar = new ArrayList();
            // The endpoint and proxy must be set on the v2 client before the first service call
            // below.
            _UrlSoftware = GetParamEndPoint("SW");
            wKInfo.Url = URLSW;
            WriteToLogFile("Url Software: " + URLSW, "(Message) AttivaProtezioneSW");
            if (wKInfo.Proxy == null) {
                if (Agg.EsisteTabella("Credenziali")) {
                    ar = Agg.LeggiDatiTabella();
                    if (!string.IsNullOrEmpty(ar[1].ToString().Trim())) {
                        Proxy = ar[1].ToString().Trim();
                    } else {
                        Proxy = string.Empty;
                    }
                    WriteToLogFile("Proxy: " + Proxy, "(MESSAGE) AttivaProtezioneSW");
                    if (!string.IsNullOrEmpty(ar[2].ToString().Trim())) {
                        PortaProxy = ar[2].ToString().Trim();
                    } else {
                        PortaProxy = string.Empty;
                    }
                    WriteToLogFile("Porta: " + PortaProxy, "(MESSAGE) AttivaProtezioneSW");
                    if (!string.IsNullOrEmpty(ar[3].ToString().Trim())) {
                        DomainProxy = ar[3].ToString().Trim();
                    } else {
                        DomainProxy = string.Empty;
                    }
                    WriteToLogFile("Dominio: " + DomainProxy, "(MESSAGE) AttivaProtezioneSW");
                    if (!string.IsNullOrEmpty(ar[4].ToString().Trim())) {
                        UserProxy = ar[4].ToString().Trim();
                    } else {
                        UserProxy = string.Empty;
                    }
                    WriteToLogFile("Utente: " + UserProxy, "(MESSAGE) AttivaProtezioneSW");
                    if (!string.IsNullOrEmpty(ar[5].ToString().Trim())) {
                        PwdProxy = ar[5].ToString().Trim();
                    } else {
                        PwdProxy = string.Empty;
                    }
                } else {
                    WriteToLogFile("Credenziali non rilevate", "(WARNING) AttivaProtezioneSW");
                    Proxy = string.Empty;
                    PortaProxy = string.Empty;
                    DomainProxy = string.Empty;
                    UserProxy = string.Empty;
                    PwdProxy = string.Empty;
                }
                if (string.IsNullOrEmpty(Proxy)) {
                    wKInfo.Proxy = new WebProxy();
                    wKInfo.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                } else {
                    string strUrl = Proxy.Trim();
                    if (!string.IsNullOrEmpty(PortaProxy)) {
                        strUrl = strUrl + ":" + PortaProxy.Trim();
                    } else {
                        strUrl += ":8080"; //default porta proxy
                    }
                    wKInfo.Proxy = new WebProxy(strUrl, true);
                    WriteToLogFile("Stringa uscita tramite Proxy: " + strUrl, "(MESSAGE) AttivaProtezioneSW");
                    if (string.IsNullOrEmpty(UserProxy)) {
                        wKInfo.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                    } else if (!string.IsNullOrEmpty(DomainProxy)) {
                        wKInfo.Proxy.Credentials = new NetworkCredential(UserProxy, PwdProxy, DomainProxy);
                    } else {
                        wKInfo.Proxy.Credentials = new NetworkCredential(UserProxy, PwdProxy);
                    }
                }
            }
            // The licence status is queried first, outside the try, so a failure of this call
            // reaches the caller. Only codes 11, 12 and 13 continue to activation. Any other code,
            // or a reply whose first two characters are not a number, is returned to the caller as
            // received.
            string retstatusswml = wKInfo.StatusLicenza(sChiave);
            try {
                int statoLicenza = Convert.ToInt32(retstatusswml.Substring(0, 2));
                if (statoLicenza != 11 && statoLicenza != 12 && statoLicenza != 13) {
                    WriteToLogFile("Stato della licenza: " + retstatusswml, "(MESSAGE) AttivaProtezioneSW");
                    return retstatusswml;
                }
            } catch {
                return retstatusswml;
            }
            StringBuilder sDSN = new StringBuilder(256);
            StringBuilder sdeviceinfo = new StringBuilder("", 120);
            StringBuilder sdeviceid = new StringBuilder("", 50);
            try {
#region Census                
                // Collects six hardware identifiers from the library into Census entries with
                // fixed field names. Each reuses a freshly allocated 256-character buffer, so no
                // value carries over into the next one.
                webinfo_v2.Census[] hwInfo = new webinfo_v2.Census[6];
                iDll.WGetComputerBiosSN(sDSN);
                hwInfo[0] = new webinfo_v2.Census();
                hwInfo[0].field = "BIOS_NUMBER";
                hwInfo[0].value = sDSN.ToString();

                sDSN = new StringBuilder(256);
                iDll.WGetComputerBaseBoardSN(sDSN);
                hwInfo[1] = new webinfo_v2.Census();
                hwInfo[1].field = "BOARD_NUMBER";
                hwInfo[1].value = sDSN.ToString();

                sDSN = new StringBuilder(256);
                iDll.WGetComputerDiskSN(sDSN);
                hwInfo[2] = new webinfo_v2.Census();
                hwInfo[2].field = "DISK_SIGNATURE";
                hwInfo[2].value = sDSN.ToString();

                sDSN = new StringBuilder(256);
                StringBuilder sRet2 = new StringBuilder("", 256);
                iDll.WGetMACaddress(sDSN, sRet2);
                hwInfo[3] = new webinfo_v2.Census();
                hwInfo[3].field = "MAC_ADDRESS";
                hwInfo[3].value = sDSN.ToString();

                sDSN = new StringBuilder(256);
                iDll.WGetComputerOsSN(sDSN);
                hwInfo[4] = new webinfo_v2.Census();
                hwInfo[4].field = "OS_NUMBER";
                hwInfo[4].value = sDSN.ToString();

                sDSN = new StringBuilder(256);
                iDll.WGetVirtualMachine(sDSN);
                hwInfo[5] = new webinfo_v2.Census();
                hwInfo[5].field = "TIPO_MACCHINA";
                hwInfo[5].value = sDSN.ToString(); 
#endregion
                StringBuilder sChiavex = new StringBuilder(100);
                sChiavex.Append(sChiave);
                // The library fills the device info (120 characters) and device id (50 characters)
                // for the given key; both are sent to the service and saved in the database row.
                iDll.WAttivaProdotto(sChiavex, sdeviceinfo, sdeviceid);

                string retActSW = wKInfo.AttivaProtSW(sChiave, sPartitaIva, sdeviceinfo.ToString(), sdeviceid.ToString(), hwInfo);
                try {
                    // A leading code above zero is a service error returned as is. Zero or below
                    // counts as success, and a reply that does not start with a number is returned
                    // unchanged by the catch below.
                    if (Convert.ToInt32(retActSW.Substring(0, 2)) > 0) {
                        WriteToLogFile("Valore di ritorno: " + retActSW, "(MESSAGE) AttivaProtezioneSW");
                        return retActSW;
                    } else {
                        ArrayList dati = new ArrayList();
                        _IsProtezSoftware = true;
                        // The list order is the column layout written by AggiornaDatiTabella. It
                        // holds the activation date as yyyyMMdd, the five proxy values, key, VAT
                        // number, device info, device id, an empty field and "S".
                        dati.Add(DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00"));
                        dati.Add(Proxy);
                        dati.Add(PortaProxy);
                        dati.Add(DomainProxy);
                        dati.Add(UserProxy);
                        dati.Add(PwdProxy);
                        dati.Add(sChiave);
                        dati.Add(sPartitaIva);
                        dati.Add(sdeviceinfo.ToString());
                        dati.Add(sdeviceid.ToString());
                        dati.Add("");
                        dati.Add("S");

                        StringBuilder strKey = new StringBuilder(256);
                        StringBuilder sCAC = new StringBuilder(256);

                        Ini.IniFile iniBPoint = new IniFile("");
                        string sNewPath = string.Empty;
                        // The integration folder overrides the product folder here whenever it is
                        // configured, without rechecking the protection type.
                        PathCifrato = DeterminaPathCifrato(JalreRexClass.captionApplicativo);
                        iniBPoint.Navigate(0, "SYSTEM", "Complementary_Products", "Integration", "Path", ref sNewPath);
                        if (!string.IsNullOrEmpty(sNewPath)) {
                            PathCifrato = sNewPath + "\\WK";
                        }
                        WriteToLogFile("Path cifrato: " + PathCifrato, "(MESSAGE) AttivaProtezioneSW");
                        StringBuilder sPathCifrato = new StringBuilder(Path.Combine(PathCifrato, NomeCifrato));
                        // The key data is re-read with the NoCache variant before the database
                        // update and the download. Its result and buffers are not used further
                        // here.
                        iDll.WGetKeyDataToShowGraficiNoCache(strKey, sCAC, sPathCifrato);
                        Agg.AggiornaDatiTabella(dati, 1);
                        // GetCifrato runs the full software download, including its own path and
                        // proxy resolution; its failure is reported as code 98, its success as the
                        // empty string.
                        if (!GetCifrato()) {
                            retVal = "98Attivazione completata ma cifrato non scaricabile";
                        } else {
                            retVal = string.Empty;
                        }
                    }
                } catch (Exception) { retVal = retActSW; }
            } catch (Exception e) {
                WriteToLogFile(e.Message, "(ERRORES) Attivazione Prot.SW");
                retVal = "99Errore generico";
            }
            return retVal;
        }
        /// <summary>
        /// Metodo per controllo stato della licenza software
        /// </summary>
        /// <returns>Stringa con il risultato dell'esecuzione</returns>
        public string CheckStatusSW() {
            webinfo_v2.CosmoNET_v2 wKInfo = new webinfo_v2.CosmoNET_v2();
            string retVal = "99Errore generico";
            string sChiave = string.Empty;
            try {
                Ini.IniFile iniBPoint = new IniFile("");
                string sNewPath = string.Empty;
                PathCifrato = DeterminaPathCifrato(JalreRexClass.captionApplicativo);
                iniBPoint.Navigate(0, "SYSTEM", "Complementary_Products", "Integration", "Path", ref sNewPath);
                if (!string.IsNullOrEmpty(sNewPath)) {
                    PathCifrato = sNewPath + "\\WK";
                }
                WriteToLogFile("Path cifrato: " + PathCifrato, "(MESSAGE) CheckStatusSW");
                if (!Convert.ToBoolean(iDll.WIsProtezioneSW(PathCifrato))) {
                    return "11La licenza può essere attivata";
                }
                StringBuilder strKey = new StringBuilder(256);
                StringBuilder sCAC = new StringBuilder(256);
                StringBuilder sPathCifrato = new StringBuilder(Path.Combine(PathCifrato, NomeCifrato));
                iDll.WGetKeyDataToShowGraficiNoCache(strKey, sCAC, sPathCifrato);
                sChiave = strKey.ToString().Trim();
                AggiornamentoDB Agg = new AggiornamentoDB();
                ArrayList ar = new ArrayList();
                _UrlSoftware = GetParamEndPoint("SW");
                wKInfo.Url = URLSW;
                WriteToLogFile("Url Software: " + URLSW, "(MESSAGE) CheckStatusSW");
                if (wKInfo.Proxy == null) {
                    if (Agg.EsisteTabella("Credenziali")) {
                        ar = Agg.LeggiDatiTabella();
                        if (!string.IsNullOrEmpty(ar[1].ToString().Trim())) {
                            Proxy = ar[1].ToString().Trim();
                        } else {
                            Proxy = string.Empty;
                        }
                        WriteToLogFile("Proxy: " + Proxy, "(MESSAGE) CheckStatusSW");
                        if (!string.IsNullOrEmpty(ar[2].ToString().Trim())) {
                            PortaProxy = ar[2].ToString().Trim();
                        } else {
                            PortaProxy = string.Empty;
                        }
                        WriteToLogFile("Porta: " + PortaProxy, "(MESSAGE) CheckStatusSW");
                        if (!string.IsNullOrEmpty(ar[3].ToString().Trim())) {
                            DomainProxy = ar[3].ToString().Trim();
                        } else {
                            DomainProxy = string.Empty;
                        }
                        WriteToLogFile("Dominio: " + DomainProxy, "(MESSAGE) CheckStatusSW");
                        if (!string.IsNullOrEmpty(ar[4].ToString().Trim())) {
                            UserProxy = ar[4].ToString().Trim();
                        } else {
                            UserProxy = string.Empty;
                        }
                        WriteToLogFile("Utente: " + UserProxy, "(MESSAGE) CheckStatusSW");
                        if (!string.IsNullOrEmpty(ar[5].ToString().Trim())) {
                            PwdProxy = ar[5].ToString().Trim();
                        } else {
                            PwdProxy = string.Empty;
                        }
                    } else {
                        WriteToLogFile("Credenziali non rilevate", "(WARNING) CheckStatusSW");
                        Proxy = string.Empty;
                        PortaProxy = string.Empty;
                        DomainProxy = string.Empty;
                        UserProxy = string.Empty;
                        PwdProxy = string.Empty;
                    }
                    if (string.IsNullOrEmpty(Proxy)) {
                        wKInfo.Proxy = new WebProxy();
                        wKInfo.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                    } else {
                        string strUrl = Proxy.Trim();
                        if (!string.IsNullOrEmpty(PortaProxy)) {
                            strUrl = strUrl + ":" + PortaProxy.Trim();
                        } else {
                            strUrl += ":8080"; //default porta proxy
                        }
                        wKInfo.Proxy = new WebProxy(strUrl, true);
                        WriteToLogFile("Stringa uscita tramite Proxy: " + strUrl, "(MESSAGE) CheckStatusSW");
                        if (string.IsNullOrEmpty(UserProxy)) {
                            wKInfo.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                        } else if (!string.IsNullOrEmpty(DomainProxy)) {
                            wKInfo.Proxy.Credentials = new NetworkCredential(UserProxy, PwdProxy, DomainProxy);
                        } else {
                            wKInfo.Proxy.Credentials = new NetworkCredential(UserProxy, PwdProxy);
                        }
                    }
                }
                string retStatus = wKInfo.StatusLicenza(sChiave);
                try {
                    int statoLicenza = Convert.ToInt32(retStatus.Substring(0, 2));
                    // The test groups as (1 to 10) or (above 11), so those codes return the
                    // service reply. Code 11, zero or negative codes return the initial "99Errore
                    // generico", and a non-numeric prefix returns the reply unchanged.
                    if (statoLicenza >= 1 && statoLicenza <= 10 || statoLicenza > 11) {
                        WriteToLogFile("Stato della licenza: " + retStatus, "(MESSAGE) CheckStatusSW");
                        return retStatus;
                    }
                } catch {
                    return retStatus;
                }
            } catch (Exception e) {
                WriteToLogFile(e.Message, "(ERRORES) CheckStatuSW");
                retVal = "99Errore generico";
            }
            return retVal;
        }

        /// <summary>
        /// Releases the library object created in the constructor; any later call on this instance
        /// would go through a released iDll.
        /// </summary>
        public void Dispose() {
            iDll.Release();
        }
        #endregion
    }
}
