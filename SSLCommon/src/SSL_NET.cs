/*
 * Declares the exception types, interop enums and certificate-info struct shared by an SSL client
 * wrapper and an SSL server wrapper, along with the managed halves of those two classes. Both
 * classes hand bytes to the caller through public delegate fields: bytes to be sent go through
 * DoWrite and decrypted data through DoPlainData, each first copied from a native pointer into a
 * new managed array. The server tags every callback with a client Guid so one instance can serve
 * many clients, while each client instance holds a single connection. A client that begins a
 * handshake again disposes and re-initialises itself first, and any SSLException thrown during the
 * handshake disposes the connection before it is rethrown. Dispose and ReleaseResources both
 * suppress finalization and differ only in the flag they pass to Dispose(bool).
 */
namespace SSL.Common.Exceptions {
	using System;
	
	[SerializableAttribute()]
	public class SSLException : ApplicationException {
		
		/// <summary>
		/// The number is appended straight after the message with no separator, so ("Failed: ", 5)
		/// gives "Failed: 5"; a null message yields just "5".
		/// </summary>
		public SSLException(String message, UInt32 error) : 
				base((message + System.Convert.ToString(error))) {
		}
		
		public SSLException(String message, Exception innerException) : 
				base(message, innerException) {
		}
		
		public SSLException(String message) : 
				base(message) {
		}
		
		public SSLException() : 
				base() {
		}
	}
}

namespace SSL.Common.Exceptions {
	using System;
	
	[SerializableAttribute()]
	public sealed class SSLServerFailedToFindExistingClientID : SSLException {
		
		public SSLServerFailedToFindExistingClientID(String message, Exception innerException) : 
				base(message, innerException) {
		}
		
		public SSLServerFailedToFindExistingClientID(String message) : 
				base(message) {
		}
		
		public SSLServerFailedToFindExistingClientID() : 
				base() {
		}
	}
}

namespace SSL.Common.Exceptions {
	using System;
	
	[SerializableAttribute()]
	public sealed class SSLServerDisconnectedException : SSLException {
		
		public SSLServerDisconnectedException(String message, Exception innerException) : 
				base(message, innerException) {
		}
		
		public SSLServerDisconnectedException(String message) : 
				base(message) {
		}
		
		public SSLServerDisconnectedException() : 
				base() {
		}
	}
}

namespace SSL.Common.Exceptions {
	using System;
	
	[SerializableAttribute()]
	public sealed class SSLReadException : SSLException {
		
		public SSLReadException(String message, Exception innerException) : 
				base(message, innerException) {
		}
		
		public SSLReadException(String message) : 
				base(message) {
		}
		
		public SSLReadException() : 
				base() {
		}
	}
}

namespace SSL.Common.Exceptions {
	using System;
	
	[SerializableAttribute()]
	public sealed class SSLSendException : SSLException {
		
		/// <summary>
		/// As in SSLException, the error number is concatenated directly onto the message text.
		/// </summary>
		public SSLSendException(String message, UInt32 error) : 
				base((message + System.Convert.ToString(error))) {
		}
		
		public SSLSendException(String message, Exception innerException) : 
				base(message, innerException) {
		}
		
		public SSLSendException(String message) : 
				base(message) {
		}
		
		public SSLSendException() : 
				base() {
		}
	}
}

namespace SSL.Common.Misc {
	using System;
	
	/// <summary>
	/// Each value is a distinct power of two, so values can be OR-combined into one mask; for
	/// example ISCREQ_CONFIDENTIALITY | ISCREQ_STREAM = 16 + 32768 = 32784. Without a Flags
	/// attribute, ToString on such a combination prints the number.
	/// </summary>
	public enum InitializeSecurityContextRequirements {
		
		ISCREQ_DELEGATE = 1,
		
		ISCREQ_MUTUAL_AUTH = 2,
		
		ISCREQ_REPLAY_DETECT = 4,
		
		ISCREQ_SEQUENCE_DETECT = 8,
		
		ISCREQ_CONFIDENTIALITY = 16,
		
		ISCREQ_USE_SESSION_KEY = 32,
		
		ISCREQ_PROMPT_FOR_CREDS = 64,
		
		ISCREQ_USE_SUPPLIED_CREDS = 128,
		
		ISCREQ_ALLOCATE_MEMORY = 256,
		
		ISCREQ_USE_DCE_STYLE = 512,
		
		ISCREQ_DATAGRAM = 1024,
		
		ISCREQ_CONNECTION = 2048,
		
		ISCREQ_CALL_LEVEL = 4096,
		
		ISCREQ_FRAGMENT_SUPPLIED = 8192,
		
		ISCREQ_EXTENDED_ERROR = 16384,
		
		ISCREQ_STREAM = 32768,
		
		ISCREQ_INTEGRITY = 65536,
		
		ISCREQ_IDENTIFY = 131072,
		
		ISCREQ_NULL_SESSION = 262144,
		
		ISCREQ_MANUAL_CRED_VALIDATION = 524288,
		
		ISCREQ_RESERVED1 = 1048576,
		
		ISCREQ_FRAGMENT_TO_FIT = 2097152,
	}
}

namespace SSL.Common.Misc {
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// Zero means CERT_OK and every named failure is negative, so a success test compares against
	/// CERT_OK rather than checking the sign.
	/// </summary>
	public enum ServerCertChainPolicyStatus {
		
		CERT_OK = 0,
		
		CERT_EXPIRED = -2146762495,
		
		CERT_VALIDITYPERIODNESTING = -2146762494,
		
		CERT_ROLE = -2146762493,
		
		CERT_PATHLENCONST = -2146762492,
		
		CERT_CRITICAL = -2146762491,
		
		CERT_PURPOSE = -2146762490,
		
		CERT_ISSUERCHAINING = -2146762489,
		
		CERT_MALFORMED = -2146762488,
		
		TRUST_NOSIGNATURE = -2146762496,
		
		TRUST_FAIL = -2146762485,
		
		TRUST_EXPLICIT_DISTRUST = -2146762479,
		
		CERT_UNTRUSTEDTESTROOT = -2146762483,
		
		CERT_CHAINING = -2146762486,
		
		CERT_UNTRUSTEDROOT = -2146762487,
		
		CERT_REVOKED = -2146762484,
		
		CERT_REVOCATION_FAILURE = -2146762482,
		
		CERT_CN_NO_MATCH = -2146762481,
		
		CERT_WRONG_USAGE = -2146762480,
		
		CERT_UNTRUSTEDCA = -2146762478,
		
		CERT_INVALID_POLICY = -2146762477,
		
		CERT_INVALID_NAME = -2146762476,
	}
}

namespace SSL.Common.Misc {
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// Sequential layout keeps the declared field order for marshalling. The struct is passed by
	/// value to VerifyServCert and VerifyClientCert, but CertData is an array reference, so the
	/// copy shares its bytes with the original.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential)]
	public struct CeriticateInfo {
		
		public ServerCertChainPolicyStatus PolStatus;
		
		public int CertEncodingType;
		
		public Byte[] CertData;
	}
}

namespace SSL.Common.Misc {
	/// <summary>
	/// The values are bit masks: PROT_SSL3 48 is 32|16 and PROT_TLS1 192 is 128|64, so the two do
	/// not overlap, while PROT_NONE 0 selects neither.
	/// </summary>
	public enum SecurityProviderProtocol {
		
		PROT_NONE = 0,
		
		PROT_SSL3 = 48,
		
		PROT_TLS1 = 192,
	}
}

namespace SSL.Client {
	using System;
	using System.Runtime.CompilerServices;
	using SSL.Common.Misc;
	using System.Runtime.InteropServices;
	using SSL.Common.Exceptions;
	using System.Security.Permissions;
	
	/// <summary>
	/// The U1 attribute marshals the bool as a single byte when the delegate is called through
	/// native code; DispatchSend passes this result back unchanged.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public delegate bool WriteSSL(Byte[] data, Object state);

	public delegate void PlainData(Byte[] data, Object state);

	public delegate void NewCertificate(SSLConnection SSLConn);

	public delegate void VerifyServCert(CeriticateInfo ServCertInfo);

	public delegate void HandShakeSuccess();
}

namespace SSL.Client {
	using System;
	using System.Runtime.CompilerServices;
	using SSL.Common.Misc;
	using System.Runtime.InteropServices;
	using SSL.Common.Exceptions;
	using System.Security.Permissions;
	
	public sealed partial class SSLConnection : IDisposable {
		
		/// <summary>
		/// DispatchSend and DispatchPlainData invoke DoWrite and DoPlainData without a null check,
		/// so both must be assigned before any data flows, or a NullReferenceException results.
		/// </summary>
		public WriteSSL DoWrite;
		
		public PlainData DoPlainData;
		
		public NewCertificate DoRenegotiate;
		
		public VerifyServCert DoServerCertVerify;
		
		public HandShakeSuccess DoHandShakeSuccess;
		
		private bool m_bInHandShake;
		
		/// <summary>
		/// This stays null until the first InitiateHandShake, and a non-null value is the signal
		/// that earlier state exists and must be torn down.
		/// </summary>
		private String m_ServerIP;
		
		private Int32 m_Port;
		
		private unsafe _SCHANNEL_CRED* m_pSChannelCred;
		
		private unsafe _SecHandle* m_phClientCreds;
		
		private unsafe _SecHandle* m_phContext;
		
		private unsafe _SECURITY_FUNCTION_TABLE_A* m_pSecurityFunc;
		
		private unsafe HINSTANCE__* m_hSecurity;
		
		private _SecBuffer m_SecExtraBuffer;
		
		/// <summary>
		/// Init runs here and again after Dispose in InitiateHandShake, which lets one instance be
		/// reused for successive handshakes.
		/// </summary>
		public SSLConnection() {
			Init();
		}
		
		public void InitiateHandShake(String ipAddress, String pstrFilePfx, String pstrPassword, Byte[] thumbPrint, SecurityProviderProtocol prot, Object state) {
			// A repeat call releases the earlier state with Dispose before calling Init as the
			// constructor does, so credentials and context from the previous handshake are not
			// carried over.
			if ((this.m_ServerIP != null)) {
				this.Dispose();
				this.Init();
			}
			// Because this is set before the try, m_ServerIP is non-null even if setup fails, and
			// the next call disposes again.
			this.m_ServerIP = ipAddress;
			try {
				// Credentials are set up before PerformHandShake runs. Only SSLException and its
				// subclasses are caught, so other exception types propagate without Dispose.
				this.SetupCredentials(pstrFilePfx, pstrPassword, thumbPrint, prot);
				this.PerformHandShake(state);
			}
			catch (SSLException ) {
				this.Dispose();
				// A bare throw rethrows the original exception with its stack trace intact.
				throw;
			}
		}
		
		/// <summary>
		/// Same sequence as the overload above, but the credentials come from the client name
		/// rather than a PFX file.
		/// </summary>
		public void InitiateHandShake(String ipAddress, String strClientName, SecurityProviderProtocol prot, Object state) {
			if ((this.m_ServerIP != null)) {
				this.Dispose();
				this.Init();
			}
			this.m_ServerIP = ipAddress;
			try {
				this.SetupCredentials(strClientName, prot);
				this.PerformHandShake(state);
			}
			catch (SSLException ) {
				this.Dispose();
				throw;
			}
		}
		
		/// <summary>
		/// Same sequence again, with the credentials selected by thumbprint alone.
		/// </summary>
		public void InitiateHandShake(String ipAddress, Byte[] thumbPrint, SecurityProviderProtocol prot, Object state) {
			if ((this.m_ServerIP != null)) {
				this.Dispose();
				this.Init();
			}
			this.m_ServerIP = ipAddress;
			try {
				this.SetupCredentials(thumbPrint, prot);
				this.PerformHandShake(state);
			}
			catch (SSLException ) {
				this.Dispose();
				throw;
			}
		}
		
		/// <summary>
		/// Dispose(true) runs first; finalization is suppressed only after it returns.
		/// </summary>
		public void Dispose() {
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool DispatchSend(SByte* data, UInt32 length, Object state) {
			Byte[] buffer = new Byte[length];
			IntPtr pointer = new IntPtr(data);
			Marshal.Copy(pointer, buffer, 0, ((Int32)(length)));
			return this.DoWrite(buffer, state);
		}
		
		/// <summary>
		/// Same copy-then-dispatch as DispatchSend, except the length is already signed and nothing
		/// is returned to the native side.
		/// </summary>
		private unsafe void DispatchPlainData(void* data, Int32 length, Object state) {
			Byte[] buffer = new Byte[length];
			IntPtr pointer = new IntPtr(data);
			Marshal.Copy(pointer, buffer, 0, length);
			this.DoPlainData(buffer, state);
		}
		
		/// <summary>
		/// Unlike Dispose, this suppresses finalization before disposing and passes false to
		/// Dispose(bool).
		/// </summary>
		public void ReleaseResources() {
			System.GC.SuppressFinalize(this);
			this.Dispose(false);
		}
	}
}

namespace SSL.Server {
	using System;
	using System.Runtime.CompilerServices;
	using SSL.Common.Misc;
	using System.Runtime.InteropServices;
	using SSL.Common.Exceptions;
	using System.Security.Permissions;
	
	[return: MarshalAs(UnmanagedType.U1)]
	public delegate bool WriteSSL(Byte[] data, Guid ClientID, Object state);

	public delegate void PlainData(Byte[] data, Guid ClientID, Object state);

	public delegate void VerifyClientCert(CeriticateInfo ClientCertInfo);

	public delegate void HandShakeSuccess(Guid ClientID);
}

namespace SSL.Server {
	using System;
	using System.Runtime.CompilerServices;
	using SSL.Common.Misc;
	using System.Runtime.InteropServices;
	using SSL.Common.Exceptions;
	
	public sealed partial class SSLServer : IDisposable {
		
		/// <summary>
		/// Every server callback carries the client Guid, so the handler can route data for many
		/// connections through one instance.
		/// </summary>
		public WriteSSL DoWrite;
		
		public PlainData DoPlainData;
		
		public VerifyClientCert DoClientCertVerify;
		
		public HandShakeSuccess DoHandShakeSuccess;
		
		private unsafe _RTL_CRITICAL_SECTION* m_pCS;
		
		private unsafe _SCHANNEL_CRED* m_pSChannelCred;
		
		private unsafe _SecHandle* m_phServerCreds;
		
		private unsafe _SECURITY_FUNCTION_TABLE_A* m_pSecurityFunc;
		
		private unsafe HINSTANCE__* m_hSecurity;
		
		private unsafe std.map* m_pID2Clients;
		
		/// <summary>
		/// False until the AskClientForAuth setter is used; there is no getter.
		/// </summary>
		private bool m_bAskClientForAuth;
		
		public void Dispose() {
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		
		public Boolean AskClientForAuth {
			[param: MarshalAs(UnmanagedType.U1)]
			set {
				this.m_bAskClientForAuth = value;
			}
		}
		
		/// <summary>
		/// Same copy as the client's DispatchSend, with clientId passed through to DoWrite
		/// unchanged.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool DispatchSend(SByte* data, UInt32 length, Guid clientId, Object state) {
			Byte[] buffer = new Byte[length];
			IntPtr pointer = new IntPtr(data);
			Marshal.Copy(pointer, buffer, 0, ((Int32)(length)));
			return this.DoWrite(buffer, clientId, state);
		}
		
		/// <summary>
		/// Copies the decrypted bytes and forwards them to DoPlainData along with the client Guid.
		/// </summary>
		private unsafe void DispatchPlainData(void* data, Int32 length, Guid clientId, Object state) {
			Byte[] buffer = new Byte[length];
			IntPtr pointer = new IntPtr(data);
			Marshal.Copy(pointer, buffer, 0, length);
			this.DoPlainData(buffer, clientId, state);
		}
		
		/// <summary>
		/// Maps a status code to readable text. It handles non-positive and positive codes
		/// separately, each by offsetting the code into a small index for a switch.
		/// </summary>
		private String SecurityStateToString(Int32 status) {
			String description;
			Int32 code;
			// Non-positive statuses come here; the one equal to NativeMethods.SEC_E_OK is reported
			// as success.
			if ((status <= 0)) {
				if ((status != NativeMethods.SEC_E_OK)) {
					// The offset turns the error range into an index starting at 0: status
					// -2146893048 gives code 8, SEC_E_INVALID_TOKEN, and -2146893033 gives 23,
					// SEC_E_CONTEXT_EXPIRED. Codes 18 to 22 have no case and fall through to
					// default.
					code = (status + 2146893056);
					switch (code) {
						case 0:
							description = "SEC_E_INSUFFICIENT_MEMORY: Not enough memory is available to complete this request";
							break;
						case 1:
							description = "SEC_E_INVALID_HANDLE: The handle specified is invalid";
							break;
						case 2:
							description = "SEC_E_UNSUPPORTED_FUNCTION: The function requested is not supported";
							break;
						case 3:
							description = "SEC_E_TARGET_UNKNOWN: The specified target is unknown or unreachable";
							break;
						case 4:
							description = "SEC_E_INTERNAL_ERROR: The Local Security Authority cannot be contacted";
							break;
						case 5:
							description = "SEC_E_SECPKG_NOT_FOUND: The requested security package does not exist";
							break;
						case 6:
							description = "SEC_E_NOT_OWNER: The caller is not the owner of the desired credentials";
							break;
						case 7:
							description = "SEC_E_CANNOT_INSTALL: The security package failed to initialize, and cannot be installed";
							break;
						case 8:
							description = "SEC_E_INVALID_TOKEN: The token supplied to the function is invalid";
							break;
						case 9:
							description = "SEC_E_CANNOT_PACK: The security package is not able to marshall the logon buffer,";
							break;
						case 10:
							description = "SEC_E_QOP_NOT_SUPPORTED: The per-message Quality of Protection is not supported by the";
							break;
						case 11:
							description = "SEC_E_NO_IMPERSONATION: The security context does not allow impersonation of the client";
							break;
						case 12:
							description = "SEC_E_LOGON_DENIED: The logon attempt failed";
							break;
						case 13:
							description = "SEC_E_UNKNOWN_CREDENTIALS: The credentials supplied to the package were not";
							break;
						case 14:
							description = "SEC_E_NO_CREDENTIALS: No credentials are available in the security package";
							break;
						case 15:
							description = "SEC_E_MESSAGE_ALTERED: The message supplied for verification has been altered";
							break;
						case 16:
							description = "SEC_E_OUT_OF_SEQUENCE: The message supplied for verification is out of sequence";
							break;
						case 17:
							description = "SEC_E_NO_AUTHENTICATING_AUTHORITY: No authority could be contacted for authentication.";
							break;
						case 23:
							description = "SEC_E_CONTEXT_EXPIRED: The context has expired and can no longer be used.";
							break;
						case 24:
							description = "SEC_E_INCOMPLETE_MESSAGE: The supplied message is incomplete.  The signature was not verified.";
							break;
						default:
							// The unknown text shows the original status rather than the offset
							// code; for example code 18 yields "Unknown -2146893038".
							description = ("Unknown " + System.Convert.ToString(status));
							break;
					}
				}
				else {
					description = "SEC_E_OK: Call completed successfully";
				}
			}
			else {
				// Positive statuses are indexed from SEC_I_CONTINUE_NEEDED, so a status one above
				// it gives SEC_I_COMPLETE_NEEDED. A positive status below it gives a negative code
				// and lands in default.
				code = (status - NativeMethods.SEC_I_CONTINUE_NEEDED);
				switch (code) {
					case 0:
						description = "SEC_I_CONTINUE_NEEDED: The function completed successfully, but must be called";
						break;
					case 1:
						description = "SEC_I_COMPLETE_NEEDED: The function completed successfully, but CompleteToken";
						break;
					case 2:
						description = "SEC_I_COMPLETE_AND_CONTINUE: The function completed successfully, but both CompleteToken";
						break;
					case 3:
						description = "SEC_I_LOCAL_LOGON: The logon was completed, but no network authority was";
						break;
					default:
						description = ("Unknown " + System.Convert.ToString(status));
						break;
				}
			}
			return description;
		}
		
		/// <summary>
		/// As on the client, finalization is suppressed before Dispose(false), whereas Dispose
		/// passes true.
		/// </summary>
		public void ReleaseResources() {
			System.GC.SuppressFinalize(this);
			this.Dispose(false);
		}
	}
}
