/*
 * GetOS reports operating-system version details. Main takes a file path from the first
 * command-line argument and passes it to OsInfo.GetStrOs. GetStrOs fills an OSVERSIONINFOEX
 * through GetVersionEx and writes each field, one per line, through a LogWriter. LogWriter
 * recreates the target file and flushes after every line, and Close must run to release the file.
 * GetOSValue separately maps the major and minor version, product type and service pack to a short
 * label and shows it in a message box.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;

namespace GetOS
{
    public class OsInfo
    {
        /// <summary>
        /// Product-type values compared against wProductType; only VER_NT_WORKSTATION is tested
        /// below.
        /// </summary>
        private const Int32 VER_NT_WORKSTATION = 0x0000001;
        private const Int32 VER_NT_DOMAIN_CONTROLLER = 0x0000002;
        private const Int32 VER_NT_SERVER = 0x00000003;
        /// <summary>
        /// Bit flags that Windows reports in wSuiteMask.
        /// </summary>
        private const Int32 VER_SUITE_SMALLBUSINESS = 0x00000001;
        private const Int32 VER_SUITE_ENTERPRISE = 0x00000002;
        private const Int32 VER_SUITE_TERMINAL = 0x00000010;
        private const Int32 VER_SUITE_DATACENTER = 0x00000080;
        private const Int32 VER_SUITE_SINGLEUSERTS = 0x00000100;
        private const Int32 VER_SUITE_PERSONAL = 0x00000200;
        private const Int32 VER_SUITE_BLADE = 0x00000400;

        /// <summary>
        /// Index passed to GetSystemMetrics; a nonzero result selects the "2003R2" label.
        /// </summary>
        private const Int32 SM_SERVERR2 = 89;

        /// <summary>
        /// Managed mirror of the native structure: field order and sizes must match it, because the
        /// marshaller lays fields out sequentially and embeds szCSDVersion inline as a fixed
        /// 128-character buffer.
        /// </summary>
        private struct OSVERSIONINFOEX
        {
            public Int32 dwOSVersionInfoSize;
            public Int32 dwMajorVersion;
            public Int32 dwMinorVersion;
            public Int32 dwBuildNumber;
            public Int32 dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String szCSDVersion;
            public Int16 wServicePackMajor;
            public Int16 wServicePackMinor;
            public Int16 wSuiteMask;
            public Byte wProductType;
            public Byte wReserved;
        }

        /// <summary>
        /// Fills the structure passed by reference and returns false when the call fails.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern Boolean GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern Int32 GetSystemMetrics(Int32 nIndex);

        /// <summary>
        /// Returns an empty string when GetVersionEx fails, when the major version is neither 5 nor
        /// 6, or when it is 5.0; a 6.x minor version other than 0 or 1 also leaves the label empty.
        /// For example, major 6, minor 1 and product type 1 give "SEVEN".
        /// </summary>
        public static String GetOSValue()
        {
            String os = String.Empty;
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            // GetVersionEx reads this size to tell which structure layout it was given, so it must
            // be set before the call.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            if (!GetVersionEx(ref osVersionInfo))
                return String.Empty;

            switch (osVersionInfo.dwMajorVersion)
            {

                // With major 5, minor 1 or a workstation product type takes the XP branch, and any
                // other 5.x goes to the server branch.
                case 5:
                    if (osVersionInfo.dwMinorVersion < 1)
                        return String.Empty;
                    else
                        if (osVersionInfo.dwMinorVersion == 1 || osVersionInfo.wProductType == VER_NT_WORKSTATION)
                        {
                            // Only service pack major 2 gets the SP2 suffix; any other value gives
                            // the plain label.
                            if (osVersionInfo.wServicePackMajor == 2)
                                os = "XPSP2";
                            else
                                os = "XP";
                        }
                        else
                        {
                            // A zero result from SM_SERVERR2 yields "2003" or "2003SP2", while any
                            // nonzero result overrides the label with "2003R2".
                            if (GetSystemMetrics(SM_SERVERR2) == 0)
                            {
                                if (osVersionInfo.wServicePackMajor == 2)
                                    os = "2003SP2";
                                else
                                    os = "2003";
                            }
                            if (GetSystemMetrics(SM_SERVERR2) != 0)
                            {
                                os = "2003R2";
                            }
                        }
                    break;

                case 6:
                    // With major 6, minor 0 splits on workstation versus server, and only servers
                    // look at the service pack.
                    if (osVersionInfo.dwMinorVersion == 0)
                    {
                        if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
                            os = "VISTA";
                        else
                            if (osVersionInfo.wServicePackMajor == 2)
                                os = "2008SP2";
                            else
                                os = "2008";
                    }
                    if (osVersionInfo.dwMinorVersion == 1)
                    {
                        if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
                            os = "SEVEN";
                        else
                            os = "2008R2";
                    }
                    break;

                default:
                    return String.Empty;
            }
            // Reached only when no early return happened, so the shown label matches the returned
            // one.
            MessageBox.Show(os);
            return os;
        }

        /// <summary>
        /// Writes ten lines in structure order: major, minor, build, platform, CSD string, service
        /// pack major, service pack minor, suite mask, product type and reserved. When GetVersionEx
        /// fails, an "UNSUPPORTED" line comes before them.
        /// </summary>
        public static void GetStrOs(String Nomefile)
        {
            String os = String.Empty;
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            // The LogWriter constructor deletes any existing file at this path, so every run
            // starts with an empty file.
            LogWriter lw = new LogWriter(Nomefile);
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            if (!GetVersionEx(ref osVersionInfo))
            {
                lw.WriteOnlyMessage("UNSUPPORTED");
            }
            lw.WriteOnlyMessage(osVersionInfo.dwMajorVersion.ToString());
            lw.WriteOnlyMessage(osVersionInfo.dwMinorVersion.ToString());
            lw.WriteOnlyMessage(osVersionInfo.dwBuildNumber.ToString());
            lw.WriteOnlyMessage(osVersionInfo.dwPlatformId.ToString());
            lw.WriteOnlyMessage(osVersionInfo.szCSDVersion);
            lw.WriteOnlyMessage(osVersionInfo.wServicePackMajor.ToString());
            lw.WriteOnlyMessage(osVersionInfo.wServicePackMinor.ToString());
            lw.WriteOnlyMessage(osVersionInfo.wSuiteMask.ToString());
            lw.WriteOnlyMessage(osVersionInfo.wProductType.ToString());
            lw.WriteOnlyMessage(osVersionInfo.wReserved.ToString());
            // Flushes and releases the file handle, so the finalizer has nothing left to close.
            lw.Close();
        }
    }

    static class Program
    {
        static String[] arguments;


        [STAThread]
        static void Main()
        {
            // Index 0 holds the executable path, so the first user argument is at index 1. With no
            // arguments, Main does nothing.
            arguments = Environment.GetCommandLineArgs();
            if (arguments.Length > 1)
            {
                // Surrounding spaces and all double quotes are removed from the path.
                String Nomefile = arguments[1].Trim().Replace("\"", "");
                OsInfo.GetStrOs(Nomefile);
            }           
        }
    }

    public  class LogWriter
    {
        #region ... Variabili ...
        string _logPathname;
        StreamWriter _logWriter;
        #endregion ... Variabili  ...

        #region ... Costruttori  ...
        public string FileName
        {
            get { return _logPathname; }
            set { _logPathname = value; }
        }

        /// <summary>
        /// An empty path falls back to ProductName.err in the current directory. A failure while
        /// creating the file falls back the same way, including a null path, because
        /// File.CreateText throws on null. The chosen file is then deleted and recreated, so
        /// earlier content is discarded.
        /// </summary>
        public LogWriter(string pPathName)
        {
            #region ... Crea il file di log se non esiste ...
            try
            {
                if (pPathName != string.Empty)
                {
                    if (!File.Exists(pPathName))
                    {
                        StreamWriter _logWriter = File.CreateText(pPathName);
                        _logWriter.Close();
                    }
                }
                else
                    pPathName = Environment.CurrentDirectory + "\\" + System.Windows.Forms.Application.ProductName + ".err";
            }
            catch
            {
                pPathName = Environment.CurrentDirectory + "\\" + System.Windows.Forms.Application.ProductName + ".err";
            }
            #endregion ... Crea il file di log se non esiste  ...


            if (pPathName != null && pPathName != string.Empty)
            {
                _logPathname = pPathName;
                if (File.Exists(pPathName))
                    File.Delete(pPathName);

                _logWriter = File.CreateText(pPathName);
            }
            else
                throw new Exception("Log file not specified.");

        } //Costruttore
        #endregion ... Costruttori  ...

        #region ... Distruttori  ...
        /// <summary>
        /// Closes the writer if Close was never called.
        /// </summary>
        ~LogWriter()
        {
            /* Il distruttore verifica se è aperto e lo chiude*/
            if (_logWriter != null)
                Close();
        }
        #endregion ... Distruttori  ...
        #region ... Metodi  ...
        /// <summary>
        /// Setting the writer to null makes repeated calls and the later finalizer do nothing.
        /// Flush and close errors are swallowed.
        /// </summary>
        public void Close()
        {
            // Close the log file
            try
            {
                if (_logWriter != null)
                {
                    _logWriter.Flush();
                    _logWriter.Close();
                    _logWriter = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does nothing after Close. Write errors are swallowed, and each line is flushed at once
        /// so it reaches the file even if the process ends early.
        /// </summary>
        public void WriteOnlyMessage(string pMessage)
        {
            if (_logWriter != null)
            {
                try
                {
                    // The UTF-8 round trip turns unpaired surrogate characters into the
                    // replacement character and leaves other text unchanged.
                    pMessage = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(pMessage));
                    pMessage = ReplaceChar(pMessage);
                    _logWriter.WriteLine(pMessage);
                    _logWriter.Flush();
                }
                catch (Exception)
                {}
            }
        }

        public void WriteMessage(string pMessage, string type)
        {
            if (_logWriter != null)
            {
                try
                {
                    // Produces text such as "[<short date> - <short time>:ERR]  text" for type
                    // "ERR", with the date and time formatted by the current culture.
                    pMessage = "[" + System.DateTime.Now.ToShortDateString() + " - " + System.DateTime.Now.ToShortTimeString() + ":" + type + "]  " + pMessage;
                    pMessage = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(pMessage));
                    pMessage = ReplaceChar(pMessage);
                    _logWriter.WriteLine(pMessage);
                    _logWriter.Flush();
                }
                catch (Exception)
                { }
            }
        }
        #endregion ... Metodi  ...

        #region ... Funzioni  ...
        /// <summary>
        /// Replaces six lowercase accented vowels with the base letter plus an apostrophe, so
        /// "città" becomes "citta'". Both è and é map to e', and uppercase letters are left
        /// unchanged.
        /// </summary>
        string ReplaceChar(string pmess)
        {
            string works = pmess;
            works = works.Replace("à", "a'");
            works = works.Replace("ò", "o'");
            works = works.Replace("ì", "i'");
            works = works.Replace("è", "e'");
            works = works.Replace("é", "e'");
            works = works.Replace("ù", "u'");
            return works;
        }
        #endregion ... Funzioni  ...

    }
}
