/*
 * Checks a product licence and reports which optional modules are enabled, either from a
 * downloaded cipher file or from one of three protection COM components, and returns the results
 * as numeric codes and flags to COM callers. The entry points Controllo_protezioneExt,
 * Controllo_Pragma, Controllo_GraficiJaldarel and Attiva_Protezione each upper-case and store the
 * product name in the static captionApplicativo. They then refresh the cipher through
 * AggiornaDatiDaWeb and AggiornareCifrato, test the key with ControlloChiave and VerificaLicenza,
 * and read module flags through Controllo_Protezione, Controllo_Gallevex or Controllo_Jaldarel.
 * Those helpers return their findings by setting the public Mod*attiv, bSiar*, CheckProt and Demo
 * members, which the caller then packs into its return value. The static FileSblocco and FileSW
 * flags are set in AggiornaDatiDaWeb and read in AggiornareCifrato, so the two must run in that
 * order.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Ini;
using vallarex.st.user;
using vallarex.storm.BLL;
using WKServiceExecutor;

namespace JalreRex
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients see only the members of iInterface, and the class
    /// is created by the ProgId given here.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), ProgId("JalreRexClass")]
    public class JalreRexClass : iInterface
    {
        /// <summary>
        /// Replaced on each ControlloChiave call, and only its ReturnKey is read.
        /// </summary>
        private LicenseInfo licinfo = new LicenseInfo();
        private string _nchiave;
        private bool _demo;
        private bool _licscaduta;
        /// <summary>
        /// Filled by reference in VerificaLicenza and kept between calls, so it holds the last
        /// status that was read.
        /// </summary>
        private LicStatus retLicStatus = new LicStatus();
        private bool _inscadenza;
        private int _ggscadenza;
        /// <summary>
        /// Both INI names are fallback sources for the archive path in Controllo_Protezione: the
        /// first for protection type 2 and the second for type 3.
        /// </summary>
        public const string GALLEVEX_INI = "Ipsoware.ini";
        public const string PRAGMAS_INI = "Pragmaw.ini";
        /// <summary>
        /// Set by Controllo_Jaldarel for the SIAR product and combined into one code by
        /// Controllo_Prot_Siar, so they are valid only right after that call.
        /// </summary>
        public bool bSiarStandard;
        public bool bSiarProf;
        public bool bSiarNoFin;
        public bool bSiarInd;
        public bool bSiarComRap;
        public bool Mod1attiv;
        public bool Mod2attiv;
        public bool Mod3attiv;
        public bool Mod4attiv;
        public bool Mod5attiv;
        public bool Mod6attiv;
        /// <summary>
        /// Label built by Controllo_Gallevex from the key string for SIAR, and copied into Azienda
        /// by Controllo_Protezione. It is reset to empty at the start of each Controllo_Gallevex
        /// call, even when no protection component can be created.
        /// </summary>
        public string CheckProt;
        /// <summary>
        /// Static, so every instance in the process shares it. Each public entry point overwrites
        /// it, and Controllo_Gallevex and VisualizzaCredenzialiWeb read whatever value was stored
        /// last.
        /// </summary>
        public static string captionApplicativo;
        public bool VisDati;
        /// <summary>
        /// Set in AggiornaDatiDaWeb. Together with FileSW and the TUTTOMODELLI check, it decides
        /// whether the activation date is stored as a DateTime with a database connection or as a
        /// yyyyMMdd string.
        /// </summary>
        public static bool FileSblocco;
        public static bool FileSW;
        public bool Demo
        {
            get
            {
                return (this._demo);
            }
            set
            {
                this._demo = value;
            }
        }

        /// <summary>
        /// Set by VerificaLicenza, which treats exactly zero remaining days as expired.
        /// </summary>
        public bool LicenzaScaduta
        {
            get
            {
                return (this._licscaduta);
            }
            set
            {
                this._licscaduta = value;
            }
        }

        public string NChiave
        {
            get
            {
                return (this._nchiave);
            }
            set
            {
                this._nchiave = value;
            }
        }

        public bool InScadenza
        {
            get
            {
                return (this._inscadenza);
            }
            set
            {
                this._inscadenza = value;
            }
        }

        public int GGScadenza
        {
            get
            {
                return (this._ggscadenza);
            }
            set
            {
                this._ggscadenza = value;
            }
        }

        /// <summary>
        /// Returns an empty string when the key is usable; otherwise one of five fixed texts.
        /// Callers upper-case the result and compare it against exact literals, so any change to
        /// these texts must also be made in Controllo_protezioneExt and Controllo_Pragma.
        /// </summary>
        public string ControlloChiave(string prodotto)
        {
            string retValue = String.Empty;


            // Overwrites the shared static caption used by later calls such as AggiornaDatiDaWeb.
            captionApplicativo = prodotto.ToUpper();

            using (GestioneCifrato gc = new GestioneCifrato())
            {
                licinfo = gc.GetDatiLicenza();
            }
            // The checks are independent ifs on one ReturnKey, so at most one message survives.
            // Any code not listed here leaves the result empty.
            if (licinfo.ReturnKey == KeyReturns.ErrChiaveNonValida)
            {
                retValue = "Chiave non valida";
            }
            // An invalid key whose CAC differs from the stored one starts a mode-1 refresh of the
            // cipher and clears the message whatever the refresh returns. licinfo is not read
            // again afterwards.
            if ((licinfo.ReturnKey == KeyReturns.ErrChiaveNonValida) && (!(this.StessaChiaveCAC(captionApplicativo))))
            {
                this.AggiornaDatiDaWeb(captionApplicativo, 1);
                retValue = String.Empty;
            }
            if (licinfo.ReturnKey == KeyReturns.WarningChiaveDemo)
            {
                retValue = "Chiave assente";
            }
            if (licinfo.ReturnKey == KeyReturns.ErrChiaveNoJaldarel)
            {
                retValue = "Chiave Non Jaldarel";
            }
            if (licinfo.ReturnKey == KeyReturns.ErrLetturaDatiChiave)
            {
                retValue = "Errore Lettura Dati Chiave";
            }
            if (licinfo.ReturnKey == KeyReturns.ErrSconosciuto)
            {
                retValue = "Errore generico";
            }


            return (retValue);
        }

        /// <summary>
        /// Returns true unless software protection is active, the data file is in the cipher
        /// folder, and the CAC stored in that file differs from the one the native DLL reads from
        /// the cipher file. Every other case counts as the same key.
        /// </summary>
        private bool StessaChiaveCAC(string prodotto)
        {
            // Fixed capacity of 25 characters for the native call to write into.
            StringBuilder CAC = new StringBuilder(25);
            string nomeFile = "wkidatisw.dat";
            string chiave = string.Empty;

            captionApplicativo = prodotto.ToUpper();

            bool RetValue = true;

            GestioneCifrato gc = new GestioneCifrato();
            AggiornamentoDB aggDB = new AggiornamentoDB();
            IDll dll = IDll.Crea();
            StringBuilder path = new StringBuilder(Path.Combine(gc.DeterminaPathCifrato(captionApplicativo),gc.NomeCifrato));
            
            // When the native check reports no software protection, the comparison is skipped and
            // RetValue stays true.
            if (Convert.ToBoolean(dll.WIsProtezioneSW(gc.DeterminaPathCifrato(captionApplicativo))))
            {
                if (File.Exists(gc.DeterminaPathCifrato(captionApplicativo) + "\\" + nomeFile))
                {
                    string c = aggDB.LeggiCACDaFile();
                    dll.WGetCACGrafici(path, CAC);
                    // Both sides are trimmed and compared ordinally, so a difference only in
                    // surrounding whitespace still counts as a match.
                    if (c.Trim().CompareTo(CAC.ToString().Trim()) != 0)
                        RetValue = false;
                }
            }
            return RetValue;
        }

        /// Controllo Licenza
        public int VerificaLicenza()
        {
            // Returns 0 after copying the status into the public properties, or -1 when
            // GetStatoLicenza fails, in which case the properties keep their previous values.
            bool blnRetValue;
            using (GestioneCifrato gp = new GestioneCifrato())
            {
                blnRetValue = gp.GetStatoLicenza(ref retLicStatus);

                if (blnRetValue == true)
                {
                    this.NChiave = retLicStatus.NumeroChiave;
                    this.Demo = retLicStatus.LicenzaDemo;
                    this.InScadenza = retLicStatus.InScadenza;
                    this.GGScadenza = retLicStatus.NumeroGiorniAllaScadenza;
                    // Only exactly zero days marks the licence as expired, and it also forces demo
                    // mode. Any other value, including a negative one, clears LicenzaScaduta.
                    if (this.GGScadenza == 0)
                    {
                        this.LicenzaScaduta = true;
                        this.Demo = true;
                    }
                    else this.LicenzaScaduta = false;

                    return (0);
                }
                else return (-1);
            }
        }

        /// Controllo Modulo
        public int VerificaAttivazioneModulo(string Info, string Modulo)
        {
            // The KeyReturns value is returned as an integer, and callers treat 0 as enabled. The
            // parameter value and module count filled by CheckModulo are discarded.
            int numModuli = 0;
            string valParametro = string.Empty;
            KeyReturns chkModulo;
            using (GestioneCifrato gp = new GestioneCifrato())
            {
                chkModulo = gp.CheckModulo(Info, Modulo, ref valParametro, ref numModuli);
            }
            // caso Jaldarel
            return (Convert.ToInt16(chkModulo));
        }

        /// <summary>
        /// Modal: the caller is blocked until the dialog is closed. Attiva_Protezione relies on
        /// this before it reads the modules.
        /// </summary>
        public void VisualizzaInfoLicenza()
        {
            InfoLicenza chk = new InfoLicenza();
            chk.ShowDialog();
        }

        // Parametro "Applicativo" in ingresso
        public void VisualizzaInfoCredenziali(string Applicativo, int vista)
        {
            // Modal dialog; the view number is passed unchanged to the form.
            CredenzialiWeb cred = new CredenzialiWeb(Applicativo, vista);
            cred.ShowDialog();
        }

        /// <summary>
        /// Sets the bSiar flags or Mod1attiv to Mod6attiv as a side effect, and returns 0 when at
        /// least one module of the product is enabled. Mod5attiv and Mod6attiv are not reset here,
        /// so they can keep values from an earlier call.
        /// </summary>
        public int Controllo_Jaldarel(string prodotto)
        {
            /*
            Controllo Modulo :
            0 - Ok
            1 - No
            */
            this.bSiarStandard = false;
            this.bSiarProf = false;
            this.bSiarNoFin = false;
            this.bSiarInd = false;
            this.bSiarComRap = false;
            this.Mod1attiv = this.Mod2attiv = this.Mod3attiv = this.Mod4attiv = false;

            int chkMod2;
            int chkMod3;
            int chkMod4;
            int chkMod5;
            int chkMod6;

            GestioneCifrato gp = new GestioneCifrato();

            // The match is case-sensitive, and callers pass the upper-cased caption. An unknown
            // product skips every case and returns 1 without setting Demo or writing a log.
            switch (prodotto)
            {
                case "TESEO":
                    // caso Jaldarel
                    if (this.VerificaAttivazioneModulo("WKCOMPL1", "TESEO") == 0)
                    {
                        gp.WriteToLogFile("Modulo " + prodotto + " Abilitato", "(MESSAGE) Controllo_Jaldarel");
                        return 0;
                    }
                    else
                    {
                        this.Demo = true;
                        gp.WriteToLogFile(prodotto + " Versione Demo", "(MESSAGE) Controllo_Jaldarel");
                        return 1;
                    }
                // All six modules are queried even after one succeeds, because each result sets
                // its own flag that callers pack into a bit code.
                case "TUTTOMODELLI":
                    // caso Jaldarel
                    int chkMod1 = this.VerificaAttivazioneModulo("WKCOMPL1", "TUTMOD");
                    if (chkMod1 == 0)
                        this.Mod1attiv = true;
                    chkMod2 = this.VerificaAttivazioneModulo("WKCOMPL1", "TUTMODPAG");
                    if (chkMod2 == 0)
                        this.Mod2attiv = true;
                    chkMod3 = VerificaAttivazioneModulo("WKCOMPL1", "TUTMODIMM");
                    if (chkMod3 == 0)
                        this.Mod3attiv = true;
                    chkMod4 = this.VerificaAttivazioneModulo("WKCOMPL1", "TUTMODQUO");
                    if (chkMod4 == 0)
                        this.Mod4attiv = true;
                    chkMod5 = VerificaAttivazioneModulo("WKCOMPL1", "TUTMODEDI");
                    if (chkMod5 == 0)
                        this.Mod5attiv = true;
                    chkMod6 = this.VerificaAttivazioneModulo("WKCOMPL1", "TUTMODSUC");
                    if (chkMod6 == 0)
                        this.Mod6attiv = true;
                    // Returns 0 if any one of the six modules is enabled. For example, only the
                    // TUTMODEDI module enabled gives Mod5attiv true and a return of 0.
                    if (chkMod1 == 0 || chkMod2 == 0 || chkMod3 == 0 || chkMod4 == 0 || chkMod5 == 0 || chkMod6 == 0)
                    {
                        gp.WriteToLogFile("Modulo/i " + prodotto + " Abilitato/i", "(MESSAGE) Controllo_Jaldarel");
                        return 0;
                    }
                    else
                    {
                        this.Demo = true;
                        gp.WriteToLogFile(prodotto + " Versione Demo", "(MESSAGE) Controllo_Jaldarel");
                        return 1;
                    }
                // Five modules are queried here and each sets one bSiar flag. Controllo_Prot_Siar
                // combines those flags afterwards.
                case "SIAR":
                    // caso Jaldarel
                    int chkMod11 = this.VerificaAttivazioneModulo("WKCOMPL1", "SIARPL");
                    if (chkMod11 == 0)
                        this.bSiarStandard = true;
                    chkMod2 = this.VerificaAttivazioneModulo("WKCOMPL1", "SIARPR");
                    if (chkMod2 == 0)
                        this.bSiarProf = true;
                    chkMod3 = this.VerificaAttivazioneModulo("WKCOMPL1", "SIARNF");
                    if (chkMod3 == 0)
                        this.bSiarNoFin = true;
                    chkMod4 = this.VerificaAttivazioneModulo("WKCOMPL1", "INDFIN");
                    if (chkMod4 == 0)
                        this.bSiarInd = true;
                    chkMod5 = this.VerificaAttivazioneModulo("WKCOMPL1", "COMRAP");
                    if (chkMod5 == 0)
                        this.bSiarComRap = true;
                    if (chkMod11 == 0 || chkMod2 == 0 || chkMod3 == 0 || chkMod4 == 0 || chkMod5 == 0)
                    {
                        gp.WriteToLogFile("Modulo/i " + prodotto + " Abilitato/i", "(MESSAGE) Controllo_Jaldarel");
                        return 0;
                    }
                    else
                    {
                        this.Demo = true;
                        gp.WriteToLogFile(prodotto + " Versione Demo", "(MESSAGE) Controllo_Jaldarel");
                        return 1;
                    }
            }
            // Reached only for product names that match no case.
            return 1;

        }

        /// <summary>
        /// Returns 0 when no SIAR module is enabled. Otherwise it returns a code built from the
        /// bSiar flags that Controllo_Jaldarel sets. The later blocks overwrite earlier ones, so
        /// Standard takes priority over NoFin, and NoFin over Prof.
        /// </summary>
        public int Controllo_Prot_Siar(string Applicativo, ref string Azienda)
        {
            int Ret = 0;
            // The caller's Azienda is always overwritten with this fixed label.
            Azienda = "JALDAREL";

            captionApplicativo = Applicativo.ToUpper();
            // Per trasformare i bSiar in proprieta' globali
            if (this.Controllo_Jaldarel(captionApplicativo) == 1)
            {
                Ret = 0;
                return Ret;
            }
            // With Prof alone the code is 2, and the NoFin block below may change it.
            if (this.bSiarProf == true)
            {
                Ret = 2;
            }
            // NoFin gives 3, or 4 together with Prof, and Ind adds 3. For example, NoFin with Ind
            // and without Prof gives 6, and with Prof gives 7.
            if (this.bSiarNoFin == true)
            {
                if (this.bSiarProf == true)
                {
                    Ret = 4;
                }
                else
                {
                    Ret = 3;
                }
                if (this.bSiarInd == true)
                {
                    Ret += 3;
                }
            }
            // Standard replaces any earlier value. It gives 1, or 5 with Ind, and ComRap then
            // turns 1 into 8 and 5 into 9.
            if (this.bSiarStandard == true)
            {
                Ret = 1;
                if (this.bSiarInd == true)
                {
                    Ret = 5;
                }
                if (this.bSiarComRap == true)
                {
                    if (Ret == 1)
                    {
                        Ret = 8;
                    }
                    if (Ret == 5)
                    {
                        Ret = 9;
                    }
                }
            }

            // The final code is always logged, except on the early return for no enabled module.
            using (GestioneCifrato gp = new GestioneCifrato())
            {
                gp.WriteToLogFile("Valore ritorno=" + Convert.ToString(Ret), "(MESSAGE) Controllo_Prot_Siar");
            }
            return Ret;
        }

        /// <summary>
        /// Returns false when the protection source cannot be found or reports no module. Module
        /// flags, Demo and Azienda are updated as side effects through Controllo_Gallevex or
        /// Controllo_Jaldarel.
        /// </summary>
        public bool Controllo_Protezione(string Applicativo, ref string Azienda)
        {
            object objIpsProt;
            int Tipo_Protezione = 0;
            bool RetValue = true;
            string PathServer;
            // Reads the protection type from an INI named after the application as passed in,
            // before any upper-casing.
            IniFile chkProt = new IniFile(Applicativo + ".ini");

            captionApplicativo = Applicativo.ToUpper();

            PathServer = string.Empty;

            // A missing or empty value leaves the type at 0. A non-numeric value makes
            // Convert.ToInt16 throw a FormatException, which is not caught here.
            if (!string.IsNullOrEmpty(chkProt.IniReadValue("Protezione", "Tipo Protezione")))
                Tipo_Protezione = Convert.ToInt16(chkProt.IniReadValue("Protezione", "Tipo Protezione"));
            // Types 0, 2, 3 and 4 use a COM protection component found through an archive path.
            // Any other type skips the switch and reaches the key-based check below.
            switch (Tipo_Protezione)
            {
                case 0: // generico
                case 2: // nuovo gallevex
                case 3: // nuovo pragma
                case 4: // nuovo pragma
                    // Type 4 with SIAR leaves the switch and uses the key-based check below
                    // instead.
                    if ((Tipo_Protezione == 4) && (captionApplicativo == "SIAR"))
                        break;

                    if (Tipo_Protezione == 2) // nuovo gallevex
                    {
                        Azienda = "GALLEVEX";
                    }
                    if (Tipo_Protezione == 3 || Tipo_Protezione == 4) // nuovo pragma
                    {
                        Azienda = "PRAGMA";
                    }
                    // The archive path comes first from the PathServer entry of root.cfg, which
                    // sits in the folder that the integration COM object returns from
                    // PathCommonUsers.
                    try
                    {
                        objIpsProt = Activator.CreateInstance(Type.GetTypeFromProgID("IntegrationWrapper.Integra"));
                        IniFile ini = new IniFile(objIpsProt.GetType().InvokeMember
                             ("PathCommonUsers", System.Reflection.BindingFlags.InvokeMethod, null, objIpsProt, null)
                             + "\\root.cfg");
                        PathServer = ini.IniReadValue("Programmi", "PathServer");

                        // The INI fallback applies only to types 2 and 3. Types 0 and 4 with an
                        // empty PathServer go on to return false.
                        if (string.IsNullOrEmpty(PathServer))
                        {
                            if (Tipo_Protezione == 2) // nuovo gallevex
                            {
                                IniFile gallevex = new IniFile(GALLEVEX_INI);
                                PathServer = gallevex.IniReadValue("archivi", "path");
                            }
                            if (Tipo_Protezione == 3) // nuovo pragma
                            {
                                IniFile pragma = new IniFile(PRAGMAS_INI);
                                PathServer = pragma.IniReadValue("archivi", "path");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure to create or call the integration object falls back to the
                        // same type-specific INI files, and the exception is not rethrown.
                        e.Message.Remove(0);
                        if (Tipo_Protezione == 2) // nuovo gallevex
                        {
                            IniFile gallevex = new IniFile(GALLEVEX_INI);
                            PathServer = gallevex.IniReadValue("archivi", "path");
                        }
                        if (Tipo_Protezione == 3) // nuovo pragma
                        {
                            IniFile pragma = new IniFile(PRAGMAS_INI);
                            PathServer = pragma.IniReadValue("archivi", "path");
                        }
                    }
                    objIpsProt = null;
                    // With a path, the result is true unless Controllo_Gallevex returns more than
                    // 1. Demo and the module flags end up as that call left them.
                    if (!string.IsNullOrEmpty(PathServer))
                    {
                        if (Controllo_Gallevex(PathServer) > 1)
                        {
                            RetValue = false;
                            return (RetValue);
                        }
                        else
                        {
                            // For SIAR, the caller gets the CheckProt label that
                            // Controllo_Gallevex built, in place of the company label set above.
                            if (captionApplicativo.ToUpper() == "SIAR")
                                Azienda = CheckProt;
                        }
                        return (RetValue);
                    }
                    else
                    {
                        RetValue = false;
                        return (RetValue);
                    }
            }
            // Reached for protection types outside 0, 2, 3 and 4, and for type 4 with SIAR.
            // Returns false only when Controllo_Jaldarel finds no enabled module.
            Azienda = "JALDAREL";
            if (this.Controllo_Jaldarel(captionApplicativo) == 1)
            {
                RetValue = false;
                return (RetValue);
            }
            return (RetValue);
        }

        /// <summary>
        /// Returns 1 when the protection key enables the current product, and 0 otherwise. It reads
        /// the static captionApplicativo, so the caller must set that first.
        /// </summary>
        public int Controllo_Gallevex(string pathipsoa)
        {
            object obj;
            object[] args = null;
            string prot;
            string chkProt = string.Empty;

            prot = string.Empty;
            CheckProt = String.Empty;

            // Three protection COM ProgIDs are tried in turn. An unregistered ProgID gives a null
            // type, so CreateInstance throws and the next one is tried.
            try
            {
                obj = Activator.CreateInstance(Type.GetTypeFromProgID("SystemManagerInterop.CProtezioni"));
            }
            catch (Exception e)
            {
                e.Message.Remove(0);
                try
                {
                    obj = Activator.CreateInstance(Type.GetTypeFromProgID("WKSys1.CProtezioni"));
                }
                catch (Exception e1)
                {
                    e1.Message.Remove(0);
                    try
                    {
                        obj = Activator.CreateInstance(Type.GetTypeFromProgID("IpsUtl1.CProtezioni"));
                    }
                    catch (Exception e2)
                    {
                        e2.Message.Remove(0);
                        // When none of the three can be created, it returns 0 without changing
                        // Demo or the module flags.
                        return 0;
                    }
                }
            }
            // Sets the component's Messaggi and BinPath properties before calling GetKey. BinPath
            // is the archive path plus \bin.
            args = new object[1];
            args[0] = true;
            obj.GetType().InvokeMember("Messaggi", System.Reflection.BindingFlags.SetProperty, null, obj, args);
            args = new object[1];
            args[0] = pathipsoa + "\\bin";
            obj.GetType().InvokeMember("BinPath", System.Reflection.BindingFlags.SetProperty, null, obj, args);
            // The returned key is treated as a string of single-character flags at fixed
            // positions, where "1" means set.
            prot = (string)obj.GetType().InvokeMember("GetKey", System.Reflection.BindingFlags.InvokeMethod, null, obj, null);
            obj = null;

            // Mod5attiv is not cleared here, because it is never set from this key.
            this.Mod1attiv = false;
            this.Mod2attiv = false;
            this.Mod3attiv = false;
            this.Mod4attiv = false;
            this.Mod6attiv = false;

            // Positions are read with Substring, so a key shorter than the highest offset used
            // makes Substring throw ArgumentOutOfRangeException. For TUTTOMODELLI the key must be
            // at least 140 characters long.
            if (!string.IsNullOrEmpty(prot))
            {
                switch (captionApplicativo)
                {
                    // For TESEO it returns 1 at once when its flag is set. Otherwise it breaks
                    // with chkProt empty and ends in demo mode.
                    case "TESEO":
                        if (prot.Substring(86, 1) == "1")
                        {
                            this.Demo = false;
                            return 1;
                        }
                        break;
                    // Each position sets one module flag, and any flag set gives a non-demo return
                    // of 1.
                    case "TUTTOMODELLI":
                        if (prot.Substring(88, 1) == "1")
                            this.Mod1attiv = true;
                        if (prot.Substring(133, 1) == "1")
                            this.Mod2attiv = true;
                        if (prot.Substring(125, 1) == "1")
                            this.Mod3attiv = true;
                        if (prot.Substring(139, 1) == "1")
                            this.Mod4attiv = true;
                        if (prot.Substring(62, 1) == "1")
                            this.Mod6attiv = true;
                        if (this.Mod1attiv || this.Mod2attiv || this.Mod3attiv || this.Mod4attiv || this.Mod6attiv)
                        {
                            this.Demo = false;
                            return 1;
                        }
                        break;
                    // The checks run in order, and the first match decides the base label. For
                    // example, position 93 and position 122 both set give "FULLIG" and then
                    // "FULLIGCR".
                    case "SIAR":
                        CheckProt = "";
                        if (prot.Substring(93, 1) == "1")
                        {
                            CheckProt = "FULL";
                            if (prot.Substring(122, 1) == "1")
                                CheckProt = "FULLIG";
                            if (prot.Substring(122, 1) == "1")
                                CheckProt += "CR";
                        }
                        else
                            if (prot.Substring(97, 1) == "1" && prot.Substring(119, 1) == "1")
                        {
                            CheckProt = "PROFNOFIN";
                            if (prot.Substring(122, 1) == "1")
                                CheckProt = "PROFNOFINIG";
                        }
                        else
                                if (prot.Substring(97, 1) == "1")
                        {
                            CheckProt = "PROF";
                        }
                        else
                                    if (prot.Substring(119, 1) == "1")
                        {
                            CheckProt = "NOFIN";
                        }
                        else
                                        if (prot.Substring(122, 1) == "1")
                        {
                            CheckProt = "NOFINIG";
                        }
                        // Any label gives a positive result.
                        if (!String.IsNullOrEmpty(CheckProt))
                        {
                            chkProt = "1";
                        }
                        break;
                }
                // Product captions with no case here leave chkProt empty and fall through to demo.
                if (chkProt == "1")
                {
                    this.Demo = false;
                    return 1;
                }
                this.Demo = true;
                return 0;
            }
            // An empty key also means demo.
            this.Demo = true;
            return 0;
        }

        /// <summary>
        /// Uses the static caption and view 0. This is the dialog AggiornaDatiDaWeb shows when
        /// downloading the cipher fails.
        /// </summary>
        private void VisualizzaCredenzialiWeb()
        {
            int vista = 0;
            CredenzialiWeb cred = new CredenzialiWeb(captionApplicativo, vista);
            cred.ShowDialog();
        }

        /// <summary>
        /// Mode 1 always downloads the cipher. Mode 2 downloads only when the stored activation
        /// date is older than today or the cipher file is missing. Any other mode downloads nothing
        /// and counts as success. On success today's date is written back; on failure the
        /// credentials dialog is shown and the download retried.
        /// </summary>
        public bool AggiornaDatiDaWeb(string prodotto, int modalita)
        {
            vallarex.storm.BLL.IDll dll = vallarex.storm.BLL.IDll.Crea();
            string nomeFile = "wkidatisw.dat";
            string sdate;
            bool FinalResult;
            bool IsProtSw;

            captionApplicativo = prodotto.ToUpper();

            // Both statics are reset on every call, and AggiornareCifrato reads the values set
            // here.
            FileSblocco = false;
            FileSW = false;

            using (GestioneCifrato gp = new GestioneCifrato())
            {

                // il flag FileSblocco va riportato falso quando l'utente avra' inserito le credenziali oltre la prima volta
                if (captionApplicativo != "TUTTOMODELLI" && File.Exists(gp.DeterminaPathCifrato(captionApplicativo) + "\\" + "Credenziali.txt"))
                    FileSblocco = true;

                // A Path value found by Navigate under SYSTEM/Complementary_Products/Integration
                // overrides the cipher folder with its ELDETEC subfolder. The software-protection
                // check below still uses the default folder.
                string gpPathCifrato = gp.DeterminaPathCifrato(captionApplicativo);
                // aggiunta per gestione grafici cifrato + credenziali
                IniFile chkProt = new IniFile("");
                string PathInt = string.Empty;
                chkProt.Navigate(0, "SYSTEM", "Complementary_Products", "Integration", "Path", ref PathInt);
                if (!string.IsNullOrEmpty(PathInt))
                {
                    gpPathCifrato = PathInt + "\\ELDETEC";
                }
                // fine
                IsProtSw = Convert.ToBoolean(dll.WIsProtezioneSW(gp.DeterminaPathCifrato(captionApplicativo)));
                // FileSW is set only when software protection is active and the data file exists
                // in the chosen folder.
                if (IsProtSw == true && File.Exists(gpPathCifrato + "\\" + nomeFile))
                {
                    FileSW = true;
                }

                // Stays true for any mode other than 1 or 2.
                FinalResult = true;
                if (modalita == 1)
                {
                    FinalResult = gp.GetCifrato();
                }
                if (modalita == 2)
                {
                    AggiornamentoDB aggDB = new AggiornamentoDB();
                    ArrayList listaAggiorna = new ArrayList();
                    listaAggiorna = aggDB.LeggiDatiTabella();
                    // In database mode, element 0 is read as a DateTime. In the other modes it is
                    // a yyyyMMdd string, because the same element is written in both forms
                    // depending on the mode.
                    if (captionApplicativo != "TUTTOMODELLI" && FileSblocco == false && FileSW == false)
                    {
                        DateTime sacv = Convert.ToDateTime(listaAggiorna[0]);
                        sdate = sacv.Year.ToString("0000") + sacv.Month.ToString("00") + sacv.Day.ToString("00");
                    }
                    else
                    {
                        // A stored value longer than 8 characters is not in yyyyMMdd form, so it
                        // is replaced with today's date, saved and read back. It then equals today
                        // and does not by itself cause a download.
                        if (listaAggiorna[0].ToString().Length > 8)
                        {
                            listaAggiorna[0] = DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00");
                            aggDB.AggiornaDatiTabella(listaAggiorna, 0);
                            listaAggiorna = aggDB.LeggiDatiTabella();
                        }
                        sdate = listaAggiorna[0].ToString();
                    }
                    DateTime currentsys = DateTime.Now;
                    string curdt = currentsys.Year.ToString("0000") + currentsys.Month.ToString("00")
                                  + currentsys.Day.ToString("00");
                    // The default cipher folder is used unless software protection is on and an
                    // integration path exists.
                    gp.PathCifrato = gp.DeterminaPathCifrato(captionApplicativo);
                    if (IsProtSw == true)
                    {
                        // aggiunta per gestione cifrato
                        chkProt = new IniFile("");
                        PathInt = string.Empty;
                        chkProt.Navigate(0, "SYSTEM", "Complementary_Products", "Integration", "Path", ref PathInt);
                        if (!string.IsNullOrEmpty(PathInt))
                        {
                            gp.PathCifrato = PathInt + "\\ELDETEC";
                        }
                    }
                    // yyyyMMdd strings compare as integers in date order and fit in Int32. A value
                    // from yesterday is smaller than today's, so it causes a download.
                    if ((Convert.ToInt32(sdate) < Convert.ToInt32(curdt)) ||
                        (File.Exists(Path.Combine(gp.PathCifrato, gp.NomeCifrato)) == false))
                    {
                        FinalResult = gp.GetCifrato();
                        if (captionApplicativo != "TUTTOMODELLI" && FileSblocco == false && FileSW == false)
                            listaAggiorna[0] = DateTime.Now;
                        else listaAggiorna[0] = DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00");

                        aggDB.AggiornaDatiTabella(listaAggiorna, 0);
                    }
                    else
                        if (Convert.ToInt32(curdt) < Convert.ToInt32(sdate))
                    {
                        // A stored date later than today ends in demo mode and returns false,
                        // without downloading or showing the dialog.
                        this.Demo = true;
                        gp.WriteToLogFile("Data di sistema antecedente Data di attivazione", "(WARNING) AggiornaDatiDaWeb");
                        return (false);
                    }
                }

            }

            // After a failed download, the user may enter credentials, and the result of one retry
            // becomes the return value.
            if (FinalResult == false)
            {
                this.VisualizzaCredenzialiWeb();
                using (GestioneCifrato gp = new GestioneCifrato())
                    FinalResult = gp.GetCifrato();
            }

            else
            {
                // The list is new and empty, so the Add branch runs. It holds only the date, which
                // AggiornaDatiTabella writes at index 0.
                ArrayList listaAggiorna = new ArrayList();
                if (captionApplicativo != "TUTTOMODELLI" && FileSblocco == false && FileSW == false)
                {
                    if (listaAggiorna.Count == 0)
                        listaAggiorna.Add(DateTime.Now);
                    else
                        listaAggiorna[0] = DateTime.Now;
                }
                else
                {
                    if (listaAggiorna.Count == 0)
                        listaAggiorna.Add(DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00"));
                    else
                        listaAggiorna[0] = (DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00"));
                }
                AggiornamentoDB aggDB = new AggiornamentoDB();
                // The database connection is opened only in database mode, where the date is
                // stored as a DateTime.
                if (captionApplicativo != "TUTTOMODELLI" && FileSblocco == false && FileSW == false)
                    aggDB.ConnessioneDatabase(captionApplicativo);
                aggDB.AggiornaDatiTabella(listaAggiorna, 0);
            }
            using (GestioneCifrato gp = new GestioneCifrato())
            {
                gp.WriteToLogFile("FINAL RETURN VALUE=" + Convert.ToString(FinalResult), "(MESSAGE) AggiornaDatiDaWeb");
            }
            return (FinalResult);
        }

        /// <summary>
        /// Returns 1 when the cipher was downloaded and the date stored, -1 when the download
        /// failed, and 2 when no download was needed. It reads the static FileSblocco and FileSW
        /// values from the last AggiornaDatiDaWeb call.
        /// </summary>
        public int AggiornareCifrato(string prodotto)
        {
            int returnValue;
            string svalread;
            string sdate;
            AggiornamentoDB aggDB = new AggiornamentoDB();
            ArrayList listaAggiorna = new ArrayList();

            captionApplicativo = prodotto.ToUpper();

            // In database mode the connection is opened before the table is read.
            if (captionApplicativo != "TUTTOMODELLI" && FileSblocco == false && FileSW == false)
                aggDB.ConnessioneDatabase(captionApplicativo);
            listaAggiorna = aggDB.LeggiDatiTabella();
            if (captionApplicativo != "TUTTOMODELLI" && FileSblocco == false && FileSW == false)
            {
                DateTime sacv = Convert.ToDateTime(listaAggiorna[0]);
                svalread = sacv.Year.ToString("0000") + sacv.Month.ToString("00") + sacv.Day.ToString("00");
            }
            else
            {
                // Same rewrite as in AggiornaDatiDaWeb: a value longer than 8 characters is reset
                // to today in yyyyMMdd form, so it cannot cause a download by itself.
                if (listaAggiorna[0].ToString().Length > 8)
                {
                    listaAggiorna[0] = DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00");
                    aggDB.AggiornaDatiTabella(listaAggiorna, 0);
                    listaAggiorna = aggDB.LeggiDatiTabella();
                }
                svalread = listaAggiorna[0].ToString();
            }
            DateTime currentsys = DateTime.Now;
            sdate = currentsys.Year.ToString("0000") + currentsys.Month.ToString("00") + currentsys.Day.ToString("00");
            using (GestioneCifrato gp = new GestioneCifrato())
            {
                gp.PathCifrato = gp.DeterminaPathCifrato(captionApplicativo);
                IDll dll = IDll.Crea();
                // Moves the cipher folder to the integration path only under software protection,
                // as AggiornaDatiDaWeb does.
                if (Convert.ToBoolean(dll.WIsProtezioneSW(gp.DeterminaPathCifrato(captionApplicativo))))
                {
                    // aggiunta per gestione cifrato
                    IniFile chkProt = new IniFile("");
                    string PathInt = string.Empty;
                    chkProt.Navigate(0, "SYSTEM", "Complementary_Products", "Integration", "Path", ref PathInt);
                    if (!string.IsNullOrEmpty(PathInt))
                    {
                        gp.PathCifrato = PathInt + "\\ELDETEC";
                    }
                }
                gp.WriteToLogFile("CONFRONTO svalread=" + svalread + " con sdate=" + sdate, "(MESSAGE) AggiornareCifrato");
                // variabili logiche aggiunte per debugging
                bool cond1 = (Convert.ToInt32(svalread) < Convert.ToInt32(sdate));
                // A missing cipher file causes a download even when the stored date is today.
                // Unlike AggiornaDatiDaWeb, a stored date later than today is not treated as an
                // error here.
                bool cond2 = (File.Exists(Path.Combine(gp.PathCifrato, gp.NomeCifrato)) == false);
                if (cond1 || cond2)
                {
                    gp.WriteToLogFile("PARE SI DEBBA SCARICARE IL CIFRATO", "(MESSAGE) AggiornareCifrato");
                    gp.WriteToLogFile("COND1=" + cond1.ToString(), "(MESSAGE) AggiornareCifrato");
                    gp.WriteToLogFile("COND2=" + cond2.ToString(), "(MESSAGE) AggiornareCifrato");
                    bool result = gp.GetCifrato();
                    gp.WriteToLogFile("VALORE DI RITORNO GetCifrato=" + result.ToString(), "(MESSAGE) AggiornareCifrato");
                    // The date is written only after a successful download, so a failed attempt is
                    // tried again on the next call.
                    if (result == true)
                    {
                        if (captionApplicativo != "TUTTOMODELLI" && FileSblocco == false && FileSW == false)
                            listaAggiorna[0] = DateTime.Now;
                        else listaAggiorna[0] = DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00");

                        aggDB.AggiornaDatiTabella(listaAggiorna, 0);
                        returnValue = 1;
                    }
                    else returnValue = -1;
                    gp.WriteToLogFile("FINAL VALUE RETURN=" + Convert.ToString(returnValue), "(MESSAGE) AggiornareCifrato");
                    return (returnValue);
                }
                // Both conditions were false, so the stored date is today or later and the file
                // exists.
                returnValue = 2;
                gp.WriteToLogFile("FINAL VALUE RETURN=" + Convert.ToString(returnValue), "(MESSAGE) AggiornareCifrato");
                return (returnValue);

            }
        }

        /// <summary>
        /// Returns a module bit code, 0 for none or for demo, or a negative error code: -100 to
        /// -102 for key errors and -200 when the licence status cannot be read. Protection types 2
        /// to 4 instead return 99, 163, 64 or 0, based on the component's module flags.
        /// </summary>
        public int Controllo_protezioneExt(string Applicativo, ref string Azienda)
        {
            int RetValue;
            int Tipo_Protezione = 0;

            RetValue = 0;

            string scadenzaLic = String.Empty;

            captionApplicativo = Applicativo.ToUpper();

            string strTLSErr = string.Empty;
            // Sets the TLS type before any web download. The error text it returns is not checked.
            TLSManager.SetTLSType(ref strTLSErr);

            // All six flags are cleared because later steps set only some of them, and the bit
            // code reads all six.
            this.Mod1attiv = false;
            this.Mod2attiv = false;
            this.Mod3attiv = false;
            this.Mod4attiv = false;
            this.Mod5attiv = false;
            this.Mod6attiv = false;

            // Same protection-type read as Controllo_Protezione. Types 0 and 1, and values not
            // listed, leave Azienda unchanged.
            IniFile chkProt = new IniFile(Applicativo + ".ini");
            if (!string.IsNullOrEmpty(chkProt.IniReadValue("Protezione", "Tipo Protezione")))
                Tipo_Protezione = Convert.ToInt16(chkProt.IniReadValue("Protezione", "Tipo Protezione"));
            switch (Tipo_Protezione)
            {
                case 0: // generico
                case 2: // nuovo gallevex
                case 3: // nuovo pragma
                case 4: // nuovo pragma
                    if (Tipo_Protezione == 2) // nuovo gallevex
                    {
                        Azienda = "GALLEVEX";
                    }
                    if (Tipo_Protezione == 3 || Tipo_Protezione == 4) // nuovo pragma
                    {
                        Azienda = "PRAGMA";
                    }
                    break;
            }
            // When the type did not set a company label, the licence goes through the cipher and
            // key flow. Otherwise the protection component decides.
            if ((Azienda != "GALLEVEX") & (Azienda != "PRAGMA"))
            {
                GestioneCifrato gp = new GestioneCifrato();
                AggiornamentoDB aggDB = new AggiornamentoDB();
                // Without a Credenziali table, a full mode-1 download is done and failure means
                // demo. With the table, the date-based refresh runs, followed by
                // AggiornareCifrato. The order matters because AggiornareCifrato reads the static
                // flags that the first call sets.
                if (aggDB.EsisteTabella("Credenziali") == false)
                {
                    if (this.AggiornaDatiDaWeb(captionApplicativo, 1) == false)
                        this.Demo = true;
                }
                else
                {
                    this.AggiornaDatiDaWeb(captionApplicativo, 2);
                    this.AggiornareCifrato(captionApplicativo);
                }

                scadenzaLic = this.ControlloChiave(captionApplicativo);
                scadenzaLic = scadenzaLic.ToUpper();
                // An invalid or missing key only sets demo. RetValue stays 0, and the module check
                // below is skipped because the message is not empty.
                if ((String.Compare(scadenzaLic, "CHIAVE NON VALIDA") == 0) || (String.Compare(scadenzaLic, "CHIAVE ASSENTE") == 0))
                {
                    this.Demo = true;
                }
                else
                {
                    if (String.Compare(scadenzaLic, "CHIAVE NON JALDAREL") == 0)
                    {
                        return (-100);
                    }

                    else
                    {
                        if (String.Compare(scadenzaLic, "ERRORE LETTURA DATI CHIAVE") == 0)
                        {
                            return (-101);
                        }
                        else
                        {
                            if (String.Compare(scadenzaLic, "ERRORE GENERICO") == 0)
                            {
                                return (-102);
                            }
                        }
                    }
                    // Reached when the message is empty or matches none of the listed texts.
                    if (this.VerificaLicenza() < 0)
                    {
                        return (-200);
                    }
                }
                // controllo moduli solo di teseo-sa
                if (string.IsNullOrEmpty(scadenzaLic))
                {
                    // The modules are examined only when the key check returned an empty message.
                    if (this.Controllo_Protezione(Applicativo, ref Azienda) == false)
                        RetValue = 0;
                    else
                    {
                        // Later assignments overwrite earlier ones, which packs the flags into
                        // bits: Mod1=1, Mod2=2, Mod3=4, Mod4=8 and Mod6=32. For example, Mod1,
                        // Mod3 and Mod6 end at 37, which is 1+4+32.
                        if (this.Mod1attiv) RetValue = 1;
                        if (this.Mod2attiv) RetValue = 2;
                        if (this.Mod1attiv & this.Mod2attiv) RetValue = 3;
                        if (this.Mod3attiv) RetValue = 4;
                        if (this.Mod1attiv & this.Mod3attiv) RetValue = 5;
                        if (this.Mod2attiv & this.Mod3attiv) RetValue = 6;
                        if (this.Mod1attiv & this.Mod2attiv & this.Mod3attiv)
                            RetValue = 7;
                        if (this.Mod4attiv) RetValue = 8;
                        if (this.Mod1attiv & this.Mod4attiv) RetValue = 9;
                        if (this.Mod2attiv & this.Mod4attiv) RetValue = 10;
                        if (this.Mod1attiv & this.Mod2attiv & this.Mod4attiv)
                            RetValue = 11;
                        if (this.Mod3attiv & this.Mod4attiv) RetValue = 12;
                        if (this.Mod1attiv & this.Mod3attiv & this.Mod4attiv)
                            RetValue = 13;
                        if (this.Mod2attiv & this.Mod3attiv & this.Mod4attiv)
                            RetValue = 14;
                        if (this.Mod1attiv & this.Mod2attiv & this.Mod3attiv & this.Mod4attiv)
                            RetValue = 15;
                        // Mod5 replaces any Mod1 to Mod4 bits with 16, and Mod6 then replaces the
                        // 16. For example, Mod1 with Mod5 gives 16, and Mod5 with Mod6 gives 32.
                        if (this.Mod5attiv) RetValue = 16;
                        if (this.Mod6attiv) RetValue = 32;
                        if (this.Mod1attiv && this.Mod6attiv) RetValue = 33;
                        if (this.Mod2attiv && this.Mod6attiv) RetValue = 34;
                        if (this.Mod3attiv && this.Mod6attiv) RetValue = 36;
                        if (this.Mod4attiv && this.Mod6attiv) RetValue = 40;
                        if (this.Mod1attiv && this.Mod2attiv && this.Mod6attiv)
                            RetValue = 35;
                        if (this.Mod1attiv && this.Mod3attiv && this.Mod6attiv)
                            RetValue = 37;
                        if (this.Mod1attiv && this.Mod4attiv && this.Mod6attiv)
                            RetValue = 41;
                        if (this.Mod2attiv && this.Mod3attiv && this.Mod6attiv)
                            RetValue = 38;
                        if (this.Mod2attiv && this.Mod4attiv && this.Mod6attiv)
                            RetValue = 42;
                        if (this.Mod3attiv && this.Mod4attiv && this.Mod6attiv)
                            RetValue = 44;
                        if (this.Mod1attiv && this.Mod2attiv && this.Mod3attiv && this.Mod6attiv)
                            RetValue = 39;
                        if (this.Mod1attiv && this.Mod2attiv && this.Mod4attiv && this.Mod6attiv)
                            RetValue = 43;
                        if (this.Mod1attiv && this.Mod3attiv && this.Mod4attiv && this.Mod6attiv)
                            RetValue = 45;
                        if (this.Mod2attiv && this.Mod3attiv && this.Mod4attiv && this.Mod6attiv)
                            RetValue = 46;
                        if (this.Mod1attiv && this.Mod2attiv && this.Mod3attiv && this.Mod4attiv && this.Mod6attiv)
                            RetValue = 47;
                    }
                   // Logged only after the module check, not when the key was invalid or missing.
                   gp.WriteToLogFile("TUTTOMODELLI= " + Convert.ToString(RetValue), "(MESSAGE) - Controllo_protezioneExt");
                }
            }
            else
            {
                // Its boolean result is ignored, and only the module flags it leaves set are read.
                // For example, Mod2 alone without Mod6 gives 99, and no flag set leaves 0.
                this.Controllo_Protezione(Applicativo, ref Azienda);
                if ((this.Mod1attiv || this.Mod2attiv || this.Mod3attiv || this.Mod4attiv) & (this.Mod6attiv == false))
                    RetValue = 99; // crm3.0 software non compl
                if ((this.Mod1attiv || this.Mod2attiv || this.Mod3attiv || this.Mod4attiv) & (this.Mod6attiv))
                    RetValue = 163; // crm3.0 software compl completo
                if ((this.Mod1attiv == false) & (this.Mod2attiv == false) & (this.Mod3attiv == false) & (this.Mod4attiv == false)
                    & (this.Mod6attiv))
                    RetValue = 64; // crm3.0 software compl demo Modelli non previsti nella versione.
            }



            return (RetValue);
        }


        /// <summary>
        /// Shows the licence information dialog, then reads module flags directly through
        /// Controllo_Jaldarel and packs them into the same bit code as Controllo_protezioneExt. It
        /// does no cipher refresh and no key check.
        /// </summary>
        public int Attiva_Protezione(string Applicativo, ref string Azienda)
        {
            int RetValue = 0;
            captionApplicativo = Applicativo.ToUpper();
            this.Mod1attiv = false;
            this.Mod2attiv = false;
            this.Mod3attiv = false;
            this.Mod4attiv = false;
            this.Mod5attiv = false;
            this.Mod6attiv = false;
            Azienda = "JALDAREL";

            GestioneCifrato gp = new GestioneCifrato();

            this.VisualizzaInfoLicenza();
            // A return of 1 means no enabled module was found for the product, or the product name
            // was not recognised.
            if (this.Controllo_Jaldarel(captionApplicativo) == 1)
            {
                // utente non abilitato ai Modelli 
                RetValue = 0;
            }
            else
            {
                // Same overwrite sequence as in Controllo_protezioneExt. For example, Mod2 and
                // Mod4 give 10, and adding Mod6 gives 42.
                if (this.Mod1attiv) RetValue = 1;
                if (this.Mod2attiv) RetValue = 2;
                if (this.Mod1attiv & this.Mod2attiv) RetValue = 3;
                if (this.Mod3attiv) RetValue = 4;
                if (this.Mod1attiv & this.Mod3attiv) RetValue = 5;
                if (this.Mod2attiv & this.Mod3attiv) RetValue = 6;
                if (this.Mod1attiv & this.Mod2attiv & this.Mod3attiv)
                    RetValue = 7;
                if (this.Mod4attiv) RetValue = 8;
                if (this.Mod1attiv & this.Mod4attiv) RetValue = 9;
                if (this.Mod2attiv & this.Mod4attiv) RetValue = 10;
                if (this.Mod1attiv & this.Mod2attiv & this.Mod4attiv)
                    RetValue = 11;
                if (this.Mod3attiv & this.Mod4attiv) RetValue = 12;
                if (this.Mod1attiv & this.Mod3attiv & this.Mod4attiv)
                    RetValue = 13;
                if (this.Mod2attiv & this.Mod3attiv & this.Mod4attiv)
                    RetValue = 14;
                if (this.Mod1attiv & this.Mod2attiv & this.Mod3attiv & this.Mod4attiv)
                    RetValue = 15;
                if (this.Mod5attiv) RetValue = 16;
                if (this.Mod6attiv) RetValue = 32;
                if (this.Mod1attiv && this.Mod6attiv) RetValue = 33;
                if (this.Mod2attiv && this.Mod6attiv) RetValue = 34;
                if (this.Mod3attiv && this.Mod6attiv) RetValue = 36;
                if (this.Mod4attiv && this.Mod6attiv) RetValue = 40;
                if (this.Mod1attiv && this.Mod2attiv && this.Mod6attiv) RetValue = 35;
                if (this.Mod1attiv && this.Mod3attiv && this.Mod6attiv) RetValue = 37;
                if (this.Mod1attiv && this.Mod4attiv && this.Mod6attiv) RetValue = 41;
                if (this.Mod2attiv && this.Mod3attiv && this.Mod6attiv) RetValue = 38;
                if (this.Mod2attiv && this.Mod4attiv && this.Mod6attiv) RetValue = 42;
                if (this.Mod3attiv && this.Mod4attiv && this.Mod6attiv) RetValue = 44;
                if (this.Mod1attiv && this.Mod2attiv && this.Mod3attiv && this.Mod6attiv)
                    RetValue = 39;
                if (this.Mod1attiv && this.Mod2attiv && this.Mod4attiv && this.Mod6attiv)
                    RetValue = 43;
                if (this.Mod1attiv && this.Mod3attiv && this.Mod4attiv && this.Mod6attiv)
                    RetValue = 45;
                if (this.Mod2attiv && this.Mod3attiv && this.Mod4attiv && this.Mod6attiv)
                    RetValue = 46;
                if (this.Mod1attiv && this.Mod2attiv && this.Mod3attiv && this.Mod4attiv && this.Mod6attiv)
                    RetValue = 47;
            }
            gp.WriteToLogFile("TUTTOMODELLI=" + Convert.ToString(RetValue), "(MESSAGE) Attiva_Protezione");
            return (RetValue);
        }

        /// <summary>
        /// Runs the cipher refresh and key checks for the fixed TESEO caption and returns 0 or one
        /// of the same negative error codes. RetValue is never changed, so the log always shows 0.
        /// </summary>
        public int Controllo_Pragma()
        {
            int RetValue = 0;
            string scadenzaLic = string.Empty;
            captionApplicativo = "TESEO";
            string strTLSErr = string.Empty;
            TLSManager.SetTLSType(ref strTLSErr);

            GestioneCifrato gp = new GestioneCifrato();
            AggiornamentoDB aggDB = new AggiornamentoDB();
            // Uses the same choice as Controllo_protezioneExt between a mode-1 download and a
            // date-based refresh followed by AggiornareCifrato.
            if (aggDB.EsisteTabella("Credenziali") == false)
            {
                if (this.AggiornaDatiDaWeb(captionApplicativo, 1) == false)
                    this.Demo = true;

            }
            else
            {
                this.AggiornaDatiDaWeb(captionApplicativo, 2);
                this.AggiornareCifrato(captionApplicativo);
            }
            // An invalid or missing key sets demo but still returns 0, so callers must read Demo
            // to tell it apart from a valid licence.
            scadenzaLic = this.ControlloChiave(captionApplicativo);
            scadenzaLic = scadenzaLic.ToUpper();

            if ((String.Compare(scadenzaLic, "CHIAVE NON VALIDA") == 0) || (String.Compare(scadenzaLic, "CHIAVE ASSENTE") == 0))
            {
                this.Demo = true;
            }
            else
            {
                if (String.Compare(scadenzaLic, "CHIAVE NON JALDAREL") == 0)
                {
                    return (-100);
                }

                else
                {
                    if (String.Compare(scadenzaLic, "ERRORE LETTURA DATI CHIAVE") == 0)
                    {
                        return (-101);
                    }
                    else
                    {
                        if (String.Compare(scadenzaLic, "ERRORE GENERICO") == 0)
                        {
                            return (-102);
                        }
                    }
                }
                if (this.VerificaLicenza() < 0)
                {
                    return (-200);
                }
            }

            gp.WriteToLogFile("TUTTOBILANCIO=" + Convert.ToString(RetValue), "(MESSAGE) Controllo_Pragma");

            return (RetValue);
        }

        /// <summary>
        /// Only refreshes the cipher for the given product. It returns 0 when there is no
        /// Credenziali table, even if the download failed and demo was set. Otherwise it returns
        /// AggiornareCifrato's result of 1, -1 or 2.
        /// </summary>
        public int Controllo_GraficiJaldarel(string Applicativo)
        {
            int RetValue = 0;
            captionApplicativo = Applicativo.ToUpper();
            string strTLSErr = string.Empty;
            TLSManager.SetTLSType(ref strTLSErr);

            AggiornamentoDB aggDB = new AggiornamentoDB();

            if (aggDB.EsisteTabella("Credenziali") == false)
            {
                if (this.AggiornaDatiDaWeb(captionApplicativo, 1) == false)
                    this.Demo = true;
            }
            else
            {
                this.AggiornaDatiDaWeb(captionApplicativo, 2);
                RetValue = this.AggiornareCifrato(captionApplicativo);
            }
            return (RetValue);
        }

    }
}
