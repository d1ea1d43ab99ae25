/*
 * Implements the IDll contract on Unix by binding each abstract W-method to an identically named
 * export of a native shared library through P/Invoke. Every override except Release passes its
 * arguments straight to the native function and returns its integer result unchanged. Result codes
 * and buffer contents are therefore defined by the native side alone. StringBuilder arguments act
 * as text buffers that the native code reads or fills, and byte arrays carry raw data with
 * explicit lengths. IDll.Crea returns this class when the runtime reports a Unix platform.
 */
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ini;

namespace vallarex.storm.BLL
{
    /// <summary>
    /// Holds no fields. The runtime loads the native library on the first call to any import, so a
    /// missing library surfaces then as DllNotFoundException, not when the object is constructed.
    /// </summary>
    public class DllLinux : IDll
    {
        /// <summary>
        /// Every import relies on default marshalling, so each StringBuilder is passed as a
        /// character buffer whose Capacity limits what native code can write back. Callers must
        /// size their buffers before calling.
        /// </summary>
        [DllImport("criptagrafici.so")]
        private static extern int GetModule2(StringBuilder sSistInfo,
           StringBuilder sModulo, StringBuilder sPathRoot, StringBuilder sLicenza);

        [DllImport("criptagrafici.so")]
        private static extern int GetKeyDataToShow(StringBuilder sKeyValue,
                                                   StringBuilder sKeyData);

        [DllImport("criptagrafici.so")]
        private static extern int GetKeyDataToShowGrafici(StringBuilder sKeyValue,
                                                   StringBuilder sKeyData,
                                                   StringBuilder sPathRoot);

        /// <summary>
        /// The native side learns the extent of Value only from ValueLen, so ValueLen must not
        /// exceed the length of the array passed in.
        /// </summary>
        [DllImport("criptagrafici.so")]
        private static extern int Crypt(byte[] keyValue, byte[] keyData, byte[] Value, int ValueLen);

        [DllImport("criptagrafici.so")]
        private static extern int GetLicenseParameter(StringBuilder rootPath, int ParamPos, StringBuilder Value);

        [DllImport("criptagrafici.so")]
        private static extern int GetLicenseVariable(StringBuilder rootPath, int VariablePos, StringBuilder Value);

        [DllImport("criptagrafici.so")]
        private static extern int GetModuleVariableByPos(StringBuilder rootPath, int ModulePos, int VariablePos, StringBuilder Value);

        [DllImport("criptagrafici.so")]
        private static extern int GetModuleVariableByName(StringBuilder rootPath, StringBuilder SistInfName, StringBuilder ModuleName, int VariablePos, StringBuilder Value);

        [DllImport("criptagrafici.so")]
        private static extern int GetServiceVariableByPos(StringBuilder rootPath, int ServicePos, int VariablePos, StringBuilder Value);

        [DllImport("criptagrafici.so")]
        private static extern int GetServiceVariableByName(StringBuilder rootPath, StringBuilder ServiceName, int VariablePos, StringBuilder Value);

        [DllImport("criptagrafici.so")]
        private static extern int GetServiceModuleVariable(StringBuilder rootPath, int ServicePos, int ModulePos, int VariablePos, StringBuilder Value);

        /// <summary>
        /// ChecksumValue gets no length argument, so the caller must allocate it at whatever size
        /// the native checksum writes.
        /// </summary>
        [DllImport("criptagrafici.so")]
        private static extern int CheckSum(byte[] Value, int ValueLen, byte[] ChecksumValue);

        /// <summary>
        /// Each of the machine-identification imports fills one caller-supplied buffer and returns
        /// an int.
        /// </summary>
        [DllImport("criptagrafici.so")]
        private static extern int GetComputerBiosSN(StringBuilder Value);
        [DllImport("criptagrafici.so")]
        private static extern int GetComputerBaseBoardSN(StringBuilder Value);

        [DllImport("criptagrafici.so")]
        private static extern int GetComputerDiskSN(StringBuilder Value);

        /// <summary>
        /// Takes two buffers, MacAddr and nomescheda, in one call, so both need adequate capacity.
        /// </summary>
        [DllImport("criptagrafici.so")]
        private static extern int GetMACaddress(StringBuilder MacAddr, StringBuilder nomescheda);

        [DllImport("criptagrafici.so")]
        private static extern int GetComputerOsSN(StringBuilder Value);

        [DllImport("criptagrafici.so")]
        private static extern int GetVirtualMachine(StringBuilder Value);

        [DllImport("criptagrafici.so")]
        private static extern int AttivaProdotto(StringBuilder sLicenza,
                                          StringBuilder sProtString,
                                          StringBuilder sDataAttiv);

        /// <summary>
        /// Takes no arguments, although both IDll methods that reach it receive a product path.
        /// </summary>
        [DllImport("criptagrafici.so")]
        private static extern int IsProtezioneSW();

        [DllImport("criptagrafici.so")]
        private static extern int GetCACGrafici(StringBuilder sPathRoot,
                                         StringBuilder sCACValue);

        [DllImport("criptagrafici.so")]
        private static extern int SetCACGrafici(StringBuilder sPathRoot,
                                         StringBuilder sCACValue);

        /// <summary>
        /// The NoCache imports are separate exports with the same parameter lists as
        /// GetKeyDataToShow and GetKeyDataToShowGrafici above.
        /// </summary>
        [DllImport("criptagrafici.so")]
        private static extern int GetKeyDataToShowNoCache(StringBuilder sKeyValue,
                                                   StringBuilder sKeyData);

        [DllImport("criptagrafici.so")]
        private static extern int GetKeyDataToShowGraficiNoCache(StringBuilder sKeyValue,
                                                   StringBuilder sKeyData,
                                                   StringBuilder sPathRoot);

        /// <summary>
        /// Has nothing to free: the class holds no handles, and the runtime keeps the loaded
        /// library for the life of the process.
        /// </summary>
        public override void Release()
        {
        }

        /// <summary>
        /// The four buffers are neither checked nor resized here, so a null or undersized
        /// StringBuilder reaches the native function as given.
        /// </summary>
        public override int WGetModule2(StringBuilder sSistInfo, StringBuilder sModulo, StringBuilder sPathRoot, StringBuilder sLicenza)
        {
            return GetModule2(sSistInfo, sModulo, sPathRoot, sLicenza);
        }

        public override int WGetKeyDataToShow(StringBuilder sKeyValue, StringBuilder sKeyData)
        {
            return GetKeyDataToShow(sKeyValue, sKeyData);
        }

        public override int WGetKeyDataToShowGrafici(StringBuilder sKeyValue, StringBuilder sKeyData, StringBuilder sPathRoot)
        {
            return GetKeyDataToShowGrafici(sKeyValue, sKeyData, sPathRoot);
        }

        /// <summary>
        /// Array lengths and ValueLen are forwarded untouched, and the callers interpret the
        /// returned code themselves.
        /// </summary>
        public override int WCrypt(byte[] keyValue, byte[] keyData, byte[] Value, int ValueLen)
        {
            return Crypt(keyValue, keyData, Value, ValueLen);
        }

        public override int WGetLicenseParameter(StringBuilder rootPath, int ParamPos, StringBuilder Value)
        {
            return GetLicenseParameter(rootPath, ParamPos, Value);
        }

        public override int WGetLicenseVariable(StringBuilder rootPath, int VariablePos, StringBuilder Value)
        {
            return GetLicenseVariable(rootPath, VariablePos, Value);
        }

        public override int WGetModuleVariableByPos(StringBuilder rootPath, int ModulePos, int VariablePos, StringBuilder Value)
        {
            return GetModuleVariableByPos(rootPath, ModulePos, VariablePos, Value);
        }

        /// <summary>
        /// Identifies the module by name through SistInfName and ModuleName but the variable by the
        /// number VariablePos, whereas WGetModuleVariableByPos uses positions for both.
        /// </summary>
        public override int WGetModuleVariableByName(StringBuilder rootPath, StringBuilder SistInfName, StringBuilder ModuleName, int VariablePos, StringBuilder Value)
        {
            return GetModuleVariableByName(rootPath, SistInfName, ModuleName, VariablePos, Value);
        }

        public override int WGetServiceVariableByPos(StringBuilder rootPath, int ServicePos, int VariablePos, StringBuilder Value)
        {
            return GetServiceVariableByPos(rootPath, ServicePos, VariablePos, Value);
        }

        public override int WGetServiceVariableByName(StringBuilder rootPath, StringBuilder ServiceName, int VariablePos, StringBuilder Value)
        {
            return GetServiceVariableByName(rootPath, ServiceName, VariablePos, Value);
        }

        /// <summary>
        /// Takes three positions, service, module and variable, in that order, matching the native
        /// parameter order.
        /// </summary>
        public override int WGetServiceModuleVariable(StringBuilder rootPath, int ServicePos, int ModulePos, int VariablePos, StringBuilder Value)
        {
            return GetServiceModuleVariable(rootPath, ServicePos, ModulePos, VariablePos, Value);
        }

        /// <summary>
        /// Passes ValueLen apart from Value, so a length larger than the array reaches native code
        /// unchanged.
        /// </summary>
        public override int WCheckSum(byte[] Value, int ValueLen, byte[] ChecksumValue)
        {
            return CheckSum(Value, ValueLen, ChecksumValue);
        }

        public override int WGetComputerBiosSN(StringBuilder Value)
        {
            return GetComputerBiosSN(Value);
        }
        public override int WGetComputerBaseBoardSN(StringBuilder Value)
        {
            return GetComputerBaseBoardSN(Value);
        }

        public override int WGetComputerDiskSN(StringBuilder Value)
        {
            return GetComputerDiskSN(Value);
        }

        public override int WGetMACaddress(StringBuilder MacAddr, StringBuilder nomescheda)
        {
            return GetMACaddress(MacAddr, nomescheda);
        }

        public override int WGetComputerOsSN(StringBuilder Value)
        {
            return GetComputerOsSN(Value);
        }

        public override int WGetVirtualMachine(StringBuilder Value)
        {
            return GetVirtualMachine(Value);
        }

        public override int WAttivaProdotto(StringBuilder sLicenza,
                                   StringBuilder sProtString,
                                   StringBuilder sDataAttiv)
        {
            return AttivaProdotto(sLicenza, sProtString, sDataAttiv);
        }

        /// <summary>
        /// pathProdotto is not forwarded, because the native check takes no arguments; the result
        /// does not depend on the path given.
        /// </summary>
        public override int WIsProtezioneSW(string pathProdotto)
        {
            return IsProtezioneSW();
        }

        /// <summary>
        /// Calls the same native IsProtezioneSW as WIsProtezioneSW, so on this platform the two
        /// overrides behave identically.
        /// </summary>
        public override int WIsProtezioneSWNoCache(string pathProdotto)
        {
            return IsProtezioneSW();
        }

        public override int WGetCACGrafici(StringBuilder sPathRoot,
                                StringBuilder sCACValue)
        {
            return GetCACGrafici(sPathRoot, sCACValue);
        }

        /// <summary>
        /// Has the same parameter shape as WGetCACGrafici; what happens to sCACValue is decided by
        /// the native export.
        /// </summary>
        public override int WSetCACGrafici(StringBuilder sPathRoot,
                                StringBuilder sCACValue)
        {
            return SetCACGrafici(sPathRoot, sCACValue);
        }

        public override int WGetKeyDataToShowNoCache(StringBuilder sKeyValue, StringBuilder sKeyData)
        {
            return GetKeyDataToShowNoCache(sKeyValue, sKeyData);
        }

        /// <summary>
        /// Forwards the three buffers in the same order as WGetKeyDataToShowGrafici.
        /// </summary>
        public override int WGetKeyDataToShowGraficiNoCache(StringBuilder sKeyValue, StringBuilder sKeyData, StringBuilder sPathRoot)
        {
            return GetKeyDataToShowGraficiNoCache(sKeyValue, sKeyData, sPathRoot);
        }

    }
}
