/*
 * Keeps one shared SnmpMib2System per IP address string in a single process-wide Hashtable. Each
 * object is created on first request, and later Add calls for that address return the same object.
 */
using System.Collections;

namespace Velsavex.Net.Snmp
{
	/// <summary>
	/// SNMP MIB2 Information Class
	/// </summary>
	public class SnmpHostTable : Hashtable
	{
		public static readonly SnmpHostTable Instance = new SnmpHostTable();
		private SnmpHostTable()
		{
		}
		public SnmpBase Add( string ipAddress )
		{
			SnmpMib2System	newObj = null;
			// Holding SyncRoot makes the lookup and the insert one step, so two threads adding one
			// address get the same object.
			lock( SyncRoot )
			{
				if( ContainsKey( ipAddress ) )
					newObj = (SnmpMib2System)this[ipAddress];
				else
				{
					newObj = new SnmpMib2System( ipAddress );
					this.Add( ipAddress, newObj );
				}
				return newObj;
			}
		}
	}
}
