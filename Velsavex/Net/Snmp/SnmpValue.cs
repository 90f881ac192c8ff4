/*
 * Holds one MIB value as text together with two text forms of its OID, all set once by the
 * constructor and only read afterwards.
 */
namespace Velsavex.Net.Snmp
{
    /// <summary>
    /// This is responsible for the value of the Mib.
    /// </summary>
    public class SnmpValue
    {
        private string oid = null;
        private string oidA = null;
        private string val = null;
        /// <summary>
        /// Stores the arguments as given, without checks, so any of them may be null.
        /// </summary>
        public SnmpValue(string oid, string oidA, string val)
        {
            this.oid = oid;
            this.oidA = oidA;
            this.val = val;
        }
        public string Oid
        {
            get
            {
                return oid;
            }
        }
        public string OidA
        {
            get
            {
                return oidA;
            }
        }
        public string Value
        {
            get
            {
                return val;
            }
        }
    }
}
