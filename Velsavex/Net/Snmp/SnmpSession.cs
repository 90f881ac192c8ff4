/*
 * Wraps the Windows SNMP Management API so that one agent session can read and write single MIB
 * variables and turn the agent's answers into value objects. Open stores the settings and opens
 * the native session. GetOID, GetNextOID and SetOID each fill the one entry of a shared
 * variable-binding list, send it with SnmpMgrRequest and check the status. For reads, the entry is
 * then decoded by GetValue into a CAsnValue chosen by its ASN type byte. The blittable structs
 * mirror the native layout, and nested helper classes hold the native memory for the list, OID
 * arrays and outgoing octet strings. Requests need Open first, GetNextOID continues from whatever
 * OID the previous request left in the list, and Dispose frees the list and closes the session.
 */
using System;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace Velsavex.Net.Snmp
{
    /// <summary>
    /// Summary description for SnmpSession.
    /// </summary>
    public class SnmpSession : IDisposable
    {
        #region Structure API
        /// <summary>
        /// Numbers of the generic-trap field of an SNMPv1 trap, each mapped to a message by
        /// GetTrapMessage.
        /// </summary>
        enum GenericTrap:int
		{
			SNMP_GENERICTRAP_COLDSTART		= 0,
			SNMP_GENERICTRAP_WARMSTART 		= 1,
			SNMP_GENERICTRAP_LINKDOWN		= 2,
			SNMP_GENERICTRAP_LINKUP			= 3,
			SNMP_GENERICTRAP_AUTHFAILURE	= 4,
			SNMP_GENERICTRAP_EGPNEIGHLOSS	= 5,
			SNMP_GENERICTRAP_ENTERSPECIFIC	= 6,
		}
        /// <summary>
        /// Tag bytes of BER types: the top two bits pick the class and bit 0x20 marks a constructed
        /// type, so ASN_SEQUENCE is 0x10|0x20 = 0x30 and ASN_COUNTER32 is 0x01|0x40 = 0x41. Several
        /// names share a value (ASN_INTEGER32 equals ASN_INTEGER, ASN_IPADDRESS equals
        /// ASN_APPLICATION, ASN_RFC2578_UNSIGNED32 equals ASN_GAUGE32), so a switch can use only
        /// one name per value.
        /// </summary>
        enum AsnType:byte
		{	//	CLASS BIT COMBINATIONS
			ASN_UNIVERSAL				= 0x00,
			ASN_APPLICATION				= 0x40,
			ASN_CONTEXT					= 0x80,
			ASN_PRIVATE					= 0xC0,

			//	STRUCTURE BIT MASK
			ASN_PRIMITIVE				= 0x00,
			ASN_CONSTRUCTOR				= 0x20,

			//	ACTUAL TYPE ENCODINGS
			ASN_INTEGER					= (0x02),
			ASN_BITS					= (0x03),
			ASN_OCTETSTRING				= (0x04),
			ASN_NULL					= (0x05),
			ASN_OBJECTIDENTIFIER		= (0x06),
			ASN_INTEGER32				= (0x02),
			ASN_SEQUENCE				= (0x10 | ASN_CONSTRUCTOR),
			ASN_SEQUENCEOF				= (ASN_SEQUENCE),
			ASN_IPADDRESS				= (0x00 | ASN_APPLICATION),
			ASN_COUNTER32				= (0x01 | ASN_APPLICATION),
			ASN_GAUGE32					= (0x02 | ASN_APPLICATION),
			ASN_TIMETICKS				= (0x03 | ASN_APPLICATION),
			ASN_OPAQUE					= (0x04 | ASN_APPLICATION),
			ASN_COUNTER64               = (0x06 | ASN_APPLICATION),
			ASN_UINTEGER32              = (0x07 | ASN_APPLICATION),
			ASN_RFC2578_UNSIGNED32      = (0x02 | ASN_APPLICATION)
		}

        /// <summary>
        /// Mirrors the native tagged union: the type byte sits at offset 0 and every value field
        /// starts at offset 4. The value fields therefore overlap, and only the one that matches
        /// asnType holds meaningful data; reading another reinterprets the same bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit,Pack=4)]
        internal struct AsnObjectSyntax
        {
            [FieldOffset(0)]
            internal byte asnType;
            [FieldOffset(4)]
            internal Int32 number;
            [FieldOffset(4)]
            internal UInt32 unsigned32;
            [FieldOffset(4)]
            internal Int64 counter64;
            [FieldOffset(4)]
	        internal AsnOctetString str;
            [FieldOffset(4)]
            internal AsnOctetString bits;
            [FieldOffset(4)]
	        internal AsnObjectIdentifier oid;
            [FieldOffset(4)]
	        internal AsnOctetString sequence;
            [FieldOffset(4)]
	        internal AsnOctetString address;
            [FieldOffset(4)]
	        internal UInt32 counter;
            [FieldOffset(4)]
	        internal UInt32 gauge;
            [FieldOffset(4)]
            internal UInt32 ticks;
            [FieldOffset(4)]
            internal AsnOctetString arbitrary;
        }

        /// <summary>
        /// Native counted byte string: stream points at length bytes with no terminator, so readers
        /// go by length rather than look for a zero byte.
        /// </summary>
        internal struct AsnOctetString
        {
            unsafe internal byte *stream;
            internal UInt32 length;
            internal Boolean dynamic;
        }
        internal struct AsnObjectIdentifier
        {
            /// <summary>
            /// idLength is the count of UInt32 sub-identifiers stored at ids, so .1.3.6.1 has
            /// idLength 4.
            /// </summary>
            internal UInt32 idLength;
            internal IntPtr ids; //same with internal unsafe UInt32 *ids;
        }
        private struct AsnObjectName
        {
            public UInt32 idLength;
            public IntPtr ids;
        }
        /// <summary>
        /// Sequential layout keeps name before val, in the order the native var bind expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack=4)]
        internal struct SnmpVarBind
        {
            internal AsnObjectIdentifier name;
            internal AsnObjectSyntax val;
        }
        /// <summary>
        /// list points to len contiguous SnmpVarBind entries in native memory, which CVarBindList
        /// allocates.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack=4)]
        internal struct SnmpVarBindList
        {
            unsafe internal SnmpVarBind *list;
            internal UInt32 len;
        }
        #endregion

        #region DllImport
        [DllImport("Mgmtapi.DLL")]
        static extern Int32 SnmpMgrTrapListen(out IntPtr phTrapAvailable);
        [DllImport("Mgmtapi.DLL")]
        static extern Int32 SnmpMgrGetTrap(out AsnObjectIdentifier enterprise,out AsnOctetString IPAddress,out Int32 genericTrap,out Int32 specificTrap,out UInt32 timeStamp,out SnmpVarBindList variableBindings);
        [DllImport("Mgmtapi.DLL")]
        static extern Int32 SnmpMgrOidToStr(ref AsnObjectIdentifier oid,ref IntPtr strB);
        [DllImport("Snmpapi.DLL")]
        private static extern IntPtr SnmpUtilOidToA(ref AsnObjectIdentifier oid);
        [DllImport("Snmpapi.DLL")]
        private static extern IntPtr SnmpUtilMemAlloc(UInt32 nBytes);
        [DllImport("Snmpapi.DLL")]
        private static extern void SnmpUtilMemFree(IntPtr ptr);
        [DllImport("Kernel32.dll")]
        private static extern Int32 GetLastError();
        [DllImport("Mgmtapi.DLL")]
        private static extern Int32 SnmpMgrStrToOid([In]String str, ref AsnObjectIdentifier oid);
        [DllImport("Snmpapi.DLL")]
        private static extern void SnmpUtilPrintOid(ref AsnObjectIdentifier oid);
        [DllImport("Mgmtapi.DLL")]
        private static extern IntPtr SnmpMgrOpen(String agentAddress, String agentCommunity, Int32 timeout, Int32 retries);
        [DllImport("Mgmtapi.DLL")]
        private static extern Int32 SnmpMgrClose(IntPtr session);
        /// <summary>
        /// PDU tag bytes: each is the context class plus the constructed bit plus a number, so
        /// SNMP_PDU_GET is 0x80|0x20|0x00 = 0xA0 and SNMP_PDU_SET is 0xA3.
        /// </summary>
        private enum RequestType:byte
		{
			SNMP_PDU_GET		= 0xA0,
			SNMP_PDU_GETNEXT	= 0xA1,
			SNMP_PDU_RESPONSE	= 0xA2,
			SNMP_PDU_SET		= 0xA3,
			SNMP_PDU_V1TRAP		= 0xA4,
			SNMP_PDU_GETBULK	= 0xA5,
			SNMP_PDU_INFORM		= 0xA6,
			SNMP_PDU_TRAP		= 0xA7
		}
        /// <summary>
        /// Only this import sets SetLastError, so the code that GetLastErrorStr reads after a
        /// failed request comes from this call. The list is passed by ref, so the library reads the
        /// request from it and writes the response back into the same entry, where GetValue later
        /// reads it.
        /// </summary>
        [DllImport("Mgmtapi.DLL", SetLastError=true)]
        private static extern Int32 SnmpMgrRequest(IntPtr session, RequestType requestType, ref SnmpVarBindList variableBindings, out Int32 errorStatus, out Int32 errorIndex);
        [DllImport("Snmpapi.DLL")]
        private static extern Int32 SnmpUtilPrintAsnAny(ref AsnObjectSyntax any);
        #endregion

        #region Private Members
        /// <summary>
        /// Native session handle from SnmpMgrOpen; it is zero until Open succeeds and again after
        /// Dispose.
        /// </summary>
        private IntPtr session = IntPtr.Zero;
        /// <summary>
        /// Retry count passed to SnmpMgrOpen; Open has no parameter for it.
        /// </summary>
        private Int32 retry = 1;
        /// <summary>
        /// Encoding name used by GetValue to decode octet strings and by SetOID to encode values,
        /// replaced by Open. An unknown name makes Encoding.GetEncoding throw only when a value is
        /// converted.
        /// </summary>
        private string encoding = "SHIFT-JIS";
        private String ipAddress = "localhost";
        private String communityString = null;
        private Int32 timeout = 1000;

        /// <summary>
        /// The single var-bind list shared by every request; each request overwrites its one entry,
        /// so two requests running at once on the same session would overwrite each other.
        /// </summary>
        private CVarBindList varBindList = null;

        /// <summary>
        /// Maps Management API error codes to their names; any other code appears as the number.
        /// The code is the one that the runtime kept from the last call imported with SetLastError.
        /// </summary>
        private string GetLastErrorStr()
        {
            Int32 lastErr = Marshal.GetLastWin32Error();
            String strErr = null;
            // Codes 40 to 48 are the management API's own errors and 1 is a memory failure; any
            // other code is appended to a prefix, so code 5 gives "SNMP_MGMTAPI ERROR:5".
            switch(lastErr)
            {
                case 1:
                    strErr = "SNMP_MEM_ALLOC_ERROR";
                    break;
                case 40:
                    strErr = "SNMP_MGMTAPI_TIMEOUT";
                    break;
                case 41:
                    strErr = "SNMP_MGMTAPI_SELECT_FDERRORS";
                    break;
                case 42:
                    strErr = "SNMP_MGMTAPI_TRAP_ERRORS";
                    break;
                case 43:
                    strErr = "SNMP_MGMTAPI_TRAP_DUPINIT";
                    break;
                case 44:
                    strErr = "SNMP_MGMTAPI_NOTRAPS";
                    break;
                case 45:
                    strErr = "SNMP_MGMTAPI_AGAIN";
                    break;
                case 46:
                    strErr = "SNMP_MGMTAPI_INVALID_CTL";
                    break;
                case 47:
                    strErr = "SNMP_MGMTAPI_INVALID_SESSION";
                    break;
                case 48:
                    strErr = "SNMP_MGMTAPI_INVALID_BUFFER";
                    break;
                default:
                    strErr = "SNMP_MGMTAPI ERROR:" + lastErr;
                    break;

            }
            return strErr;
        }

        /// <summary>
        /// OID Structure to String
        /// </summary>
        /// <param name="oid">oid object</param>
        /// <returns>string</returns>
        private string OidToString(AsnObjectIdentifier oid)
        {
            IntPtr strPtr = IntPtr.Zero;
            // SnmpMgrOidToStr returns 0 on failure. Otherwise strPtr points at a library-allocated
            // ANSI string, which is copied into a managed string and then freed, so the pointer is
            // dead after this method.
            if(SnmpMgrOidToStr(ref oid, ref strPtr) == 0)
            {
                throw new ArgumentException("OidToString() failed");
            }
            string str = Marshal.PtrToStringAnsi(strPtr);
            SnmpUtilMemFree(strPtr);
            return str;
        }
        /// <summary>
        /// AsnOctetString to IP Address
        /// </summary>
        /// <param name="ostr">AsnOctetString</param>
        /// <returns>IP address String</returns>
        private unsafe string AsnOctetStringToIPAddress(AsnOctetString ostr)
        {
            if(ostr.stream == null)
            {
                return "";
            }
            if(ostr.length != 4)
            {
                return "";
            }
            byte* p = ostr.stream;
            string ipAddr = ((*p++).ToString() + "." + (*p++).ToString()
                + "." + (*p++).ToString() + "." + (*p++).ToString());
            return ipAddr;
        }
        /// <summary>
        /// Trap Enum to String
        /// </summary>
        /// <param name="val">Trap Number</param>
        /// <returns>Trap Message</returns>
        private string GetTrapMessage(Int32 val)
        {
            // Each case is a GenericTrap value, and any other number throws.
            switch(val)
            {
                case (int)GenericTrap.SNMP_GENERICTRAP_AUTHFAILURE:
                    return "SNMP Authentication Failure.";
                case (int)GenericTrap.SNMP_GENERICTRAP_COLDSTART:
                    return "Cold Start.";
                case (int)GenericTrap.SNMP_GENERICTRAP_EGPNEIGHLOSS:
                    return "EGP peer has changed to the down state.";
                case (int)GenericTrap.SNMP_GENERICTRAP_ENTERSPECIFIC:
                    return "Extraordinary Event.";
                case (int)GenericTrap.SNMP_GENERICTRAP_LINKDOWN:
                    return "Link Down.";
                case (int)GenericTrap.SNMP_GENERICTRAP_LINKUP:
                    return "Link Up.";
                case (int)GenericTrap.SNMP_GENERICTRAP_WARMSTART:
                    return "Warm Start.";
                default:
                    throw new ArgumentException("Unknown TrapMessage");
            }
        }
        /// <summary>
        /// AsnOctetString to String
        /// </summary>
        /// <param name="ostr">AsnOctetString</param>
        /// <returns>String</returns>
        private unsafe string AsnOctetStringToString(AsnOctetString ostr, string encoding)
        {
            // A null stream and a zero length both return the empty string before any encoding is
            // looked up.
            if(ostr.stream == null)
            {
                return "";
            }
            if(ostr.length == 0)
            {
                return "";
            }
            Byte[] buff = new Byte[ostr.length];
            // ostr is a by-value copy, so advancing its stream pointer leaves the caller's pointer
            // where it was.
            for(int i = 0; i < ostr.length; i++)
            {
                buff[i] = *ostr.stream++;
            }
            // Decoding the whole array at once keeps multibyte characters, such as those in
            // Shift-JIS, from being split.
            return System.Text.Encoding.GetEncoding(encoding).GetString(buff);
        }

        /// <summary>
        /// Decodes one var bind. Both OID forms are read from the name, then the type byte picks
        /// which overlapping union field to read and which value class to build; a type byte with
        /// no case throws.
        /// </summary>
        private CAsnValue GetValue(SnmpVarBind bind,string encoding)
        {
            // Throws ArgumentException if the library cannot turn the name into text.
            string oidStr = OidToString(bind.name);
            // The text is in the library's own buffer, so it is copied and not freed.
            String oidAStr = Marshal.PtrToStringAnsi(SnmpUtilOidToA(ref bind.name));
            AsnType asnType = (AsnType)bind.val.asnType; //VarBind Type
            CAsnValue val = null;
            switch(asnType)
            {
                // ASN_INTEGER32 has the same value 0x02, so this case covers it too.
                case AsnType.ASN_INTEGER:
                    val = new CAsnInteger(oidStr, oidAStr, bind.val.number);
                    break;
                case AsnType.ASN_BITS:
                    val = new CAsnBits(oidStr, oidAStr, AsnOctetStringToString(bind.val.bits,encoding));
                    break;
                case AsnType.ASN_OCTETSTRING:
                    // Any OID whose text contains "Date" anywhere, matched case-sensitively, is
                    // decoded as an 11-byte date instead of text.
                    Regex rx = new Regex("Date");//Uniquely Octet ID
                    if(rx.IsMatch(oidStr))
                    {
                        val = new CAsnOctedString(oidStr, oidAStr,AsnOctetStringToDateString(bind.val.str));
                    }
                    else
                    {
                        val = new CAsnOctedString(oidStr, oidAStr,AsnOctetStringToString(bind.val.str,encoding));
                    }
                    break;
                // A null value yields a CAsnNull built without its OID strings.
                case AsnType.ASN_NULL:
                    val = new CAsnNull();
                    break;
                case AsnType.ASN_OBJECTIDENTIFIER:
                    val = new CAsnOID(oidStr, oidAStr,OidToString(bind.val.oid));
                    break;
                // 0x30, which is also ASN_SEQUENCEOF; its bytes are decoded as text.
                case AsnType.ASN_SEQUENCE: //AsnType.ASN_SEQUENCEOF
                    val = new CAsnOctedString(oidStr, oidAStr,AsnOctetStringToString(bind.val.sequence,encoding));
                    break;
                // ASN_APPLICATION is 0x40, the same value as ASN_IPADDRESS. ISO-8859-1 maps each
                // byte to the char with the same code, so the four address bytes come through
                // unchanged as four chars, not as dotted text.
                case AsnType.ASN_APPLICATION: //AsnType.ASN_IPADDRESS:
                    val = new CAsnIpAddress(oidStr, oidAStr,AsnOctetStringToString(bind.val.address,"iso-8859-1"));
                    break;
                case AsnType.ASN_COUNTER32:
                    val = new CAsnCounter32(oidStr, oidAStr,bind.val.counter);
                    break;
                // 0x42 is also ASN_RFC2578_UNSIGNED32; the value is read from the gauge field and
                // built as a CAsnCounter32.
                case AsnType.ASN_GAUGE32: //AsnType.ASN_RFC2578_UNSIGNED32
                    val = new CAsnCounter32(oidStr, oidAStr, bind.val.gauge);
                    break;
                case AsnType.ASN_TIMETICKS:
                    val = new CAsnTimeticks(oidStr, oidAStr,bind.val.ticks);
                    break;
                // The opaque bytes are not read; the value is the fixed text "ASN_OPAQUE".
                case AsnType.ASN_OPAQUE:
                    val = new CAsnOpaque(oidStr, oidAStr,"ASN_OPAQUE");
                    break;
                case AsnType.ASN_COUNTER64:
                    val = new CAsnCounter64(oidStr, oidAStr,bind.val.counter64);
                    break;
                case AsnType.ASN_UINTEGER32:
                    val = new CAsnUnsigned32(oidStr, oidAStr,bind.val.unsigned32);
                    break;
                default:
                    throw new Exception("Unknown Asn Type");
            }
            return val;
        }

        #endregion
        #region Constructor
        
        /// <summary>
        /// Allocates the shared one-entry list up front; the session handle stays zero until Open.
        /// </summary>
        internal SnmpSession()
        {
            varBindList = new CVarBindList();
        }
        #endregion

        #region IDisposable
        private bool disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted, so a finalizer run releases the same native list
        /// and session as Dispose does; the disposed flag stops a second release.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(!this.disposed)
            {
                this.varBindList.Dispose();
                SnmpMgrClose(this.session);
                this.session = IntPtr.Zero;
            }
            disposed =true;
        }
        ~SnmpSession()
        {
            Dispose(false);
        }

        #endregion

        #region Internal Class
        internal unsafe AsnOctetString StringToAsnOctetString(string str, string encoding)
        {
            AsnOctetString ostr = new AsnOctetString();
            Byte[] b = System.Text.Encoding.GetEncoding(encoding).GetBytes(str);
            ostr.length = (UInt32)b.Length;
            ostr.stream = (byte *)SnmpUtilMemAlloc((UInt32)b.Length);
            byte* p = ostr.stream;
            for(int i=0; i < ostr.length; i++)
            {
                *p++ = b[i];
            }
            return ostr;
        }
        #region CVarBindList
        /// <summary>
        /// Holds a native array of one SnmpVarBind allocated with SnmpUtilMemAlloc. The session
        /// passes variableBindingList by ref to SnmpMgrRequest and reads the entry back afterwards.
        /// </summary>
        internal class CVarBindList:IDisposable
        {
            internal SnmpVarBindList variableBindingList;
            private bool disposed = false;
            internal unsafe CVarBindList()
            {
                UInt32 len = 1;
                this.variableBindingList = new SnmpVarBindList();
                // Allocates sizeof(SnmpVarBind) * 1 bytes; len is set to 1, and both Set methods
                // write only the first entry.
                this.variableBindingList.list = (SnmpVarBind *)SnmpUtilMemAlloc((UInt32)sizeof(SnmpVarBind) * len);
                this.variableBindingList.len = len;
            }
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            unsafe private void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    // Skips the free when the allocation returned null.
                    if(this.variableBindingList.list != null)
                    {
                        SnmpSession.SnmpUtilMemFree((IntPtr)this.variableBindingList.list);
                    }
                }
                disposed =true;
            }
            ~CVarBindList()
            {
                Dispose(false);
            }
            internal uint Count
            {
                get
                {
                    return variableBindingList.len;
                }
            }
            private SnmpVarBindList VarBindList()
            {
                return variableBindingList;
            }
            /// <summary>
            /// Points the entry's name at the OID's native id array, copying only the pointer and
            /// count, and marks the value ASN_NULL because a GET request carries no value.
            /// </summary>
            unsafe internal void Set(CAsnObjectIdentifier oid)
            {
                (*variableBindingList.list).name.idLength = oid.GetAsnObjectIdentifier().idLength;
                (*variableBindingList.list).name.ids = oid.GetAsnObjectIdentifier().ids;
                (*variableBindingList.list).val.asnType = (byte)AsnType.ASN_NULL;
            }
            /// <summary>
            /// Fills the entry for a SET. val is a copy of the syntax struct that shares its stream
            /// pointer, so aos must stay undisposed until the request has been sent.
            /// </summary>
            unsafe internal void Set(String oidString,CAsnObjectSyntax aos)
            {
                CAsnObjectIdentifier oid = new CAsnObjectIdentifier(oidString);
                (*variableBindingList.list).name.idLength = oid.GetAsnObjectIdentifier().idLength;
                (*variableBindingList.list).name.ids = oid.GetAsnObjectIdentifier().ids;
                (*variableBindingList.list).val = aos.Value();
            }
        }
        #endregion
        #region CAsnObjectSyntax
        /// <summary>
        /// Builds an OCTET STRING syntax from text in the given encoding and holds the native
        /// buffer with the bytes; disposal frees that buffer.
        /// </summary>
        internal class CAsnObjectSyntax : IDisposable
        {
            private AsnObjectSyntax aos = new AsnObjectSyntax();
            private bool disposed = false;

            internal CAsnObjectSyntax(String val,string encoding)
            {
                aos.asnType = (byte)AsnType.ASN_OCTETSTRING;
                aos.str = StringToAsnOctetString(val,encoding);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Frees the byte buffer once, whether reached from Dispose or from the finalizer.
            /// </summary>
            unsafe private void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    SnmpSession.SnmpUtilMemFree((IntPtr)this.aos.str.stream);
                }
                disposed =true;
            }
            ~CAsnObjectSyntax()
            {
                Dispose(false);
            }
            /// <summary>
            /// Encodes str, allocates exactly that many bytes with SnmpUtilMemAlloc and copies them
            /// in without a terminator, so length alone carries the size; "ab" in Shift-JIS gives 2
            /// bytes.
            /// </summary>
            internal unsafe AsnOctetString StringToAsnOctetString(string str, string encoding)
            {
                AsnOctetString ostr = new AsnOctetString();
                Byte[] b = System.Text.Encoding.GetEncoding(encoding).GetBytes(str);
                ostr.length = (UInt32)b.Length;
                ostr.stream = (byte *)SnmpUtilMemAlloc((UInt32)b.Length);
                byte* p = ostr.stream;
                for(int i=0; i < ostr.length; i++)
                {
                    *p++ = b[i];
                }
                return ostr;
            }
            internal AsnObjectSyntax Value()
            {
                return aos;
            }
        }
        #endregion
        #region CAsnObjectIdentifier
        /// <summary>
        /// Parses dotted OID text into native form at construction and throws ArgumentException if
        /// parsing fails.
        /// </summary>
        internal class CAsnObjectIdentifier
        {
            private AsnObjectIdentifier oid = new AsnObjectIdentifier();
            internal CAsnObjectIdentifier(string oidStr)
            {
                StringToOid(AdjustOid(oidStr),ref this.oid);
            }
            /// <summary>
            /// Adjust OID : add the dot mark at the line head.
            /// </summary>
            /// <param name="oid">string of OID</param>
            /// <returns>string of addressed OID</returns>
            private string AdjustOid(string oid)
            {
                if(!oid.StartsWith("."))
                {
                    oid = "."+oid;
                }
                return oid;
            }
            /// <summary>
            /// String to OID
            /// </summary>
            /// <param name="oidString">string of OID</param>
            /// <param name="oid">OID</param>
            private void StringToOid(string oidString, ref AsnObjectIdentifier oid)
            {
                if(SnmpMgrStrToOid(oidString, ref oid) == 0)
                {
                    throw new ArgumentException("SnmpMgrStrToOid() failed:" + oidString);
                }
            }
            /// <summary>
            /// Returns a copy of the struct, and every copy shares the same ids pointer.
            /// </summary>
            internal AsnObjectIdentifier GetAsnObjectIdentifier()
            {
                return this.oid;
            }
        }
        #endregion
        #endregion

        #region Public
        /// <summary>
        /// Open SNMP Session Traget Agent
        /// </summary>
        /// <param name="ipAddress">IPAddress of SNMP Agent</param>
        /// <param name="communityString">Community String</param>
        /// <param name="timeout">Timeout Msec.</param>
        public void Open(string encoding, String ipAddress, String communityString, Int32
            timeout)
        {
            this.encoding = encoding;
            this.ipAddress = ipAddress;
            this.communityString = communityString;
            this.timeout = timeout;
            // The stored retry count is passed along with the caller's timeout in milliseconds.
            this.session = SnmpMgrOpen(ipAddress, communityString, timeout, retry);
            // A zero handle means the open failed; the fields above have already been overwritten
            // by then.
            if(this.session == IntPtr.Zero)
            {
                throw new Exception("SnmpMgrOpen failed.");
            }
        }
        /// <summary>
        /// Get Next OID
        /// </summary>
        /// <returns>CAsnValue</returns>
        public CAsnValue GetNextOID()
        {
            Int32 es = 0, ei = 0;
            // Sends whatever entry the list holds and asks for the OID after it. GetOID, SetOID or
            // an earlier GetNextOID must have filled the entry first, and because the response is
            // written back into the list, each call moves the walk one step forward.
            Int32 result = SnmpMgrRequest(this.session, RequestType.SNMP_PDU_GETNEXT, ref this.varBindList.variableBindingList, out es, out ei);
            CheckErrorStatus(result,es,ei);
            return GetValue()[0]; //sequential no need of GETBULK 
        }
        /// <summary>
        /// Get OID
        /// </summary>
        /// <param name="oidStr">OID-MIB ID</param>
        /// <returns>CAsnValue</returns>
        public CAsnValue GetOID(string oidStr)
        {
            Int32 es = 0, ei = 0;
            Int32 result = 0;
            // A malformed OID throws here, before any request is sent.
            CAsnObjectIdentifier oid = new CAsnObjectIdentifier(oidStr);
            this.varBindList.Set(oid);	//このようにして外部からセットする
            result = SnmpMgrRequest(this.session, RequestType.SNMP_PDU_GET, ref this.varBindList.variableBindingList, out es, out ei);
            CheckErrorStatus(result,es,ei);
            return GetValue()[0];
        }
        /// <summary>
        /// Set OID
        /// </summary>
        /// <param name="oidStr">OID-MID ID</param>
        /// <param name="val">SNMPValue</param>
        public void SetOID(string oidStr,string val)
        {
            Int32 es = 0, ei = 0;
            Int32 result = 0;
            // The using block keeps the encoded bytes alive through SnmpMgrRequest and frees them
            // right after, before the status is checked, so they are freed even when the check
            // then throws.
            using(CAsnObjectSyntax aos = new CAsnObjectSyntax(val,this.encoding))
            {
                this.varBindList.Set(oidStr,aos);	//このようにして外部からセットする
                result = SnmpMgrRequest(this.session, RequestType.SNMP_PDU_SET, ref this.varBindList.variableBindingList, out es, out ei);
            }
            CheckErrorStatus(result,es,ei);
        }
        /// <summary>
        /// AsnOctetString to DateString
        /// </summary>
        /// <param name="ostr">DateTime<=>AsnOctetString</param>
        /// <returns>DateTime String</returns>
        internal static unsafe string AsnOctetStringToDateString(AsnOctetString ostr)
        {
            if(ostr.stream == null)
            {
                return "";
            }
            if(ostr.length != 0x0B)
            {
                return "";
            }
            DateTime date = new DateTime();
            byte* p = ostr.stream;
            byte[] buff = new byte[11];
            for(int i = 0; i < ostr.length; i++)
            {
                buff[i] = *p++;
            }
            // When the third byte is 7, the first two bytes are read as a big-endian count of
            // milliseconds; multiplying by 10000 turns it into 100-ns ticks added to the fixed
            // tick base, so bytes 0x01 0x00 add 256 ms.
            if(buff[2]==07)
            {
                long utcnum = buff[0];
                utcnum = (utcnum << 8) + buff[1];
                long epoc = 621355968000000000;
                date = new DateTime(epoc + (utcnum * 10000));
            }
            else
            {
                // The year is buff[0] * 256 + buff[1], read big-endian.
                int year = buff[0];
                year = (year << 8) + buff[1];
                int month = buff[2];
                int day = buff[3];
                int hour = buff[4];
                int minute = buff[5];
                int second = buff[6];
                int millisecond = buff[7]; //微秒を取得
                // Only the ASCII '-' makes the offset negative; any other sign byte counts as '+'.
                int utcSign = (buff[8] == '-') ? -1 : 1; //差異の向き ('+' or '-')
                int utcMin = buff[10]*60; //差異 (0-59)
                int utcHour = buff[9]*3600; //差異 (0-23)
                string strTimeZone;
                if(utcSign >= 0)
                {
                    strTimeZone = "+";
                }
                else
                {
                    strTimeZone = "-";
                }
                // Hours and minutes are summed as seconds: '+', 9, 0 gives 32400 s, a 9-hour span,
                // and '-', 5, 30 gives 19800 s, 5.5 hours.
                TimeSpan t = new TimeSpan(0, 0, utcHour+utcMin);
                strTimeZone = strTimeZone + t;
                // The DateTime constructor throws ArgumentOutOfRangeException for fields out of
                // range, such as month 0 or a millisecond byte above 999.
                date = new DateTime(year,month,day,hour,minute,second,millisecond);
                // The local time less its offset from UTC gives the time in UTC.
                date = date.AddSeconds(-utcSign*t.TotalSeconds);
            }
            // Formatted with the current culture's default date and time pattern.
            return date.ToString();
        }
        /// <summary>
        /// Decodes each entry of the shared list; the count comes from len and entries are indexed
        /// through the native pointer.
        /// </summary>
        private unsafe CAsnValue[] GetValue()
        {
            CAsnValue[] v = new CAsnValue[varBindList.Count];
            for(UInt32 i=0; i < varBindList.Count; i++)
            {
                v[i]=GetValue(varBindList.variableBindingList.list[i],encoding);
            }
            return v;
        }
        #region Error Resolve
        /// <summary>
        /// Adjust OID : add the dot mark at the line head.
        /// </summary>
        /// <param name="oid">string of OID</param>
        /// <returns>string of addressed OID</returns>
        private string AdjustOid(string oid)
        {
            if(!oid.StartsWith("."))
            {
                oid = "."+oid;
            }
            return oid;
        }
        private string GetErrorStatusString(int errStatus)
        {
            switch(errStatus)
            {
                case 0:
                    return "The agent reports that no errors occurred during transmission.";
                case 1:
                    return "The agent could not place the results of the requested operation into a single SNMP message. ";
                case 2:
                    return "The requested operation identified an unknown variable. ";
                case 3:
                    return "The requested operation tried to change a variable but it specified either a syntax or value error.";
                case 4:
                    return "The requested operation tried to change a variable that was not allowed to change according to the community profile of the variable. ";
                case 5:
                    return "An error other than one of those listed here occurred during the requested operation. ";
                default:
                    return "Unknown Error Status:"+errStatus;
            }
        }

        /// <summary>
        /// A result of 0 means the call itself failed, and the message comes from the recorded last
        /// error. Otherwise, a positive errorStatus from the agent throws with the status and
        /// index, and a status of 0 returns normally.
        /// </summary>
        private void CheckErrorStatus(Int32 result, Int32 errorStatus, Int32 errorIndex)
        {
            if(result == 0)
            {
                throw new Exception(GetLastErrorStr());
            }
            else if(errorStatus > 0)
            {
                string err = string.Format("errorStatus={0}, errorIndex={1}",errorStatus,errorIndex);
                throw new Exception(err);
            }
        }
        #endregion
        #endregion
    }
}
