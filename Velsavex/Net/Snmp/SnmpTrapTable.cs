/*
 * Keeps received traps in an ArrayList and runs one registered delegate on a Windows Forms
 * control's thread after each notification. Nothing runs until RegisterUpdate has set a delegate,
 * and the control must then be usable.
 */
using System;
using System.Windows.Forms;

namespace Velsavex.Net.Snmp {
	/// <summary>
	/// SnmpTrapDataをvectorに格納し、Traptableの更新を通知する
	/// </summary>
	public class SnmpTrapTable : System.Collections.ArrayList {
		private UpdateDelegate update = null;
		private Control control = null;

		public delegate void UpdateDelegate();

		public void Add(SnmpTrapData data) {
			lock(SyncRoot) {
				base.Add(data); //基本クラスのAddを呼ぶ
			}
		}

		/// <summary>
		/// A later registration replaces the earlier one, so there is a single observer.
		/// </summary>
		public void RegisterUpdate(SnmpTrapTable.UpdateDelegate deleg, Control cont) {
			this.update = deleg;
			this.control = cont;
		}
				
		public void NotifyObserver() {
			if(update==null) return;
			lock(SyncRoot) {
				IAsyncResult retVal;
				retVal = control.BeginInvoke(update);
				// The wait holds the calling thread, with SyncRoot still locked, until update has
				// finished on the control's thread.
				retVal.AsyncWaitHandle.WaitOne();
				control.EndInvoke(retVal);
			}
		}
	}
}
