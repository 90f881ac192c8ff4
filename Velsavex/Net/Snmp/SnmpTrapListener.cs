/*
 * Wraps the Windows SNMP management and utility libraries to receive traps and turn each one into
 * an SnmpTrapData. TrapListen must run first so the library starts collecting traps. GetTrap then
 * pulls one queued trap and converts the enterprise OID, agent address, generic trap number and
 * timestamp to text. It decodes only the first variable binding, through GetValue, into a
 * CAsnValue, then frees the native buffers the library handed back. The structs mirror the native
 * layouts so the imported functions can fill them directly, and failures are raised as exceptions
 * to the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Velsavex.Net.Snmp {
	public partial class SnmpTrapListener {
		#region Structures

		/*	Managed Data Structures	*/

			internal struct AsnObjectIdentifier {
			/// <summary>
			/// Native OID form: idLength counts the sub-identifiers held in the native array that
			/// ids points at.
			/// </summary>
			internal uint					idLength;
			internal IntPtr					ids;
		} ;

		private struct AsnObjectName {
			private uint					idLength;
			private IntPtr					ids;
		} ;

		/// <summary>
		/// Native byte buffer: stream points at length bytes owned by the library, and the dynamic
		/// flag is passed through untouched here.
		/// </summary>
		internal unsafe struct AsnOctetString {
			internal unsafe byte * stream;
			internal uint					length;
			internal bool					dynamic;
		} ;

		/// <summary>
		/// Tag bytes combine class bits with a number, so some names share a value: ASN_IPADDRESS
		/// equals ASN_APPLICATION (0x40), ASN_GAUGE32 equals ASN_RFC2578_UNSIGNED32 (0x42), and
		/// ASN_INTEGER32 equals ASN_INTEGER.
		/// </summary>
		private enum AsnType : byte
		{
			ASN_UNIVERSAL			= 0x00,
			ASN_APPLICATION			= 0x40,
			ASN_CONTEXT				= 0x80,
			ASN_PRIVATE				= 0xC0,
			ASN_PRIMITIVE			= 0x00,
			ASN_CONSTRUCTOR			= 0x20,

			ASN_INTEGER				= (ASN_UNIVERSAL   | ASN_PRIMITIVE	| 0x02),
			ASN_BITS				= (ASN_UNIVERSAL   | ASN_PRIMITIVE	| 0x03),
			ASN_OCTETSTRING			= (ASN_UNIVERSAL   | ASN_PRIMITIVE	| 0x04),
			ASN_NULL				= (ASN_UNIVERSAL   | ASN_PRIMITIVE	| 0x05),
			ASN_OBJECTIDENTIFIER	= (ASN_UNIVERSAL   | ASN_PRIMITIVE	| 0x06),

			ASN_INTEGER32			= (ASN_INTEGER),
			ASN_SEQUENCE			= (ASN_UNIVERSAL   | ASN_CONSTRUCTOR | 0x10),
			ASN_SEQUENCEOF			= (ASN_SEQUENCE),

			ASN_IPADDRESS			= (ASN_APPLICATION | ASN_PRIMITIVE	| 0x00),
			ASN_COUNTER32			= (ASN_APPLICATION | ASN_PRIMITIVE	| 0x01),
			ASN_GAUGE32				= (ASN_APPLICATION | ASN_PRIMITIVE	| 0x02),
			ASN_TIMETICKS			= (ASN_APPLICATION | ASN_PRIMITIVE	| 0x03),
			ASN_OPAQUE				= (ASN_APPLICATION | ASN_PRIMITIVE	| 0x04),
			ASN_COUNTER64			= (ASN_APPLICATION | ASN_PRIMITIVE	| 0x06),
			ASN_UINTEGER32			= (ASN_APPLICATION | ASN_PRIMITIVE	| 0x07),

			ASN_RFC2578_UNSIGNED32	= (ASN_APPLICATION | ASN_PRIMITIVE	| 0x02)
		} ;

		/// <summary>
		/// Mirrors the native tagged union: the tag byte sits at offset 0 and every value form
		/// overlaps at offset 4, so only the member that matches asnType holds meaningful data.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Pack=4)]
			internal struct AsnObjectSyntax {
			[FieldOffset(0)]
			internal byte					asnType;

			[FieldOffset(4)]
			internal int					number;

			[FieldOffset(4)]
			internal uint					unsigned32;

			[FieldOffset(4)]
			internal long					counter64;

			[FieldOffset(4)]
			internal AsnOctetString			str;

			[FieldOffset(4)]
			internal AsnOctetString			bits;

			[FieldOffset(4)]
			internal AsnObjectIdentifier	oid;

			[FieldOffset(4)]
			internal AsnOctetString			sequence;

			[FieldOffset(4)]
			internal AsnOctetString			address;

			[FieldOffset(4)]
			internal uint					counter;

			[FieldOffset(4)]
			internal uint					gauge;

			[FieldOffset(4)]
			internal uint					ticks;

			[FieldOffset(4)]
			internal AsnOctetString			arbitrary;
		} ;

		[StructLayout(LayoutKind.Sequential, Pack=4)]
			internal unsafe struct SnmpVarBind {
			internal AsnObjectIdentifier	name;
			internal AsnObjectSyntax		val;
		} ;

		[StructLayout(LayoutKind.Sequential, Pack=4)]
			internal unsafe struct SnmpVarBindList {
			/// <summary>
			/// Points at an array of len bindings allocated by the library.
			/// </summary>
			internal SnmpVarBind * list;
			internal uint					len;
		}

		private enum GenericTrap : int {
			SNMP_GENERICTRAP_COLDSTART          = 0,
			SNMP_GENERICTRAP_WARMSTART          = 1,
			SNMP_GENERICTRAP_LINKDOWN           = 2,
			SNMP_GENERICTRAP_LINKUP             = 3,
			SNMP_GENERICTRAP_AUTHFAILURE        = 4,
			SNMP_GENERICTRAP_EGPNEIGHLOSS       = 5,
			SNMP_GENERICTRAP_ENTERSPECIFIC      = 6
		}
		
		#endregion

		#region DLL function API

		[DllImport("Mgmtapi.DLL", SetLastError=true)]
		private static extern int SnmpMgrTrapListen(out IntPtr phTrapAvailable);

		[DllImport("Mgmtapi.DLL", SetLastError=true)]
		private static extern int SnmpMgrGetTrap(out AsnObjectIdentifier enterprise, out AsnOctetString IPAddress, out int genericTrap,out int specificTrap, out UInt32 timeStamp, out SnmpVarBindList variableBindings);

		[DllImport("Mgmtapi.DLL")]
		private static extern int SnmpMgrOidToStr(ref AsnObjectIdentifier oid, ref IntPtr strB);

		[DllImport("Snmpapi.DLL")]
		private static extern IntPtr SnmpUtilOidToA(ref AsnObjectIdentifier oid);
	
		[DllImport("Snmpapi.DLL")]
		private static extern IntPtr SnmpUtilMemAlloc(uint nBytes);

		[DllImport("Snmpapi.DLL")]
		private static extern void  SnmpUtilMemFree(IntPtr ptr);

		[DllImport("Snmpapi.DLL")]
		private static extern void SnmpUtilOidFree(ref AsnObjectIdentifier oid);

		[DllImport("Snmpapi.DLL")]
		private static extern void SnmpUtilVarBindListFree(ref SnmpVarBindList varBindList);

		[DllImport("Kernel32.DLL")]
		private static extern int GetLastError();

		#endregion

		/// <summary>
		/// Trap受信待ち状態に入る
		/// </summary>
		public static void TrapListen() {
			IntPtr hTrap = IntPtr.Zero;
			// A zero return means failure; SetLastError on the import lets GetLastErrorStr read
			// the reason afterwards.
			if (SnmpMgrTrapListen(out hTrap) == 0) {
				throw new ArgumentException("SnmpMgrTrapListen failed:"+GetLastErrorStr());
			}
		}

		/// <summary>
		/// Trapを１つ取る。
		/// </summary>
		public unsafe static SnmpTrapData GetTrap(string encoding) {
			AsnObjectIdentifier enterprise = new AsnObjectIdentifier();
			AsnOctetString ipAddr = new AsnOctetString();
			int genericTrap = 0;
			int specificTrap = 0;
			UInt32 timeStamp = 0;
			SnmpVarBindList varBindList = new SnmpVarBindList();

			// Retries until a trap is returned, pausing between tries; when none has come after a
			// second, the last error is thrown.
			int tries = 0;
			// Each failed call counts once: the 100th failure throws, after 99 sleeps of 10 ms
			// between tries.
			while (0 == SnmpMgrGetTrap(out enterprise, out ipAddr, out genericTrap, out specificTrap, out timeStamp, out varBindList)) {
				//エラーが起きても何かがおかしいようなので、無視
				//Mgmtapi.dll内でTrapを受信できる状態になっている場合、非同期に他の関数を呼ぶと
				//エラーになるのかもしれない・・。
				if (++tries == 100) {
					throw new ArgumentException("SnmpMgrGetTrap failed:"+GetLastErrorStr());
				}
				System.Threading.Thread.Sleep(10);
			}
			
			//SnmpTrapDataクラスを作って返す
			string oid = OidToString(enterprise);
			string ip = AsnOctetStringToIPAddress(ipAddr);
			string status = GetTrapMessage(genericTrap);
			string specificStatus = specificTrap.ToString();
			string timestamp = timeStamp.ToString();
			
			CAsnValue val = null;
			// Only the first binding becomes the trap's value; with no bindings the value text is
			// empty.
			if(varBindList.len >= 1) {
				val = GetValue(varBindList.list[0],encoding);
			}

			// Every field is already a managed string at this point, so the native buffers freed
			// below are no longer needed.
			SnmpTrapData trapData = new SnmpTrapData(ip, status, specificStatus, oid, (val == null ? "" : val.ToString()), timestamp);
			// The API allocated the enterprise, the address and the bindings for this call.
			SnmpUtilOidFree(ref enterprise);
			SnmpUtilMemFree((IntPtr)ipAddr.stream);
			SnmpUtilVarBindListFree(ref varBindList);
			return trapData;
		}

		/// <summary>
		/// GetLastError()の値をstringで返す
		/// The code is the one that the runtime kept from the last call imported with SetLastError.
		/// </summary>
		private static string GetLastErrorStr() {
			int errCode = Marshal.GetLastWin32Error();
			string err = null;
			// Codes not listed fall to the default, for example 5 gives "SNMP_MGMTAPI ERROR:5".
			switch(errCode) {
				case 1:  err="SNMP_MEM_ALLOC_ERROR"; break;
				case 40: err="SNMP_MGMTAPI_TIMEOUT";	break;
				case 41: err="SNMP_MGMTAPI_SELECT_FDERRORS";	break;
				case 42: err="SNMP_MGMTAPI_TRAP_ERRORS";	break;
				case 43: err="SNMP_MGMTAPI_TRAP_DUPINIT";	break;
				case 44: err="SNMP_MGMTAPI_NOTRAPS";	break;
				case 45: err="SNMP_MGMTAPI_AGAIN";	break;
				case 46: err="SNMP_MGMTAPI_INVALID_CTL";	break;
				case 47: err="SNMP_MGMTAPI_INVALID_SESSION";	break;
				case 48: err="SNMP_MGMTAPI_INVALID_BUFFER";	break;
				default: err = "SNMP_MGMTAPI ERROR:"+errCode; break;
			}
			return err;
		}

		/// <summary>
		/// ObjectIdentifier型をstringにして返す
		/// </summary>
		private static string OidToString(AsnObjectIdentifier oid) {
			IntPtr mgrStrB = IntPtr.Zero;
			
			// The library allocates the text buffer; it is copied into a managed string before
			// SnmpUtilMemFree releases it, so these steps must stay in this order.
			if (SnmpMgrOidToStr(ref oid, ref mgrStrB) == 0) {
				throw new ArgumentException("OidToString() failed");
			}

			string str = Marshal.PtrToStringAnsi(mgrStrB);
			SnmpUtilMemFree(mgrStrB);
			return str;
		}

		/// <summary>
		/// AsnOctetStringをIPAddress型のstringにして返す
		/// </summary>
		private unsafe static string AsnOctetStringToIPAddress(AsnOctetString ostr) {
			// Only a 4-byte address is formatted; any other length, or a null buffer, gives an
			// empty string.
			if(ostr.stream==null || ostr.length!=4) { 
				return "";
			}
			byte * b = ostr.stream;
			string ip = *(b++) + "." + *(b++) + "." + *(b++) + "." + *(b++);
			return ip;
		}

		/// <summary>
		/// Genericなトラップ値の取得
		/// </summary>
		private static string GetTrapMessage(int val) {
			// Maps generic trap numbers 0 to 6 to fixed English text; any other number throws,
			// which makes GetTrap fail for that trap.
			switch(val)
			{
				case (int) GenericTrap.SNMP_GENERICTRAP_AUTHFAILURE: 
					return "SNMP Authentication Failure.";
				case (int) GenericTrap.SNMP_GENERICTRAP_COLDSTART: 
					return "Cold Start.";
				case (int) GenericTrap.SNMP_GENERICTRAP_EGPNEIGHLOSS: 
					return "EGP peer has changed to the down state.";
				case (int) GenericTrap.SNMP_GENERICTRAP_ENTERSPECIFIC: 
					return "Extraordinary Event.";
				case (int) GenericTrap.SNMP_GENERICTRAP_LINKDOWN:
					return "Link Down.";
				case (int) GenericTrap.SNMP_GENERICTRAP_LINKUP: 
					return "Link Up.";
				case (int) GenericTrap.SNMP_GENERICTRAP_WARMSTART: 
					return "Warm Start.";
			}
			throw new System.ArgumentException("Unknown TrapMessage");
		}

		/// <summary>
		/// 日付のAsnOctetStringをSnmpSessionと同じ変換でstringにして返す
		/// </summary>
		private unsafe static string AsnOctetStringToDateString(AsnOctetString ostr) {
			// Only the pointer and length are copied into SnmpSession's own struct type, so the
			// conversion reads the same native bytes.
			SnmpSession.AsnOctetString sessionOstr = new SnmpSession.AsnOctetString();
			sessionOstr.stream = ostr.stream;
			sessionOstr.length = ostr.length;
			return SnmpSession.AsnOctetStringToDateString(sessionOstr);
		}

		/// <summary>
		/// AsnOctetString型をstringに変換。
		/// encodingにエンコードを指定すると、文字列をByteArrayに変換して
		/// 指定エンコードでstringに変換して返す
		/// </summary>
		private unsafe static string AsnOctetStringToString(AsnOctetString ostr, string encoding) {
			// ostr is a copy, so advancing its stream pointer in the loop leaves the caller's
			// struct unchanged; an encoding name that Encoding.GetEncoding does not know makes it
			// throw.
			if(ostr.stream==null || ostr.length==0 ) { return ""; }
			byte[] rawByte = new byte[ostr.length];

			for (int i=0; i<ostr.length; i++) {
				rawByte[i] = *((ostr.stream)++);
			}
			return System.Text.Encoding.GetEncoding(encoding).GetString(rawByte);
		}

		/// <summary>
		/// AsnItemから情報を緒取得しCAsnValueを返す。
		/// </summary>
		private static CAsnValue GetValue(SnmpVarBind bind, string encoding) {
			// Two text forms of the binding name are taken: oid from the management API and oidA
			// from the utility API.
			string oid = OidToString(bind.name);
			// The text is in the library's own buffer, so it is copied and not freed.
			string oidA = Marshal.PtrToStringAnsi(SnmpUtilOidToA(ref bind.name));
			// Only the tag byte is read here; the switch then picks the union member that matches
			// it.
			AsnType asnType = (AsnType) bind.val.asnType;

			switch (asnType) {
				case AsnType.ASN_INTEGER: {
					return new CAsnInteger(
						oid,
						oidA,
						bind.val.number);
				}
				case AsnType.ASN_BITS: {
					return new CAsnBits(
						oid,
						oidA,
						AsnOctetStringToString(bind.val.bits, encoding));
				}
				case AsnType.ASN_OCTETSTRING: {	// CAsnOctedString : CAsnBits
					// A case-sensitive match of "Date" anywhere in the management-API OID text
					// sends the bytes through the date conversion instead of the given encoding.
					if (new Regex("Date").IsMatch(oid))
						return new CAsnOctedString(
							oid,
							oidA,
							AsnOctetStringToDateString(bind.val.str));
					else
						return new CAsnOctedString(
							oid,
							oidA,
							AsnOctetStringToString(bind.val.str, encoding));
				}
				case AsnType.ASN_NULL: {
					return new CAsnNull();
				}
				case AsnType.ASN_OBJECTIDENTIFIER: {
					return new CAsnOID(
						oid,
						oidA,
						OidToString(bind.val.oid));
				}
				case AsnType.ASN_SEQUENCE: { // OctetStringと等しい
					return new CAsnOctedString(
						oid,
						oidA,
						AsnOctetStringToString(bind.val.sequence, encoding));
				}
				// ASN_APPLICATION has the same value as ASN_IPADDRESS, so address bindings land
				// here; iso-8859-1 maps each byte to exactly one character, keeping the raw
				// address bytes.
				case AsnType.ASN_APPLICATION: { // OctetStringと等しい
					return new CAsnIpAddress(
						oid,
						oidA,
						AsnOctetStringToString(bind.val.address, "iso-8859-1"));
				}
				case AsnType.ASN_COUNTER32: {
					return new CAsnCounter32(
						oid,
						oidA,
						bind.val.counter);
				}
				// ASN_GAUGE32 shares its value with ASN_RFC2578_UNSIGNED32, so both arrive here
				// and are wrapped as a 32-bit counter.
				case AsnType.ASN_GAUGE32: {
					return new CAsnCounter32(
						oid,
						oidA,
						bind.val.gauge);
				}
				case AsnType.ASN_TIMETICKS: {
					return new CAsnTimeticks(
						oid,
						oidA,
						bind.val.ticks);
				}
				// The opaque bytes are not read; the value is the fixed text "ASN_OPAQUE".
				case AsnType.ASN_OPAQUE: {	// CAsnOctedString : CAsnBits
					return new CAsnOpaque(
						oid,
						oidA,
						"ASN_OPAQUE");
				}
				case AsnType.ASN_COUNTER64: {
					return new CAsnCounter64(
						oid,
						oidA,
						bind.val.counter64);
				}
				case AsnType.ASN_UINTEGER32: {
					return new CAsnUnsigned32(
						oid,
						oidA,
						bind.val.unsigned32);
				}
			}
			//どれでもなかった時の処理
			throw new Exception("Unknown Asn Type");
		}
	}
}
