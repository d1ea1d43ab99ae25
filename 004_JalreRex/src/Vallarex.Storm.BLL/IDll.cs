/*
 * Defines the abstract contract for native licensing and machine-identification calls, plus a
 * factory that chooses the platform implementation at run time. Callers get an instance from Crea
 * and work only through the abstract W-methods. These take StringBuilder buffers or byte arrays
 * and return integer codes produced by the native layer. Release completes the contract for owners
 * to call when they have finished with an instance.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace vallarex.storm.BLL
{
    public abstract class IDll
    {
        /// <summary>
        /// Crea la classe di controllo adatta al sistema: criptagrafici.so su Unix (Mono), criptagrafici.dll su Windows.
        /// </summary>
        public static IDll Crea()
        {
            // Tested on every call, so each call returns a new instance. Only PlatformID.Unix
            // selects DllLinux; any other value, including Win32NT, yields DllWindows.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return new DllLinux();
            return new DllWindows();
        }

        public abstract int WGetModule2(StringBuilder sSistInfo, StringBuilder sModulo, StringBuilder sPathRoot, StringBuilder sLicenza);

        public abstract int WGetKeyDataToShow(StringBuilder sKeyValue, StringBuilder sKeyData);

        public abstract int WGetKeyDataToShowGrafici(StringBuilder sKeyValue, StringBuilder sKeyData, StringBuilder sPathRoot);

        /// <summary>
        /// ValueLen travels apart from the arrays, and DllLinux hands it to native code without
        /// comparing it with the array lengths.
        /// </summary>
        public abstract int WCrypt(byte[] keyValue, byte[] keyData, byte[] Value, int ValueLen);

        public abstract int WGetLicenseParameter(StringBuilder rootPath, int ParamPos, StringBuilder Value);

        public abstract int WGetLicenseVariable(StringBuilder rootPath, int VariablePos, StringBuilder Value);

        public abstract int WGetModuleVariableByPos(StringBuilder rootPath, int ModulePos, int VariablePos, StringBuilder Value);

        public abstract int WGetModuleVariableByName(StringBuilder rootPath, StringBuilder SistInfName, StringBuilder ModuleName, int VariablePos, StringBuilder Value);

        public abstract int WGetServiceVariableByPos(StringBuilder rootPath, int ServicePos, int VariablePos, StringBuilder Value);

        public abstract int WGetServiceVariableByName(StringBuilder rootPath, StringBuilder ServiceName, int VariablePos, StringBuilder Value);

        public abstract int WGetServiceModuleVariable(StringBuilder rootPath, int ServicePos, int ModulePos, int VariablePos, StringBuilder Value);

        public abstract int WCheckSum(byte[] Value, int ValueLen, byte[] ChecksumValue);

        public abstract int WGetComputerBiosSN(StringBuilder Value);

        public abstract int WGetComputerBaseBoardSN(StringBuilder Value);

        public abstract int WGetComputerDiskSN(StringBuilder Value);

        public abstract int WGetMACaddress(StringBuilder MacAddr, StringBuilder nomescheda);

        public abstract int WGetComputerOsSN(StringBuilder Value);

        public abstract int WGetVirtualMachine(StringBuilder Value);

        public abstract int WAttivaProdotto(StringBuilder sLicenza,
                                   StringBuilder sProtString,
                                   StringBuilder sDataAttiv);

        /// <summary>
        /// The path parameter belongs to the contract, but DllLinux ignores it.
        /// </summary>
        public abstract int WIsProtezioneSW(String pathProdotto);

        public abstract int WIsProtezioneSWNoCache(String pathProdotto);

        public abstract int WSetCACGrafici(StringBuilder sPathRoot,
                                StringBuilder sCACValue);

        public abstract int WGetCACGrafici(StringBuilder sPathRoot,
                                StringBuilder sCACValue);

        public abstract int WGetKeyDataToShowNoCache(StringBuilder sKeyValue, StringBuilder sKeyData);

        public abstract int WGetKeyDataToShowGraficiNoCache(StringBuilder sKeyValue, StringBuilder sKeyData, StringBuilder sPathRoot);

        /// <summary>
        /// DllLinux implements this as an empty method.
        /// </summary>
        public abstract void Release();

    }
}
