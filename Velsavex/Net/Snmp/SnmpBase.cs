using System;

namespace Velsavex.Net.Snmp
{
	public class SnmpBase
	{
		#region Property

		public string ErrorStatus
		{
			get { return errorStatus; }
		}
		public string IpAddress
		{
			get { return ipAddress; }
		}
		public string FQDN
		{
			get { return fqdn; }
		}
		#endregion

		/// <summary>
		/// Used when the session is opened, for converting strings.
		/// </summary>
		protected	string			encoding			= null;
		protected	string			publicComString		= null;
		/// <summary>
		/// Only OpenWrite uses this community. Both constructors set it to "private".
		/// </summary>
		protected	string			privateComString	= null;
		protected	int				timeout				= 100;
		protected	SnmpSession		snmpSession			= null;
		protected	string			errorStatus			= null;
		protected	string			ipAddress			= null;
		protected	string			fqdn				= null;

		/// <summary>
		/// Defaults: Shift-JIS encoding, the "public" and "private" communities, and a timeout of
		/// 100.
		/// </summary>
		public SnmpBase(string ipAddress)
		{
			this.encoding = "Shift-JIS";
			this.ipAddress = ipAddress;
			this.publicComString = "public";
			this.privateComString = "private";
			this.timeout = 100;
		}
		
		/// <summary>
		/// SnmpBaseのコンストラクタ
		/// </summary>
		/// <param name="encoding">エンコーディング</param>
		/// <param name="ipAddress">IPアドレス</param>
		/// <param name="publicComStr">Publicコミュニティ</param>
		/// <param name="timeout">タイムアウト</param>
		public SnmpBase( string encoding, string ipAddress, string publicComStr, int timeout )
		{
			this.encoding = encoding;
			this.ipAddress = ipAddress;
			this.publicComString = publicComStr;
			this.privateComString = "private";
			this.timeout = timeout;
		}

		/// <summary>
		/// Snmpセッションを開く。
		/// </summary>
		protected void Open()
		{
			// Opens a new session only when none is held. If a session is already open it is
			// reused with its original community. A session that failed to open is not kept.
			if( snmpSession == null )
			{
				snmpSession = new SnmpSession();
				try
				{
					snmpSession.Open( encoding, ipAddress, publicComString, timeout );
				}
				catch( Exception )
				{
					Close();
					throw;
				}
			}
		}

		/// <summary>
		/// Snmpセッションを開く（書き込み用）
		/// </summary>
		protected void OpenWrite()
		{
			// Uses the write community, but only when no session is open yet. An open read session
			// is reused as it is, and one that failed to open is not kept.
			if( snmpSession == null )
			{
				snmpSession = new SnmpSession();
				try
				{
					snmpSession.Open( encoding, ipAddress, privateComString, timeout );
				}
				catch( Exception )
				{
					Close();
					throw;
				}
			}
		}

		/// <summary>
		/// OIDに対して値を設定する
		/// </summary>
		/// <param name="oid">オブジェクトID</param>
		/// <param name="val">値</param>
		public void SetValue( string oid, string val )
		{
			// "" means the value was set; otherwise ErrorStatus holds why it was not.
			errorStatus = "";
			try
			{
				OpenWrite();
				snmpSession.SetOID( oid, val );
			}
			catch( Exception ex )
			{
				errorStatus = ex.Message;
			}
		}

		/// <summary>
		/// Setting the field to null after Dispose lets the next Open or OpenWrite build a new
		/// session.
		/// </summary>
		protected void Close()
		{
			if( snmpSession != null )
			{
				snmpSession.Dispose();
				snmpSession = null;
			}
		}

		public virtual void Get()
		{
		}

		/// <summary>
		/// スレッド用Get関数
		/// </summary>
		public virtual void GetIgnore()
		{
		}

		/// <summary>
		/// Asyncキックよう
		/// </summary>
		/// <param name="requestCallback"></param>
		/// <param name="stateObject"></param>
		public void BeginGet( AsyncCallback requestCallback, object stateObject )
		{
			// Each call replaces the stored delegate. EndInvokeGet ends the most recent BeginGet,
			// so only one Get should be outstanding per instance.
			getDel = new GetDeleg(Get);
			getDel.BeginInvoke(requestCallback,stateObject);
		}

		/// <summary>
		/// End
		/// </summary>
		/// <param name="ar"></param>
		public void EndInvokeGet( IAsyncResult ar )
		{
			getDel.EndInvoke( ar );
		}

		/// <summary>
		/// Walk
		/// </summary>
		public virtual void Walk()
		{
		}

		/// <summary>
		/// WalkデータをAsyncキックよう
		/// </summary>
		/// <param name="requestCallback"></param>
		/// <param name="stateObject"></param>
		public void BeginWalk( AsyncCallback requestCallback, object stateObject )
		{
			// This follows the same rule as BeginGet: one Walk outstanding per instance, ended by
			// EndInvokeWalk.
			walkDel = new WalkDeleg(Walk);
			walkDel.BeginInvoke(requestCallback,stateObject);
		}

		/// <summary>
		/// End
		/// </summary>
		/// <param name="ar">asyc</param>
		public void EndInvokeWalk( IAsyncResult ar )
		{
			walkDel.EndInvoke( ar );
		}

		private delegate void GetDeleg();
		private GetDeleg getDel=null;
		private delegate void WalkDeleg();
		private WalkDeleg walkDel=null;
	}
}
