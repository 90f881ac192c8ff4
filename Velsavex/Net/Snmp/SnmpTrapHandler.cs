using System;

namespace Velsavex.Net.Snmp {
	public class SnmpTrapHandler {
		/// <summary>
		/// Building the single instance starts trap listening, so the first touch of Instance opens
		/// the listener.
		/// </summary>
		public static readonly SnmpTrapHandler Instance = new SnmpTrapHandler();

		public string Encoding {
			get {
				return encoding;
			}
			set {
				encoding = value;
			}
		}

		private WinSNMP winSnmp = null;
		/// <summary>
		/// Kept in a field so the delegate handed to native code stays reachable and is not
		/// collected while callbacks can still arrive.
		/// </summary>
		private WinSNMP.SnmpTrapCallBackDelegate trapCallBack = null;
		public SnmpTrapTable trapTable = null;

		private string encoding = "Shift-JIS";


		private SnmpTrapHandler() {
			winSnmp = new WinSNMP();
			trapTable = new SnmpTrapTable();
			StartListen();
		}

		private void StartListen() {
			trapCallBack = new WinSNMP.SnmpTrapCallBackDelegate(SnmpTrapCallBack);
			winSnmp.RegisterSnmpTrapCallBack(trapCallBack);
			SnmpTrapListener.TrapListen();
		}

		/// <summary>
		/// winSNMPから呼ばれるコールバック関数。
		/// </summary>
		private IntPtr SnmpTrapCallBack(IntPtr hSession,IntPtr hWnd, uint wMsg, uint wParam, uint lParam, uint lpClientData) {
			// Reads one trap per callback, then notifies; an exception from decoding stops both
			// the add and the notification. It goes no further, since it would end the program
			// from this native thread, so a trap that cannot be decoded is left out of the list.
			try {
				trapTable.Add(SnmpTrapListener.GetTrap(Encoding));
				trapTable.NotifyObserver();
			} catch (Exception) {
			}
			return IntPtr.Zero;
		}
	}
}
