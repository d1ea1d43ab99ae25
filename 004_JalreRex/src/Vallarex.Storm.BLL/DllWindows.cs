namespace vallarex.storm.BLL
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Implementazione della classe di gestione della DLL per piattaforma Windows.
    /// </summary>
    public class DllWindows : IDll
    {
        /// <summary>
        /// Carica un modulo in memoria.
        /// </summary>
        /// <param name="dllToLoad">Nome del modulo da caricare.</param>
        /// <returns>Se il caricamento ha successo viene restituito l&#39;indirizzo del modulo, [IntPtr.Zero] altrimenti.</returns>
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// Recupera l&#39;indirizzo di una funzione presente in un modulo caricato in memoria.
        /// </summary>
        /// <param name="hModule">Indirizzo del modulo in memoria.</param>
        /// <param name="procedureName">Nome della funzione di cui recuperare l&#39;indirizzo in memoria.</param>
        /// <returns>Se il recupero ha successo viene restituito l&#39;indirizzo della funzione richiesta, [IntPtr.Zero] altrimenti.</returns>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        /// <summary>
        /// Libera l&#39;indirizzo memoria di un modulo precedentemente caricato.
        /// </summary>
        /// <param name="hModule">Indirizzo in memoria del modulo da liberare.</param>
        /// <returns>Se operazione ha successo viene restituito true, false altrimenti.</returns>
        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Indirizzo in memoria del modulo caricato.
        /// </summary>
        private IntPtr pDll = IntPtr.Zero;

        //Signature delle funzioni dichiarate in criptagrafici.dll

        /// <summary>
        /// Signature: int IsProtezioneSW ();&#160;
        /// Conta lo stato del software di protezione. 0-Senza protezione, 1-Con protezione.    
        /// </summary>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int IsProtezioneSWD();

        /// <summary>
        /// Signature:int IsProtezioneSW (char*);&#160;
        /// Conta lo stato del software di protezione. 0-Senza protezione, 1-Con protezione.    
        /// </summary>
        /// <param name="pathProdotto">Directory in cui è installato il software.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int IsProtezioneSW(StringBuilder pathProdotto);

        /// <summary>
        /// Signature: int GetModule2 ((SistInfo));
        /// Restituisce il Riepilogo delle informazioni del Prodotto in argomento.
        /// </summary>
        /// <param name="sSistInfo">Nome sistema informativo del prodotto richiesto.</param>
        /// <param name="sModulo">Nome modulo del prodotto richiesto.</param>
        /// <param name="sPathRoot">Percorso di installazione del prodotto.</param>
        /// <param name="sLicenza">Descrizione della licenza del prodotto.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetModule2(StringBuilder sSistInfo, StringBuilder sModulo, StringBuilder sPathRoot, StringBuilder sLicenza);

        /// <summary>
        /// Signature: int GetKeyDataToShow (SN,data);
        /// Restituisce il SN della macchina e la data di protezione del prodotto.
        /// </summary>
        /// <param name="sKeyValue">Seriale della macchina.</param>
        /// <param name="sKeyData">Data limite di utilizzo del prodotto.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetKeyDataToShow(StringBuilder sKeyValue, StringBuilder sKeyData);

        /// <summary>
        /// Signature: int GetKeyDataToShow (SN,data,path);
        /// Restituisce il SN della macchina e la data di protezione del prodotto.
        /// </summary>
        /// <param name="sKeyValue">Seriale della macchina.</param>
        /// <param name="sKeyData">Data limite di utilizzo del prodotto.</param>
        /// <param name="sPathRoot">Percorso del file richiesto e presente nella stessa directory.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetKeyDataToShowGrafici(StringBuilder sKeyValue, StringBuilder sKeyData, StringBuilder sPathRoot);

        /// <summary>
        /// Signature: int Crypt (char*keyValue,char*keyData,char*_Value,int ValueLen);
        /// Esegue una cifratura su un dato.
        /// </summary>
        /// <param name="keyValue">Chiave di cifratura opzionale (può essere passata a NULL o con stringa vuota).</param>
        /// <param name="keyData">Chiave di cifratura opzionale (può essere passata a NULL o con stringa vuota).</param>
        /// <param name="Value">Stringa che si vuole cifrare.</param>
        /// <param name="ValueLen">Dimensione massima in byte del risultato della cifratura.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int Crypt(byte[] keyValue, byte[] keyData, byte[] Value, int ValueLen);

        /// <summary>
        /// int GetLicenseParameter (char*rootPath,int ParamPos,char*Value);
        /// Restituisce il  parametro di licenza in specifico (prima non era pubblica).
        /// </summary>
        /// <param name="rootPath">Percorso di installazione del prodotto.</param>
        /// <param name="ParamPos">Posizione in cui recuperare il parametro nella licenza.</param>
        /// <param name="Value">Valore del parametro.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetLicenseParameter(StringBuilder rootPath, int ParamPos, StringBuilder Value);

        /// <summary>
        /// Signature: Signature: int GetLicenseVariable (char*rootPath,int VariablePos,char*Value);
        /// Restituisce il valore di una variabile contenuta nella licenza di prodotto (specifico).
        /// </summary>
        /// <param name="rootPath">Percorso di installazione del prodotto.</param>
        /// <param name="VariablePos">Posizione in cui recuperare il parametro nella licenza.</param>
        /// <param name="Value">Valore del parametro.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetLicenseVariable(StringBuilder rootPath, int VariablePos, StringBuilder Value);

        /// <summary>
        /// Signature: int GetModuleVariableByPos (char*rootPath,int ModulePos,int VariablePos,char*Value);
        /// Restituisce il valore di una variabile contenuta nella licenza di un modulo individuato attraverso la sua posizione numerica.
        /// </summary>
        /// <param name="rootPath">Percorso di installazione del prodotto.</param>
        /// <param name="ModulePos">Numero del modulo nella licenza.</param>
        /// <param name="VariablePos">Posizione in cui recuperare il parametro nelle variabili del modulo.</param>
        /// <param name="Value">Valore del parametro.</param>
        /// <returns>Signature di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetModuleVariableByPos(StringBuilder rootPath, int ModulePos, int VariablePos, StringBuilder Value);

        /// <summary>
        /// Signature: int GetModuleVariableByName (char*rootPath,char*SistInfName,char*ModuleName,int VariablePos,char*Value);
        /// Restituisce il valore di un parametro in specifico.
        /// </summary>
        /// <param name="rootPath">Percorso di installazione del prodotto.</param>
        /// <param name="SistInfName">Sistema informativo.</param>
        /// <param name="ModuleName">Nome modulo da cercare.</param>
        /// <param name="VariablePos">Posizione in cui recuperare il parametro nelle variabili del modulo.</param>
        /// <param name="Value">Valore del parametro.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetModuleVariableByName(StringBuilder rootPath, StringBuilder SistInfName, StringBuilder ModuleName, int VariablePos, StringBuilder Value);

        /// <summary>
        /// Signature: int GetServiceVariableByPos (char*rootPath,int ServicePos,int VariablePos,char*Value);
        /// Restituisce il  valore del parametro passato di un servizio individuato attraverso la sua posizione numerica.
        /// </summary>
        /// <param name="rootPath">Percorso di installazione del prodotto.</param>
        /// <param name="ServicePos">Numero del servizio cercato (all&#39;atto dell&#39;acquisto Trim Mail corrisponde a [&quot;0&quot;]).</param>
        /// <param name="VariablePos">Posizione in cui recuperare il parametro nelle variabili del servizio.</param>
        /// <param name="Value">Valore del parametro.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetServiceVariableByPos(StringBuilder rootPath, int ServicePos, int VariablePos, StringBuilder Value);

        /// <summary>
        /// Signature: int GetServiceVariableByName (char*rootPath,char*ServiceName,int VariablePos,char*Value);
        /// Restituisce il valore di una variabile di un servizio individuato attraverso il suo nome.
        /// </summary>
        /// <param name="rootPath">Percorso di installazione del prodotto.</param>
        /// <param name="ServiceName">Nome servizio da cercare.</param>
        /// <param name="VariablePos">Posizione in cui recuperare il parametro nelle variabili del servizio.</param>
        /// <param name="Value">Valore del parametro.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetServiceVariableByName(StringBuilder rootPath, StringBuilder ServiceName, int VariablePos, StringBuilder Value);

        /// <summary>
        /// Signature: int GetServiceModuleVariable (char*rootPath,int ServicePos,int ModulePos,int VariablePos,char*Value);
        /// Restituisce il  valore del parametro passato di un servizio individuato attraverso la sua posizione numerica e nel modulo in esso installato. Es: Trim Mail - Anagrafiche-Questionari.
        /// </summary>
        /// <param name="rootPath">Percorso di installazione del prodotto.</param>
        /// <param name="ServicePos">Numero del servizio cercato (all&#39;atto dell&#39;acquisto Trim Mail corrisponde a [&quot;0&quot;]).</param>
        /// <param name="ModulePos">Numero del modulo cercato (Anagrafiche-Questionari corrisponde a [&quot;0&quot;]).</param>
        /// <param name="VariablePos">Posizione in cui recuperare il parametro nelle variabili del servizio.</param>
        /// <param name="Value">Valore del parametro.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetServiceModuleVariable(StringBuilder rootPath, int ServicePos, int ModulePos, int VariablePos, StringBuilder Value);

        /// <summary>
        /// Signature: int CheckSum (char*_Value,int ValueLen,char*_ChecksumValue);
        /// Restituisce il checksum calcolato con SHA1.
        /// </summary>
        /// <param name="Value">Valore di cui sarà calcolato il checksum.</param>
        /// <param name="ValueLen">Lunghezza del valore.</param>
        /// <param name="ChecksumValue">Valore del checksum calcolato.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int CheckSum(byte[] Value, int ValueLen, byte[] ChecksumValue);

        /// <summary>
        /// Signature: int GetComputerBiosSN (char*Value);
        /// Restituisce il SN del BIOS da 25 caratteri.
        /// </summary>
        /// <param name="Value">Seriale del bios della macchina.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetComputerBiosSND(StringBuilder Value);

        /// <summary>
        /// Signature: int GetComputerBaseBoardSN (char*Value);
        /// Restituisce il SN del mainboard da 25 caratteri.
        /// </summary>
        /// <param name="Value">Seriale della baseboard della macchina.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetComputerBaseBoardSND(StringBuilder Value);

        /// <summary>
        /// Signature: int GetComputerDiskSN (char*Value);
        /// Restituisce il SN del primo Disco fisso da 25 caratteri.
        /// </summary>
        /// <param name="Value">Seriale del disco della macchina.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetComputerDiskSND(StringBuilder Value);

        /// <summary>
        /// Signature: int GetMACaddress (char*MacAddr,CString nomescheda);
        /// Restituisce il SN del MAC Address da 25 caratteri.
        /// </summary>
        /// <param name="MacAddr">Mac Address della macchina.</param>
        /// <param name="nomescheda">Nome della scheda di rete.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetMACaddressD(StringBuilder MacAddr, StringBuilder nomescheda);

        /// <summary>
        /// Signature: int GetComputerOsSN (char*Value);
        /// Restituisce il SN dell&#39;OS da 25 caratteri.
        /// </summary>
        /// <param name="Value">Seriale del sistema operativo della macchina.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetComputerOsSND(StringBuilder Value);

        /// <summary>
        /// Signature: int GetVirtualMachine (char*Value);
        /// The GetVirtualMachine function checks if the current Machine is virtual. If the function succeeds, the return value is VALLAREX_OK, otherwise, the return value is VALLAREX_VIRTUAL_MACHINE.
        /// </summary>
        /// <param name="Value">Macchina (Fisica-VM).</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetVirtualMachineD(StringBuilder Value);

        /// <summary>
        /// Signature: int AttivaProdotto (char*sLicenza,char*sProtString,char*sDataAttiv);
        /// Attiva Prodotto.
        /// La funzione controlla la variabile LAttivazione in wkibusark.dat, se impostata a “Y” non esegue l’invio di attivazione, e se non è già stato inviato un attivazione e la data di installazione è maggiore di xx giorni invia le informazioni per attivare il prodotto.
        /// Per l’invio dei dati viene recuperato relativamente al prodotto corrente la mac-address del server e stabilita una connessione http con il server di attivazione.
        /// Se l’invio viene effettuato con successo il server restituisce una data (yyyyMMdd) che indica la data d’attivazione del prodotto; questa data è salvata dentro wkibusark.dat.
        /// </summary>
        /// <param name="sLicenza">Licenza del prodotto.</param>
        /// <param name="sProtString">String non utile.</param>
        /// <param name="sDataAttiv">Data d&#39;attivazione.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int AttivaProdottoD(StringBuilder sLicenza, StringBuilder sProtString, StringBuilder sDataAttiv);

        /// <summary>
        /// Signature:int GetCACGrafici (char*sPathRoot,char*sCACValue);
        /// Prende il valore if CAC dal dato wkiborsastorm.dat o registro di sistema.
        /// </summary>
        /// <param name="sPathRoot">Percorso del file richiesto e presente nella stessa directory.</param>
        /// <param name="sCACValue">Codice del CAC.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetCACGraficiD(StringBuilder sPathRoot, StringBuilder sCACValue);

        /// <summary>
        /// Signature:int SetCACGrafici (char*sPathRoot,char*sCACValue);
        /// Scrive il valore of CAC nel dato wkiborsastorm.dat o registro di sistema.
        /// </summary>
        /// <param name="sPathRoot">Percorso del file richiesto e presente nella stessa directory.</param>
        /// <param name="sCACValue">Codice del CAC.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int SetCACGraficiD(StringBuilder sPathRoot, StringBuilder sCACValue);

        /// <summary>
        /// Signature:int GetKeyDataToShowNoCache (SN,data);
        /// Restituisce il SN della macchina e la data di protezione del prodotto.
        /// </summary>
        /// <param name="sKeyValue">Seriale della macchina.</param>
        /// <param name="sKeyData">Data limite di utilizzo del prodotto.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetKeyDataToShowNoCache(StringBuilder sKeyValue, StringBuilder sKeyData);

        /// <summary>
        /// Signature:int GetKeyDataToShowNoCache (SN,data,path);
        /// Restituisce il SN della macchina e la data di protezione del prodotto.
        /// </summary>
        /// <param name="sKeyValue">Seriale della macchina.</param>
        /// <param name="sKeyData">Data limite di utilizzo del prodotto.</param>
        /// <param name="sPathRoot">Percorso del file richiesto e presente nella stessa directory.</param>
        /// <returns>Codice di errore.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetKeyDataToShowGraficiNoCache(StringBuilder sKeyValue, StringBuilder sKeyData, StringBuilder sPathRoot);

        /// <summary>
        /// Rilascia tutte le risorse aggiuntive utilizzate dal wrapper.
        /// </summary>
        public override void Release()
        {
            // Zero means "not loaded". Resetting it lets the next W call load the library again.
            // FreeLibrary lowers the module's load count, so other loads of the same DLL in the
            // process stay valid.
            if (pDll != IntPtr.Zero)
            {
                FreeLibrary(pDll);
                pDll = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Restituisce il Riepilogo delle informazioni del Prodotto in argomento.
        /// </summary>
        /// <param name="sSistInfo">Nome sistema informativo del prodotto richiesto.</param>
        /// <param name="sModulo">Nome modulo del prodotto richiesto.</param>
        /// <param name="sPathRoot">Percorso di installazione del prodotto.</param>
        /// <param name="sLicenza">Descrizione della licenza del prodotto.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetModule2(StringBuilder sSistInfo, StringBuilder sModulo, StringBuilder sPathRoot, StringBuilder sLicenza)
        {
            // -102 comes back when criptagrafici.dll or the GetModule2 export cannot be found; any
            // other value is the native result. The text results are written into the
            // StringBuilder arguments.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    // The library is loaded on first use and kept in pDll for every later call on
                    // this instance. The bare name is resolved through the Windows DLL search
                    // order, which starts with the application folder.
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    // The export name must match the native name exactly. GetProcAddress only
                    // accepts an ANSI name, which the default marshalling of string supplies.
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetModule2");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // The delegate type carries the calling convention and the parameter
                        // marshalling. A type that does not match the native signature breaks the
                        // call instead of failing with a clear error.
                        GetModule2 getdele = (GetModule2)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetModule2));
                        res = getdele(sSistInfo, sModulo, sPathRoot, sLicenza);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce il SN della macchina e la data di protezione del prodotto.
        /// </summary>
        /// <param name="sKeyValue">Seriale della macchina.</param>
        /// <param name="sKeyData">Data limite di utilizzo del prodotto.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetKeyDataToShow(StringBuilder sKeyValue, StringBuilder sKeyData)
        {
            // This follows the same pattern: -102 if the library or the export is missing.
            // sKeyValue and sKeyData are output buffers, and their capacity is all the room the
            // native code has to write into.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetKeyDataToShow");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetKeyDataToShow getdele = (GetKeyDataToShow)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetKeyDataToShow));
                        // StringBuilder arguments go to the native code as ANSI char* buffers and
                        // are copied back after the call, so the text is read from them, not from
                        // res.
                        res = getdele(sKeyValue, sKeyData);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce il SN della macchina e la data di protezione del prodotto.
        /// </summary>
        /// <param name="sKeyValue">Seriale della macchina.</param>
        /// <param name="sKeyData">Data limite di utilizzo del prodotto.</param>
        /// <param name="sPathRoot">Percorso del file richiesto e presente nella stessa directory.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetKeyDataToShowGrafici(StringBuilder sKeyValue, StringBuilder sKeyData, StringBuilder sPathRoot)
        {
            // This works like WGetKeyDataToShow, but sPathRoot names the file to read.
            // WIsProtezioneSW passes the full path of wkibusark.dat here, not a folder.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetKeyDataToShowGrafici");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetKeyDataToShowGrafici getdele = (GetKeyDataToShowGrafici)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetKeyDataToShowGrafici));
                        res = getdele(sKeyValue, sKeyData, sPathRoot);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Esegue una cifratura su un dato.
        /// </summary>
        /// <param name="keyValue">Chiave di cifratura opzionale (può essere passata a NULL o con stringa vuota).</param>
        /// <param name="keyData">Chiave di cifratura opzionale (può essere passata a NULL o con stringa vuota).</param>
        /// <param name="Value">Stringa che si vuole cifrare.</param>
        /// <param name="ValueLen">Dimensione massima in byte del risultato della cifratura.</param>
        /// <returns>Codice di errore.</returns>
        public override int WCrypt(byte[] keyValue, byte[] keyData, byte[] Value, int ValueLen)
        {
            // Value is both input and output: byte arrays are pinned for the call, so what the
            // native code writes lands in the caller's array. ValueLen tells the native code how
            // much it may write, so it must not exceed Value.Length.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "Crypt");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        Crypt getdele = (Crypt)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(Crypt));
                        res = getdele(keyValue, keyData, Value, ValueLen);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        ///  Restituisce il  parametro di licenza in specifico (prima non era pubblica).
        /// </summary>
        /// <param name="rootPath">Percorso di installazione del prodotto.</param>
        /// <param name="ParamPos">Posizione in cui recuperare il parametro nella licenza.</param>
        /// <param name="Value">Valore del parametro.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetLicenseParameter(StringBuilder rootPath, int ParamPos, StringBuilder Value)
        {
            // ParamPos selects the parameter, and the value is written into Value, whose capacity
            // must be large enough for it. -102 is returned if the export is missing.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetLicenseParameter");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetLicenseParameter getdele = (GetLicenseParameter)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetLicenseParameter));
                        res = getdele(rootPath, ParamPos, Value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce il valore di una variabile nella licenza di prodotto (specifico).
        /// </summary>
        /// <param name="rootPath">Percorso di installazione del prodotto.</param>
        /// <param name="VariablePos">Posizione in cui recuperare il parametro nella licenza.</param>
        /// <param name="Value">Valore del parametro.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetLicenseVariable(StringBuilder rootPath, int VariablePos, StringBuilder Value)
        {
            // This is the same as WGetLicenseParameter but goes through GetLicenseVariable.
            // Positions are passed through as given, and only the native return code signals one
            // that is not valid.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetLicenseVariable");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetLicenseVariable getdele = (GetLicenseVariable)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetLicenseVariable));
                        res = getdele(rootPath, VariablePos, Value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce il valore di una variabile nella licenza di un modulo individuato attraverso la sua posizione numerica.
        /// </summary>
        /// <param name="rootPath">Percorso di installazione del prodotto.</param>
        /// <param name="ModulePos">Numero del modulo nella licenza.</param>
        /// <param name="VariablePos">Posizione in cui recuperare il parametro nelle variabili del modulo.</param>
        /// <param name="Value">Valore del parametro.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetModuleVariableByPos(StringBuilder rootPath, int ModulePos, int VariablePos, StringBuilder Value)
        {
            // ModulePos and VariablePos are passed through unchecked; the native return code is
            // the only sign of a position that does not exist.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetModuleVariableByPos");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetModuleVariableByPos getdele = (GetModuleVariableByPos)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetModuleVariableByPos));
                        res = getdele(rootPath, ModulePos, VariablePos, Value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce il  valore del parametro passato di un modulo individuato attraverso il sistema informativo e nome.
        /// </summary>
        /// <param name="rootPath">Percorso di installazione del prodotto.</param>
        /// <param name="SistInfName">Sistema informativo.</param>
        /// <param name="ModuleName">Nome modulo da cercare.</param>
        /// <param name="VariablePos">Posizione in cui recuperare il parametro nelle variabili del modulo.</param>
        /// <param name="Value">Valore del parametro.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetModuleVariableByName(StringBuilder rootPath, StringBuilder SistInfName, StringBuilder ModuleName, int VariablePos, StringBuilder Value)
        {
            // The module is found by SistInfName and ModuleName instead of by position; both
            // travel as ANSI strings, and only Value is written.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetModuleVariableByName");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetModuleVariableByName getdele = (GetModuleVariableByName)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetModuleVariableByName));
                        res = getdele(rootPath, SistInfName, ModuleName, VariablePos, Value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce il  valore del parametro passato di un servizio individuato attraverso la sua posizione numerica.
        /// </summary>
        /// <param name="rootPath">Percorso di installazione del prodotto.</param>
        /// <param name="ServicePos">Numero del servizio cercato (all&#39;atto dell&#39;acquisto Trim Mail corrisponde a [&quot;0&quot;]).</param>
        /// <param name="VariablePos">Posizione in cui recuperare il parametro nelle variabili del servizio.</param>
        /// <param name="Value">Valore del parametro.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetServiceVariableByPos(StringBuilder rootPath, int ServicePos, int VariablePos, StringBuilder Value)
        {
            // ServicePos and VariablePos are passed through unchecked. The value is written into
            // Value, and -102 means the library or export is missing.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetServiceVariableByPos");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetServiceVariableByPos getdele = (GetServiceVariableByPos)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetServiceVariableByPos));
                        res = getdele(rootPath, ServicePos, VariablePos, Value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce il valore di una variabile di un servizio individuato attraverso il suo nome.
        /// </summary>
        /// <param name="rootPath">Percorso di installazione del prodotto.</param>
        /// <param name="ServiceName">Nome servizio da cercare.</param>
        /// <param name="VariablePos">Posizione in cui recuperare il parametro nelle variabili del servizio.</param>
        /// <param name="Value">Valore del parametro.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetServiceVariableByName(StringBuilder rootPath, StringBuilder ServiceName, int VariablePos, StringBuilder Value)
        {
            // The service is found by ServiceName instead of position; the value comes back in
            // Value.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetServiceVariableByName");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetServiceVariableByName getdele = (GetServiceVariableByName)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetServiceVariableByName));
                        res = getdele(rootPath, ServiceName, VariablePos, Value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// RRitorna il  valore del parametro passato di un servizio individuato attraverso la sua posizione numerica e nel modulo in esso installato. Es: Trim Mail - Anagrafiche-Questionari.
        /// </summary>
        /// <param name="rootPath">Percorso di installazione del prodotto.</param>
        /// <param name="ServicePos">Numero del servizio cercato (all&#39;atto dell&#39;acquisto Trim Mail corrisponde a [&quot;0&quot;]).</param>
        /// <param name="ModulePos">Numero del modulo cercato (Anagrafiche-Questionari corrisponde a [&quot;0&quot;]).</param>
        /// <param name="VariablePos">Posizione in cui recuperare il parametro nelle variabili del servizio.</param>
        /// <param name="Value">Valore del parametro.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetServiceModuleVariable(StringBuilder rootPath, int ServicePos, int ModulePos, int VariablePos, StringBuilder Value)
        {
            // The service and one of its modules are selected by position, both as given; the
            // value comes back in Value.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetServiceModuleVariable");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetServiceModuleVariable getdele = (GetServiceModuleVariable)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetServiceModuleVariable));
                        res = getdele(rootPath, ServicePos, ModulePos, VariablePos, Value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce il checksum calcolato con SHA1.
        /// </summary>
        /// <param name="Value">Valore di cui sarà calcolato il checksum.</param>
        /// <param name="ValueLen">Lunghezza del valore.</param>
        /// <param name="ChecksumValue">Valore del checksum calcolato.</param>
        /// <returns>Codice di errore.</returns>
        public override int WCheckSum(byte[] Value, int ValueLen, byte[] ChecksumValue)
        {
            // ChecksumValue is written in place, like WCrypt's Value, so the caller must allocate
            // it with room for the result. ValueLen says how many bytes of Value are read.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "CheckSum");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        CheckSum getdele = (CheckSum)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(CheckSum));
                        res = getdele(Value, ValueLen, ChecksumValue);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce il SN del BIOS da 25 caratteri.
        /// </summary>
        /// <param name="Value">Seriale del bios della macchina.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetComputerBiosSN(StringBuilder Value)
        {
            // The serial is up to 25 characters, so Value needs capacity for 25 plus the
            // terminating zero.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetComputerBiosSN");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetComputerBiosSND getdele = (GetComputerBiosSND)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetComputerBiosSND));
                        // This export and the other hardware reads are Cdecl, unlike the StdCall
                        // functions. The convention comes from the delegate attribute and must
                        // stay as declared.
                        res = getdele(Value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }


        /// <summary>
        /// Restituisce il SN del mainboard da 25 caratteri.
        /// </summary>
        /// <param name="Value">Seriale della baseboard della macchina.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetComputerBaseBoardSN(StringBuilder Value)
        {
            // This is the same as WGetComputerBiosSN for the baseboard serial: Cdecl, 25
            // characters plus terminator in Value.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetComputerBaseBoardSN");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetComputerBaseBoardSND getdele = (GetComputerBaseBoardSND)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetComputerBaseBoardSND));
                        res = getdele(Value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce il SN del primo Disco fisso da 25 caratteri.
        /// </summary>
        /// <param name="Value">Seriale del disco della macchina.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetComputerDiskSN(StringBuilder Value)
        {
            // This is the same as WGetComputerBiosSN for the first fixed disk: Cdecl, 25
            // characters plus terminator in Value.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetComputerDiskSN");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetComputerDiskSND getdele = (GetComputerDiskSND)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetComputerDiskSND));
                        res = getdele(Value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce il SN del MAC Address da 25 caratteri.
        /// </summary>
        /// <param name="MacAddr">Mac Address della macchina.</param>
        /// <param name="nomescheda">Nome della scheda di rete.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetMACaddress(StringBuilder MacAddr, StringBuilder nomescheda)
        {
            // MacAddr receives the address, and nomescheda is passed to the native function as
            // ANSI text; this export is Cdecl.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetMACaddress");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetMACaddressD getdele = (GetMACaddressD)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetMACaddressD));
                        res = getdele(MacAddr, nomescheda);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Returns the OS serial number.
        /// </summary>
        /// <param name="Value">Seriale del sistema operativo della macchina.</param>
        /// <returns>Error Code.</returns>
        public override int WGetComputerOsSN(StringBuilder Value)
        {
            // This is the same as WGetComputerBiosSN for the operating system serial: Cdecl, 25
            // characters plus terminator in Value.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetComputerOsSN");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetComputerOsSND getdele = (GetComputerOsSND)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetComputerOsSND));
                        res = getdele(Value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// The GetVirtualMachine function checks if the current Machine is virtual. If the function succeeds, the return value is VALLAREX_OK, otherwise, the return value is VALLAREX_VIRTUAL_MACHINE.
        /// </summary>
        /// <param name="Value">Macchina (Fisica-VM).</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetVirtualMachine(StringBuilder Value)
        {
            // The answer is in the return code described above, and Value gets the text; this
            // export is Cdecl.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetVirtualMachine");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetVirtualMachineD getdele = (GetVirtualMachineD)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetVirtualMachineD));
                        res = getdele(Value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Attiva Prodotto.
        /// La funzione controlla la variabile LAttivazione in wkibusark.dat, se impostata a “Y” non esegue l’invio di attivazione, e se non è già stato inviato un attivazione e la data di installazione è maggiore di xx giorni invia le informazioni per attivare il prodotto.
        /// Per l’invio dei dati viene recuperato relativamente al prodotto corrente la mac-address del server e stabilita una connessione http con il server di attivazione.
        /// Se l’invio viene effettuato con successo il server restituisce una data (yyyyMMdd) che indica la data d’attivazione del prodotto; questa data è salvata dentro wkibusark.dat.
        /// </summary>
        /// <param name="sLicenza">Licenza del prodotto.</param>
        /// <param name="sProtString">String non utile.</param>
        /// <param name="sDataAttiv">Data d&#39;attivazione.</param>
        /// <returns>Codice di errore.</returns>
        public override int WAttivaProdotto(StringBuilder sLicenza, StringBuilder sProtString, StringBuilder sDataAttiv)
        {
            // The native call may open an HTTP connection, so it can block for as long as the
            // network takes. -102 still means the library or export is missing.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "AttivaProdotto");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        AttivaProdottoD getdele = (AttivaProdottoD)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(AttivaProdottoD));
                        res = getdele(sLicenza, sProtString, sDataAttiv);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce 0 o 1 a seconda che il software sia protetto o meno (Input to takes the installation path).
        /// </summary>
        /// <param name="pathProdotto">Directory di installazione dell&#39;applicazione utente.</param>
        /// <returns>Codice di errore.</returns>
        public override int WIsProtezioneSW(string pathProdotto)
        {
            // The result is always 1 or 0 when no exception is thrown, because the native return
            // code is overwritten. With the library missing, the serial stays empty and 0 comes
            // back.
            int res = -102;

            try
            {
                // Each output buffer has room for 256 characters.
                StringBuilder psSnNumber = new StringBuilder(256);
                StringBuilder psDateNumber = new StringBuilder(256);
                // pathProdotto is a folder; the file actually read is wkibusark.dat inside it.
                StringBuilder sPathRoot = new StringBuilder(Path.Combine(pathProdotto, "wkibusark.dat"));

                res = WGetKeyDataToShowGrafici(psSnNumber, psDateNumber, sPathRoot);

                // Only the first letter of the serial decides, compared in upper case, so "w..."
                // and "W..." count alike.
                if ((psSnNumber.ToString().ToUpper().StartsWith("W")) || (psSnNumber.ToString().ToUpper().StartsWith("Y")))
                {
                    res = 1;
                }
                else
                {
                    res = 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce 0 o 1 a seconda che il software sia protetto o meno (Input to takes the installation path).
        /// </summary>
        /// <param name="pathProdotto">Directory di installazione dell&#39;applicazione utente.</param>
        /// <returns>Codice di errore.</returns>
        public override int WIsProtezioneSWNoCache(string pathProdotto)
        {
            // This is the same test as WIsProtezioneSW, reading the serial through
            // WGetKeyDataToShowGraficiNoCache; it is always 1 or 0 when no exception is thrown.
            int res = -102;

            try
            {
                StringBuilder psSnNumber = new StringBuilder(256);
                StringBuilder psDateNumber = new StringBuilder(256);
                StringBuilder sPathRoot = new StringBuilder(Path.Combine(pathProdotto, "wkibusark.dat"));

                res = WGetKeyDataToShowGraficiNoCache(psSnNumber, psDateNumber, sPathRoot);
                
                if ((psSnNumber.ToString().ToUpper().StartsWith("W")) || (psSnNumber.ToString().ToUpper().StartsWith("Y")))
                {
                    res = 1;
                }
                else
                {
                    res = 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce il CAC dal file wkiborsastorm.dat o registro.
        /// </summary>
        /// <param name="sPathRoot">Percorso di installazione del prodotto.</param>
        /// <param name="sCACValue">Codice CAC.</param>
        /// <returns>Codice errore.</returns>
        public override int WGetCACGrafici(StringBuilder sPathRoot, StringBuilder sCACValue)
        {
            // The CAC is written into sCACValue, whose capacity must be large enough for it; -102
            // if the export is missing.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetCACGrafici");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetCACGraficiD getdele = (GetCACGraficiD)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetCACGraficiD));
                        res = getdele(sPathRoot, sCACValue);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Setta il CAC nel file wkiborsastorm.dat o registro.
        /// </summary>
        /// <param name="sPathRoot">Percorso di installazione del prodotto.</param>
        /// <param name="sCACValue">Codice CAC.</param>
        /// <returns>Codice errore.</returns>
        public override int WSetCACGrafici(StringBuilder sPathRoot, StringBuilder sCACValue)
        {
            // Here sCACValue is input: its current text is what the native setter stores.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "SetCACGrafici");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        SetCACGraficiD getdele = (SetCACGraficiD)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(SetCACGraficiD));
                        res = getdele(sPathRoot, sCACValue);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce il SN della macchina e la data di protezione del prodotto.
        /// </summary>
        /// <param name="sKeyValue">Seriale della macchina.</param>
        /// <param name="sKeyData">Data limite di utilizzo del prodotto.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetKeyDataToShowNoCache(StringBuilder sKeyValue, StringBuilder sKeyData)
        {
            // This follows the same contract as WGetKeyDataToShow, through the
            // GetKeyDataToShowNoCache export.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetKeyDataToShowNoCache");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetKeyDataToShowNoCache getdele = (GetKeyDataToShowNoCache)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetKeyDataToShowNoCache));
                        res = getdele(sKeyValue, sKeyData);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }

        /// <summary>
        /// Restituisce il SN della macchina e la data di protezione del prodotto.
        /// </summary>
        /// <param name="sKeyValue">Seriale della macchina.</param>
        /// <param name="sKeyData">Data limite di utilizzo del prodotto.</param>
        /// <param name="sPathRoot">Percorso del file richiesto e presente nella stessa directory.</param>
        /// <returns>Codice di errore.</returns>
        public override int WGetKeyDataToShowGraficiNoCache(StringBuilder sKeyValue, StringBuilder sKeyData, StringBuilder sPathRoot)
        {
            // This follows the same contract as WGetKeyDataToShowGrafici, through the
            // GetKeyDataToShowGraficiNoCache export. WIsProtezioneSWNoCache passes the full path
            // of wkibusark.dat here.
            int res = -102;

            try
            {
                if (pDll == IntPtr.Zero)
                {
                    pDll = LoadLibrary("criptagrafici.dll");
                }

                if (pDll != IntPtr.Zero)
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "GetKeyDataToShowGraficiNoCache");

                    if (pAddressOfFunctionToCall != IntPtr.Zero)
                    {
                        // cast and execute
                        GetKeyDataToShowGraficiNoCache getdele = (GetKeyDataToShowGraficiNoCache)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(GetKeyDataToShowGraficiNoCache));
                        res = getdele(sKeyValue, sKeyData, sPathRoot);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }
    }
}
