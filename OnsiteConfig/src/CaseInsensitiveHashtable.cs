using System;
using System.Collections;
using System.Runtime.Serialization;

namespace com.welnotia.ixmefen
{
	/// <summary>
	/// Field name -> values table whose keys ignore case. Serializable, as it crosses into the
	/// parser AppDomain and back.
	/// </summary>
	[Serializable]
	public class CaseInsensitiveHashtable : Hashtable
	{
		public CaseInsensitiveHashtable() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		protected CaseInsensitiveHashtable(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
