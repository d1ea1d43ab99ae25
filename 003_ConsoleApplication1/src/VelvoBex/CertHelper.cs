/*
 * Checks certificates against Windows CryptoAPI chain rules and against fixed rules on certificate
 * fields and extensions, and keeps a signed certificate list file up to date. VerifyCertificate
 * builds a private chain engine whose root store holds only the certificates from that list file,
 * then runs chain building and policy checking through P/Invoke into crypt32. The nested
 * SafeHandle classes own the native contexts, engines, chains and stores that these calls produce.
 * IsSignerCertificate and IsTimestampCertificate inspect a certificate's names and extensions and
 * throw CryptographicException on the first broken rule. UpdateCNIPAFile downloads the list file,
 * and loadCNIPACertificates checks its signature and unpacks it. The static isMoreThanVista flag
 * decides whether the list certificates are also installed into the user's Root store.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Runtime.InteropServices;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;
using Ionic.Zip;
using System.Net;

namespace VelvoBex {
    /// <summary>
    /// Stateless helper: every member is static and the only shared state is the isMoreThanVista
    /// flag, computed once when the class is first used.
    /// </summary>
    public static class CertHelper {

        /// <summary>
        /// Owns a certificate context pointer returned by crypt32 and frees it with
        /// CertFreeCertificateContext when the handle is disposed or finalized.
        /// </summary>
        private class SafeCertContextHandle : SafeHandleZeroOrMinusOneIsInvalid {
            [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success), DllImport("crypt32.dll", SetLastError = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern bool CertFreeCertificateContext(IntPtr pCertContext);

            /// <summary>
            /// The parameterless constructor lets the interop marshaller create the wrapper itself
            /// when a P/Invoke declares this type as its return type, as
            /// CertDuplicateCertificateContext does.
            /// </summary>
            private SafeCertContextHandle()
                : base(true) {
            }

            public SafeCertContextHandle(IntPtr handle)
                : base(true) {
                base.SetHandle(handle);
            }

            /// <summary>
            /// Wraps IntPtr.Zero, which the base class treats as invalid, so ReleaseHandle never
            /// runs for it; passed to a native parameter it stands for a null pointer.
            /// </summary>
            public static SafeCertContextHandle InvalidHandle {
                get {
                    return new SafeCertContextHandle(IntPtr.Zero);
                }
            }

            /// <summary>
            /// Runs only for a valid handle; the bool from crypt32 becomes the SafeHandle release
            /// result.
            /// </summary>
            protected override bool ReleaseHandle() {
                return CertFreeCertificateContext(this.handle);
            }
        }

        /// <summary>
        /// Owns a chain engine created by CertCreateCertificateChainEngine and frees it with
        /// CertFreeCertificateChainEngine; VerifyCertificate starts from InvalidHandle and the
        /// native call fills it in.
        /// </summary>
        private class SafeCertChainEngineHandle : SafeHandleZeroOrMinusOneIsInvalid {
            [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success), DllImport("crypt32.dll", SetLastError = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern bool CertFreeCertificateChainEngine(IntPtr hChainEngine);

            private SafeCertChainEngineHandle()
                : base(true) {
            }

            public SafeCertChainEngineHandle(IntPtr handle)
                : base(true) {
                base.SetHandle(handle);
            }

            public static SafeCertChainEngineHandle InvalidHandle {
                get {
                    return new SafeCertChainEngineHandle(IntPtr.Zero);
                }
            }

            protected override bool ReleaseHandle() {
                return CertFreeCertificateChainEngine(this.handle);
            }
        }

        /// <summary>
        /// Owns a chain context filled in by CertGetCertificateChain.
        /// </summary>
        private class SafeCertChainHandle : SafeHandleZeroOrMinusOneIsInvalid {
            [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success), DllImport("crypt32.dll", SetLastError = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern void CertFreeCertificateChain(IntPtr handle);

            private SafeCertChainHandle()
                : base(true) {
            }

            public SafeCertChainHandle(IntPtr handle)
                : base(true) {
                base.SetHandle(handle);
            }

            public static SafeCertChainHandle InvalidHandle {
                get {
                    return new SafeCertChainHandle(IntPtr.Zero);
                }
            }

            /// <summary>
            /// CertFreeCertificateChain returns nothing, so release is always reported as
            /// successful.
            /// </summary>
            protected override bool ReleaseHandle() {
                CertFreeCertificateChain(this.handle);
                return true;
            }
        }

        /// <summary>
        /// Owns a store opened with CertOpenStore; used for the root store and the restricted
        /// stores given to the chain engine.
        /// </summary>
        private class SafeCertStoreHandle : SafeHandleZeroOrMinusOneIsInvalid {
            [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success), DllImport("crypt32.dll", SetLastError = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern bool CertCloseStore(IntPtr hCertStore, UInt32 dwFlags);

            private SafeCertStoreHandle()
                : base(true) {
            }

            public SafeCertStoreHandle(IntPtr handle)
                : base(true) {
                base.SetHandle(handle);
            }

            public static SafeCertStoreHandle InvalidHandle {
                get {
                    return new SafeCertStoreHandle(IntPtr.Zero);
                }
            }

            protected override bool ReleaseHandle() {
                // A flags value of 0 closes the store without forcing certificate contexts still
                // open on it to be freed.
                return CertCloseStore(this.handle, 0);
            }
        }

        /// <summary>
        /// Managed mirror of the native engine configuration with the two extra fields at the end;
        /// field order must match the native layout because it is marshalled sequentially, and
        /// cbSize tells the API which layout it received.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CERT_CHAIN_ENGINE_CONFIG_WIN7 {
            public uint cbSize;
            public SafeCertStoreHandle hRestrictedRoot;
            public SafeCertStoreHandle hRestrictedTrust;
            public SafeCertStoreHandle hRestrictedOther;
            public uint cAdditionalStore;
            public IntPtr rghAdditionalStore;
            public uint dwFlags;
            public uint dwUrlRetrievalTimeout;
            public uint MaximumCachedCertificates;
            public uint CycleDetectionModulus;
            /// <summary>
            /// Setting hExclusiveRoot makes the engine anchor chains only in this store;
            /// VerifyCertificate puts the list certificates there.
            /// </summary>
            public SafeCertStoreHandle hExclusiveRoot;
            public SafeCertStoreHandle hExclusiveTrustedPeople;
        }

        /// <summary>
        /// Shorter engine configuration without the exclusive store fields, used before version
        /// 6.1, where only the restricted stores are available.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CERT_CHAIN_ENGINE_CONFIG_WINXP {
            public uint cbSize;
            public SafeCertStoreHandle hRestrictedRoot;
            public SafeCertStoreHandle hRestrictedTrust;
            public SafeCertStoreHandle hRestrictedOther;
            public uint cAdditionalStore;
            public IntPtr rghAdditionalStore;
            public uint dwFlags;
            public uint dwUrlRetrievalTimeout;
            public uint MaximumCachedCertificates;
            public uint CycleDetectionModulus;
        }

        /// <summary>
        /// Chain building parameters; the RequestedUsage and RequestedIssuancePolicy members are
        /// left zeroed, so no usage filter is requested, and only the size and URL timeout are set.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CERT_CHAIN_PARA {
            public uint cbSize;
            public CERT_USAGE_MATCH RequestedUsage;
            public CERT_USAGE_MATCH RequestedIssuancePolicy;
            public uint dwUrlRetrievalTimeout;
            public bool fCheckRevocationFreshnessTime;
            public uint dwRevocationFreshnessTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CERT_CHAIN_POLICY_PARA {
            public uint cbSize;
            public uint dwFlags;
            public IntPtr pvExtraPolicyPara;
        }

        /// <summary>
        /// Filled in by CertVerifyCertificateChainPolicy; dwError carries the policy result, and 0
        /// means the chain satisfied the policy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CERT_CHAIN_POLICY_STATUS {
            public uint cbSize;
            public uint dwError;
            public IntPtr lChainIndex;
            public IntPtr lElementIndex;
            public IntPtr pvExtraPolicyStatus;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CERT_ENHKEY_USAGE {
            public uint cUsageIdentifier;
            public IntPtr rgpszUsageIdentifier;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CERT_USAGE_MATCH {
            public uint dwType;
            public CERT_ENHKEY_USAGE Usage;
        }

        /// <summary>
        /// Returns a new reference to an existing context so the wrapper can free its own copy
        /// without affecting the X509Certificate2 that produced it.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern SafeCertContextHandle CertDuplicateCertificateContext([In] IntPtr pCertContext);

        /// <summary>
        /// Builds a chain for pCertContext as of pTime using the given engine; the chain comes back
        /// through ppChainContext, which is why the handle is passed by ref.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool CertGetCertificateChain(
            [In] SafeCertChainEngineHandle hChainEngine,
            [In] SafeCertContextHandle pCertContext,
            [In] ref System.Runtime.InteropServices.ComTypes.FILETIME pTime,
            [In] SafeCertStoreHandle hAdditionalStore,
            [In] ref CERT_CHAIN_PARA pChainPara,
            [In] UInt32 dwFlags,
            [In] IntPtr pvReserved,
            [In, Out] ref SafeCertChainHandle ppChainContext);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool CertVerifyCertificateChainPolicy(
            [In] IntPtr pszPolicyOID,
            [In] SafeCertChainHandle pChainContext,
            [In] ref CERT_CHAIN_POLICY_PARA pPolicyPara,
            [In, Out] ref CERT_CHAIN_POLICY_STATUS pPolicyStatus);


        /// <summary>
        /// Two overloads share the native entry point and differ only in the configuration struct
        /// passed by ref, so the caller picks the layout by its variable type.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CertCreateCertificateChainEngine(
            [In]  ref CERT_CHAIN_ENGINE_CONFIG_WINXP pConfig,
            [In, Out]  ref SafeCertChainEngineHandle hCryptProvphChainEngine);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CertCreateCertificateChainEngine(
            [In]  ref CERT_CHAIN_ENGINE_CONFIG_WIN7 pConfig,
            [In, Out]  ref SafeCertChainEngineHandle hCryptProvphChainEngine);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern SafeCertStoreHandle CertOpenStore(
            [In] IntPtr lpszStoreProvider,
            [In] UInt32 dwMsgAndCertEncodingType,
            [In] IntPtr hCryptProv,
            [In] UInt32 dwFlags,
            [In]  string pvPara);

        /// <summary>
        /// Adds a link to an existing context into a store instead of a copy; passing InvalidHandle
        /// as ppStoreContext asks for no output context.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool CertAddCertificateLinkToStore(
            [In] SafeCertStoreHandle hCertStore,
            [In] SafeCertContextHandle pCertContext,
            [In] UInt32 dwAddDisposition,
            [In, Out] SafeCertContextHandle ppStoreContext);

        /// <summary>
        /// Opens the current user's personal store, logs every certificate and the outcome of each
        /// filter test, and then lets the user pick one of the certificates that passed in a
        /// Windows selection dialog. Returns null when nothing passes or the dialog is closed
        /// without a choice.
        /// </summary>
        internal static X509Certificate2 ChooseCertificate() {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            X509Certificate2Collection signerCertificates = new X509Certificate2Collection();
            StreamWriter logFile = null;
            try {
                store.Open(OpenFlags.ReadOnly);

                X509Certificate2Collection certificates = store.Certificates;

                // The log file sits in the working directory and is appended to across runs,
                // created only the first time.
                if (!File.Exists(".\\VelvoBex.log"))
                    logFile = File.CreateText(".\\VelvoBex.log");
                else
                    logFile = File.AppendText(".\\VelvoBex.log");

                logFile.WriteLine(DateTime.Now.ToString() + " CertHelper.ChooseCertificate:");
                logFile.WriteLine("\tCertificati in (CurrentUser) " + System.Security.Principal.WindowsIdentity.GetCurrent().Name + " /My: ");
                foreach (X509Certificate2 cert in certificates) {
                    logFile.WriteLine("\t\t- " + cert.SubjectName.Name);
                }

                logFile.WriteLine("\tCertificati Filtro:");

                // A certificate is offered only if every test below holds; isGood starts true for
                // any non-null entry and each &= can only turn it false.
                foreach (X509Certificate2 cert in certificates) {

                    bool isGood = cert != null;
                    X509KeyUsageExtension keyUsage = null;
                    // Scans all extensions for the key usage OID; if it appears more than once the
                    // last occurrence wins.
                    foreach (X509Extension ext in cert.Extensions) {
                        if (ext.Oid.Value == "2.5.29.15") {
                            keyUsage = (X509KeyUsageExtension)ext;
                        }
                    }
                    // Equals demands that the key usage flags be exactly NonRepudiation: a
                    // certificate with NonRepudiation plus DigitalSignature is rejected, and one
                    // with no key usage extension is rejected too.
                    isGood &= keyUsage != null && keyUsage.KeyUsages.Equals(X509KeyUsageFlags.NonRepudiation);
                    isGood &= cert.NotAfter > DateTime.Now;
                    isGood &= cert.HasPrivateKey;
                    // Compares the signature algorithm OID with one fixed value, so a certificate
                    // signed with any other algorithm is filtered out.
                    isGood &= cert.SignatureAlgorithm.Value == "1.2.840.113549.1.1.11";

                    if (isGood)
                        signerCertificates.Add(cert);

                    logFile.WriteLine("\t\t- " + cert.SubjectName.Name + "\r\n" +
                        "\t\t-> isGood: " + isGood + " ,Key Usage: " + ( keyUsage != null ? keyUsage.KeyUsages.ToString() : "Vuoto" ) + " ,cert.NotAfter: " + cert.NotAfter +
                        " ,cert.HasPrivateKey: " + cert.HasPrivateKey + " ,cert.IssuerName.Name: " + cert.IssuerName.Name + " ,cert.SignatureAlgorithm.Value: " + cert.SignatureAlgorithm.Value);
                }

            }
            finally {
                // The store and the log are closed before the dialog opens, so the dialog works
                // only on the in-memory signerCertificates collection.
                store.Close();
                if (logFile != null)
                    logFile.Close();
            }

            X509Certificate2 retVal = null;

            // SingleSelection limits the returned collection to at most one element, so taking the
            // first entry is enough.
            X509Certificate2Collection certColl = X509Certificate2UI.SelectFromCollection(signerCertificates, "Certificati", "Scegliere con cosa firmare", X509SelectionFlag.SingleSelection);
            if (certColl.Count > 0) {
                X509Certificate2Enumerator enumerator = certColl.GetEnumerator();
                enumerator.MoveNext();
                retVal = enumerator.Current;
            }

            return retVal;
        }

        /// <summary>
        /// Precondition: the private key must be exposed as RSACryptoServiceProvider; a key of
        /// another type makes the cast throw InvalidCastException. The result is the CSP's report
        /// of whether the key container lives on a hardware device.
        /// </summary>
        internal static bool IsHardwareCertificate(X509Certificate2 cert) {
            System.Security.Cryptography.RSACryptoServiceProvider key = (System.Security.Cryptography.RSACryptoServiceProvider)cert.PrivateKey;
            return key.CspKeyContainerInfo.HardwareDevice;
        }

        public enum CLRVerification { OnLine, OffLine };

        /// <summary>
        /// Imports the raw certificate bytes into a new X509Certificate2 and opens the standard
        /// Windows certificate dialog for it; Import throws if the bytes are not a certificate.
        /// </summary>
        public static void ShowCertificate(byte[] certificate) {
            X509Certificate2 cert = new X509Certificate2();
            cert.Import(certificate);
            X509Certificate2UI.DisplayCertificate(cert);
        }

        /// <summary>
        /// Utilizza il CryptoAPI per la verifica della firma del certificato. Praticamente richiama il comportamento standard di Windows.
        /// </summary>
        /// <remarks>
        /// Inizialmente veniva utilizzato il metodo di verifica standard del framework:
        ///			X509Chain chain = new X509Chain();
        ///			result = chain.Build(certificate);
        /// il programma mostra una strana eccezione impossibile da catturare e che provoca comunque la terminazione
        /// non c'e' tempo da perdere...usiamo le API standard.
        /// </remarks>
        /// <param name="certificate"></param>
        /// <param name="revocationMode"></param>
        /// <param name="verificationTime"></param>
        /// <param name="cnipaFilePath"></param>
        internal static void VerifyCertificate(X509Certificate2 certificate, X509RevocationMode revocationMode, DateTime verificationTime, string cnipaFilePath) {

            // Duplico l'handle del certificato
            SafeCertContextHandle safeCertificateContextHandle = CertDuplicateCertificateContext(certificate.Handle);
            // A failed duplication means the source certificate has no usable context, so it is
            // reported as a bad argument before any store is touched.
            if (safeCertificateContextHandle == null || safeCertificateContextHandle.IsInvalid)
                throw new ArgumentException("certificate");

            // Creo l'oggetto che permette di accedere ai certificati nelle trusted store
            StorePermission storePermission = new StorePermission(StorePermissionFlags.AllFlags);
            // Asserting all store permissions lets the calls below open and change stores even
            // when callers up the stack lack that permission.
            storePermission.Assert();

            // carico i certificati del cnipa
            X509Certificate2Collection cnipaCertificates;
            // On version 6.1 and later the list certificates are only read and verified; on
            // earlier versions they are also installed into the user's Root store, because the
            // older engine configuration has no exclusive root store.
            if (isMoreThanVista)
                cnipaCertificates = loadCNIPACertificates(cnipaFilePath);
            else
                cnipaCertificates = updateCNIPACertificateStore(cnipaFilePath);

            // Opens a new store with fixed provider and flag values; it receives links to the list
            // certificates and becomes the root store of the engine.
            SafeCertStoreHandle safeExclusiveRoot = CertOpenStore(new IntPtr(2), 0x00010001, IntPtr.Zero, 0x00002000 | 0x00000200, null);
            if (safeExclusiveRoot == null || safeExclusiveRoot.IsInvalid)
                throw new System.Security.Cryptography.CryptographicException(Marshal.GetLastWin32Error());

            foreach (X509Certificate2 cert in cnipaCertificates) {
                SafeCertContextHandle safeCertContextHandle = CertDuplicateCertificateContext(cert.Handle);
                if (safeCertContextHandle == null || safeCertContextHandle.IsInvalid)
                    throw new System.Security.Cryptography.CryptographicException(Marshal.GetLastWin32Error());

                // Each list certificate is linked rather than copied; any failure aborts the whole
                // verification with the Win32 error code.
                if (!CertAddCertificateLinkToStore(safeExclusiveRoot, safeCertContextHandle, 0x00000002, SafeCertContextHandle.InvalidHandle))
                    throw new System.Security.Cryptography.CryptographicException(Marshal.GetLastWin32Error());
            }

            SafeCertChainEngineHandle safeCertChainEngineHandle = SafeCertChainEngineHandle.InvalidHandle;
            bool isChainEngineCreated;
            // The Windows 7 layout uses the exclusive root store, so only the list certificates
            // can act as trust anchors; the other restricted and additional stores are left empty.
            if (isMoreThanVista) {
                CERT_CHAIN_ENGINE_CONFIG_WIN7 CERT_CHAIN_ENGINE_CONFIG_WIN7 = new CERT_CHAIN_ENGINE_CONFIG_WIN7();
                CERT_CHAIN_ENGINE_CONFIG_WIN7.cbSize = (uint)Marshal.SizeOf(typeof(CERT_CHAIN_ENGINE_CONFIG_WIN7));
                CERT_CHAIN_ENGINE_CONFIG_WIN7.hExclusiveRoot = safeExclusiveRoot;
                CERT_CHAIN_ENGINE_CONFIG_WIN7.hRestrictedRoot = SafeCertStoreHandle.InvalidHandle;
                CERT_CHAIN_ENGINE_CONFIG_WIN7.hRestrictedTrust = SafeCertStoreHandle.InvalidHandle;
                CERT_CHAIN_ENGINE_CONFIG_WIN7.hRestrictedOther = SafeCertStoreHandle.InvalidHandle;
                CERT_CHAIN_ENGINE_CONFIG_WIN7.hExclusiveTrustedPeople = SafeCertStoreHandle.InvalidHandle;
                CERT_CHAIN_ENGINE_CONFIG_WIN7.cAdditionalStore = 0;
                CERT_CHAIN_ENGINE_CONFIG_WIN7.rghAdditionalStore = IntPtr.Zero;
                CERT_CHAIN_ENGINE_CONFIG_WIN7.dwFlags = 0x00000011; // CACHE_END_CERT | ENABLE_CACHE_AUTO_UPDATE
                CERT_CHAIN_ENGINE_CONFIG_WIN7.dwUrlRetrievalTimeout = 0;
                CERT_CHAIN_ENGINE_CONFIG_WIN7.MaximumCachedCertificates = 0;
                CERT_CHAIN_ENGINE_CONFIG_WIN7.CycleDetectionModulus = 0;
                isChainEngineCreated = CertCreateCertificateChainEngine(ref CERT_CHAIN_ENGINE_CONFIG_WIN7, ref safeCertChainEngineHandle);
            }
            else {
                // The older layout needs separate restricted trust and other stores; one extra
                // store, opened with the same provider but no flags, fills both slots, and the
                // list store acts as the restricted root.
                SafeCertStoreHandle safeCertStoreHandle = CertOpenStore(new IntPtr(2), 0, IntPtr.Zero, 0, null);
                if (safeCertStoreHandle == null || safeCertStoreHandle.IsInvalid)
                    throw new System.Security.Cryptography.CryptographicException(Marshal.GetLastWin32Error());

                CERT_CHAIN_ENGINE_CONFIG_WINXP CERT_CHAIN_ENGINE_CONFIG_WINXP = new CERT_CHAIN_ENGINE_CONFIG_WINXP();
                CERT_CHAIN_ENGINE_CONFIG_WINXP.cbSize = (uint)Marshal.SizeOf(typeof(CERT_CHAIN_ENGINE_CONFIG_WINXP));
                CERT_CHAIN_ENGINE_CONFIG_WINXP.hRestrictedRoot = safeExclusiveRoot;
                CERT_CHAIN_ENGINE_CONFIG_WINXP.hRestrictedTrust = safeCertStoreHandle;
                CERT_CHAIN_ENGINE_CONFIG_WINXP.hRestrictedOther = safeCertStoreHandle;
                CERT_CHAIN_ENGINE_CONFIG_WINXP.cAdditionalStore = 0;
                CERT_CHAIN_ENGINE_CONFIG_WINXP.rghAdditionalStore = IntPtr.Zero;
                CERT_CHAIN_ENGINE_CONFIG_WINXP.dwFlags = 0x00000011; // CACHE_END_CERT | ENABLE_CACHE_AUTO_UPDATE
                CERT_CHAIN_ENGINE_CONFIG_WINXP.dwUrlRetrievalTimeout = 0;
                CERT_CHAIN_ENGINE_CONFIG_WINXP.MaximumCachedCertificates = 0;
                CERT_CHAIN_ENGINE_CONFIG_WINXP.CycleDetectionModulus = 0;
                isChainEngineCreated = CertCreateCertificateChainEngine(ref CERT_CHAIN_ENGINE_CONFIG_WINXP, ref safeCertChainEngineHandle);
            }
            // Both the API result and the returned handle are checked, since a true result with an
            // invalid handle would leave nothing to build chains with.
            if (!isChainEngineCreated || safeCertChainEngineHandle == null || safeCertChainEngineHandle.IsInvalid)
                throw new System.Security.Cryptography.CryptographicException(Marshal.GetLastWin32Error());

            CERT_CHAIN_PARA CERT_CHAIN_PARA = new CERT_CHAIN_PARA();
            CERT_CHAIN_PARA.cbSize = (uint)Marshal.SizeOf(CERT_CHAIN_PARA);
            CERT_CHAIN_PARA.dwUrlRetrievalTimeout = 30 * 1000; //Valore: Specificato in millisecondi. Se questo membro è zero, il valore predefinito è 15 secondi.
            System.Runtime.InteropServices.ComTypes.FILETIME verificationFileTime = new System.Runtime.InteropServices.ComTypes.FILETIME();
            // ToFileTime gives a 64-bit UTC tick count, split into two 32-bit halves; for example
            // 0x01D23456789ABCDE gives low 0x789ABCDE and high 0x01D23456.
            verificationFileTime.dwLowDateTime = (int)(verificationTime.ToFileTime() & 0xFFFFFFFF);
            verificationFileTime.dwHighDateTime = (int)(verificationTime.ToFileTime() >> 32);
            uint flags = 0;
            // NoCheck leaves flags at 0; Online gives 0x28000000; Offline adds the cache-only bit,
            // giving 0xA8000000, so revocation data is then read only from the local cache.
            if (revocationMode != X509RevocationMode.NoCheck) {
                flags = 0x28000000; // REVOCATION_CHECK_CHAIN | REVOCATION_ACCUMULATIVE_TIMEOUT

                if (revocationMode == X509RevocationMode.Offline) {
                    flags |= 0x80000000; // REVOCATION_CHECK_CACHE_ONLY
                }
            }

            // Starts invalid so the native call can fill in the chain through the ref parameter;
            // on failure the HRESULT of the last Win32 error is thrown.
            SafeCertChainHandle safeCertChainHandle = SafeCertChainHandle.InvalidHandle;
            // Richiamo la funzione statica della CryptoAPI

            if (!CertGetCertificateChain(safeCertChainEngineHandle, safeCertificateContextHandle, ref verificationFileTime, SafeCertStoreHandle.InvalidHandle, ref CERT_CHAIN_PARA, flags, IntPtr.Zero, ref safeCertChainHandle))
                throw new System.Security.Cryptography.CryptographicException(Marshal.GetHRForLastWin32Error());

            // Policy parameters carry no flags and no extra data, so the policy is applied with
            // its default checks.
            CERT_CHAIN_POLICY_PARA CERT_CHAIN_POLICY_PARA = new CERT_CHAIN_POLICY_PARA();
            CERT_CHAIN_POLICY_PARA.cbSize = (uint)Marshal.SizeOf(typeof(CERT_CHAIN_POLICY_PARA));
            CERT_CHAIN_POLICY_PARA.dwFlags = 0;
            CERT_CHAIN_POLICY_PARA.pvExtraPolicyPara = IntPtr.Zero;

            CERT_CHAIN_POLICY_STATUS CERT_CHAIN_POLICY_STATUS = new CERT_CHAIN_POLICY_STATUS();
            CERT_CHAIN_POLICY_STATUS.cbSize = (uint)Marshal.SizeOf(typeof(CERT_CHAIN_POLICY_STATUS));

            // Richiamo la funzione statica della CryptoAPI
            if (CertVerifyCertificateChainPolicy(new IntPtr(1), safeCertChainHandle, ref CERT_CHAIN_POLICY_PARA, ref CERT_CHAIN_POLICY_STATUS)) {
                // A true return only means the check ran; the verdict is in dwError, and a nonzero
                // value is thrown as the exception code. Returning normally from this method is
                // the only sign of success.
                if (CERT_CHAIN_POLICY_STATUS.dwError != 0)
                    throw new System.Security.Cryptography.CryptographicException((int)CERT_CHAIN_POLICY_STATUS.dwError);
            } else {
                throw new System.Security.Cryptography.CryptographicException(Marshal.GetHRForLastWin32Error());
            }
        }
        /// <summary>
        /// Verifica il contenuto del certificato secondo le regole del CNIPA
        /// </summary>
        /// <param name="certificate"></param>
        internal static void IsSignerCertificate(X509Certificate2 certificate) {

            // Checks, in order, the issuer, subject names, organizational unit count, each
            // extension, the required extensions, the public key and the serial number, and throws
            // CryptographicException with a specific message at the first broken rule. It returns
            // nothing when all checks pass.
            if (certificate.Issuer == null) {
                throw new System.Security.Cryptography.CryptographicException(

                "Il certificato manca del campo \"Issuer\".");
            }

            // Matches are substring searches, case-insensitive, on the distinguished name string,
            // so an attribute counts as present whenever the given prefix is followed by at least
            // one word character.
            if (!Regex.IsMatch(certificate.Issuer, @"C=\w+", RegexOptions.IgnoreCase))

                throw new System.Security.Cryptography.CryptographicException("Il certificato manca dell'attributo \"countryName\" nel campo \"Issuer\".");

            if (!Regex.IsMatch(certificate.Issuer, @"O=\w+", RegexOptions.IgnoreCase))

                throw new System.Security.Cryptography.CryptographicException("Il certificato manca dell'attributo \"organizationName\" nel campo \"Issuer\".");

            if (certificate.Subject == null) {

                throw new System.Security.Cryptography.CryptographicException(

               "Il certificato manca del campo \"Subject\".");

            }

            // givenName and surname are required only when the subject has no pseudonym; a subject
            // with a pseudonym skips both checks but still needs the attributes checked below.
            if (!Regex.IsMatch(certificate.Subject, @"pseudonym=\w+", RegexOptions.IgnoreCase)) {

                // I seguenti attributi sono obbligatori se nel campo "Subject"

                // non è presente l'attributo pseudonym

                if (!Regex.IsMatch(certificate.Subject, @"G=\w+", RegexOptions.IgnoreCase))

                    throw new System.Security.Cryptography.CryptographicException("Il certificato manca dell'attributo \"givenName\" nel campo \"Subject\".");

                if (!Regex.IsMatch(certificate.Subject, @"SN=\w+", RegexOptions.IgnoreCase))

                    throw new System.Security.Cryptography.CryptographicException("Il certificato manca dell'attributo \"surname\" nel campo \"Subject\".");

                // fine attributi obbligatori se non è presente lo pseudonimo

            }

            // I seguenti attributi devono essere sempre presenti

            if (!Regex.IsMatch(certificate.Subject, @"C=\w+", RegexOptions.IgnoreCase))

                throw new System.Security.Cryptography.CryptographicException("Il certificato manca dell'attributo \"countryName\" nel campo \"Subject\".");

            if (!Regex.IsMatch(certificate.Subject, @"O=\w+", RegexOptions.IgnoreCase))

                throw new System.Security.Cryptography.CryptographicException("Il certificato manca dell'attributo \"organizationName\" nel campo \"Subject\".");

            if (!Regex.IsMatch(certificate.Subject, @"serialNumber=\w+", RegexOptions.IgnoreCase))

                throw new System.Security.Cryptography.CryptographicException("Il certificato manca dell'attributo \"serialNumber\" nel campo \"Subject\".");

            if (!Regex.IsMatch(certificate.Subject, @"dnQualifier=\w+", RegexOptions.IgnoreCase))

                throw new System.Security.Cryptography.CryptographicException("Il certificato manca dell'attributo \"dnQualifier\" nel campo \"Subject\".");

            // All'attributo organizationalUnitName possono essere attribuiti

            // più valori contemporaneamente

            if (Regex.Matches(certificate.Subject, @"OU=\w+", RegexOptions.IgnoreCase).Count > 5) {

                // Counts OU= occurrences in the subject; five are accepted and a sixth triggers
                // this exception.
                throw new System.Security.Cryptography.CryptographicException("Il certificato contiene l'attributo \"organizationalUnitName\" più di 5 volte nel campo \"Subject\".");

            }

            // Parsing delle estensioni del certificato

            bool hasKeyUsage = false;

            bool hasCertPolicies = false;

            bool hasCRLDistrPoints = false;

            bool hasAuthorityKeyIden = false;

            bool hasSubjectKeyIden = false;

            bool hasQcStatements = false;

            // Each extension is checked when it is met, and the has flags record presence for the
            // checks after the loop, so a missing required extension is reported only after every
            // present one has passed.
            foreach (X509Extension extension in certificate.Extensions) {

                // obbligatorio

                switch (extension.Oid.Value) {

                    case "2.5.29.15":

                        hasKeyUsage = true;

                        X509KeyUsageExtension keyUsage = new X509KeyUsageExtension();

                        keyUsage.CopyFrom(extension);

                        // As in ChooseCertificate, the key usage must be exactly NonRepudiation,
                        // and the extension must also be marked critical.
                        if (!keyUsage.KeyUsages.Equals(X509KeyUsageFlags.NonRepudiation))

                            throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"KeyUsage\" contenente \"NonRepudiation\".");

                        if (!keyUsage.Critical)

                            throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"KeyUsage\" marcata critica.");

                        break;



                    // obbligatoria

                    case "2.5.29.32":

                        // The formatted text must hold an equals sign followed by a dotted number,
                        // later a "=CPS" qualifier and then an http or ftp URL; the signer check
                        // does not accept the https or ftps schemes that the timestamp check
                        // allows.
                        hasCertPolicies = true;

                        // verifico che ci siano almeno 2 stringhe composte da

                        // [num].[num] ... 2 ipotesi:

                        // una CP e una CPS

                        // una CP ed un suo qualifier (CPS o Notice)

                        // oppure errore

                        if (Regex.IsMatch(extension.Format(false), @"=([0-9]+\.?)+.+=CPS.+(http|ftp)://", RegexOptions.IgnoreCase)) {

                            if (extension.Critical)

                                throw new System.Security.Cryptography.CryptographicException("Il certificato ha erroneamente l'estensione \"certificatePolicies\" marcata critica.");

                            break;

                        } else {

                            throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"certificatePolicies\" correttamente valorizzata; deve contenere l'OID della Certificate Policy e l'URL che punta al Certificate Practice Statement (CPS).");

                        }



                    // obbligatorio

                    case "2.5.29.31":

                        // The CRL extension counts as present only if its formatted text has a CRL
                        // label followed by an http or ldap URL; it is still rejected when marked
                        // critical, even if that URL is missing.
                        if (Regex.IsMatch(extension.Format(false), @"CRL.+=(http|ldap)://", RegexOptions.IgnoreCase))
                            hasCRLDistrPoints = true;
                        if (extension.Critical)

                            throw new System.Security.Cryptography.CryptographicException("Il certificato ha erroneamente l'estensione \"crlDistributionPoints\" marcata critica.");

                        break;


                    // obbligatoria

                    case "2.5.29.35":

                        hasAuthorityKeyIden = true;

                        // Any exception inside, including index errors from malformed data,
                        // collapses into the same message about keyIdentifier.
                        try {



                            // il keyIdentifier è obbligatorio

                            int pos = ASN1DERHelper.SequenceFirstTagPosition(extension.RawData, 0);

                            // The first element inside the outer sequence must carry tag 0x80, the
                            // context-specific tag of keyIdentifier, and its length must be
                            // nonzero.
                            if (extension.RawData[pos] != 0x80)

                                throw new Exception();



                            if (ASN1DERHelper.TagValueLenght(extension.RawData, pos) == 0)

                                throw new Exception();

                        } catch {

                            throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"authorityKeyIdentifier\" correttamente valorizzata; deve contenere almeno il campo keyIdentifier.");

                        }

                        if (extension.Critical)

                            throw new System.Security.Cryptography.CryptographicException("Il certificato ha erroneamente l'estensione \"authorityKeyIdentifier\" marcata critica.");

                        break;



                    // obbligatoria

                    case "2.5.29.14":

                        hasSubjectKeyIden = true;

                        if (String.IsNullOrEmpty(extension.Format(false)))

                            throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"subjectKeyIdentifier\" correttamente valorizzata; deve contenere il keyIdentifier.");

                        if (extension.Critical)

                            throw new System.Security.Cryptography.CryptographicException("Il certificato ha erroneamente l'estensione \"subjectKeyIdentifier\" marcata critica.");

                        break;





                    // obbligatoria

                    case "1.3.6.1.5.5.7.1.3":

                        hasQcStatements = true;



                        bool ok_qcs_QcCompliance = false;

                        bool ok_qcs_QcRetentionPeriod = false;

                        bool ok_qcs_QcSSCD = false;

                        try {

                            // Walks the statements of the outer sequence one by one; for each,
                            // nested points at the first element inside it, the statement OID,
                            // which sets one of the three flags.
                            int pos = ASN1DERHelper.SequenceFirstTagPosition(extension.RawData, 0);

                            while (pos != -1) {

                                int nested = ASN1DERHelper.SequenceFirstTagPosition(extension.RawData, pos);

                                if (ASN1DERHelper.IsOID("0.4.0.1862.1.1", extension.RawData, nested))

                                    ok_qcs_QcCompliance = true;

                                else if (ASN1DERHelper.IsOID("0.4.0.1862.1.3", extension.RawData, nested)) {

                                    // For the retention statement, the element after the OID is
                                    // taken as the retention period in years, as the big-endian
                                    // bytes of a DER integer.
                                    byte[] value = ASN1DERHelper.TagValue(extension.RawData, ASN1DERHelper.NextTagPosition(extension.RawData, nested));

                                    // A first byte of 0x80 or more would make the DER integer
                                    // negative, so the flag stays false and the later check
                                    // throws.
                                    if (value[0] < 0x80) {

                                        if (value[0] == 0x00)
                                            Array.Reverse(value, 1, value.Length - 1);
                                        else
                                            Array.Reverse(value, 0, value.Length);

                                        // After reversal the bytes are little-endian, and byte i
                                        // is weighted by 256 to the power i; for example 0x01 0x2C
                                        // becomes 0x2C 0x01 and gives 44 + 1 × 256 = 300 years,
                                        // while a single byte 0x14 gives 20, the smallest value
                                        // accepted.
                                        int anni = 0;
                                        for (int i = 0; i < value.Length; i++) {
                                            int peso = 1;
                                            for (int j = 1; j <= i; j++) {
                                                peso *= 256;
                                            }

                                            anni += value[i] * peso;
                                        }

                                        if (anni >= 20)
                                            ok_qcs_QcRetentionPeriod = true;
                                    }
                                }  else if (ASN1DERHelper.IsOID("0.4.0.1862.1.4", extension.RawData, nested))

                                    ok_qcs_QcSSCD = true;

                                // Advances to the next statement at the same level; -1 ends the
                                // loop.
                                pos = ASN1DERHelper.NextTagPosition(extension.RawData, pos);

                            }

                        } catch {

                            throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"qcStatements\" correttamente valorizzata.");

                        }



                        if (!ok_qcs_QcCompliance)

                            throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"qcStatements\" correttamente valorizzata, id-etsi-qcs-QcCompliance assente o errato.");

                        if (!ok_qcs_QcRetentionPeriod)

                            throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"qcStatements\" correttamente valorizzata, id-etsi-qcs-QcRetentionPeriod assente o errato.");

                        if (!ok_qcs_QcSSCD)

                            throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"qcStatements\" correttamente valorizzata, id-etsi-qcs-QcSSCD assente o errato.");

                        // Reached only when all three statements were found, so this amounts to
                        // rejecting a critical qcStatements extension.
                        if (ok_qcs_QcSSCD && extension.Critical)

                            throw new System.Security.Cryptography.CryptographicException("Il certificato ha erroneamente l'estensione \"qcStatements\" marcata critica.");

                        break;

                    default:

                        // Every extension not handled above may be present but must not be
                        // critical; its friendly name and OID go into the message.
                        if (extension.Critical)

                            throw new System.Security.Cryptography.CryptographicException("Il certificato ha erroneamente l'estensione \"" + extension.Oid.FriendlyName + "\" (" + extension.Oid.Value + ") marcata critica.");

                        break;

                }

            }

            // Presence checks run only after every extension has passed its own checks, so a
            // malformed extension is reported before a missing one.
            if (!hasKeyUsage)

                throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"KeyUsage\".");

            if (!hasCertPolicies)

                throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"certificatePolicies\".");

            if (!hasCRLDistrPoints)
                throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"crlDistributionPoints\",  oppure non è correttamente valorizzata; deve essere presente l'URL HTTP oppure LDAP per consentire lo scaricamento anonimo della CRL.");

            if (!hasAuthorityKeyIden)

                throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"authorityKeyIdentifier\".");

            if (!hasSubjectKeyIden)

                throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"subjectKeyIdentifier\".");

            if (!hasQcStatements)

                throw new System.Security.Cryptography.CryptographicException("Il certificato non ha l'estensione \"qcStatements\".");



            // The last checks cover the public key and a non-empty serial number, independently of
            // the extensions.
            if (certificate.PublicKey == null)

                throw new System.Security.Cryptography.CryptographicException("Il certificato non ha la chiave pubblica.");

            if (String.IsNullOrEmpty(certificate.SerialNumber))

                throw new System.Security.Cryptography.CryptographicException("Il certificato manca del numero seriale.");

        }

        /// <summary>
        /// Verifica il contenuto del certificato secondo le regole del CNIPA
        /// </summary>
        /// <param name="certificate"></param>
        internal static void IsTimestampCertificate(X509Certificate2 certificate) {

            // Parsing delle estensioni del certificato

            bool hasKeyUsage = false;

            bool hasCertPolicies = false;

            bool hasCRLDistrPoints = false;

            bool hasExtendedKeyUsage = false;

            bool hasAuthorityKeyIden = false;

            bool hasSubjectKeyIden = false;

            // Same scheme as IsSignerCertificate but without name checks: key usage must be
            // exactly DigitalSignature and critical, the extended key usage must name only
            // timestamping and be critical, and the other required extensions must be
            // non-critical.
            foreach (X509Extension extension in certificate.Extensions) {

                switch (extension.Oid.Value) {

                    case "2.5.29.15":

                        hasKeyUsage = true;

                        X509KeyUsageExtension keyUsage = new X509KeyUsageExtension();

                        keyUsage.CopyFrom(extension);

                        // Exact equality again, so DigitalSignature combined with any other key
                        // usage bit is rejected.
                        if (!keyUsage.KeyUsages.Equals(X509KeyUsageFlags.DigitalSignature))

                            throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale non ha l'estensione \"KeyUsage\" contenente \"DigitalSignature\".");

                        if (!keyUsage.Critical)

                            throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale non ha l'estensione \"KeyUsage\" marcata critica.");

                        break;

                    case "2.5.29.32":

                        hasCertPolicies = true;

                        // verifico che ci siano almeno 2 stringhe composte da

                        // [num].[num] ... 2 ipotesi:

                        // una CP e una CPS

                        // una CP ed un suo qualifier (CPS o Notice)

                        // oppure errore
                        if (Regex.IsMatch(extension.Format(false), @"=([0-9]+\.?)+.+=CPS.+(http|ftp)s?://", RegexOptions.IgnoreCase)) {

                            // Unlike the signer check, the CPS URL here may also use https or
                            // ftps, since the pattern allows an optional s after the scheme.
                            if (extension.Critical)

                                throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale ha erroneamente l'estensione \"certificatePolicies\" marcata critica.");

                            break;

                        } else {

                            throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale non ha l'estensione \"certificatePolicies\" correttamente valorizzata; deve contenere l'OID della Certificate Policy e l'URL che punta al Certificate Practice Statement (CPS).");

                        }

                    case "2.5.29.37":

                        hasExtendedKeyUsage = true;

                        // pos is declared in this case but also assigned in the
                        // authorityKeyIdentifier case, which works because all switch sections
                        // share one scope; moving the declaration into the try would break that
                        // case.
                        int pos;
                        try {
                            pos = ASN1DERHelper.SequenceFirstTagPosition(extension.RawData, 0);
                            // The first purpose OID must be the timestamping purpose, and
                            // NextTagPosition must return -1, so a second purpose makes the
                            // extension invalid.
                            if (!ASN1DERHelper.IsOID("1.3.6.1.5.5.7.3.8", extension.RawData, pos))
                                throw new Exception();
                            if (ASN1DERHelper.NextTagPosition(extension.RawData, pos) != -1)
                                throw new Exception();
                        } catch {
                            throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale non ha l'estensione \"extendedKeyUsage\" correttamente valorizzata; deve contenere esclusivamente il campo keyPurposeId=timeStamping.");
                        }

                        if (!extension.Critical)

                            throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale non ha l'estensione \"extendedKeyUsage\" marcata critica.");

                        break;

                    // Here only presence and non-criticality are checked; no URL form is required,
                    // unlike for signer certificates.
                    case "2.5.29.31":

                        hasCRLDistrPoints = true;

                        if (extension.Critical)

                            throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale ha erroneamente l'estensione \"crlDistributionPoints\" marcata critica.");

                        break;

                    // obbligatoria

                    case "2.5.29.35":

                        hasAuthorityKeyIden = true;

                        try {



                            // il keyIdentifier è obbligatorio

                            pos = ASN1DERHelper.SequenceFirstTagPosition(extension.RawData, 0);

                            // Same keyIdentifier test as for signer certificates: tag 0x80 first,
                            // with a nonzero length.
                            if (extension.RawData[pos] != 0x80)

                                throw new Exception();



                            if (ASN1DERHelper.TagValueLenght(extension.RawData, pos) == 0)

                                throw new Exception();

                        } catch {

                            throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale non ha l'estensione \"authorityKeyIdentifier\" correttamente valorizzata; deve contenere almeno il campo keyIdentifier.");

                        }

                        if (extension.Critical)

                            throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale ha erroneamente l'estensione \"authorityKeyIdentifier\" marcata critica.");

                        break;



                    // obbligatoria

                    case "2.5.29.14":

                        hasSubjectKeyIden = true;

                        if (String.IsNullOrEmpty(extension.Format(false)))

                            throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale non ha l'estensione \"subjectKeyIdentifier\" correttamente valorizzata; deve contenere il keyIdentifier.");

                        if (extension.Critical)

                            throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale ha erroneamente l'estensione \"subjectKeyIdentifier\" marcata critica.");

                        break;

                    default:

                        if (extension.Critical) {

                            throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale ha erroneamente l'estensione \"" + extension.Oid.FriendlyName + "\" (" + extension.Oid.Value + ") marcata critica.");

                        }

                        break;

                }

            }

            // All six extensions handled in the switch are required; the first missing one, in
            // this order, is reported.
            if (!hasKeyUsage)

                throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale non ha l'estensione \"KeyUsage\".");

            if (!hasCertPolicies)

                throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale non ha l'estensione \"certificatePolicies\".");

            if (!hasCRLDistrPoints)

                throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale non ha l'estensione \"crlDistributionPoints\".");

            if (!hasExtendedKeyUsage)

                throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale non ha l'estensione \"extendedKeyUsage\".");

            if (!hasAuthorityKeyIden)

                throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale non ha l'estensione \"authorityKeyIdentifier\".");

            if (!hasSubjectKeyIden)

                throw new System.Security.Cryptography.CryptographicException("Il certificato della marca temporale non ha l'estensione \"subjectKeyIdentifier\".");

        }

        /// <summary>
        /// True only on Windows NT with version 6.1 or later: 6.0 gives false, 6.1 and 10.0 give
        /// true. It picks the engine layout in VerifyCertificate and whether list certificates are
        /// installed into the Root store.
        /// </summary>
        static bool isMoreThanVista = ((Environment.OSVersion.Platform == PlatformID.Win32NT) &&
            ((Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 1) ||
            Environment.OSVersion.Version.Major > 6));
        /// <summary>
        /// Carica i certificati CNIPA dal file e li aggiunge allo store Root dell'utente corrente.
        /// </summary>
        /// <param name="cnipaFilePath"></param>
        private static X509Certificate2Collection updateCNIPACertificateStore(string cnipaFilePath) {
            // Verifies and reads the list file, then adds all its certificates to the current
            // user's Root store and returns them; load errors propagate after the store is closed.
            X509Certificate2Collection cnipaCertificates = new X509Certificate2Collection();
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            // Open runs before the try, so if it throws there is nothing to close.
            store.Open(OpenFlags.ReadWrite);
            try {
                cnipaCertificates = loadCNIPACertificates(cnipaFilePath);
                store.AddRange(cnipaCertificates);
            } finally {
                store.Close();
            }

            return cnipaCertificates;
        }
        /// <summary>
        /// Verifica la firma del file CNIPA restituendo i certificati in esso contenuti
        /// </summary>
        /// <param name="cnipaFilePath"></param>
        /// <returns></returns>
        private static X509Certificate2Collection loadCNIPACertificates(string cnipaFilePath) {
            // Returns the certificates from the signed ZIP list file, after checking that the
            // file's CMS signature is valid and that its first signer has the thumbprint of the
            // certificate embedded in the resources; any failure is rethrown as one exception with
            // the cause inside.
            X509Certificate2Collection cnipaCertificates = new X509Certificate2Collection();
            try {
                SignedCms cmsList = new SignedCms();
                cmsList.Decode(File.ReadAllBytes(cnipaFilePath));
                // With true, only the signature is checked and the signer's chain is not
                // validated; trust in the signer comes from the thumbprint comparison below.
                cmsList.CheckSignature(true);
                X509Certificate2 cnipaSigner = new X509Certificate2(VelvoBex.Properties.Resources.UfficioSicurezzaDigitPA);
                // Only the first SignerInfo is compared, so the file must be signed first by the
                // expected certificate.
                if (!cmsList.SignerInfos[0].Certificate.Thumbprint.Equals(cnipaSigner.Thumbprint))
                    throw new Exception("Firma effettuata con un certificato non previsto.");

                // The signed content is itself a ZIP archive, read directly from memory without
                // writing it to disk.
                ZipFile zip = ZipFile.Read(new MemoryStream(cmsList.ContentInfo.Content));
                // Only entries ending in .cer, .crt, .der or .b64 are imported; other files in the
                // archive are ignored.
                var zipEntries = zip.SelectEntries(@"name = *.cer OR name = *.crt OR name = *.der OR name = *.b64");
                MemoryStream zipMemoryStream;
                foreach (ZipEntry zipEntry in zipEntries) {
                    zipMemoryStream = new MemoryStream();
                    zipEntry.Extract(zipMemoryStream);
                    // Each entry is extracted into a fresh stream and its bytes are imported into
                    // the shared collection, so certificates from all entries accumulate.
                    cnipaCertificates.Import(zipMemoryStream.ToArray());
                }
            } catch (Exception e) {
                // Wrapping hides which step failed behind one message, but the original exception
                // is kept as the inner exception.
                throw new Exception("File di lista dei certifica del CNIPA non valido.", e);
            }
            return cnipaCertificates;
        }

        /// <summary>
        /// Public entry point that installs the list certificates into the user's Root store on
        /// every Windows version, discarding the returned collection.
        /// </summary>
        public static void UpdateCNIPACertificates(string cnipaFilePath) {
            updateCNIPACertificateStore(cnipaFilePath);
        }

        /// <summary>
        /// Aggiorna il file del CNIPA
        /// </summary>
        /// <param name="cnipaDownloadPage"></param>
        /// <param name="cnipaFilePath"></param>
        /// <returns>il percorso del file scaricato</returns>
        public static String UpdateCNIPAFile(String cnipaDownloadPage, String cnipaFilePath) {
            // Reads the download page, takes the first link on it as the list file, and downloads
            // it only when the local file is missing or has a different name. Returns the path of
            // the file now in use.
            System.Uri cnipaUri = new Uri(cnipaDownloadPage);
            WebClient client = new WebClient();

            // Both the proxy and the server requests use the current Windows user's default
            // credentials.
            client.Proxy = WebRequest.DefaultWebProxy;
            client.Proxy.Credentials = CredentialCache.DefaultCredentials;
            client.Credentials = CredentialCache.DefaultCredentials;

            string downloadPageSourceCode = client.DownloadString(cnipaUri);
            // The first href attribute on the page is used; the greedy group runs to the last
            // double quote on that line, so the link should be the only quoted value there.
            Match url = Regex.Match(downloadPageSourceCode, @"href=""(.+)""", RegexOptions.IgnoreCase);
            if (!url.Success)
                throw new Exception("Non è presente il link al file della lista dei certificati nella pagina del CNIPA all'url specificato.");
            Uri newCNIPAUri = new Uri(url.Groups[1].ToString(), UriKind.RelativeOrAbsolute);

            // A relative link is resolved against the page address, so "files/list.p7m" found on a
            // page at /download/ points to /download/files/list.p7m.
            if (!newCNIPAUri.IsAbsoluteUri)
                newCNIPAUri = new Uri(cnipaUri, newCNIPAUri);

            // The local name is the last path segment of the link; for the path
            // /download/files/list.p7m that is list.p7m.
            String cnipaFileName = newCNIPAUri.AbsolutePath.Substring(newCNIPAUri.AbsolutePath.LastIndexOf("/") + 1);

            // A file with the same name already present is taken as current, and nothing is
            // downloaded.
            if (!File.Exists(cnipaFilePath) || !cnipaFileName.Equals(Path.GetFileName(cnipaFilePath))) {
                // The new file goes into the directory of the current path, or into the working
                // directory when that path has no directory part.
                String newCNIPAFilePath = (Path.GetDirectoryName(cnipaFilePath) != "" ? Path.GetDirectoryName(cnipaFilePath) : ".") + @"\" + cnipaFileName;

                // A same-named file is overwritten by the download, which is why the later delete
                // runs only when the names differ.
                client.DownloadFile(newCNIPAUri, newCNIPAFilePath);
                // The downloaded file is verified, and on older Windows installed, before the old
                // file is deleted, so a failed check throws and leaves the old file in place next
                // to the new one.
                if (!isMoreThanVista)
                    updateCNIPACertificateStore(newCNIPAFilePath);
                else
                    loadCNIPACertificates(newCNIPAFilePath);  // verifico anche la firma

                // con lo stesso nome il file appena scaricato ha gia' preso il posto del vecchio
                if (File.Exists(cnipaFilePath) && !cnipaFileName.Equals(Path.GetFileName(cnipaFilePath)))
                    File.Delete(cnipaFilePath);
                // Callers should keep the returned path, since it differs from the given one
                // whenever a file with a new name was downloaded.
                return newCNIPAFilePath;
            } else
                return cnipaFilePath;
        }
    }
}
