// The native Schannel (SSPI) side of SSL_NET.cs: the Windows structures it holds, the calls into
// kernel32, crypt32 and the function table of the security DLL, and the members SSL_NET.cs calls.
// Schannel is part of Windows. Elsewhere kernel32 is missing, so loading the security DLL fails
// and the caller gets SSLException.

using System;
using System.IO;
using System.Runtime.InteropServices;
using SSL.Common.Exceptions;
using SSL.Common.Misc;

/// <summary>
/// Two pointer-sized words matching the SSPI handle used for both credentials and contexts. It is
/// kept on the unmanaged heap so its address stays valid between calls.
/// </summary>
internal struct _SecHandle
{
	public IntPtr dwLower;
	public IntPtr dwUpper;
}

/// <summary>
/// Must match the native SecBuffer field for field. pvBuffer is filled by SSPI when
/// ISC_REQ_ALLOCATE_MEMORY is asked for.
/// </summary>
internal unsafe struct _SecBuffer
{
	public uint cbBuffer;
	public uint BufferType;
	public void* pvBuffer;
}

/// <summary>
/// Describes cBuffers consecutive _SecBuffer entries starting at pBuffers.
/// </summary>
internal unsafe struct _SecBufferDesc
{
	public uint ulVersion;
	public uint cBuffers;
	public _SecBuffer* pBuffers;
}

/// <summary>
/// Laid out like the native SCHANNEL_CRED. SetupCredentials sets only the version, the single
/// certificate and the protocol bits, and every other field must be zero.
/// </summary>
internal unsafe struct _SCHANNEL_CRED
{
	public uint dwVersion;
	public uint cCreds;
	public _CERT_CONTEXT** paCred;
	public void* hRootStore;
	public uint cMappers;
	public void* aphMappers;
	public uint cSupportedAlgs;
	public uint* palgSupportedAlgs;
	public uint grbitEnabledProtocols;
	public uint dwMinimumCipherStrength;
	public uint dwMaximumCipherStrength;
	public uint dwSessionLifespan;
	public uint dwFlags;
	public uint dwCredFormat;
}

internal unsafe struct _CRYPTOAPI_BLOB
{
	public uint cbData;
	public byte* pbData;
}

/// <summary>
/// Only read through the pointer crypt32 returns, so it ends at the last field used.
/// </summary>
internal unsafe struct _CERT_CONTEXT
{
	public uint dwCertEncodingType;
	public byte* pbCertEncoded;
	public uint cbCertEncoded;
	public void* pCertInfo;
	public void* hCertStore;
}

/// <summary>
/// Only read through the pointer InitSecurityInterfaceA returns, so it ends at the last entry called.
/// </summary>
internal struct _SECURITY_FUNCTION_TABLE_A
{
	public uint dwVersion;
	public IntPtr EnumerateSecurityPackagesA;
	public IntPtr QueryCredentialsAttributesA;
	public IntPtr AcquireCredentialsHandleA;
	public IntPtr FreeCredentialsHandle;
	public IntPtr Reserved2;
	public IntPtr InitializeSecurityContextA;
	public IntPtr AcceptSecurityContext;
	public IntPtr CompleteAuthToken;
	public IntPtr DeleteSecurityContext;
	public IntPtr ApplyControlToken;
	public IntPtr QueryContextAttributesA;
	public IntPtr ImpersonateSecurityContext;
	public IntPtr RevertSecurityContext;
	public IntPtr MakeSignature;
	public IntPtr VerifySignature;
	public IntPtr FreeContextBuffer;
}

/// <summary>
/// Only ever used through a pointer as a module handle and never dereferenced.
/// </summary>
internal struct HINSTANCE__
{
	public int unused;
}

/// <summary>
/// Native critical section layout. SSLServer allocates it with AllocHGlobal and must call
/// DeleteCriticalSection before freeing it.
/// </summary>
internal unsafe struct _RTL_CRITICAL_SECTION
{
	public void* DebugInfo;
	public int LockCount;
	public int RecursionCount;
	public void* OwningThread;
	public void* LockSemaphore;
	public UIntPtr SpinCount;
}

namespace std
{
	/// <summary>
	/// The server's map of client IDs to their contexts (a C++ std::map): nothing in the shell fills it.
	/// </summary>
	internal struct map
	{
	}
}

internal static unsafe class NativeMethods
{
	internal const int SEC_E_OK = 0;
	internal const int SEC_I_CONTINUE_NEEDED = 590610;
	/// <summary>
	/// Package name given to AcquireCredentialsHandleA to select Schannel.
	/// </summary>
	internal const string UNISP_NAME_A = "Microsoft Unified Security Protocol Provider";
	internal const uint SECPKG_CRED_OUTBOUND = 2;
	internal const uint SCHANNEL_CRED_VERSION = 4;
	internal const uint SECBUFFER_VERSION = 0;
	internal const uint SECBUFFER_TOKEN = 2;
	/// <summary>
	/// Ored with PKCS_7_ASN_ENCODING as the encoding argument of CertFindCertificateInStore.
	/// </summary>
	internal const uint X509_ASN_ENCODING = 1;
	internal const uint PKCS_7_ASN_ENCODING = 65536;
	internal const uint CERT_FIND_HASH = 65536;
	internal const uint CERT_FIND_SUBJECT_STR_W = 524295;

	#region The entries of the security DLL's function table
	/// <summary>
	/// These delegates mirror entries of the function table. Each call turns the stored pointer
	/// into a delegate with GetDelegateForFunctionPointer, and string arguments marshal as ANSI to
	/// suit the A entries.
	/// </summary>
	internal delegate _SECURITY_FUNCTION_TABLE_A* INIT_SECURITY_INTERFACE_A();

	internal delegate int ACQUIRE_CREDENTIALS_HANDLE_FN_A(string pszPrincipal, string pszPackage, uint fCredentialUse, void* pvLogonId, void* pAuthData, void* pGetKeyFn, void* pvGetKeyArgument, _SecHandle* phCredential, long* ptsExpiry);

	internal delegate int FREE_CREDENTIALS_HANDLE_FN(_SecHandle* phCredential);

	internal delegate int INITIALIZE_SECURITY_CONTEXT_FN_A(_SecHandle* phCredential, _SecHandle* phContext, string pszTargetName, uint fContextReq, uint Reserved1, uint TargetDataRep, _SecBufferDesc* pInput, uint Reserved2, _SecHandle* phNewContext, _SecBufferDesc* pOutput, uint* pfContextAttr, long* ptsExpiry);

	internal delegate int DELETE_SECURITY_CONTEXT_FN(_SecHandle* phContext);

	internal delegate int FREE_CONTEXT_BUFFER_FN(void* pvContextBuffer);
	#endregion

	#region kernel32 and crypt32
	/// <summary>
	/// SetLastError lets the caller read the Win32 error with Marshal.GetLastWin32Error when the
	/// result is null.
	/// </summary>
	[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
	internal static extern HINSTANCE__* LoadLibrary(string lpLibFileName);

	[DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
	internal static extern IntPtr GetProcAddress(HINSTANCE__* hModule, string lpProcName);

	[DllImport("kernel32.dll")]
	internal static extern int FreeLibrary(HINSTANCE__* hLibModule);

	[DllImport("kernel32.dll")]
	internal static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* lpCriticalSection);

	/// <summary>
	/// Unicode because the PFX password is a wide string. It returns a new store handle, or null on
	/// failure.
	/// </summary>
	[DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	internal static extern void* PFXImportCertStore(_CRYPTOAPI_BLOB* pPFX, string szPassword, uint dwFlags);

	/// <summary>
	/// Opens the current user's personal store when given "MY", or returns null on failure.
	/// </summary>
	[DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	internal static extern void* CertOpenSystemStore(IntPtr hProv, string szSubsystemProtocol);

	/// <summary>
	/// A null pPrevCertContext returns the first matching certificate.
	/// </summary>
	[DllImport("crypt32.dll", SetLastError = true)]
	internal static extern _CERT_CONTEXT* CertFindCertificateInStore(void* hCertStore, uint dwCertEncodingType, uint dwFindFlags, uint dwFindType, void* pvFindPara, _CERT_CONTEXT* pPrevCertContext);

	[DllImport("crypt32.dll")]
	internal static extern int CertFreeCertificateContext(_CERT_CONTEXT* pCertContext);

	[DllImport("crypt32.dll")]
	internal static extern int CertCloseStore(void* hCertStore, uint dwFlags);
	#endregion

	/// <summary>
	/// Frees what setting up credentials acquired, for the client and the server alike: the
	/// credentials handle, the certificate kept in the Schannel credential and its store, and the
	/// security DLL.
	/// </summary>
	internal static void Release(_SECURITY_FUNCTION_TABLE_A* pSecurityFunc, _SecHandle* phCreds, _SCHANNEL_CRED* pSChannelCred, HINSTANCE__* hSecurity)
	{
		// Each part is freed only when its pointer is set, so a setup that failed midway releases
		// just what it got. Release does not null the fields, and callers must reset them or a
		// second call frees twice.
		if (phCreds != null)
		{
			// Calls through the function table, so pSecurityFunc must still be loaded; phCreds is
			// set only after LoadSecurity has filled it.
			Marshal.GetDelegateForFunctionPointer<FREE_CREDENTIALS_HANDLE_FN>(pSecurityFunc->FreeCredentialsHandle)(phCreds);
			Marshal.FreeHGlobal((IntPtr)phCreds);
		}
		if (pSChannelCred != null)
		{
			// The store handle is read from the certificate context before the context is freed,
			// because the pointer may not be used afterwards.
			void* hStore = pSChannelCred->paCred[0]->hCertStore;
			CertFreeCertificateContext(pSChannelCred->paCred[0]);
			CertCloseStore(hStore, 0);
			Marshal.FreeHGlobal((IntPtr)pSChannelCred->paCred);
			Marshal.FreeHGlobal((IntPtr)pSChannelCred);
		}
		if (hSecurity != null)
		{
			// Unloaded last, since the function table and every entry called above live in this
			// DLL.
			FreeLibrary(hSecurity);
		}
	}
}

namespace SSL.Client
{
	public sealed partial class SSLConnection
	{
		/// <summary>
		/// Puts every native pointer back to null. Dispose calls it after freeing, so a second
		/// Dispose finds nothing to free.
		/// </summary>
		private unsafe void Init()
		{
			m_bInHandShake = false;
			m_ServerIP = null;
			m_pSChannelCred = null;
			m_phClientCreds = null;
			m_phContext = null;
			m_pSecurityFunc = null;
			m_hSecurity = null;
			m_SecExtraBuffer = new _SecBuffer();
		}

		private unsafe void SetupCredentials(string strFilePfx, string strPassword, byte[] thumbPrint, SecurityProviderProtocol prot)
		{
			// The whole PFX file is read before the DLL is loaded. A missing file therefore throws
			// before anything native is held.
			byte[] pfx = File.ReadAllBytes(strFilePfx);
			LoadSecurity();
			// Pinning keeps both arrays in place while crypt32 reads them through the blobs.
			fixed (byte* pbPfx = pfx, pbThumbPrint = thumbPrint)
			{
				_CRYPTOAPI_BLOB blobPfx = new _CRYPTOAPI_BLOB { cbData = (uint)pfx.Length, pbData = pbPfx };
				_CRYPTOAPI_BLOB blobThumbPrint = new _CRYPTOAPI_BLOB { cbData = (uint)thumbPrint.Length, pbData = pbThumbPrint };
				// The store comes from the PFX, and the certificate is searched by its hash.
				SetupCredentials(NativeMethods.PFXImportCertStore(&blobPfx, strPassword, 0), NativeMethods.CERT_FIND_HASH, &blobThumbPrint, prot);
			}
		}

		private unsafe void SetupCredentials(string strClientName, SecurityProviderProtocol prot)
		{
			LoadSecurity();
			// A pinned string gives a null-terminated UTF-16 pointer, as the wide subject search
			// needs. It matches a certificate whose subject contains this text.
			fixed (char* pszClientName = strClientName)
			{
				SetupCredentials(NativeMethods.CertOpenSystemStore(IntPtr.Zero, "MY"), NativeMethods.CERT_FIND_SUBJECT_STR_W, pszClientName, prot);
			}
		}

		private unsafe void SetupCredentials(byte[] thumbPrint, SecurityProviderProtocol prot)
		{
			LoadSecurity();
			fixed (byte* pbThumbPrint = thumbPrint)
			{
				_CRYPTOAPI_BLOB blobThumbPrint = new _CRYPTOAPI_BLOB { cbData = (uint)thumbPrint.Length, pbData = pbThumbPrint };
				SetupCredentials(NativeMethods.CertOpenSystemStore(IntPtr.Zero, "MY"), NativeMethods.CERT_FIND_HASH, &blobThumbPrint, prot);
			}
		}

		/// <summary>
		/// Loads the security DLL and takes its function table. Off Windows there is no kernel32 to
		/// load it with: that P/Invoke failure is reported as SSLException too.
		/// </summary>
		private unsafe void LoadSecurity()
		{
			try
			{
				m_hSecurity = NativeMethods.LoadLibrary("secur32.dll");
				// A null handle means LoadLibrary failed, and the saved Win32 error goes into the
				// exception.
				if (m_hSecurity == null)
				{
					throw new SSLException("Error loading secur32.dll: ", (uint)Marshal.GetLastWin32Error());
				}
				IntPtr pfnInit = NativeMethods.GetProcAddress(m_hSecurity, "InitSecurityInterfaceA");
				// InitSecurityInterfaceA returns a pointer to a table owned by the loaded DLL,
				// which stays usable only until FreeLibrary.
				m_pSecurityFunc = Marshal.GetDelegateForFunctionPointer<NativeMethods.INIT_SECURITY_INTERFACE_A>(pfnInit)();
			}
			catch (TypeLoadException e)
			{
				throw new SSLException("The Windows security provider (Schannel) is not available", e);
			}
		}

		/// <summary>
		/// Finds the client certificate in the opened store, keeps it in the Schannel credential with
		/// the protocol asked for, and acquires outbound credentials with it. The store stays open
		/// until Dispose frees the certificate.
		/// </summary>
		private unsafe void SetupCredentials(void* hStore, uint dwFindType, void* pvFindPara, SecurityProviderProtocol prot)
		{
			// A null store means PFXImportCertStore or CertOpenSystemStore failed, and the saved
			// last error belongs to that call.
			if (hStore == null)
			{
				throw new SSLException("Error opening the certificate store: ", (uint)Marshal.GetLastWin32Error());
			}
			_CERT_CONTEXT* pCert = NativeMethods.CertFindCertificateInStore(hStore, NativeMethods.X509_ASN_ENCODING | NativeMethods.PKCS_7_ASN_ENCODING, 0, dwFindType, pvFindPara, null);
			if (pCert == null)
			{
				// The error is captured before the store is closed.
				uint dwError = (uint)Marshal.GetLastWin32Error();
				// Closed here because no certificate holds it. On success it stays open until
				// Release closes it through hCertStore.
				NativeMethods.CertCloseStore(hStore, 0);
				throw new SSLException("Error finding the client certificate: ", dwError);
			}
			// AllocHGlobal leaves memory uninitialised, so the struct is zeroed at once so that
			// every unused field reads as zero.
			m_pSChannelCred = (_SCHANNEL_CRED*)Marshal.AllocHGlobal(sizeof(_SCHANNEL_CRED));
			*m_pSChannelCred = new _SCHANNEL_CRED();
			m_pSChannelCred->dwVersion = NativeMethods.SCHANNEL_CRED_VERSION;
			m_pSChannelCred->cCreds = 1;
			m_pSChannelCred->paCred = (_CERT_CONTEXT**)Marshal.AllocHGlobal(sizeof(_CERT_CONTEXT*));
			m_pSChannelCred->paCred[0] = pCert;
			// The SecurityProviderProtocol value is passed through unchanged as the enabled
			// protocol bits.
			m_pSChannelCred->grbitEnabledProtocols = (uint)prot;
			_SecHandle hCreds;
			int status = Marshal.GetDelegateForFunctionPointer<NativeMethods.ACQUIRE_CREDENTIALS_HANDLE_FN_A>(m_pSecurityFunc->AcquireCredentialsHandleA)(
				null, NativeMethods.UNISP_NAME_A, NativeMethods.SECPKG_CRED_OUTBOUND, null, m_pSChannelCred, null, null, &hCreds, null);
			// On failure m_pSChannelCred is already set, so Dispose still frees the certificate,
			// its store and the struct.
			if (status != NativeMethods.SEC_E_OK)
			{
				throw new SSLException("AcquireCredentialsHandle failed: ", (uint)status);
			}
			// Copied to the heap because hCreds lives on this stack frame, and later calls need a
			// stable pointer.
			m_phClientCreds = (_SecHandle*)Marshal.AllocHGlobal(sizeof(_SecHandle));
			*m_phClientCreds = hCreds;
		}

		/// <summary>
		/// The first leg of the handshake: the token InitializeSecurityContext makes for the server
		/// goes to the peer through DoWrite. The server certificate is checked by the caller
		/// (DoServerCertVerify), hence manual validation.
		/// </summary>
		private unsafe void PerformHandShake(object state)
		{
			// A single token buffer. ISC_REQ_ALLOCATE_MEMORY makes SSPI allocate pvBuffer, which
			// is handed back through FreeContextBuffer.
			_SecBuffer outBuffer = new _SecBuffer();
			outBuffer.BufferType = NativeMethods.SECBUFFER_TOKEN;
			_SecBufferDesc outBufferDesc = new _SecBufferDesc();
			outBufferDesc.ulVersion = NativeMethods.SECBUFFER_VERSION;
			outBufferDesc.cBuffers = 1;
			outBufferDesc.pBuffers = &outBuffer;
			_SecHandle hContext;
			uint fContextAttr;
			InitializeSecurityContextRequirements req = InitializeSecurityContextRequirements.ISCREQ_SEQUENCE_DETECT
				| InitializeSecurityContextRequirements.ISCREQ_REPLAY_DETECT | InitializeSecurityContextRequirements.ISCREQ_CONFIDENTIALITY
				| InitializeSecurityContextRequirements.ISCREQ_EXTENDED_ERROR | InitializeSecurityContextRequirements.ISCREQ_ALLOCATE_MEMORY
				| InitializeSecurityContextRequirements.ISCREQ_STREAM | InitializeSecurityContextRequirements.ISCREQ_MANUAL_CRED_VALIDATION;
			// A null context and a null input mark the first call, with m_ServerIP as the target
			// name.
			int status = Marshal.GetDelegateForFunctionPointer<NativeMethods.INITIALIZE_SECURITY_CONTEXT_FN_A>(m_pSecurityFunc->InitializeSecurityContextA)(
				m_phClientCreds, null, m_ServerIP, (uint)req, 0, 0, null, 0, &hContext, &outBufferDesc, &fContextAttr, null);
			// The first leg must ask to continue. Any other status, SEC_E_OK included, is treated
			// as a failure.
			if (status != NativeMethods.SEC_I_CONTINUE_NEEDED)
			{
				throw new SSLException("InitializeSecurityContext failed: ", (uint)status);
			}
			m_phContext = (_SecHandle*)Marshal.AllocHGlobal(sizeof(_SecHandle));
			*m_phContext = hContext;
			// The result of DispatchSend becomes m_bInHandShake.
			m_bInHandShake = DispatchSend((sbyte*)outBuffer.pvBuffer, outBuffer.cbBuffer, state);
			// The token is freed once DispatchSend returns, so it must have been used by then.
			Marshal.GetDelegateForFunctionPointer<NativeMethods.FREE_CONTEXT_BUFFER_FN>(m_pSecurityFunc->FreeContextBuffer)(outBuffer.pvBuffer);
		}

		private unsafe void Dispose(bool bDisposing)
		{
			if (m_phContext != null)
			{
				// The context is deleted before Release frees the credentials and unloads the DLL
				// that holds this entry.
				Marshal.GetDelegateForFunctionPointer<NativeMethods.DELETE_SECURITY_CONTEXT_FN>(m_pSecurityFunc->DeleteSecurityContext)(m_phContext);
				Marshal.FreeHGlobal((IntPtr)m_phContext);
			}
			NativeMethods.Release(m_pSecurityFunc, m_phClientCreds, m_pSChannelCred, m_hSecurity);
			// Clearing the fields makes a repeated Dispose harmless.
			Init();
		}
	}
}

namespace SSL.Server
{
	public sealed partial class SSLServer
	{
		private unsafe void Dispose(bool bDisposing)
		{
			NativeMethods.Release(m_pSecurityFunc, m_phServerCreds, m_pSChannelCred, m_hSecurity);
			if (m_pCS != null)
			{
				// The critical section is deleted before its memory goes back to the heap.
				NativeMethods.DeleteCriticalSection(m_pCS);
				Marshal.FreeHGlobal((IntPtr)m_pCS);
			}
			// Every pointer is nulled after freeing, so a second Dispose frees nothing again.
			m_pCS = null;
			m_pSChannelCred = null;
			m_phServerCreds = null;
			m_pSecurityFunc = null;
			m_hSecurity = null;
			m_pID2Clients = null;
		}
	}
}
