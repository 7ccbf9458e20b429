/*
 * Loads a PFX file into a temporary Windows certificate store through crypt32 and hands its
 * certificates out as X509Certificate objects. The constructor reads the whole file into unmanaged
 * memory, checks that it is a PFX blob and imports it with the given password. Success sets the
 * valid flag; otherwise an error message is kept. EnumCerts reads the store only when it is valid
 * and caches what it finds, and the finalizer closes the store handle.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Collections;

namespace com.welnotia.ixmefen.OnsiteController
{
	internal class PfxCertStore
	{
		#region DllImports

		private const uint CRYPT_EXPORTABLE= 0x00000001;
		private const uint CRYPT_USER_PROTECTED = 0x00000002;
		private const uint CRYPT_MACHINE_KEYSET = 0x00000020;
		private const uint CRYPT_USER_KEYSET = 0x00001000;
		private const uint CERT_KEY_PROV_INFO_PROP_ID=2;
		private const uint X509_ASN_ENCODING=0x00000001;
		private const uint PKCS_7_ASN_ENCODING=0x00010000;
		private const uint RSA_CSP_PUBLICKEYBLOB=19;
		/// <summary>
		/// Combined encoding flags, 0x00000001 | 0x00010000 = 0x00010001.
		/// </summary>
		private const uint ENCODING_TYPE=X509_ASN_ENCODING|PKCS_7_ASN_ENCODING;

		[DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern bool CryptAcquireContext(ref IntPtr hProv, string pszContainer,
			string pszProvider, uint dwProvType, uint dwFlags);     

		[DllImport("crypt32.dll")]
		public static extern  bool CryptDecodeObject(uint CertEncodingType, uint lpszStructType,
			byte[] pbEncoded, uint cbEncoded, uint flags,[In,Out]byte[] pvStructInfo, ref uint cbStructInfo); 

		[DllImport("crypt32.dll", SetLastError=true)] 
		public static extern bool CertCloseStore(IntPtr hCertStore, uint dwFlags);
		
		[DllImport("crypt32.dll", SetLastError=true)]
		public static extern bool CertFreeCertificateContext(IntPtr hCertStore);

		[DllImport("crypt32.dll", SetLastError=true)]
		public static extern IntPtr CertEnumCertificatesInStore(IntPtr hCertStore, IntPtr pPrevCertContext);

		[DllImport("crypt32.dll", SetLastError=true)]
		public static extern bool CertGetCertificateContextProperty(IntPtr pCertContext, uint dwPropId,
			IntPtr pvData, ref uint pcbData);

		[DllImport("crypt32.dll", SetLastError=true)]
		public static extern IntPtr PFXImportCertStore(ref CRYPT_DATA_BLOB pPfx, [MarshalAs(UnmanagedType.LPWStr)]string szPassword,uint dwFlags);

		[DllImport("crypt32.dll", SetLastError=true)]
		public static extern bool PFXVerifyPassword(ref CRYPT_DATA_BLOB pPfx, [MarshalAs(UnmanagedType.LPWStr)] string szPassword, uint dwFlags);

		[DllImport("crypt32.dll", SetLastError=true)]
		public static extern bool PFXIsPFXBlob(ref CRYPT_DATA_BLOB pPfx);

		#endregion

		#region Member Variables
		int m_nError = 0;
		string m_sError = null;
		IntPtr m_hCertStore = IntPtr.Zero;
		/// <summary>
		/// Indexed by provider type number, so index 1 is PROV_RSA_FULL and 24 is PROV_RSA_AES;
		/// numbers without a name hold null.
		/// </summary>
		string[] CSPTypes = new string[]{null,
										  "PROV_RSA_FULL","PROV_RSA_SIG","PROV_DSS","PROV_FORTEZZA",
										  "PROV_MS_EXCHANGE","PROV_SSL",null,null,null,null,null,"PROV_RSA_SCHANNEL",
										  "PROV_DSS_DH","PROV_EC_ECDSA_SIG","PROV_EC_ECNRA_SIG","PROV_EC_ECDSA_FULL","PROV_EC_ECNRA_FULL",
										  "PROV_DH_SCHANNEL",null,"PROV_SPYRUS_LYNKS","PROV_RNG","PROV_INTEL_SEC","PROV_REPLACE_OWF","PROV_RSA_AES"};
		/// <summary>
		/// Indexed by key spec number: 1 is AT_KEYEXCHANGE and 2 is AT_SIGNATURE.
		/// </summary>
		string[] keyspecs = new string[]{null, "AT_KEYEXCHANGE", "AT_SIGNATURE"};
		private bool m_bValid = false;
		/// <summary>
		/// Cache of certificates filled by EnumCerts and reused on later calls.
		/// </summary>
		ArrayList m_ListCerts = new ArrayList();
		#endregion

		//------------------------------------------------------------
		internal PfxCertStore(string sFile,string sPassword)
		{
			FileInfo fi = new FileInfo(sFile);
			if(fi.Exists)
			{
				byte[] pfxBytes = null;
				using(FileStream fs = new FileStream(sFile, FileMode.Open, FileAccess.Read))
				{
					// The buffer is sized from the file length read before the stream was opened.
					pfxBytes = new byte[fi.Length];
					fs.Read(pfxBytes,0,pfxBytes.Length);
				}
				CRYPT_DATA_BLOB bl = new CRYPT_DATA_BLOB();
				bl.cbData = pfxBytes.Length;
				// The PFX functions take a CRYPT_DATA_BLOB that points at unmanaged memory, so the
				// bytes are copied there first.
				bl.pbData = Marshal.AllocHGlobal(pfxBytes.Length);
				Marshal.Copy(pfxBytes, 0, bl.pbData, pfxBytes.Length);
				if(PFXIsPFXBlob(ref bl))
				{
					// CRYPT_USER_KEYSET puts any imported private keys in the current user's key
					// set. A wrong password gives a zero handle.
					m_hCertStore = PFXImportCertStore(ref bl,sPassword,PfxCertStore.CRYPT_USER_KEYSET);
					if(m_hCertStore != IntPtr.Zero)
					{
						m_bValid = true;
					}
					else
					{
						// Calls the private GetLastError, which turns the Win32 error from the
						// failed import into text.
						GetLastError();
					}
					Marshal.FreeHGlobal(bl.pbData);
				}
				else
				{
					m_sError = "Not a PFX file";
				}
			}
			else
			{
				m_sError = "File does not exist";
			}
		}

		/// <summary>
		/// Closes the store only if an import produced a handle, so the store stays open until the
		/// object is finalized.
		/// </summary>
		~PfxCertStore()
		{
			if(m_hCertStore != IntPtr.Zero)
			{
				CertCloseStore(m_hCertStore,0);
			}
		}

		//-------------------------------------------------------
		internal void EnumCerts(out X509Certificate[] certs)
		{
			// Enumerates only while the cache is empty, so a valid store with no certificates is
			// read again on every call.
			if(m_bValid && m_ListCerts.Count == 0)
			{
				IntPtr pCurCertContext = IntPtr.Zero;
				// Each call takes the previous context and returns the next one; the loop ends
				// when zero comes back.
				while((pCurCertContext = CertEnumCertificatesInStore(m_hCertStore,pCurCertContext)) != IntPtr.Zero)
				{
					X509Certificate cert = new X509Certificate(pCurCertContext);
					m_ListCerts.Add(cert);
				}
				CertFreeCertificateContext(pCurCertContext);
			}
			// Returns an empty array when the store is invalid.
			certs = (X509Certificate[])m_ListCerts.ToArray(typeof(X509Certificate));
		}

		//-------------------------------------------------------
		private void GetLastError()
		{
			// get the last error and display a meaningful message
			m_nError = Marshal.GetLastWin32Error();
			// Win32Exception supplies the system message text for the error code.
			Win32Exception ex = new Win32Exception(m_nError);
			m_sError = ex.Message;
		}

		#region Properties
		//-------------------------------------------------------
		internal bool Valid
		{
			get
			{
				return m_bValid;
			}
		}

		//-------------------------------------------------------
		internal string ErrorMsg
		{
			get
			{
				// Null after a successful import; otherwise one of the fixed messages or the
				// system text.
				return m_sError;
			}
		}

		#endregion
	}
}
