/*
 * Holds one received SNMP trap as read-only text, all given at construction, plus the local time
 * at which the object was created.
 */
using System;

namespace Velsavex.Net.Snmp {
	public class SnmpTrapData
	{
		/// <summary>
		/// Set when the object is built, not taken from the trap; Time formats it with the current
		/// culture's short date and long time, joined by a space.
		/// </summary>
		private DateTime time = DateTime.Now;
		private string ipAddress = null;
		private string status = null;
		private string specificStatus = null;
		private string oid = null;
		private string val = null;
		private string timestamp = null;

		public SnmpTrapData(string ipAddress, string status, string specificStatus, string oid, string val, string timestamp) {
			this.ipAddress = ipAddress;
			this.status = status;
			this.specificStatus = specificStatus;
			this.oid = oid;
			this.val = val;
			this.timestamp = timestamp;
		}
		public string Time {
			get {
				return time.ToShortDateString() + " " + time.ToLongTimeString();
			}
		}
		public string IpAddress {
			get {
				return ipAddress;
			}
		}
		public string Status {
			get {
				return status;
			}
		}
		public string SpecificStatus {
			get {
				return specificStatus;
			}
		}
		public string Oid {
			get {
				return oid;
			}
		}
		public string Value {
			get {
				return val;
			}
		}
		public string Timestamp {
			get {
				return timestamp;
			}
		}
	}
}
