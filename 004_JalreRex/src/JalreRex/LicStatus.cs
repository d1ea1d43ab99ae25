/*
 * Plain data holders for license information: a short status summary (LicStatus), package-level
 * data (LicModulesInfo), per-module details (LicModule), and a full license record (LicenseInfo)
 * that nests one LicModulesInfo and a list of modules. Each property stores and returns its own
 * private field unchanged, with no validation, conversion or cross-field checks, so any
 * consistency between values is up to the code that fills them. Dates, encrypted expiry values and
 * codes are all kept as strings and are never parsed here. Every string field starts empty rather
 * than null, except the product name in LicStatus.
 */
namespace JalreRex
{
    /// <summary>
    /// STATO DELLA LICENZA
    /// </summary>
    public class LicStatus
    {
        #region Attributes

        /// <summary>
        /// Unlike every other string field in this file, this one has no initializer, so
        /// NomeProdotto returns null until something assigns it; test for null as well as empty.
        /// </summary>
        private string _nomeprodotto;
        /// <summary>
        /// Starts at 999999 rather than zero, so an object that was never filled in reports that
        /// count. Nothing here keeps it in step with InScadenza or with the encrypted expiry
        /// string.
        /// </summary>
        private int _numeroggascadenza = 999999;
        /// <summary>
        /// Defaults to false and is stored independently of the day count above; no code in this
        /// class derives one from the other, so a caller that sets only one leaves the other at its
        /// default.
        /// </summary>
        private bool _inscadenza;
        /// <summary>
        /// Stored exactly as given; this class neither decrypts nor checks it. It is a separate
        /// copy from LicModulesInfo.DataScadenzaCifrato, so setting one does not change the other.
        /// </summary>
        private string _datascadenzacifrato = string.Empty;
        private string _numerochiave = string.Empty;
        /// <summary>
        /// Explicitly false, which is also the bool default. It is independent of StatoLicenza
        /// below, so the two are only consistent if the caller sets both.
        /// </summary>
        private bool _isDemo = false;
        /// <summary>
        /// Starts as StatoLicCli.Unknown, so a status object that has not been filled reports
        /// Unknown rather than the enum's zero member.
        /// </summary>
        private StatoLicCli _statolicenza = StatoLicCli.Unknown;

        #endregion

        #region Properties
        public string NomeProdotto
        {
            get { return _nomeprodotto; }
            set { _nomeprodotto = value; }
        }

        /// <summary>
        /// Any int is accepted, including zero and negatives; the setter does not clamp the value
        /// or update InScadenza.
        /// </summary>
        public int NumeroGiorniAllaScadenza
        {
            get { return _numeroggascadenza; }
            set { _numeroggascadenza = value; }
        }

        public bool InScadenza
        {
            get { return _inscadenza;}
            set { _inscadenza = value; }
        }

        public string DataScadenzaCifrato
        {
            get { return _datascadenzacifrato; }
            set { _datascadenzacifrato = value; }
        }

        public string NumeroChiave
        {
            get { return _numerochiave; }
            set { _numerochiave = value; }
        }

        public bool LicenzaDemo
        {
            get { return _isDemo; }
            set { _isDemo = value; }
        }

        public StatoLicCli StatoLicenza
        {
            get { return _statolicenza; }
            set { _statolicenza = value; }
        }

        #endregion
    }

    /// <summary>
    /// INFORMAZIONI INERENTI COSMO NET
    /// </summary>
    public class LicModulesInfo
    {
        #region Attributes

        /// <summary>
        /// The last-access date is stored as text in whatever format the caller writes; nothing
        /// here parses it, so an empty string means it was never set.
        /// </summary>
        private string _dataultimoaccesso = string.Empty;
        private string _idinterno = string.Empty;
        /// <summary>
        /// Both counts start at zero. Their setters accept any int, and neither count is compared
        /// with how many LicModule entries LicenseInfo.LicArrModules actually holds.
        /// </summary>
        private int _numeromoduli = 0;
        private int _numeroservizi = 0;
        private string _versione = string.Empty;
        private string _codicemarchio = string.Empty;
        /// <summary>
        /// Same kind of encrypted text as LicStatus.DataScadenzaCifrato, but held in its own field,
        /// so the two objects can carry different values.
        /// </summary>
        private string _datascadenzacifrato = string.Empty;
        private string _nomeprodotto = string.Empty;
        /// <summary>
        /// Starts empty. It is held separately from LicenseInfo.Chiave and LicStatus.NumeroChiave,
        /// so copying a key between these objects must be done explicitly.
        /// </summary>
        private string _numerochiave = string.Empty;
        /// <summary>
        /// Held as a string, so no numeric conversion happens on get or set, and an empty value
        /// simply means it was never assigned.
        /// </summary>
        private string _indicericalcolochiave = string.Empty;

        #endregion

        #region Properties

        public string DataUltimoAccesso
        {
            get { return _dataultimoaccesso; }
            set { _dataultimoaccesso = value; }
        }

        public string IdInterno
        {
            get { return _idinterno; }
            set { _idinterno = value; }
        }

        public int NumeroModuli
        {
            get { return _numeromoduli; }
            set { _numeromoduli = value; }
        }

        public int NumeroServizi
        {
            get { return _numeroservizi; }
            set { _numeroservizi = value; }
        }

        public string Versione
        {
            get { return _versione; }
            set { _versione = value; }
        }

        public string CodiceMarchio
        {
            get { return _codicemarchio; }
            set { _codicemarchio = value; }
        }

        public string DataScadenzaCifrato
        {
            get { return _datascadenzacifrato; }
            set { _datascadenzacifrato = value; }
        }

        public string NomeProdotto
        {
            get { return _nomeprodotto; }
            set { _nomeprodotto = value; }
        }

        public string NumeroChiave
        {
            get { return _numerochiave; }
            set { _numerochiave = value; }
        }

        public string IndiceRicalcoloChiave
        {
            get { return _indicericalcolochiave; }
            set { _indicericalcolochiave = value; }
        }

        #endregion
    }

    /// <summary>
    /// INFORMAZIONI INERENTI AI MODULI DI GESTIONE
    /// </summary>
    public class LicModule
    {
        #region Attributes

        /// <summary>
        /// Module key text. Nothing enforces uniqueness, so two entries with the same value can sit
        /// side by side in LicenseInfo.LicArrModules.
        /// </summary>
        private string _modulo = string.Empty;
        private string _descrizione = string.Empty;
        /// <summary>
        /// This flag and Quantita are independent fields: Quantita keeps whatever was stored even
        /// when the flag is false, so readers should check the flag before trusting the quantity.
        /// </summary>
        private bool _moduloquantita;
        /// <summary>
        /// Starts empty; it is stored whether or not the module is quantitative.
        /// </summary>
        private string _argomentoquantitativo = string.Empty;
        /// <summary>
        /// No initializer, so it starts at the int default of zero; any int, including negatives,
        /// is accepted.
        /// </summary>
        private int _quantita;
        /// <summary>
        /// Both dates are plain strings that start empty. There is no check that deactivation comes
        /// after activation, or that either is a valid date.
        /// </summary>
        private string _dataattivazione = string.Empty;
        private string _datadisattivazione = string.Empty;
        /// <summary>
        /// Explicitly zero. The setter accepts any int, with no range check.
        /// </summary>
        private int _livello = 0;
        /// <summary>
        /// A per-module copy of the information-system text. LicenseInfo has its own
        /// SistemaInformativo field, and the two are not linked.
        /// </summary>
        private string _sistemainformativo = string.Empty;

        #endregion

        #region Properties

        public string Modulo
        {
            get { return _modulo; }
            set { _modulo = value; }
        }

        public string DescrizioneModulo
        {
            get { return _descrizione; }
            set { _descrizione = value; }
        }

        public bool ModuloQuantitativo
        {
            get { return _moduloquantita; }
            set { _moduloquantita = value; }
        }

        public string ArgomentoQuantitativo
        {
            get { return _argomentoquantitativo; }
            set { _argomentoquantitativo = value; }
        }

        public int Quantita
        {
            get { return _quantita; }
            set { _quantita = value; }
        }

        public string DataAttivazione
        {
            get { return _dataattivazione; }
            set { _dataattivazione = value; }
        }

        public string DataDisattivazione
        {
            get { return _datadisattivazione; }
            set { _datadisattivazione = value; }
        }

        public int Livello
        {
            get { return _livello; }
            set { _livello = value; }
        }

        public string SistemaInformativo
        {
            get { return _sistemainformativo; }
            set { _sistemainformativo = value; }
        }

        #endregion
    }

    /// <summary>
    /// INFORMAZIONI INERENTI ALLA LICENZA
    /// </summary>
    public class LicenseInfo
    {
        #region Attributes

        /// <summary>
        /// No initializer, so it starts false. It is held separately from LicStatus.LicenzaDemo.
        /// </summary>
        private bool _isdemo;
        /// <summary>
        /// Starts empty. This key text is stored as given and is not compared with
        /// LicModulesInfo.NumeroChiave.
        /// </summary>
        private string _chiave = string.Empty;
        private string _sistemainformativo = string.Empty;
        private string _prodotto = string.Empty;
        private string _ragsoc = string.Empty;
        private string _codfisc = string.Empty;
        private string _piva = string.Empty;
        private string _indinstallazione = string.Empty;
        /// <summary>
        /// Customer state, starting at StatoLicCli.Unknown. It is held separately from the license
        /// state further down, so the two can differ.
        /// </summary>
        private StatoLicCli _statocliente = StatoLicCli.Unknown;
        /// <summary>
        /// The customer's activation, deactivation and suspension dates are all text that starts
        /// empty, with no ordering or format check between them.
        /// </summary>
        private string _dataattivazionecliente = string.Empty;
        private string _datadisattivazionecliente = string.Empty;
        private string _datasospensionecliente = string.Empty;
        private string _rivenditorevendita = string.Empty;
        private string _emailrivenditorevendita = string.Empty;
        private string _telrivenditorevendita = string.Empty;
        private string _faxrivenditorevendita = string.Empty;
        private string _indrivenditorevendita = string.Empty;
        private string _rivenditoreassistenza = string.Empty;
        private string _emailrivenditoreassistenza = string.Empty;
        private string _telrivenditoreassistenza = string.Empty;
        private string _faxrivenditoreassistenza = string.Empty;
        private string _indrivenditoreassistenza = string.Empty;
        /// <summary>
        /// License state, also starting at Unknown and set independently of the customer state
        /// above.
        /// </summary>
        private StatoLicCli _statolicenza = StatoLicCli.Unknown;
        private string _dataattivazionelicenza = string.Empty;
        private string _datadisattivazionelicenza = string.Empty;
        private string _datasospensionelicenza = string.Empty;
        /// <summary>
        /// Starts empty. It is stored as text only; nothing here looks up or checks the related
        /// record.
        /// </summary>
        private string _licenzaprincipale = string.Empty;
        private string _ragsocstudioprincipale = string.Empty;
        private string _indstudioprincipale = string.Empty;
        /// <summary>
        /// The four counts all start at zero, and their setters accept any int without limits.
        /// </summary>
        private int _numeropostilavoro = 0;
        private int _numerocedolini = 0;
        private int _numerostamperemote = 0;
        private int _numeroaziendecondivise = 0;
        private string _idcliente = string.Empty;
        private string _codicesap = string.Empty;
        /// <summary>
        /// Starts empty and is stored as text; no set of allowed values is enforced here.
        /// </summary>
        private string _modoutilizzolicenza = string.Empty;

        /// <summary>
        /// From here the first block of fields is repeated member by member with a 2 suffix. The
        /// two blocks share no storage, so filling one block leaves the other at its defaults:
        /// empty strings, zero counts and Unknown states.
        /// </summary>
        private string _ragsoc2 = string.Empty;
        private string _codfisc2 = string.Empty;
        private string _piva2 = string.Empty;
        private string _indinstallazione2 = string.Empty;
        /// <summary>
        /// Second-block customer state, starting at Unknown independently of StatoCliente.
        /// </summary>
        private StatoLicCli _statocliente2 = StatoLicCli.Unknown;
        private string _dataattivazionecliente2 = string.Empty;
        private string _datadisattivazionecliente2 = string.Empty;
        private string _datasospensionecliente2 = string.Empty;
        private string _rivenditorevendita2 = string.Empty;
        private string _emailrivenditorevendita2 = string.Empty;
        private string _telrivenditorevendita2 = string.Empty;
        private string _faxrivenditorevendita2 = string.Empty;
        private string _indrivenditorevendita2 = string.Empty;
        private string _rivenditoreassistenza2 = string.Empty;
        private string _emailrivenditoreassistenza2 = string.Empty;
        private string _telrivenditoreassistenza2 = string.Empty;
        private string _faxrivenditoreassistenza2 = string.Empty;
        private string _indrivenditoreassistenza2 = string.Empty;
        /// <summary>
        /// Second-block license state, likewise starting at Unknown.
        /// </summary>
        private StatoLicCli _statolicenza2 = StatoLicCli.Unknown;
        private string _dataattivazionelicenza2 = string.Empty;
        private string _datadisattivazionelicenza2 = string.Empty;
        private string _datasospensionelicenza2 = string.Empty;
        private string _licenzaprincipale2 = string.Empty;
        private string _ragsocstudioprincipale2 = string.Empty;
        private string _indstudioprincipale2 = string.Empty;
        /// <summary>
        /// Second-block counts start at zero, like their first-block counterparts.
        /// </summary>
        private int _numeropostilavoro2 = 0;
        private int _numerocedolini2 = 0;
        private int _numerostamperemote2 = 0;
        private int _numeroaziendecondivise2 = 0;
        private string _idcliente2 = string.Empty;
        private string _codicesap2 = string.Empty;
        /// <summary>
        /// Last field of the mirrored block; it starts empty like ModoUtilizzoLicenza.
        /// </summary>
        private string _modoutilizzolicenza2 = string.Empty;

        /// <summary>
        /// Created with the object, so LicModuleInfo is non-null unless a caller assigns null.
        /// Callers can fill its properties in place without creating a new instance first.
        /// </summary>
        private LicModulesInfo _licModuleInfo = new LicModulesInfo();
        /// <summary>
        /// Starts as an empty, non-null list. Because ArrayList is untyped, the compiler does not
        /// check what is added, so each item read back needs a cast, and a wrong item type only
        /// fails at run time.
        /// </summary>
        private System.Collections.ArrayList _licArrModules = new System.Collections.ArrayList();
        /// <summary>
        /// Starts empty. It backs the DecrizioneLicenza property, under that property's spelling.
        /// </summary>
        private string _desInfoLicenza = string.Empty;

        /// <summary>
        /// Starts as KeyReturns.LetturaChiaveOK, so a fresh object reports that outcome until a
        /// caller stores a different one.
        /// </summary>
        private KeyReturns _retKey = KeyReturns.LetturaChiaveOK;

        #endregion

        #region Properties

        public bool Demo
        {
            get { return _isdemo; }
            set { _isdemo = value; }
        }

        public string Chiave
        {
            get { return _chiave; }
            set { _chiave = value; }
        }

        public string SistemaInformativo
        {
            get { return _sistemainformativo; }
            set { _sistemainformativo = value; }
        }

        public string Prodotto
        {
            get { return _prodotto; }
            set { _prodotto = value; }
        }

        public string RagioneSociale
        {
            get { return _ragsoc; }
            set { _ragsoc = value; }
        }

        public string CodiceFiscale
        {
            get { return _codfisc; }
            set { _codfisc = value; }
        }

        public string PartitaIva
        {
            get { return _piva; }
            set { _piva = value; }
        }

        public string Indirizzo
        {
            get { return _indinstallazione; }
            set { _indinstallazione = value; }
        }

        public StatoLicCli StatoCliente
        {
            get { return _statocliente; }
            set { _statocliente = value; }
        }

        public string DataAttivazioneCliente
        {
            get { return _dataattivazionecliente; }
            set { _dataattivazionecliente = value; }
        }

        public string DataDisattivazioneCliente
        {
            get { return _datadisattivazionecliente; }
            set { _datadisattivazionecliente = value; }
        }

        public string DataSospensioneCliente
        {
            get { return _datasospensionecliente; }
            set { _datasospensionecliente = value; }
        }

        public string RivenditoreVendita
        {
            get { return _rivenditorevendita; }
            set { _rivenditorevendita = value; }
        }

        public string EmailRivenditoreVendita
        {
            get { return _emailrivenditorevendita; }
            set { _emailrivenditorevendita = value; }
        }

        public string TelRivenditoreVendita
        {
            get { return _telrivenditorevendita; }
            set { _telrivenditorevendita = value; }
        }

        public string FaxRivenditoreVendita
        {
            get { return _faxrivenditorevendita; }
            set { _faxrivenditorevendita = value; }
        }

        public string IndirRivenditoreVendita
        {
            get { return _indrivenditorevendita; }
            set { _indrivenditorevendita = value; }
        }

        public string RivenditoreAssistenza
        {
            get { return _rivenditoreassistenza; }
            set { _rivenditoreassistenza = value; }
        }

        public string EmailRivenditoreAssistenza
        {
            get { return _emailrivenditoreassistenza; }
            set { _emailrivenditoreassistenza = value; }
        }

        public string TelRivenditoreAssistenza
        {
            get { return _telrivenditoreassistenza; }
            set { _telrivenditoreassistenza = value; }
        }

        public string FaxRivenditoreAssistenza
        {
            get { return _faxrivenditoreassistenza; }
            set { _faxrivenditoreassistenza = value; }
        }

        public string IndirRivenditoreAssistenza
        {
            get { return _indrivenditoreassistenza; }
            set { _indrivenditoreassistenza = value; }
        }

        public StatoLicCli StatoLicenza
        {
            get { return _statolicenza; }
            set { _statolicenza = value; }
        }

        public string DataAttivazioneLicenza
        {
            get { return _dataattivazionelicenza; }
            set { _dataattivazionelicenza = value; }
        }

        public string DataDisattivazioneLicenza
        {
            get { return _datadisattivazionelicenza; }
            set { _datadisattivazionelicenza = value; }
        }

        public string DataSospensioneLicenza
        {
            get { return _datasospensionelicenza; }
            set { _datasospensionelicenza = value; }
        }

        public string LicenzaPrincipale
        {
            get { return _licenzaprincipale; }
            set { _licenzaprincipale = value; }
        }

        public string RagsocStudioPrincipale
        {
            get { return _ragsocstudioprincipale; }
            set { _ragsocstudioprincipale = value; }
        }

        public string IndirStudioPrincipale
        {
            get { return _indstudioprincipale; }
            set { _indstudioprincipale = value; }
        }

        public int NumeroPostiLavoro
        {
            get { return _numeropostilavoro; }
            set { _numeropostilavoro = value; }
        }

        public int NumeroCedolini
        {
            get { return _numerocedolini; }
            set { _numerocedolini = value; }
        }

        public int NumeroStampeRemote
        {
            get { return _numerostamperemote; }
            set { _numerostamperemote = value; }
        }

        public int NumeroAziendeCondivise
        {
            get { return _numeroaziendecondivise; }
            set { _numeroaziendecondivise = value; }
        }

        public string IdCliente
        {
            get { return _idcliente; }
            set { _idcliente = value; }
        }

        public string CodiceSap
        {
            get { return _codicesap; }
            set { _codicesap = value; }
        }

        public string ModoUtilizzoLicenza
        {
            get { return _modoutilizzolicenza; }
            set { _modoutilizzolicenza = value; }
        }

        public string RagioneSociale2
        {
            get { return _ragsoc2; }
            set { _ragsoc2 = value; }
        }

        public string CodiceFiscale2
        {
            get { return _codfisc2; }
            set { _codfisc2 = value; }
        }

        public string PartitaIva2
        {
            get { return _piva2; }
            set { _piva2 = value; }
        }

        public string Indirizzo2
        {
            get { return _indinstallazione2; }
            set { _indinstallazione2 = value; }
        }

        public StatoLicCli StatoCliente2
        {
            get { return _statocliente2; }
            set { _statocliente2 = value; }
        }

        public string DataAttivazioneCliente2
        {
            get { return _dataattivazionecliente2; }
            set { _dataattivazionecliente2 = value; }
        }

        public string DataDisattivazioneCliente2
        {
            get { return _datadisattivazionecliente2; }
            set { _datadisattivazionecliente2 = value; }
        }

        public string DataSospensioneCliente2
        {
            get { return _datasospensionecliente2; }
            set { _datasospensionecliente2 = value; }
        }

        public string RivenditoreVendita2
        {
            get { return _rivenditorevendita2; }
            set { _rivenditorevendita2 = value; }
        }

        public string EmailRivenditoreVendita2
        {
            get { return _emailrivenditorevendita2; }
            set { _emailrivenditorevendita2 = value; }
        }

        public string TelRivenditoreVendita2
        {
            get { return _telrivenditorevendita2; }
            set { _telrivenditorevendita2 = value; }
        }

        public string FaxRivenditoreVendita2
        {
            get { return _faxrivenditorevendita2; }
            set { _faxrivenditorevendita2 = value; }
        }

        public string IndirRivenditoreVendita2
        {
            get { return _indrivenditorevendita2; }
            set { _indrivenditorevendita2 = value; }
        }

        public string RivenditoreAssistenza2
        {
            get { return _rivenditoreassistenza2; }
            set { _rivenditoreassistenza2 = value; }
        }

        public string EmailRivenditoreAssistenza2
        {
            get { return _emailrivenditoreassistenza2; }
            set { _emailrivenditoreassistenza2 = value; }
        }

        public string TelRivenditoreAssistenza2
        {
            get { return _telrivenditoreassistenza2; }
            set { _telrivenditoreassistenza2 = value; }
        }

        public string FaxRivenditoreAssistenza2
        {
            get { return _faxrivenditoreassistenza2; }
            set { _faxrivenditoreassistenza2 = value; }
        }

        public string IndirRivenditoreAssistenza2
        {
            get { return _indrivenditoreassistenza2; }
            set { _indrivenditoreassistenza2 = value; }
        }

        public StatoLicCli StatoLicenza2
        {
            get { return _statolicenza2; }
            set { _statolicenza2 = value; }
        }

        public string DataAttivazioneLicenza2
        {
            get { return _dataattivazionelicenza2; }
            set { _dataattivazionelicenza2 = value; }
        }

        public string DataDisattivazioneLicenza2
        {
            get { return _datadisattivazionelicenza2; }
            set { _datadisattivazionelicenza2 = value; }
        }

        public string DataSospensioneLicenza2
        {
            get { return _datasospensionelicenza2; }
            set { _datasospensionelicenza2 = value; }
        }

        public string LicenzaPrincipale2
        {
            get { return _licenzaprincipale2; }
            set { _licenzaprincipale2 = value; }
        }

        public string RagsocStudioPrincipale2
        {
            get { return _ragsocstudioprincipale2; }
            set { _ragsocstudioprincipale2 = value; }
        }

        public string IndirStudioPrincipale2
        {
            get { return _indstudioprincipale2; }
            set { _indstudioprincipale2 = value; }
        }

        public int NumeroPostiLavoro2
        {
            get { return _numeropostilavoro2; }
            set { _numeropostilavoro2 = value; }
        }

        public int NumeroCedolini2
        {
            get { return _numerocedolini2; }
            set { _numerocedolini2 = value; }
        }

        public int NumeroStampeRemote2
        {
            get { return _numerostamperemote2; }
            set { _numerostamperemote2 = value; }
        }

        public int NumeroAziendeCondivise2
        {
            get { return _numeroaziendecondivise2; }
            set { _numeroaziendecondivise2 = value; }
        }

        public string IdCliente2
        {
            get { return _idcliente2; }
            set { _idcliente2 = value; }
        }

        public string CodiceSap2
        {
            get { return _codicesap2; }
            set { _codicesap2 = value; }
        }

        public string ModoUtilizzoLicenza2
        {
            get { return _modoutilizzolicenza2; }
            set { _modoutilizzolicenza2 = value; }
        }

        /// <summary>
        /// The getter returns the nested object itself, not a copy, so changes made through it are
        /// seen by everyone holding this LicenseInfo. The setter replaces the reference.
        /// </summary>
        public LicModulesInfo LicModuleInfo
        {
            get { return _licModuleInfo; }
            set { _licModuleInfo = value; }
        }

        /// <summary>
        /// Returns the live list. Adding to it changes this record, while assigning a new list
        /// swaps the reference and leaves anyone holding the old list with the old contents.
        /// </summary>
        public System.Collections.ArrayList LicArrModules
        {
            get { return _licArrModules; }
            set { _licArrModules = value; }
        }

        /// <summary>
        /// Passes the stored KeyReturns value through unchanged. It is not kept in step with
        /// StatoLicenza.
        /// </summary>
        public KeyReturns ReturnKey
        {
            get { return _retKey; }
            set { _retKey = value; }
        }

        /// <summary>
        /// Reads and writes _desInfoLicenza; the field and property names differ, so search for
        /// both when tracing uses.
        /// </summary>
        public string DecrizioneLicenza
        {
            get { return _desInfoLicenza; }
            set { _desInfoLicenza = value; }
        }
        #endregion
    }
}
