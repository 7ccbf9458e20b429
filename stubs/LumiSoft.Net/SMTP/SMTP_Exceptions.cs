// Stand-in for LumiSoft.Net (not served by any registry): the exceptions the SMTP proxy throws.
using System;

namespace LumiSoft.Net.SMTP
{
	/// <summary>
	/// Thrown by an SMTP_Server event handler: the command gets a 4xx reply and the session goes on.
	/// </summary>
	public class TemporarilyUnavailableException : Exception
	{
		public TemporarilyUnavailableException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>
	/// A message could not be stored.
	/// </summary>
	public class StoreException : Exception
	{
		public StoreException(string message) : base(message)
		{
		}
	}
}
