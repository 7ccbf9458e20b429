using System;

using SSL.Client;
using SSL.Common.Exceptions;
using SSL.Common.Misc;

namespace SSLHandshakeExample
{
	/// <summary>
	/// Example client: starts a TLS handshake with the client certificate of that name from the user's
	/// MY store and prints the length of the first token for the server.
	/// Usage: SSLHandshakeExample.exe server-address client-certificate-name
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			SSLConnection conn = new SSLConnection();
			conn.DoWrite = delegate(byte[] data, object state)
			{
				Console.WriteLine("Token for " + state + ": " + data.Length + " bytes");
				return true;
			};
			try
			{
				conn.InitiateHandShake(args[0], args[1], SecurityProviderProtocol.PROT_TLS1, args[0]);
			}
			catch( SSLException e )
			{
				Console.WriteLine(e);
			}
			conn.Dispose();
		}
	}
}
