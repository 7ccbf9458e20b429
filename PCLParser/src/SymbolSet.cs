/*
 * Pairs a symbol-set display name with its code and converts between lists of these objects and
 * one semicolon-delimited code string. Codes are resolved through PCL.FindSymbolSet, and unknown
 * codes raise InvalidSymbolSetException. Equality, hashing and ordering use the code alone.
 */
using System;
using System.Text;
using System.Collections;

namespace PCLParser
{
	internal class SymbolSet : IComparable
	{
		private string m_strName;
		private string m_strCode;

		internal SymbolSet(string strName, string strCode)
		{
			m_strName = strName;
			m_strCode = strCode;
		}

		internal string Name
		{
			get
			{
				return m_strName;
			}
		}

		internal string Code
		{
			get
			{
				return m_strCode;
			}
		}

		/// <summary>
		/// Joins codes with FIELD_DELIM and no trailing separator, so ASCII and Roman-8 give
		/// "0u;8u" and an empty list gives "".
		/// </summary>
		internal static string ToCodes(IList listSymbolSets)
		{
			StringBuilder sCodes = new StringBuilder();
			foreach (SymbolSet symset in listSymbolSets)
			{
				if ( sCodes.Length > 0 )
				{
					sCodes.Append(PCL.FIELD_DELIM);
				}
				sCodes.Append(symset.Code);
			}
			return sCodes.ToString();
		}

		/// <summary>
		/// Inverse of ToCodes; null or "" gives an empty list. Each piece is trimmed, so "0u; 8u"
		/// resolves, but an empty piece as in "0u;;8u" throws. A delimiter that appears only at
		/// index 0 is not split on.
		/// </summary>
		internal static IList ToSymbolSets(string sCodes)
		{
			ArrayList listSymbolSets = new ArrayList();
			if ( sCodes != null && sCodes.Length > 0 )
			{
				string[] arrSymbols;
				if ( sCodes.IndexOf(PCL.FIELD_DELIM) > 0 )
				{
					arrSymbols = sCodes.Split(PCL.FIELD_DELIM);
				}
				else
				{
					arrSymbols = new String[] { sCodes };
				}

				foreach ( string sCode in arrSymbols )
				{
					SymbolSet symset = PCL.FindSymbolSet(sCode.Trim());
					if ( symset != null )
						listSymbolSets.Add(symset);
					else
                        throw new InvalidSymbolSetException(sCode);
				}
			}
			return listSymbolSets;
		}

		/// <summary>
		/// Matches on code only; any other argument is compared with the code directly, so a set
		/// equals its code string when the set is the receiver.
		/// </summary>
		public override bool Equals(object obj)
		{
			if ( obj is SymbolSet )
				return m_strCode.Equals(((SymbolSet)obj).Code);
			else
				return m_strCode.Equals(obj);
		}

		public override string ToString()
		{
			return m_strName;
		}

		public override int GetHashCode()
		{
			return m_strCode.GetHashCode();
		}

		//IComparable members
		public int CompareTo(object obj)
		{
			// String.Compare is culture-sensitive; a null obj throws NullReferenceException from
			// obj.ToString().
			if ( obj is SymbolSet )
				return String.Compare(m_strCode, ((SymbolSet)obj).Code);
			else
				return String.Compare(m_strCode, obj.ToString());
		}
	}



    /// <summary>
    /// The code is written under the key "Code" and read back by the protected constructor, so
    /// Message survives serialization.
    /// </summary>
    [Serializable]
    public class InvalidSymbolSetException : Exception
    {
	    String m_sCode;

	    public InvalidSymbolSetException(String sCode)
	    {
            m_sCode = sCode;
		}

	    protected InvalidSymbolSetException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
	    {
		    m_sCode = info.GetString("Code");
	    }

	    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
	    {
		    base.GetObjectData(info, context);
		    info.AddValue("Code", m_sCode);
	    }

        public override string Message
	    {
		    get
		    {
			    return "Invalid symbol set " + m_sCode; // $NON-NLS-1$
		    }
	    }
    }
}
