using System;
using SSL.Client;
using SSL.Common.Exceptions;
using SSL.Common.Misc;
using Xunit;

namespace OnsiteTests.SSL
{
	public class SSLConnectionTests
	{
		// Schannel is Windows only: the handshake runs down to loading the security DLL, whose failure
		// reaches the caller as SSLException after InitiateHandShake's own clean-up; a second try does the same.
		[Fact]
		public void HandShakeWithoutSchannelEndsInSSLException()
		{
			SSLConnection conn = new SSLConnection();
			conn.DoWrite = delegate(byte[] data, object state) { return true; };
			for (int i = 0; i < 2; i++)
			{
				SSLException e = Assert.Throws<SSLException>(() => conn.InitiateHandShake("127.0.0.1", new byte[20], SecurityProviderProtocol.PROT_TLS1, null));
				Assert.IsAssignableFrom<TypeLoadException>(e.InnerException);
			}
			conn.Dispose();
		}
	}
}
