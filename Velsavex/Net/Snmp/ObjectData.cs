/*
 * Holds single SNMP values, one class per ASN.1 type, and each pairs a value with the two
 * identifier strings Oid and OidA from the shared CAsnValue base. Callers read a value only
 * through ToString. SnmpMib2System's properties show that text, and SnmpWalkData.Walk matches OidA
 * against its start identifier before copying Oid, OidA and the text into each SnmpValue. Most
 * types return their stored number or string unchanged, CAsnNull returns fixed text, and IP
 * addresses and time ticks are reformatted.
 */
using System;
using Velsavex.Net.Snmp;

namespace Velsavex.Net.Snmp
{
	/// <summary>
	/// Base of every value type here. Its constructor is protected, so only the subclasses can be
	/// created.
	/// </summary>
	public class CAsnValue
	{
		protected enum mandatoryStatus
		{
			MANDATORY,
			OPTIONAL
		}
		protected mandatoryStatus	status;
		private string oid;
		public	string description				= null;
		private string	oidA;
		protected bool	read_only				= false;

		/// <summary>
		/// Runs first in every subclass constructor. Each value therefore starts mandatory, not
		/// read-only and with no description, and Oid and OidA stay null until a subclass sets
		/// them.
		/// </summary>
		protected CAsnValue()
		{
			read_only = false;
			status = mandatoryStatus.MANDATORY;
			description = null;
		}
		public string Oid
		{
			set { oid = value; }
			get { return oid; }
		}
		public string OidA
		{
			set { oidA = value; }
			get { return oidA; }
		}
	}

	/*
	 * NULL型
	 */
	public class CAsnNull : CAsnValue
	{
		/// <summary>
		/// Returns this fixed text whatever the identifiers hold, so a walk entry or property of
		/// this type shows AsnNull.
		/// </summary>
		public override string ToString()
		{
			return "AsnNull";
		}
	}

	/*
	 * INTEGER型
	 */
	public class CAsnInteger : CAsnValue
	{
		private int asnInteger;
		public CAsnInteger()
		{
			this.Oid = null;
			this.OidA = null;
			asnInteger = 0;
		}
		public CAsnInteger( string oid, string oidA, int asnInt )
		{
			this.Oid = oid;
			this.OidA = oidA;
			asnInteger = asnInt;
		}
		public override string ToString()
		{
			return asnInteger.ToString();
		}
		public int GetValue()
		{
			return asnInteger;
		}
		public void Set( int asnInt )
		{
			asnInteger = asnInt;
		}
	}

	/*
	 * OCTET STRING 型
	 */
	public class CAsnOctedString : CAsnValue
	{
		private string asnOctedString;
		/// <summary>
		/// Sets nothing, so Oid, OidA and the text stay null, and ToString returns null until Set
		/// is called.
		/// </summary>
		public CAsnOctedString()
		{
		}
		
		public CAsnOctedString( string oid, string oidA, string str )
		{
			this.Oid = oid;
			this.OidA = oidA;
			asnOctedString = str;
		}

		public override string ToString()
		{
			return asnOctedString;
		}
		public void Set( string str )
		{
			asnOctedString = str;
		}
	}

	/*
	 * BITS型
	 */
	public class CAsnBits : CAsnValue
	{
		private string asnBits;
		public CAsnBits( string oid, string oidA, string str )
		{
			this.Oid = oid;
			this.OidA = oidA;
			asnBits = str;
		}
		public override string ToString()
		{
			return asnBits;
		}

		public void Set( string str )
		{
			asnBits = str;
		}
	}

	/*
	 * OID型
	 */
	public class CAsnOID : CAsnValue
	{
		private string asnOid;
		public CAsnOID( string oid, string oidA, string val )
		{
			this.Oid = oid;
			this.OidA = oidA;
			asnOid= val;
		}
		public override string ToString()
		{
			return asnOid;
		}
		public void Set( string val )
		{
			asnOid = val;
		}
	}

	/*
	 * UNSIGENED32型
	 */
	public class CAsnUnsigned32 : CAsnValue
	{
		private uint asnUnsinged32;

		public CAsnUnsigned32( string oid, string oidA, uint val )
		{
			this.Oid = oid;
			this.OidA = oidA;
			asnUnsinged32 = val;
		}

		public override string ToString()
		{
			return asnUnsinged32.ToString();
		}
		public void Set( uint val )
		{
			asnUnsinged32 = val;
		}
	}

	/*
	 * SEQUNECE型
	 */
	public class CAsnSequence : CAsnValue
	{
		private string asnSequence;
		public CAsnSequence( string oid, string oidA, string seq )
		{
			this.Oid = oid;
			this.OidA = oidA;
			asnSequence = seq;
		}
		public override string ToString()
		{
			return asnSequence;
		}
		public void Set( string seq )
		{
			asnSequence = seq;
		}
	}

	/*
	 * COUNTER64型
	 */
	public class CAsnCounter64 : CAsnValue
	{
		private Int64 asnCounter64;
		public CAsnCounter64( string oid, string oidA, Int64 val )
		{
			this.Oid = oid;
			this.OidA = oidA;
			asnCounter64 = val;
		}
		public override string ToString()
		{
			return asnCounter64.ToString();
		}
		public void Set( Int64 val )
		{
			asnCounter64 = val;
		}
	}

	/*
	 * IPADDRESS型
	 */
	public class CAsnIpAddress : CAsnValue
	{
		private string asnIpAddress;
		public CAsnIpAddress( string oid, string oidA, string str )
		{
			this.Oid = oid;
			this.OidA = oidA;
			asnIpAddress = str;
		}
		public override string ToString()
		{
			// Rebuilds the address from the characters of the stored string, one byte per octet,
			// using ISO-8859-1, whose characters are the octets 0 to 255 themselves.
			byte[]			bAddress = System.Text.Encoding.GetEncoding( "iso-8859-1" ).GetBytes( asnIpAddress );
			string			strIpAddr = "";

			if( bAddress.Length == 3 )
				strIpAddr		= bAddress[0].ToString()+"."+bAddress[1].ToString()+"."+bAddress[2].ToString();
			else if( bAddress.Length >= 4 )
				strIpAddr		= bAddress[0].ToString()+"."+bAddress[1].ToString()+"."+bAddress[2].ToString()+"."+bAddress[3].ToString();

			return strIpAddr;
		}

		public void Set( string str )
		{
			asnIpAddress = str;
		}
	}

	/*
	 * COUNTER32型
	 */
	public class CAsnCounter32 : CAsnValue
	{
		private uint asnCounter32;

		public CAsnCounter32( string oid, string oidA, uint val )
		{
			this.Oid = oid;
			this.OidA = oidA;
			asnCounter32 = val;
		}
		public override string ToString()
		{
			return asnCounter32.ToString();
		}
		public void Set( uint val )
		{
			asnCounter32 = val;
		}
	}

	/*
	 * GAUGE32型
	 */
	public class CAsnGauge32 : CAsnValue
	{
		private uint asnGauge32;

		public CAsnGauge32( string oid, string oidA, uint val )
		{
			this.Oid = oid;
			this.OidA = oidA;
			asnGauge32 = val;
		}
		public override string ToString()
		{
			return asnGauge32.ToString();
		}
		public void Set( uint val )
		{
			asnGauge32 = val;
		}
	}

	/*
	 * TIMETICKS型
	 */
	public class CAsnTimeticks : CAsnValue
	{
		private uint asnTimeticks;
		public CAsnTimeticks()
		{
			this.Oid = null;
			this.OidA = null;
			asnTimeticks = 0;
		}
		public CAsnTimeticks( string oid, string oidA, uint val )
		{
			this.Oid = oid;
			this.OidA = oidA;
			asnTimeticks = val;
		}
		public override string ToString()
		{
			// Each time tick is a hundredth of a second and a TimeSpan tick is 100 ns, hence the
			// factor 100000. The cast to long comes first so that the product is computed in 64
			// bits. For example, 360000 time ticks give 36000000000 TimeSpan ticks, which is shown
			// as 01:00:00.
			long		num = (long)asnTimeticks*100000;
			TimeSpan	span	= new TimeSpan( num );

			return span.ToString();
		}
		public void Set( uint val )
		{
			asnTimeticks = val;
		}
	}

	/*
	 * OPAQUE型
	 */
	public class CAsnOpaque : CAsnValue
	{
		private string asnOpaque;
		public CAsnOpaque( string oid, string oidA, string str )
		{
			this.Oid = oid;
			this.OidA = oidA;
			asnOpaque = str;
		}
		public override string ToString()
		{
			return asnOpaque;
		}
		public void Set( string str )
		{
			asnOpaque = str;
		}
	}
}
