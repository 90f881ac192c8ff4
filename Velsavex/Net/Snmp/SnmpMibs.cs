using System;
using System.Collections;

namespace Velsavex.Net.Snmp
{
	/// <summary>
	/// Mib-2のSystem情報
	/// 
	/// MIB名称は「SnmpMib2System」です。
	/// メソッドはGetで値を取得します。
	/// 取得情報でAsyncキックのBeginGet/EndInvokeGet処理を用意しています。
	/// 取得した値は個別のプロパティを用意していますので、値を取得する場合はプロパティを使用します。
	/// プロパティはstring型です。
	/// 
	/// 使い方は以下の通りです。
	/// ・インスタンスを生成する。
	///   SnmpMib2System mib = new SnmpMib2System( encoding, ipaddress, communityString, timeout );
	/// 　IPアドレスだけを指定した場合、エンコーディング、コミュニティとタイムアウト値は既定値になります。
	///   （エンコーディング：Shift-JIS、コミュニティ：public、タイムアウト:100）
	/// 
	/// ・値を取得する。
	///   mib.Get();
	///	 
	/// ・Get()実行後はmibインスタンスのErrorStatusプロパティに
	///   取得エラー時の理由が記録されています。値が空の場合は正常の値を取得出来ていますので、
	///   以下手順によりMibの値を取得してください。
	///   
	///   ErrorStatus文字列をチェックして、値が空の場合は続行する。
	///   if( mib.ErrorStatus == "" )
	///   {	// 情報取得に成功した場合
	///	 
	/// ・次にプロパティでMIBの値を取得します。
	///      textBox1.Text = mib.SysName;
	///   }
	///   
	/// Asyncを使用してMIB値を取得する方法は以下の通りです。
	/// 
	///   void Query()
	///   {
	///       SnmpMib2System mib = new SnmpMib2System( ipaddress );
	///	  　  AsyncCallback requestCallback = new AsyncCallback(HandleSnmpMib2SystemResponses);
	///       mib.BeginGet( requestCallback, mib );
	///   }
	///   
	/// 次にAsyncのコールバック関数を作成する
	///   private void HandleSnmpMib2SystemResponses( IAsyncResult ar )
	///   {	// Async処理コールバック
	///       // BeginGetのインスタンスを取得する。
	///       SnmpMib2System mib = (SnmpMib2System) ar.AsyncState;
	///	  　  // EndInvokeGetを呼ぶことでAsync処理は完了する。
	///	 　  mib.EndInvokeGet( ar );
	///	 　  // ErrorStatusチェックして、文字列が入っていない場合
	///	 　  if( mib.ErrorStatus == "" )
	///	 　  {	// プロパティよりMIB値を取得
	/// 　         textBox3.Text = mib.SysDescr;
	///
	/// 　         textBox1.Text = mib.SysName;
	/// 　         textBox2.Text = mib.SysLocation;
	///	 　  }
	///   }
	/// </summary>
	public class SnmpMib2System : SnmpBase
	{
		public	SnmpMib2System( string ipAddress ):base(ipAddress)
		{
		}
		public SnmpMib2System( string encoding, string ipAddress, string communityString, int timeout ):base(encoding,ipAddress,communityString,timeout)
		{
		}

		/// <summary>
		/// MIB2 System情報を取得する
		/// </summary>
		public override void Get()
		{
			// Instances are shared through SnmpHostTable, so the lock keeps concurrent Gets on one
			// instance from sharing the session field and its Open and Close.
			lock( this )
			{
				// "" means the host answered; an error of an earlier Get is cleared.
				errorStatus = "";
				try
				{
					// Each Get opens a fresh session and closes it in finally, so no session
					// outlives the call.
					base.Open();
					// システム情報
					sysDescr = snmpSession.GetOID(sysDescrOid);
					sysObjectID = snmpSession.GetOID(sysObjectIDOid);
					sysUpTime = snmpSession.GetOID(sysUpTimeOid);
					sysContact = snmpSession.GetOID(sysContactOid);
					sysName = snmpSession.GetOID(sysNameOid);
					sysLocation = snmpSession.GetOID(sysLocationOid);
					sysServices = snmpSession.GetOID(sysServicesOid);
				}
				catch( Exception ex )
				{
					// Keeps the message of the first failure. Values read before the failure stay
					// in their fields.
					errorStatus = ex.Message;
				}
				finally
				{
					Close();
				}
			}
		}

		/// <summary>
		/// SysDescr
		/// </summary>
		public string SysDescr
		{
			get
			{
				// Returns "" when the value was never read or the read failed, so callers never
				// receive null.
				if( sysDescr == null )
					return "";
				return sysDescr.ToString();
			}
		}
		/// <summary>
		/// SysObjectId
		/// </summary>
		public string SysObjectID
		{
			get
			{
				if( sysObjectID == null )
					return "";
				return sysObjectID.ToString();
			}
		}
		/// <summary>
		/// Sysアップタイム
		/// </summary>
		public string SysUpTime
		{
			get
			{
				if( sysUpTime == null )
					return "";
				return sysUpTime.ToString();
			}
		}
		/// <summary>
		/// SysContact
		/// </summary>
		public string SysContact
		{
			get
			{
				if( sysContact == null )
					return "";
				return sysContact.ToString();
			}
		}
		/// <summary>
		/// SysName
		/// </summary>
		public string SysName
		{
			get
			{
				if( sysName == null )
					return "";
				return sysName.ToString();
			}
		}
		/// <summary>
		/// SysLocation
		/// </summary>
		public string SysLocation
		{
			get
			{
				if( sysLocation == null )
					return "";
				return sysLocation.ToString();
			}
		}
		/// <summary>
		/// SysServices
		/// </summary>
		public string SysServices
		{
			get
			{
				if( sysServices == null )
					return "";
				return sysServices.ToString();
			}
		}

		// キー用文字列
		private const string sysDescrOid = "1.3.6.1.2.1.1.1.0";
		private const string sysObjectIDOid = "1.3.6.1.2.1.1.2.0";
		private const string sysUpTimeOid	= "1.3.6.1.2.1.1.3.0";
		private const string sysContactOid	= "1.3.6.1.2.1.1.4.0";
		private const string sysNameOid		= "1.3.6.1.2.1.1.5.0";
		private const string sysLocationOid	= "1.3.6.1.2.1.1.6.0";
		private const string sysServicesOid = "1.3.6.1.2.1.1.7.0";

		// SnmpValue値
		private CAsnValue		sysDescr;
		private CAsnValue		sysObjectID;
		private CAsnValue		sysUpTime;
		private CAsnValue		sysContact;
		private CAsnValue		sysName;
		private CAsnValue		sysLocation;
		private CAsnValue		sysServices;
	}

	/// <summary>
	/// StartOid配下のMIB値をWalkで取得する。
	/// 取得した値はWalkDataにSnmpValueとして格納されます。
	/// </summary>
	public class SnmpWalkData : SnmpBase
	{
		/// <summary>
		/// インスタンスを作成
		/// </summary>
		public SnmpWalkData( string ipAddress ) : base(ipAddress)
		{
		}
		public SnmpWalkData( string encoding, string ipAddress, string communityString, int timeout ) : base( encoding, ipAddress, communityString, timeout)
		{
		}

		public string StartOid
		{
			get { return startOid; }
			set { startOid = value; }
		}

		public ArrayList WalkData
		{
			get { return walkData; }
		}

		public override void Walk()
		{
			// Each Walk starts from an empty list, so WalkData holds only the results of the
			// latest walk, and ErrorStatus is "" unless the walk failed.
			walkData.Clear();
			errorStatus = "";
			try
			{
				base.Open();
				// Positions the session at the start identifier so that the GetNextOID calls that
				// follow advance from there.
				snmpSession.GetOID( startOid );
			}
			catch(Exception ex)
			{
				// A start identifier that is not an object itself fails the Get, and the walk goes
				// on from it. A session that did not open ends the walk.
				if( snmpSession == null )
				{
					errorStatus = ex.Message;
					return;
				}
			}
			try
			{
				// Runs until a returned identifier falls outside the subtree or a call throws.
				// Either case ends the walk, and the session is closed in finally.
				for(;;)
				{
					CAsnValue val = snmpSession.GetNextOID();
					// The subtree test matches OidA against StartOid up to a dot, so that .1 does
					// not take in .10.
					if( !(val.OidA.ToString() + ".").StartsWith(startOid + ".") )
						break;
					// Stores text copies, so the entries do not depend on the session after it
					// closes.
					walkData.Add( new SnmpValue( val.Oid.ToString(), val.OidA.ToString(), val.ToString() ) );
				}
			}
			catch(Exception ex)
			{
				// A version 1 agent answers the GetNext past its last object with noSuchName (2),
				// which ends the walk as the subtree test does. Any other failure is kept.
				if( !ex.Message.StartsWith("errorStatus=2,") )
				{
					errorStatus = ex.Message;
				}
			}
			finally
			{
				Close();
			}
		}
		/// <summary>
		/// Oid
		/// </summary>
		/// <example>1.3.6.1.2.1.4.20.1</example>
		private	string		startOid;
		/// <summary>
		/// Created once per instance and cleared at the start of each walk. The list object itself
		/// is never replaced.
		/// </summary>
		private	ArrayList	walkData = new ArrayList();
	}
}
