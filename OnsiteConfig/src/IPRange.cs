/*
 * Represents either one IPv4 address or a block given by an address plus prefix length, and
 * answers whether another address falls inside it. Range bounds are computed on demand by turning
 * the address into a 32-bit value in a long, masking it, and rebuilding an address from its
 * dotted-decimal text. For prefixes shorter than 31, Min and Max skip the block's first and last
 * addresses.
 */
using System;
using System.Net;
using System.Text;

namespace com.welnotia.config
{
	/// <summary>
	/// An IPv4 address, optionally with a prefix length; the arithmetic assumes four-byte
	/// addresses.
	/// </summary>
	public class IPRange
	{
		private IPAddress m_IPAddress;
		private bool m_bRange;
		/// <summary>
		/// Only meaningful when m_bRange is true; the single-address constructor leaves it at 0.
		/// </summary>
		private int m_nMaskLen;

		public IPRange(IPAddress addr) { m_IPAddress = addr; m_bRange = false; }
		/// <summary>
		/// nMaskLen is expected in 0..32.
		/// </summary>
		public IPRange(IPAddress addr, int nMaskLen) { m_IPAddress = addr; m_nMaskLen = nMaskLen; m_bRange = true; }
		public IPRange(IPAddress addr, IPAddress mask) { m_IPAddress = addr; m_nMaskLen = GetMaskLength(mask); m_bRange = true; }
		public bool	Range { get { return m_bRange; } }
		public IPAddress Address { get { return m_IPAddress; } }
		public IPAddress Mask
		{
			get
			{
				if(m_bRange)
					return GetAddress(GetMaskLong(m_nMaskLen));
				return null;
			}
		}

		public IPAddress Min
		{
			get
			{
				if(m_bRange)
				{
					long lMask = GetMaskLong(m_nMaskLen);
					long lValue = lMask & GetLong(m_IPAddress);
					if(m_nMaskLen < 31)
						lValue++;
					return GetAddress(lValue);
				}
				else
					return Address;
			}
		}
		public IPAddress Max
		{
			get
			{
				if(m_bRange)
				{
					long lMask = GetMaskLong(m_nMaskLen);
					long lMaskNeg = (long) Math.Pow(2, 32-m_nMaskLen) - 1;
					long lValue = (GetLong(m_IPAddress) & lMask) | lMaskNeg;
					if(m_nMaskLen < 31)
						lValue--;
					return GetAddress(lValue);
				}
				else
					return Address;
			}
		}

		public override string ToString()
		{
			if(m_bRange)
				return Min.ToString() + " -> " + Max.ToString();
			else
				return m_IPAddress.ToString();
		}

		/// <summary>
		/// Check if ip-address is within this range.
		/// </summary>
		/// <param name="addr">ip-address.</param>
		/// <returns></returns>
		public bool InRange(IPAddress addr)
		{
			bool bInRange = false;
			if(m_bRange)
			{
				// Inclusive on both ends, so Min and Max themselves count as in range.
				int nCompareMin = Compare(addr, Min);
				int nCompareMax = Compare(addr, Max);
				bInRange = (nCompareMin >= 0 && nCompareMax <= 0);
			}
			else
				bInRange = addr.Equals(m_IPAddress);
			return bInRange;
		}

		/// <summary>
		/// Byte-wise big-endian comparison, returning -1, 0 or 1.
		/// </summary>
		private int Compare(IPAddress addr1, IPAddress addr2)
		{
			byte[] byte1 = addr1.GetAddressBytes();
			byte[] byte2 = addr2.GetAddressBytes();
			int nOrder = 0;
			// Stops at the first differing byte; if one array is a prefix of the other the result
			// is 0.
			for(int i = 0; i < byte1.Length && i < byte2.Length; i++)
			{
				if(byte1[i] > byte2[i])
				{
					nOrder = 1;
					break;
				}
				else if(byte1[i] < byte2[i])
				{
					nOrder = -1;
					break;
				}
			}
			return nOrder;
		}

		private static IPAddress GetAddress(long lValue)
		{
			StringBuilder sb = new StringBuilder();
			// Each octet is shifted down to 0..255 and joined with dots before parsing.
			sb.Append((lValue & 0xFF000000) >> 24);
			sb.Append(".");
			sb.Append((lValue & 0x00FF0000) >> 16);
			sb.Append(".");
			sb.Append((lValue & 0x0000FF00) >>  8);
			sb.Append(".");
			sb.Append(lValue & 0x000000FF);

			return IPAddress.Parse(sb.ToString());
		}

		private static long GetLong(IPAddress addr)
		{
			byte[] byIP = addr.GetAddressBytes();
			// Multiplying by 256L widens to long before the top byte can overflow int.
			long lValue = (((Byte2int(byIP[0])*256 + Byte2int(byIP[1]))*256L + Byte2int(byIP[2]))*256L + Byte2int(byIP[3]));
			return lValue;
		}

		/// <summary>
		/// Builds nMaskLen high bits of a 32-bit value: 24 gives 0xFFFFFF00.
		/// </summary>
		private static long GetMaskLong(int nMaskLen)
		{
			// Prefix 0 yields 0, and prefix 32 yields 0xFFFFFFFF shifted by zero.
			long lMask = (long) Math.Pow(2, nMaskLen) - 1;
			lMask <<= 32 - nMaskLen;
			return lMask;
		}

		private static int Byte2int(byte b)
		{
			int nValue = b;
			if(b < 0)
				nValue = b & 0xFF;
			return nValue;
		}

		private static int GetMaskLength(IPAddress mask)
		{
			byte[] byIP = mask.GetAddressBytes();

			int nLength = 0;
			for(int i = 0; i < byIP.Length; i++)
			{
				byte b = 128;
				for(int j = 0; j < 8; j++)
				{
					if((b & byIP[i]) == b)
						nLength++;
					else
					{
						// Forces the outer loop to end as well.
						i = byIP.Length; // break
						break;
					}
					b >>= 1;
				}
			}
			return nLength;
		}
	}
}
