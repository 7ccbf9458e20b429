// The native Schannel (SSPI) side of SSL_NET.cs. The handle types are opaque here: the Windows
// security provider is not available, so no handle is ever filled and every step that needs
// Schannel raises SSLException.

internal struct _SCHANNEL_CRED
{
}

internal struct _SecHandle
{
}

internal struct _SECURITY_FUNCTION_TABLE_A
{
}

internal struct HINSTANCE__
{
}

internal struct _SecBuffer
{
}

internal struct _RTL_CRITICAL_SECTION
{
}

namespace std
{
	internal struct bq
	{
	}
}

namespace SSL.Client
{
	using SSL.Common.Exceptions;
	using SSL.Common.Misc;

	public sealed partial class SSLConnection
	{
		private const string NO_SCHANNEL = "The Windows security provider (Schannel) is not available";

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

		private void SetupCredentials(string strFilePfx, string strPassword, byte[] thumbPrint, SecurityProviderProtocol prot)
		{
			throw new SSLException(NO_SCHANNEL);
		}

		private void SetupCredentials(string strClientName, SecurityProviderProtocol prot)
		{
			throw new SSLException(NO_SCHANNEL);
		}

		private void SetupCredentials(byte[] thumbPrint, SecurityProviderProtocol prot)
		{
			throw new SSLException(NO_SCHANNEL);
		}

		private void PerformHandShake(object state)
		{
			throw new SSLException(NO_SCHANNEL);
		}

		private void Dispose(bool bDisposing)
		{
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
			m_pCS = null;
			m_pSChannelCred = null;
			m_phServerCreds = null;
			m_pSecurityFunc = null;
			m_hSecurity = null;
			m_pID2Clients = null;
		}
	}
}
