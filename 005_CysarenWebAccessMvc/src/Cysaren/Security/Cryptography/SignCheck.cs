using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Threading.Tasks;
using Cysaren.Properties;
using System.Threading;

namespace Cysaren.Security.Cryptography
{
    public static class SignCheck
    {
        /// <summary>
        /// Verify Signature
        /// </summary>
        /// <param name="pFilePath">File Path</param>
        /// <param name="pHandleResult">Wether verification result is to be handled</param>
        public static bool Verify(string pFilePath, bool pHandleResult = false)
        {
            try
            {
                // Loading a certificate from a file path reads the signer certificate of a signed
                // file; an unsigned file throws CryptographicException, which is handled below.
                using(X509Certificate2 lCertificate = new X509Certificate2(pFilePath))
                {
                    // Both checks must pass: the certificate subject must match the expected name,
                    // and Windows must accept the embedded Authenticode signature. Short-circuit
                    // means WinVerifyTrust is skipped when the subject does not match.
                    return VerifySubject(lCertificate) && WinTrustWrapper.VerifyEmbeddedSignature(pFilePath);
                }
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // With pHandleResult set, a failed load shows an error box and ends the whole
                // process with exit code -1 instead of returning.
                if (pHandleResult)
                {
                    MessageBox.Show(Properties.Resources.ArmadilloInitializationError_MessageV, Properties.Resources.ArmadilloInitializationError_Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(-1);
                }

                // Only the certificate load failure lands here; a subject mismatch or rejected
                // signature returns false from the try block without the dialog or exit.
                return false;
            }

            
        }


        public static void VerifyAsync()
        {
            // Runs on a pool thread and is not awaited, so callers continue immediately and never
            // observe the result; a failure ends the process through Verify.
            Task.Factory.StartNew(() =>
            {
                Random lRandom = new Random((Int32)DateTime.Now.Ticks);
                // Waits a random 10 to 29 seconds before the first check; Next excludes the upper
                // bound.
                Thread.Sleep(lRandom.Next(10, 30) * 1000);
                Verify(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), cAmDDllName), true);
                
                // Then 3 to 9 seconds more before checking the executing assembly itself.
                Thread.Sleep(lRandom.Next(3, 10)*1000);
                Verify(Assembly.GetExecutingAssembly().Location, true);
            });
        }

        /// <summary>
        /// Both the DNS name and the simple name of the subject must equal the constant exactly,
        /// case included.
        /// </summary>
        private static bool VerifySubject(X509Certificate2 pCertificate)
        {
            if (!pCertificate.GetNameInfo(X509NameType.DnsName, false).Equals(cCysarenSoftwareName, StringComparison.Ordinal)) return false;
            if (!pCertificate.GetNameInfo(X509NameType.SimpleName, false).Equals(cCysarenSoftwareName, StringComparison.Ordinal)) return false;
            return true;
        }

        #region Constants
        private const string cAmDDllName = "JAMAMD.dll";
        private const string cCysarenSoftwareName = "CYSAREN Software GmbH";
        #endregion Constants
    }


    internal static class WinTrustWrapper
    {
        #region Constants

        /// <summary>
        /// Invalid (uninitialized) file handle
        /// </summary>
        private static readonly IntPtr cInvalidHandleValue = new IntPtr(-1);


        /// <summary>
        /// Sepcifies the type of Authenticode verification that is to be performed by <see cref="NativeMethods.WinVerifyTrust"/>
        /// </summary>
        private static readonly Guid cActionGenericVerifyV2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

        #endregion


        /// <summary>
        /// Verify that the given file has a valid Authenticode signature
        /// </summary>
        /// <param name="pFileName">Path of the file to be checked</param>
        /// <returns>True when the file has a valid embedded Authenticode signature</returns>
        internal static bool VerifyEmbeddedSignature(string pFileName)
        {
            // Below major version 6 the signature check is skipped and always passes.
            if(Environment.OSVersion.Version.Major < 6)
            {
                return true;
            }

            Result lResult;
            // The structure owns unmanaged memory for the file info, so it is disposed right after
            // the native call.
            using(Data data = new Data(pFileName))
            {
                lResult = NativeMethods.WinVerifyTrust(cInvalidHandleValue, cActionGenericVerifyV2, data);
            }

            // Besides Success, several revocation, expiry and timestamp results are also accepted,
            // so a file whose signer certificate has expired or whose revocation status cannot be
            // fetched still passes.
            switch(lResult)
            {
                case Result.Success:
                case Result.CryptNoRevocationCheck:
                case Result.CryptRevocationOffline:
                case Result.CertificateTimeStamp:
                case Result.SubjectCertExpired:
                case Result.CertificateRevocationFailure: return true;
                default: return false;
            }
        }


        /// <summary>
        /// Field order and types mirror the native trust data structure and are marshalled by
        /// position; do not add, remove or reorder fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private sealed class Data : IDisposable
        {
            /// <summary>
            /// Represents the number of bytes of the current structure, including any embedded pointers or structures.
            /// </summary>
            private readonly int m_StructSize;


            /// <summary>
            /// Address of <example>WINTRUST_POLICY_CALLBACK_INFO</example>. Used to pass data between the application and policy providers.
            /// </summary>
            private readonly IntPtr m_PolicyCallbackData;


            /// <summary>
            /// Address of <example>WIN_TRUST_SUBJECT_FILE</example> structure containing subject information.
            /// </summary>
            private readonly IntPtr m_SIPClientData;


            /// <summary>
            /// A Set of flags that specifies the user interface settings.
            /// </summary>
            /// <remarks>
            /// <see cref="UiChoice.All"/> to show all UI. Opening an authenticode signed file the Explorer way with this setting causes the Windows Security Warning and the Digital Signature Details dialogs to appear. No success dialog is shown.
            /// </remarks>
            private readonly UiChoice m_UIChoice;


            /// <summary>
            /// A flag that specifies the type of certificate revocation to perform.
            /// </summary>
            /// <remarks>
            /// All Authenticode samples seem to only use <see cref="RevocationChecks.WholeChain"/> for this setting.
            /// </remarks>
            private readonly RevocationChecks m_RevocationChecks;


            /// <summary>
            /// A flag that specifies the type of information listed in the union.
            /// </summary>
            /// <remarks>
            /// For Authenticode files, this value probably always is <see cref="UnionChoice.File"/>.
            /// </remarks>
            private readonly UnionChoice m_UnionChoice;


            /// <summary>
            /// A pointer to a <see cref="FileInfo"/> structure that contains information about the file that is being checked.
            /// </summary>
            private readonly SafeUnmanagedMemoryHandle m_FileInfo;


            /// <summary>
            /// A specifies how to manage the state data.
            /// </summary>
            /// <remarks>For Authenticode the caller usually won't use the state information,
            /// so this value is likely always set to <see cref="StateAction.Ignore"/>.
            /// </remarks>
            private readonly StateAction m_StateAction;


            /// <summary>
            /// State data, which will typically be always set to <see cref="IntPtr.Zero"/> for Authenticode.
            /// </summary>
            private readonly IntPtr m_StateData;


            /// <summary>
            /// Reserved for future use and should be <example>null</example>.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            private readonly string m_UrlReference;


            /// <summary>
            /// A flag that specifies actions taken.
            /// </summary>
            private readonly ProvFlags m_ProvFlags;


            /// <summary>
            /// Flags that specifies the user interface context for the function.
            /// </summary>
            /// <remarks>
            /// Authenticode callers will likely always want <see cref="UiContext.Execute"/>, as checking whether a file is signed is an *execute* action, not an installation,
            /// although one could argue that installing an Authenticode signed file is indeed *executing* it.
            /// To differentiate between those two actions one could also use <see cref="UiContext.Install"/> here.
            /// </remarks>
            private readonly UiContext m_UIContext;


            /// <summary>
            /// Initializes a new instance of the <see cref="Data" /> class.
            /// </summary>
            /// <param name="pFilePath">Path of the file to be checked.</param>
            public Data(string pFilePath)
            {
                // The native side reads the size from the first field, so it must be the
                // marshalled size of this class.
                m_StructSize = Marshal.SizeOf(typeof(Data));
                m_PolicyCallbackData = IntPtr.Zero;
                m_SIPClientData = IntPtr.Zero;
                m_UIChoice = UiChoice.None;
                m_RevocationChecks = RevocationChecks.None;
                m_UnionChoice = UnionChoice.File;
                m_StateAction = StateAction.Ignore;
                m_StateData = IntPtr.Zero;
                m_UrlReference = null;
                // Revocation checks on the chain skip the root certificate.
                m_ProvFlags = ProvFlags.RevocationCheckChainExcludeRoot;
                m_UIContext = UiContext.Execute;

                // True for any version above 6.1, and for 6.1 only when a service pack string is
                // present.
                if(Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1 || ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor == 1) && !string.IsNullOrEmpty(Environment.OSVersion.ServicePack))))
                {
                    // Adds the flag that makes older hash algorithms unacceptable on those
                    // versions.
                    m_ProvFlags |= ProvFlags.DisableMd2AndMd4;
                }

                FileInfo lFileInfo = new FileInfo(pFilePath);
                // The native structure stores a pointer, so the file info is copied into co-task
                // memory that the handle below owns and frees.
                IntPtr pFileInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(FileInfo)));
                Marshal.StructureToPtr(lFileInfo, pFileInfo, false);

                m_FileInfo = new SafeUnmanagedMemoryHandle(pFileInfo, true);
            }

            public bool IsDisposed { get; private set; }


            ~Data()
            {
                Dispose(false);
            }


            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }


            private void Dispose(bool pDisposing)
            {
                if(IsDisposed) return;
                // The handle is only released on explicit Dispose; from the finalizer the
                // SafeHandle's own finalizer frees the memory.
                if(pDisposing) m_FileInfo.Dispose();


                IsDisposed = true;
            }
        }


        /// <summary>
        /// Field order mirrors the native file info structure and must stay fixed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class FileInfo
        {
            /// <summary>
            /// Represents the number of bytes of the current structure, including any embedded pointers or structures.
            /// </summary>
            private readonly int m_StructSize;


            /// <summary>
            /// File Path
            /// </summary>
            private readonly string m_FilePath;


            /// <summary>
            /// Handle of a File
            /// </summary>
            private readonly IntPtr m_FileHandle;


            /// <summary>
            /// Reference Identifier
            /// </summary>
            private readonly IntPtr m_KnownSubject;


            /// <summary>
            /// Initializes a new instance of the <see cref="FileInfo"/> class.
            /// </summary>
            /// <param name="pFilePath">File path</param>
            public FileInfo(string pFilePath)
            {
                m_StructSize = Marshal.SizeOf(typeof(FileInfo));
                m_FilePath = pFilePath;
                m_FileHandle = IntPtr.Zero;
                m_KnownSubject = IntPtr.Zero;
            }
        }


        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        private sealed class SafeUnmanagedMemoryHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
        {
            internal SafeUnmanagedMemoryHandle() : base(true) { }


            internal SafeUnmanagedMemoryHandle(IntPtr pPreexistingHandle, bool pOwnsHandle) : base(pOwnsHandle) { SetHandle(pPreexistingHandle); }


            protected override bool ReleaseHandle()
            {
                // Zero means already freed or never set; returning false then reports a failed
                // release.
                if(handle != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(handle);
                    handle = IntPtr.Zero;


                    return true;
                }


                return false;
            }
        }


        private static class NativeMethods
        {
            /// <summary>
            /// The Guid is passed as a pointer to the structure and the Data class by reference,
            /// matching the native signature.
            /// </summary>
            [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
            internal static extern Result WinVerifyTrust([In] IntPtr pCallerWindowsHandle, [In, MarshalAs(UnmanagedType.LPStruct)] Guid pActionGuid, [In] Data pData);
        }


        #region Enums

        [Flags]
        private enum ProvFlags : uint
        {
            UseIe4Trust = 0x00000001,
            NoIe4Chain = 0x00000002,
            NoPolicyUsage = 0x00000004,
            RevocationCheckNone = 0x00000010,
            RevocationCheckEndCert = 0x00000020,
            RevocationCheckChain = 0x00000040,
            RevocationCheckChainExcludeRoot = 0x00000080,
            Safer = 0x00000100,
            HashOnly = 0x00000200,
            UseDefaultOsVersionCheck = 0x00000400,
            LifetimeSigningFlag = 0x00000800,
            CacheOnlyUrlRetrieval = 0x00001000,
            DisableMd2AndMd4 = 0x00002000,
        }


        private enum Result : uint
        {
            Success = 0x00000000,
            ProviderUnknown = 0x800B0001,
            ActionUnknown = 0x800B0002,
            SubjectFormUnknown = 0x800B0003,
            SubjectNotTrusted = 0x800B0004,
            NoSignature = 0x800B0100,
            SubjectExplicitlyDistrusted = 0x800B0111,
            BadDigest = 0x80096010,
            SubjectCertExpired = 0x800B0101,
            /// <summary>
            /// Differs in form from the other 0x800B codes and is not in the accepted list.
            /// </summary>
            SubjectCertificateRevoked = 0x0800B010,
            CryptNoRevocationCheck = 0x80092012,
            CryptRevocationOffline = 0x80092013,
            CertificatePurpose = 0x800B0106,
            CertificateRevoked = 0x800B010C,
            CertificateRevocationFailure = 0x800B010E,
            CertificateWrongUsage = 0x800B0110,
            CertificateTimeStamp = 0x80096005,
        }


        private enum RevocationChecks : uint
        {
            None = 0x00000000,
            WholeChain = 0x00000001,
        }


        private enum StateAction : uint
        {
            Ignore = 0x00000000,
            Verify = 0x00000001,
            Close = 0x00000002,
            AutoCache = 0x00000003,
            AutoCacheFlush = 0x00000004,
        }


        private enum UiChoice : uint
        {
            All = 1,
            None = 2,
            NoBad = 3,
            NoGood = 4,
        }


        private enum UiContext : uint
        {
            Execute = 0,
            Install = 1,
        }


        private enum UnionChoice : uint
        {
            File = 1,
            Catalog = 2,
            Blob = 3,
            Signer = 4,
            Certificate = 5,
        }

        #endregion
    }
}
