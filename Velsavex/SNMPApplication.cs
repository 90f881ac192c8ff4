/*
 * Runs a Windows Forms front end for SNMP with three tabs: Hosts, Detail and Trap. The Hosts tab
 * lists devices from a shared host table, filled by adding one host, sweeping an address range or
 * refreshing every known entry. Each of these starts asynchronous Get requests whose callback,
 * UpdateSweepListView, lowers threadCounter under lock(this) and posts
 * UpdateListViewSweepInMainThread to the UI thread. That method moves the progress bar and
 * rebuilds the list once no request is outstanding. The Detail tab walks a subtree from one host
 * into listViewWalk and sets single values, and the Trap tab is rebuilt from the trap table
 * whenever it reports a change.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using Velsavex.Net.Snmp;

namespace Velsavex
{

	/// <summary>
	/// Main window. It keeps the host table, the Get/Set walk and the trap list in three tabs, and
	/// marshals async SNMP results back to the UI thread.
	/// </summary>
	public class SNMPApplication : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.TextBox tbValue;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox comboBoxHosts;
		private System.Windows.Forms.ComboBox comboBoxOID;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button btnGet;
		private System.Windows.Forms.Button btnSet;
		private System.Windows.Forms.TabPage tabPageTrap;
		/// <summary>
		/// Trap tab list with six columns, from Date/Time to Time Stamp, rebuilt in full by
		/// UpdateTrapTable.
		/// </summary>
		private System.Windows.Forms.ListView listViewTrap;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ColumnHeader columnHeader7;
		private System.Windows.Forms.ColumnHeader columnHeader8;
		private System.Windows.Forms.ColumnHeader columnHeader9;
		private System.Windows.Forms.ColumnHeader columnHeader10;
		/// <summary>
		/// Hosts tab list with five columns: name, address, status, location and description. The
		/// address is always sub-item 1, which delete, selection and save read.
		/// </summary>
		private System.Windows.Forms.ListView listViewSweep;
		private System.Windows.Forms.ColumnHeader columnHeader11;
		private System.Windows.Forms.TabPage tabPageStatus;
		private System.Windows.Forms.TabPage tabPageGetSet;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel statusBarPanelStatus;
		private System.Windows.Forms.StatusBarPanel statusBarPanelProgress;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox textBoxOID;
		/// <summary>
		/// A separate control that OnProgressBarDrawItem lays over the owner-drawn status bar
		/// panel, so it follows that panel when the form is resized.
		/// </summary>
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.ColumnHeader columnHeader13;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ImageList imageListforToolBar;
		/// <summary>
		/// Detail tab list whose columns are OID A, OID and value, filled only by
		/// UpdateWalkListViewInMainThread.
		/// </summary>
		private System.Windows.Forms.ListView listViewWalk;
		private System.Windows.Forms.ToolBarButton toolBarButtonAdd;
		private System.Windows.Forms.ToolBarButton toolBarButtonAddRange;
		private System.Windows.Forms.ToolBarButton toolBarButtonRefresh;
		private System.Windows.Forms.MenuItem menuItemSetup;
		private System.Windows.Forms.MenuItem menuItemNetwork;
		private System.Windows.Forms.MenuItem menuItemHelp;
		private System.Windows.Forms.MenuItem menuItemAbout;
		private System.Windows.Forms.MenuItem menuItemSave;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.MenuItem menuItemAddHost;
		private System.Windows.Forms.MenuItem menuItemAddHostRange;
		private System.Windows.Forms.MenuItem menuItemRefresh;
		private System.Windows.Forms.MenuItem menuItemSweep;
		private System.Windows.Forms.MenuItem menuItemFile;
		private System.Windows.Forms.ColumnHeader columnHeaderName;
		private System.Windows.Forms.ColumnHeader columnHeaderIPAddress;
		private System.Windows.Forms.ColumnHeader columnHeaderStatus;
		private System.Windows.Forms.ColumnHeader columnHeaderLocation;
		private System.Windows.Forms.ColumnHeader columnHeaderDescription;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.ToolBarButton toolBarButtonDelete;
		private System.Windows.Forms.MenuItem menuItemDelete;
		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Assigned from SnmpHostTable.Instance in the constructor. Add, enumeration, Values, Count
		/// and Remove are the only operations used on it here.
		/// </summary>
		private SnmpHostTable snmpHostTable = null;
		/// <summary>
		/// Defaults handed to the Network dialog and overwritten from its fields when the dialog
		/// closes, as are the encoding and timeout below.
		/// </summary>
		private String getComString = "public";
		private String setComString = "private";
		private String encoding = "Shift-JIS";
		/// <summary>
		/// Mirrors of the Detail tab's host and OID boxes, refreshed by InitializeParameters, the
		/// Validated handlers and host selection.
		/// </summary>
		private String ipAddress = null;
		private String oid = null;
		private int timeout = 100;
		/// <summary>
		/// Number of sweep requests still outstanding. Changed from callback threads under
		/// lock(this) when they decrement.
		/// </summary>
		private uint threadCounter = 0;
		/// <summary>
		/// Size of the current batch, used as the denominator for progress.
		/// </summary>
		private uint maxThreadCounter = 0;
		/// <summary>
		/// Null until the first Get. It is read on the UI thread by the walk list rebuild and by
		/// Set.
		/// </summary>
		private SnmpWalkData walkList = null;
		private System.Windows.Forms.ContextMenu contextMenuSaveHosts;
		private System.Windows.Forms.MenuItem contextMenuItemSaveHosts;
		private System.Windows.Forms.ContextMenu contextMenuSaveDetail;
		private System.Windows.Forms.MenuItem contextMenuItemSaveDetail;
		private System.Windows.Forms.MenuItem contextMenuItemFindDetail;
		private System.Windows.Forms.MenuItem contextMenuItemDelete;
		private FindDialog findDialog = null;

		/// <summary>
		/// The order matters: InitializeComponent creates the combo boxes that InitializeParameters
		/// reads and the trap list that InitializeTrapCallBack registers.
		/// </summary>
		public SNMPApplication()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			InitializeParameters();
			snmpHostTable = SnmpHostTable.Instance;
			InitializeTrapCallBack();
		}

		/// <summary> 
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer container owns the image list and tool tip created with it, so
			// disposing it releases them too.
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SNMPApplication));
			this.btnGet = new System.Windows.Forms.Button();
			this.listViewWalk = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.btnSet = new System.Windows.Forms.Button();
			this.tbValue = new System.Windows.Forms.TextBox();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPageStatus = new System.Windows.Forms.TabPage();
			this.listViewSweep = new System.Windows.Forms.ListView();
			this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderIPAddress = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderStatus = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderLocation = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderDescription = new System.Windows.Forms.ColumnHeader();
			this.tabPageGetSet = new System.Windows.Forms.TabPage();
			this.textBoxOID = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.comboBoxOID = new System.Windows.Forms.ComboBox();
			this.comboBoxHosts = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tabPageTrap = new System.Windows.Forms.TabPage();
			this.listViewTrap = new System.Windows.Forms.ListView();
			this.columnHeader13 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader11 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader10 = new System.Windows.Forms.ColumnHeader();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanelStatus = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanelProgress = new System.Windows.Forms.StatusBarPanel();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemFile = new System.Windows.Forms.MenuItem();
			this.menuItemSave = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.menuItemSweep = new System.Windows.Forms.MenuItem();
			this.menuItemAddHost = new System.Windows.Forms.MenuItem();
			this.menuItemAddHostRange = new System.Windows.Forms.MenuItem();
			this.menuItemRefresh = new System.Windows.Forms.MenuItem();
			this.menuItemDelete = new System.Windows.Forms.MenuItem();
			this.menuItemSetup = new System.Windows.Forms.MenuItem();
			this.menuItemNetwork = new System.Windows.Forms.MenuItem();
			this.menuItemHelp = new System.Windows.Forms.MenuItem();
			this.menuItemAbout = new System.Windows.Forms.MenuItem();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.toolBarButtonAdd = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonAddRange = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonRefresh = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonDelete = new System.Windows.Forms.ToolBarButton();
			this.imageListforToolBar = new System.Windows.Forms.ImageList(this.components);
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel1 = new System.Windows.Forms.Panel();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.contextMenuSaveHosts = new System.Windows.Forms.ContextMenu();
			this.contextMenuItemSaveHosts = new System.Windows.Forms.MenuItem();
			this.contextMenuSaveDetail = new System.Windows.Forms.ContextMenu();
			this.contextMenuItemSaveDetail = new System.Windows.Forms.MenuItem();
			this.contextMenuItemFindDetail = new System.Windows.Forms.MenuItem();
			this.contextMenuItemDelete = new System.Windows.Forms.MenuItem();
			this.tabControl1.SuspendLayout();
			this.tabPageStatus.SuspendLayout();
			this.tabPageGetSet.SuspendLayout();
			this.tabPageTrap.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelStatus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelProgress)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnGet
			// 
			this.btnGet.Location = new System.Drawing.Point(520, 48);
			this.btnGet.Name = "btnGet";
			this.btnGet.TabIndex = 0;
			this.btnGet.Text = "Get";
			this.btnGet.Click += new System.EventHandler(this.buttonGet_Click);
			// 
			// listViewWalk
			// 
			this.listViewWalk.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewWalk.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.columnHeader1,
																							this.columnHeader2,
																							this.columnHeader3});
			this.listViewWalk.ContextMenu = this.contextMenuSaveDetail;
			this.listViewWalk.Location = new System.Drawing.Point(0, 144);
			this.listViewWalk.Name = "listViewWalk";
			this.listViewWalk.Size = new System.Drawing.Size(712, 162);
			this.listViewWalk.TabIndex = 1;
			this.listViewWalk.View = System.Windows.Forms.View.Details;
			this.listViewWalk.SelectedIndexChanged += new System.EventHandler(this.listViewWalk_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "OID";
			this.columnHeader1.Width = 119;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "OID";
			this.columnHeader2.Width = 196;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Value";
			this.columnHeader3.Width = 383;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 24);
			this.label1.TabIndex = 3;
			this.label1.Text = "Address";
			// 
			// btnSet
			// 
			this.btnSet.Location = new System.Drawing.Point(520, 88);
			this.btnSet.Name = "btnSet";
			this.btnSet.TabIndex = 6;
			this.btnSet.Text = "Set";
			this.btnSet.Click += new System.EventHandler(this.buttonSet_Click);
			// 
			// tbValue
			// 
			this.tbValue.Location = new System.Drawing.Point(104, 112);
			this.tbValue.Name = "tbValue";
			this.tbValue.Size = new System.Drawing.Size(352, 19);
			this.tbValue.TabIndex = 8;
			this.tbValue.Text = "";
			// 
			// tabControl1
			// 
			this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl1.Controls.Add(this.tabPageStatus);
			this.tabControl1.Controls.Add(this.tabPageGetSet);
			this.tabControl1.Controls.Add(this.tabPageTrap);
			this.tabControl1.Location = new System.Drawing.Point(8, 40);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(720, 336);
			this.tabControl1.TabIndex = 13;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// tabPageStatus
			// 
			this.tabPageStatus.Controls.Add(this.listViewSweep);
			this.tabPageStatus.Location = new System.Drawing.Point(4, 21);
			this.tabPageStatus.Name = "tabPageStatus";
			this.tabPageStatus.Size = new System.Drawing.Size(712, 311);
			this.tabPageStatus.TabIndex = 2;
			this.tabPageStatus.Text = "Hosts";
			// 
			// listViewSweep
			// 
			this.listViewSweep.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.columnHeaderName,
																							 this.columnHeaderIPAddress,
																							 this.columnHeaderStatus,
																							 this.columnHeaderLocation,
																							 this.columnHeaderDescription});
			this.listViewSweep.ContextMenu = this.contextMenuSaveHosts;
			this.listViewSweep.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewSweep.Location = new System.Drawing.Point(0, 0);
			this.listViewSweep.Name = "listViewSweep";
			this.listViewSweep.Size = new System.Drawing.Size(712, 311);
			this.listViewSweep.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewSweep.TabIndex = 3;
			this.listViewSweep.View = System.Windows.Forms.View.Details;
			this.listViewSweep.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewSweep_KeyDown);
			this.listViewSweep.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewSweep_ColumnClick);
			this.listViewSweep.SelectedIndexChanged += new System.EventHandler(this.OnSweepSelectedIndexChanged);
			// 
			// columnHeaderName
			// 
			this.columnHeaderName.Text = "Name";
			this.columnHeaderName.Width = 131;
			// 
			// columnHeaderIPAddress
			// 
			this.columnHeaderIPAddress.Text = "IP Address";
			this.columnHeaderIPAddress.Width = 116;
			// 
			// columnHeaderStatus
			// 
			this.columnHeaderStatus.Text = "Status";
			// 
			// columnHeaderLocation
			// 
			this.columnHeaderLocation.Text = "Location";
			this.columnHeaderLocation.Width = 183;
			// 
			// columnHeaderDescription
			// 
			this.columnHeaderDescription.Text = "Description";
			this.columnHeaderDescription.Width = 182;
			// 
			// tabPageGetSet
			// 
			this.tabPageGetSet.Controls.Add(this.textBoxOID);
			this.tabPageGetSet.Controls.Add(this.label11);
			this.tabPageGetSet.Controls.Add(this.label4);
			this.tabPageGetSet.Controls.Add(this.comboBoxOID);
			this.tabPageGetSet.Controls.Add(this.comboBoxHosts);
			this.tabPageGetSet.Controls.Add(this.label3);
			this.tabPageGetSet.Controls.Add(this.listViewWalk);
			this.tabPageGetSet.Controls.Add(this.label1);
			this.tabPageGetSet.Controls.Add(this.btnSet);
			this.tabPageGetSet.Controls.Add(this.tbValue);
			this.tabPageGetSet.Controls.Add(this.btnGet);
			this.tabPageGetSet.Location = new System.Drawing.Point(4, 21);
			this.tabPageGetSet.Name = "tabPageGetSet";
			this.tabPageGetSet.Size = new System.Drawing.Size(712, 311);
			this.tabPageGetSet.TabIndex = 0;
			this.tabPageGetSet.Text = "Detail";
			// 
			// textBoxOID
			// 
			this.textBoxOID.Location = new System.Drawing.Point(104, 80);
			this.textBoxOID.Name = "textBoxOID";
			this.textBoxOID.Size = new System.Drawing.Size(352, 19);
			this.textBoxOID.TabIndex = 19;
			this.textBoxOID.Text = "";
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(24, 80);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(64, 24);
			this.label11.TabIndex = 18;
			this.label11.Text = "OID";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(24, 120);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 24);
			this.label4.TabIndex = 16;
			this.label4.Text = "Value";
			// 
			// comboBoxOID
			// 
			this.comboBoxOID.Items.AddRange(new object[] {
															 "1.3.6.1.1 - c=US Internet X.500 \"virtual\" root server ",
															 "",
															 "1.3.6.1.2 - IETF Management ",
															 "  1.3.6.1.2.1 - SNMP MIB-2 ",
															 "    1.3.6.1.2.1.1 - SNMP MIB-2 System ",
															 "    1.3.6.1.2.1.2 - SNMP MIB-2 Interfaces ",
															 "    1.3.6.1.2.1.3 - at ",
															 "    1.3.6.1.2.1.4 - ip ",
															 "    1.3.6.1.2.1.5 - icmp ",
															 "    1.3.6.1.2.1.6 - tcp ",
															 "    1.3.6.1.2.1.7 - udp ",
															 "    1.3.6.1.2.1.8 - egp ",
															 "    1.3.6.1.2.1.9 - cmot ",
															 "    1.3.6.1.2.1.10 - transmission ",
															 "    1.3.6.1.2.1.11 - snmp ",
															 "    1.3.6.1.2.1.14 - OSPF Version 2 MIB ",
															 "    1.3.6.1.2.1.15 - BGPv4 ",
															 "    1.3.6.1.2.1.16 - Managed Objects for Bridges ",
															 "    1.3.6.1.2.1.17 - Bridge Mib ",
															 "    1.3.6.1.2.1.22 - rptrHealth ",
															 "    1.3.6.1.2.1.25 - HOST-RESOURCES-MIB, from RFC 1514 ",
															 "    1.3.6.1.2.1.26 - Ethernet MAU mib ",
															 "    1.3.6.1.2.1.27 - Application MIB module ",
															 "    1.3.6.1.2.1.28 - MTA MIB module ",
															 "    1.3.6.1.2.1.29 - X.500 Directory MIB module ",
															 "    1.3.6.1.2.1.31 - ifMib ",
															 "    1.3.6.1.2.1.34 - snaNode ",
															 "    1.3.6.1.2.1.41 - sdlcStatus ",
															 "    1.3.6.1.2.1.43 - Printer-MIB ",
															 "    1.3.6.1.2.1.47 - entity-mib ",
															 "    1.3.6.1.2.1.69 - docsDev ",
															 "",
															 "1.3.6.1.3 - experimental ",
															 "",
															 "1.3.6.1.4 - Internet Private ",
															 "",
															 "1.3.6.1.5 - IANA Security-related objects ",
															 "",
															 "1.3.6.1.7 - Internet Mail "});
			this.comboBoxOID.Location = new System.Drawing.Point(104, 48);
			this.comboBoxOID.Name = "comboBoxOID";
			this.comboBoxOID.Size = new System.Drawing.Size(352, 20);
			this.comboBoxOID.TabIndex = 15;
			this.comboBoxOID.Text = "1.3.6.1.2.1 - SNMP MIB-2 ";
			this.comboBoxOID.Validated += new System.EventHandler(this.comboBoxOID_Validated);
			// 
			// comboBoxHosts
			// 
			this.comboBoxHosts.Location = new System.Drawing.Point(104, 16);
			this.comboBoxHosts.Name = "comboBoxHosts";
			this.comboBoxHosts.Size = new System.Drawing.Size(184, 20);
			this.comboBoxHosts.TabIndex = 14;
			this.comboBoxHosts.Text = "localhost";
			this.comboBoxHosts.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBoxHosts_KeyDown);
			this.comboBoxHosts.Validated += new System.EventHandler(this.comboBoxHosts_Validated);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(24, 48);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 24);
			this.label3.TabIndex = 13;
			this.label3.Text = "OID A";
			// 
			// tabPageTrap
			// 
			this.tabPageTrap.Controls.Add(this.listViewTrap);
			this.tabPageTrap.Location = new System.Drawing.Point(4, 21);
			this.tabPageTrap.Name = "tabPageTrap";
			this.tabPageTrap.Size = new System.Drawing.Size(712, 311);
			this.tabPageTrap.TabIndex = 5;
			this.tabPageTrap.Text = "Trap";
			// 
			// listViewTrap
			// 
			this.listViewTrap.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.columnHeader13,
																							this.columnHeader9,
																							this.columnHeader11,
																							this.columnHeader6,
																							this.columnHeader8,
																							this.columnHeader10});
			this.listViewTrap.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewTrap.Location = new System.Drawing.Point(0, 0);
			this.listViewTrap.Name = "listViewTrap";
			this.listViewTrap.Size = new System.Drawing.Size(712, 311);
			this.listViewTrap.TabIndex = 0;
			this.listViewTrap.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader13
			// 
			this.columnHeader13.Text = "Date/Time";
			this.columnHeader13.Width = 84;
			// 
			// columnHeader9
			// 
			this.columnHeader9.Text = "IP Address";
			this.columnHeader9.Width = 83;
			// 
			// columnHeader11
			// 
			this.columnHeader11.Text = "Status";
			this.columnHeader11.Width = 90;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "OID";
			this.columnHeader6.Width = 93;
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "OID A";
			this.columnHeader7.Width = 91;
			// 
			// columnHeader8
			// 
			this.columnHeader8.Text = "Value";
			this.columnHeader8.Width = 187;
			// 
			// columnHeader10
			// 
			this.columnHeader10.Text = "Time Stamp";
			this.columnHeader10.Width = 111;
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 385);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.statusBarPanelStatus,
																						  this.statusBarPanelProgress});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(736, 24);
			this.statusBar1.TabIndex = 14;
			this.statusBar1.Text = "statusBar1";
			this.statusBar1.DrawItem += new System.Windows.Forms.StatusBarDrawItemEventHandler(this.OnProgressBarDrawItem);
			// 
			// statusBarPanelStatus
			// 
			this.statusBarPanelStatus.Text = "Status";
			// 
			// statusBarPanelProgress
			// 
			this.statusBarPanelProgress.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanelProgress.Style = System.Windows.Forms.StatusBarPanelStyle.OwnerDraw;
			this.statusBarPanelProgress.Width = 620;
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(144, 384);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(368, 16);
			this.progressBar1.TabIndex = 15;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItemFile,
																					  this.menuItemSweep,
																					  this.menuItemSetup,
																					  this.menuItemHelp});
			// 
			// menuItemFile
			// 
			this.menuItemFile.Index = 0;
			this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemSave,
																						 this.menuItemExit});
			this.menuItemFile.Text = "File(&F)";
			// 
			// menuItemSave
			// 
			this.menuItemSave.Index = 0;
			this.menuItemSave.Text = "Save(&S)";
			this.menuItemSave.Click += new System.EventHandler(this.menuItemSave_Click);
			// 
			// menuItemExit
			// 
			this.menuItemExit.Index = 1;
			this.menuItemExit.Text = "Exit(&E)";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			// 
			// menuItemSweep
			// 
			this.menuItemSweep.Index = 1;
			this.menuItemSweep.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuItemAddHost,
																						  this.menuItemAddHostRange,
																						  this.menuItemRefresh,
																						  this.menuItemDelete});
			this.menuItemSweep.Text = "Edit(&E)";
			// 
			// menuItemAddHost
			// 
			this.menuItemAddHost.Index = 0;
			this.menuItemAddHost.Text = "Add Host";
			this.menuItemAddHost.Click += new System.EventHandler(this.menuAddHost_Click);
			// 
			// menuItemAddHostRange
			// 
			this.menuItemAddHostRange.Index = 1;
			this.menuItemAddHostRange.Text = "Add Host Range";
			this.menuItemAddHostRange.Click += new System.EventHandler(this.menuAddHostRange_Click);
			// 
			// menuItemRefresh
			// 
			this.menuItemRefresh.Index = 2;
			this.menuItemRefresh.Text = "Refresh";
			this.menuItemRefresh.Click += new System.EventHandler(this.menuItemRefresh_Click);
			// 
			// menuItemDelete
			// 
			this.menuItemDelete.Index = 3;
			this.menuItemDelete.Text = "Delete Host";
			this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
			// 
			// menuItemSetup
			// 
			this.menuItemSetup.Index = 2;
			this.menuItemSetup.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuItemNetwork});
			this.menuItemSetup.Text = "Setup(&S)";
			// 
			// menuItemNetwork
			// 
			this.menuItemNetwork.Index = 0;
			this.menuItemNetwork.Text = "Network";
			this.menuItemNetwork.Click += new System.EventHandler(this.menuNetwork_Click);
			// 
			// menuItemHelp
			// 
			this.menuItemHelp.Index = 3;
			this.menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuItemAbout});
			this.menuItemHelp.Text = "Help(&H)";
			// 
			// menuItemAbout
			// 
			this.menuItemAbout.Index = 0;
			this.menuItemAbout.Text = "About(&A)";
			this.menuItemAbout.Click += new System.EventHandler(this.menuAbout_Click);
			// 
			// toolBar1
			// 
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.toolBarButtonAdd,
																						this.toolBarButtonAddRange,
																						this.toolBarButtonRefresh,
																						this.toolBarButtonDelete});
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.imageListforToolBar;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(736, 28);
			this.toolBar1.TabIndex = 16;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// toolBarButtonAdd
			// 
			this.toolBarButtonAdd.ImageIndex = 0;
			this.toolBarButtonAdd.Tag = "AddHost";
			this.toolBarButtonAdd.ToolTipText = "Add Host";
			// 
			// toolBarButtonAddRange
			// 
			this.toolBarButtonAddRange.ImageIndex = 1;
			this.toolBarButtonAddRange.Tag = "AddHostRange";
			this.toolBarButtonAddRange.ToolTipText = "Add Hosts";
			// 
			// toolBarButtonRefresh
			// 
			this.toolBarButtonRefresh.ImageIndex = 2;
			this.toolBarButtonRefresh.Tag = "Refresh";
			this.toolBarButtonRefresh.ToolTipText = "Refresh";
			// 
			// toolBarButtonDelete
			// 
			this.toolBarButtonDelete.ImageIndex = 3;
			this.toolBarButtonDelete.ToolTipText = "Delete";
			// 
			// imageListforToolBar
			// 
			this.imageListforToolBar.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListforToolBar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListforToolBar.ImageStream")));
			this.imageListforToolBar.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(0, 28);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(736, 3);
			this.splitter1.TabIndex = 17;
			this.splitter1.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.panel1.Controls.Add(this.tabControl1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(736, 409);
			this.panel1.TabIndex = 18;
			// 
			// contextMenuSaveHosts
			// 
			this.contextMenuSaveHosts.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.contextMenuItemSaveHosts,
																								 this.contextMenuItemDelete});
			// 
			// contextMenuItemSaveHosts
			// 
			this.contextMenuItemSaveHosts.Index = 0;
			this.contextMenuItemSaveHosts.Text = "Save Hosts";
			this.contextMenuItemSaveHosts.Click += new System.EventHandler(this.menuItemSaveHosts_Click);
			// 
			// contextMenuSaveDetail
			// 
			this.contextMenuSaveDetail.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								  this.contextMenuItemSaveDetail,
																								  this.contextMenuItemFindDetail});
			// 
			// contextMenuItemSaveDetail
			// 
			this.contextMenuItemSaveDetail.Index = 0;
			this.contextMenuItemSaveDetail.Text = "Save Detail";
			this.contextMenuItemSaveDetail.Click += new System.EventHandler(this.menuItemSaveDetails_Click);
			// 
			// contextMenuItemFindDetail
			// 
			this.contextMenuItemFindDetail.Index = 1;
			this.contextMenuItemFindDetail.Text = "Find";
			this.contextMenuItemFindDetail.Click += new System.EventHandler(this.contextMenuItemFindDetail_Click);
			// 
			// contextMenuItemDelete
			// 
			this.contextMenuItemDelete.Index = 1;
			this.contextMenuItemDelete.Text = "Delete";
			this.contextMenuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
			// 
			// SNMPApplication
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(736, 409);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.toolBar1);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "SNMPApplication";
			this.Text = "SNMP Test Tool";
			this.Activated += new System.EventHandler(this.SNMPApplication_Activated);
			this.Deactivate += new System.EventHandler(this.SNMPApplication_Deactivate);
			this.tabControl1.ResumeLayout(false);
			this.tabPageStatus.ResumeLayout(false);
			this.tabPageGetSet.ResumeLayout(false);
			this.tabPageTrap.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelStatus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelProgress)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		private static void Main() 
		{
			// Runs the form's message loop on the STA thread until the form closes or
			// Application.Exit is called.
			Application.Run(new SNMPApplication());
		}

		//パラメータの初期化
		private void InitializeParameters()
		{
			// With the designer defaults, ipAddress becomes "localhost" and oid becomes
			// "1.3.6.1.2.1".
			ipAddress = comboBoxHosts.Text;
			oid = TrimOid(comboBoxOID.Text);
		}

		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Buttons are matched by reference, not by Tag, and the Delete button has no Tag set.
			if(e.Button == this.toolBarButtonAdd)
			{
				AddHost();
			}
			else if(e.Button == this.toolBarButtonAddRange)
			{
				AddHostRange();
			}
			else if(e.Button == this.toolBarButtonRefresh)
			{
				RefreshHostTable();
			}
			else if(e.Button == this.toolBarButtonDelete)
			{
				DeleteSelectedItemsInListViewSweep();
			}
		}

		private void menuAbout_Click(object sender, System.EventArgs e)
		{
			// Shown modeless, so each click opens another About window.
			Snmp.About fDialog = new Snmp.About();
			fDialog.Show();
		}

		private void menuNetwork_Click(object sender, System.EventArgs e)
		{
			// The dialog is seeded with the current community strings, encoding and timeout.
			Snmp.Configure fDialog = new Snmp.Configure(getComString, setComString, encoding, timeout);
			fDialog.ShowDialog();
			// Settings are copied back from the dialog fields whenever the dialog closes, whatever
			// button was used.
			getComString = fDialog.tbGetCommunityString.Text;
			setComString = fDialog.tbSetCommunityString.Text;
			encoding = fDialog.comboBoxEncoding.Text;
			// The decimal from the spinner is truncated to whole units.
			timeout = (int)fDialog.numericUpDownTimeout.Value;
		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			// Closes every form and ends the message loop started in Main.
			Application.Exit();
		}

		private void menuItemSave_Click(object sender, System.EventArgs e)
		{
			SaveItems();
		}

		private void menuAddHost_Click(object sender, System.EventArgs e)
		{
			AddHost();
		}

		private void AddHost()
		{
			// A single host is one request, so progress jumps straight to full.
			maxThreadCounter = 1;
			AddHostForm fDialog = new AddHostForm();
			DialogResult dRet = fDialog.ShowDialog();
			if(dRet == DialogResult.OK)
			{
				DisableButtons();
				this.statusBarPanelStatus.Text = "Working!";
				// Add returns the entry for the host. It is passed as the async state so the
				// callback can reach it again.
				SnmpBase snmpBase = snmpHostTable.Add(fDialog.Hostname);
				// Raising the counter before BeginGet lets the single callback bring it back to
				// zero, which triggers the list rebuild.
				threadCounter++;
				snmpBase.BeginGet(new AsyncCallback(UpdateSweepListView), snmpBase);
			}
		}

		private void UpdateSweepListView(IAsyncResult ar)
		{
			// Runs on the callback thread. The lock serialises the decrement against other
			// callbacks and the sweep loop. BeginInvoke does not wait for the UI thread, which
			// may itself be waiting for this lock in the sweep loop; the UI update runs later and
			// reads the counter then.
			lock(this)
			{
				// The cast requires the state object handed to BeginGet to be an SnmpMib2System.
				SnmpMib2System snmpMib2System = (SnmpMib2System)ar.AsyncState;
				threadCounter--;
				ControlDelegate d = new ControlDelegate(UpdateListViewSweepInMainThread);
				this.statusBar1.BeginInvoke(d);

				// EndInvokeGet completes the asynchronous Get started on this entry.
				snmpMib2System.EndInvokeGet(ar);
			} 
		}

		/// <summary>
		/// Progress is Maximum*(max-outstanding)/max, widened to long so large batches do not
		/// overflow. With the default Maximum of 100, 254 requests and 54 still outstanding, the
		/// bar reads 100*200/254 = 78.
		/// </summary>
		private void UpdateListViewSweepInMainThread()
		{
			// Update Progress
			progressBar1.Value = (int)(progressBar1.Maximum*(long)(maxThreadCounter - threadCounter)/(long)maxThreadCounter);

			// The list is rebuilt only when the last outstanding request of the batch has
			// returned.
			if(threadCounter == 0)
			{
				listViewSweep.Items.Clear();
				listViewSweep.BeginUpdate();
				// The whole table is listed, not only this batch, so hosts added earlier reappear
				// alongside the new ones.
				IDictionaryEnumerator enumerator = snmpHostTable.GetEnumerator();			
				while (enumerator.MoveNext())
				{
					SnmpMib2System snmpMib2System = (SnmpMib2System)enumerator.Value;
					// An empty ErrorStatus marks a host that answered. Failed hosts keep a row
					// with blank name, location and description, so every row has five columns.
					if(snmpMib2System.ErrorStatus == "")
					{
						ListViewItem item = listViewSweep.Items.Add(snmpMib2System.SysName);
						item.SubItems.Add(snmpMib2System.IpAddress);
						item.SubItems.Add("Ok");
						item.SubItems.Add(snmpMib2System.SysLocation);
						item.SubItems.Add(snmpMib2System.SysDescr);
					}
					else
					{
						ListViewItem item = listViewSweep.Items.Add("");
						item.SubItems.Add(snmpMib2System.IpAddress);
						item.SubItems.Add(snmpMib2System.ErrorStatus);
						item.SubItems.Add("");
						item.SubItems.Add("");
					}
				}
				listViewSweep.EndUpdate();
				// Sort uses the comparer set by a column click if there is one; otherwise it uses
				// the ascending order set in the designer.
				listViewSweep.Sort();
				EnableButtons();

				// Clear Progress
				progressBar1.Value = 0;
				this.statusBarPanelStatus.Text = "Completed!";
			}
		}

		private void menuAddHostRange_Click(object sender, System.EventArgs e)
		{
			AddHostRange();
		}

		private void AddHostRange()
		{
			// Only an OK result starts a sweep. Cancelling leaves the list and buttons as they
			// were.
			AddHostRangeForm fDialog = new AddHostRangeForm();
			DialogResult dRet = fDialog.ShowDialog();
			if(dRet == DialogResult.OK)
			{
				DisableButtons();
				this.statusBarPanelStatus.Text = "Working!";
				listViewSweep.BeginUpdate();
				// Only the view is emptied. The table keeps earlier hosts, and the rebuild after
				// the sweep lists them again.
				listViewSweep.Items.Clear();
				listViewSweep.EndUpdate();
				// A mistyped address is refused before any request is sent.
				try
				{
					SweepIPRange(fDialog.IpStart, fDialog.IpEnd);
				}
				catch(FormatException ex)
				{
					EnableButtons();
					this.statusBarPanelStatus.Text = ex.Message;
				}
			}
		}

		public void SweepIPRange(string ipStart, string ipEnd)
		{
			// IPAddress.Parse throws FormatException on malformed text, which AddHostRange catches
			// before any request is sent.
			byte[] ipStartField = System.Net.IPAddress.Parse(ipStart).GetAddressBytes();
			byte[] ipEndField = System.Net.IPAddress.Parse(ipEnd).GetAddressBytes();
			uint ipStartBits = (((((((uint)(ipStartField[0])) << 8) + ipStartField[1]) << 8) + ipStartField[2]) << 8) + ipStartField[3];
			uint ipEndBits = (((((((uint)(ipEndField[0])) << 8) + ipEndField[1]) << 8) + ipEndField[2]) << 8) + ipEndField[3];

			// Update Progress
			maxThreadCounter = ipEndBits - ipStartBits + 1;

			// The denominator counts every address in the range, including those skipped or
			// refused by Add. If the end is below the start the loop body never runs and the check
			// after the loop ends the sweep.
			byte[] ipField = new byte[4];
			while(ipStartBits <= ipEndBits)
			{
				ipField[0] = (byte)((ipStartBits>>24));
				ipField[1] = (byte)((ipStartBits>>16)&(byte.MaxValue));
				ipField[2] = (byte)((ipStartBits>>8)&(byte.MaxValue));
				ipField[3] = (byte)((ipStartBits>>0)&(byte.MaxValue));
				string ipString =
					ipField[0].ToString() + "." +
					ipField[1].ToString() + "." +
					ipField[2].ToString() + "." +
					ipField[3].ToString();
				// Addresses whose last byte is 0 or 255 are stepped over and never probed.
				if(ipField[3] == 255 || ipField[3] == 0)
				{
					++ipStartBits;
					continue;
				}
				try
				{
					SnmpBase snmpBase = snmpHostTable.Add(ipString);
					// The counter is raised before BeginGet so the callback's decrement cannot
					// reach zero early and rebuild the list while requests are still being issued.
					// If Add throws, the counter is never raised and the address is silently
					// dropped.
					lock(this)
					{
						++threadCounter;
					}
					snmpBase.BeginGet(new AsyncCallback(UpdateSweepListView), snmpBase);
				}
				catch(Exception)
				{
				}
				// The address advances whether or not the request was issued.
				++ipStartBits;
			}
			// With no address probed no answer comes back to end the sweep, so it ends here.
			if(threadCounter == 0)
			{
				EnableButtons();
				this.statusBarPanelStatus.Text = "Completed!";
			}
		}

		private void menuItemRefresh_Click(object sender, System.EventArgs e)
		{
			RefreshHostTable();
		}

		private void RefreshHostTable()
		{
			// Buttons are disabled only when there is something to query, because with no hosts no
			// callback ever runs to re-enable them.
			if(snmpHostTable.Count > 0)
			{
				DisableButtons();
				this.statusBarPanelStatus.Text = "Working!";
			}
			// The denominator is the table size taken before any request is sent.
			maxThreadCounter = (uint)snmpHostTable.Count;
			//ネストが上下しているが，別スレッドを動作させる場合は排他制御に注意．
			foreach(SnmpMib2System snmpMib2System in snmpHostTable.Values)
			{
				// Answers to earlier requests lower the counter on callback threads under the lock.
				lock(this)
				{
					++threadCounter;
				}
				// The entry itself is the async state, which satisfies the cast in
				// UpdateSweepListView.
				snmpMib2System.BeginGet(new AsyncCallback(UpdateSweepListView), snmpMib2System);
			}
		}

		private void menuItemDelete_Click(object sender, System.EventArgs e)
		{
			DeleteSelectedItemsInListViewSweep();
		}

		private void listViewSweep_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Delete Key
			if(e.KeyValue == (int)Keys.Delete)
			{
				DeleteSelectedItemsInListViewSweep();
			}
		}

		/// <summary>
		/// Removes both the table entry and the row for each selected item. With nothing selected,
		/// nothing changes.
		/// </summary>
		private void DeleteSelectedItemsInListViewSweep()
		{
			foreach(ListViewItem item in listViewSweep.SelectedItems)
			{
				// Hosts are removed from the table by the text in the IP Address column.
				snmpHostTable.Remove(item.SubItems[1].Text);
				item.Remove();
			}
		}

		private void buttonGet_Click(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			DisableWalk();
			this.statusBarPanelStatus.Text = "Working!";
			// Each Get replaces walkList. Set works on the host of the most recent walk.
			this.walkList = new SnmpWalkData(comboBoxHosts.Text);
			// An OID entry such as "    1.3.6.1.2.1.1 - SNMP MIB-2 System " starts the walk at
			// "1.3.6.1.2.1.1".
			this.walkList.StartOid = TrimOid(comboBoxOID.Text);
			AsyncCallback d = new AsyncCallback(UpdateWalkListView);
			this.walkList.BeginWalk(d, walkList);
			// BeginWalk returns at once, so the wait cursor is only shown while the request
			// starts. Get and Set are re-enabled by the completion handler.
			this.Cursor = Cursors.Default;
		}

		private void UpdateWalkListView(IAsyncResult ar)
		{
			// The list is filled on the UI thread before EndInvokeWalk finishes the call on this
			// thread.
			ControlDelegate d = new ControlDelegate(UpdateWalkListViewInMainThread);
			listViewWalk.Invoke(d);

			// The state passed to BeginWalk is walkList itself, cast here to SnmpBase to end the
			// call.
			SnmpBase snmpBase = (SnmpBase)ar.AsyncState;
			snmpBase.EndInvokeWalk(ar);
		}

		private void UpdateWalkListViewInMainThread()
		{
			listViewWalk.BeginUpdate();
			listViewWalk.Items.Clear();
			// Every row is rebuilt from WalkData, so the previous walk's rows are always replaced.
			foreach (SnmpValue snmpValue in walkList.WalkData)
			{
				ListViewItem item = listViewWalk.Items.Add(snmpValue.OidA);
				item.SubItems.Add(snmpValue.Oid);
				item.SubItems.Add(snmpValue.Value);
			}
			listViewWalk.EndUpdate();
			EnableWalk();
			// A walk that failed shows why, in place of "Completed!".
			this.statusBarPanelStatus.Text = (walkList.ErrorStatus == "") ? "Completed!" : walkList.ErrorStatus;
		}

		private void buttonSet_Click(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			// Set does nothing until a walk has been started.
			if(this.walkList != null)
			{
				// The raw combo box text is passed without TrimOid. The result is read from
				// walkList as soon as the call returns on the UI thread.
				this.walkList.SetValue(comboBoxOID.Text, tbValue.Text);
				this.statusBarPanelStatus.Text = (walkList.ErrorStatus == "") ? "Completed!" : walkList.ErrorStatus;
			}
			this.Cursor = Cursors.Default;
		}

		private void InitializeTrapCallBack()
		{
			// The trap table calls UpdateTrapTable through this delegate whenever its contents
			// change.
			SnmpTrapTable.UpdateDelegate updateFromTrapHandler = new SnmpTrapTable.UpdateDelegate(UpdateTrapTable);
			// UpdateTrapTable touches listViewTrap, which must be used from its own thread. That
			// control is registered together with the delegate.
			SnmpTrapHandler.Instance.trapTable.RegisterUpdate(updateFromTrapHandler, this.listViewTrap);
		}

		private void UpdateTrapTable()
		{
			// The whole trap list is rebuilt from the trap table each time it changes.
			listViewTrap.BeginUpdate();
			listViewTrap.Items.Clear();
			foreach (SnmpTrapData snmpTrapData in SnmpTrapHandler.Instance.trapTable)
			{
				// Six values per row match the six columns added to listViewTrap; columnHeader7 is
				// not among them.
				ListViewItem item = listViewTrap.Items.Add(snmpTrapData.Time);
				item.SubItems.Add(snmpTrapData.IpAddress);
				item.SubItems.Add(snmpTrapData.Status);
				item.SubItems.Add(snmpTrapData.Oid);
				item.SubItems.Add(snmpTrapData.Value);
				item.SubItems.Add(snmpTrapData.Timestamp);
			}
			listViewTrap.EndUpdate();
		}

		/// <summary>
		/// Covers the four host actions in both the toolbar and the Edit menu. The Hosts context
		/// menu items are left as they are.
		/// </summary>
		private void DisableButtons()
		{
			toolBarButtonAdd.Enabled = false;
			menuItemAddHost.Enabled = false;
			toolBarButtonAddRange.Enabled = false;
			menuItemAddHostRange.Enabled = false;
			toolBarButtonRefresh.Enabled = false;
			menuItemRefresh.Enabled = false;
			toolBarButtonDelete.Enabled = false;
			menuItemDelete.Enabled = false;
		}

		private void EnableButtons()
		{
			toolBarButtonAdd.Enabled = true;
			menuItemAddHost.Enabled = true;
			toolBarButtonAddRange.Enabled = true;
			menuItemAddHostRange.Enabled = true;
			toolBarButtonRefresh.Enabled = true;
			menuItemRefresh.Enabled = true;
			toolBarButtonDelete.Enabled = true;
			menuItemDelete.Enabled = true;
		}

		/// <summary>
		/// Re-enables the Get and Set buttons that buttonGet_Click disabled.
		/// </summary>
		private void EnableWalk()
		{
			btnGet.Enabled = true;
			btnSet.Enabled = true;
		}

		private void DisableWalk()
		{
			btnGet.Enabled = false;
			btnSet.Enabled = false;
		}

		// Use OID Path
		private string TrimOid(string source)
		{
			// Keeps the OID path before the first space, with leading spaces, tabs and dots
			// removed. "  1.3.6.1.2.1 - SNMP MIB-2 " gives "1.3.6.1.2.1" and ".1.3.6" gives
			// "1.3.6". A blank entry gives an empty string.
			return source.TrimStart(new char[]{' ', '\t', '.'}).Split(new char[]{' '})[0];
		}

		/// <summary>
		/// Puts the address of the selected host in the Detail tab's host box.
		/// </summary>
		private void OnSweepSelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(listViewSweep.SelectedItems.Count != 0)
			{
				// The chained assignment copies the selected row's address into both the field and
				// the host box.
				this.ipAddress =
					comboBoxHosts.Text = listViewSweep.SelectedItems[0].SubItems[1].Text;
			}
		}

		private void comboBoxHosts_Validated(object sender, System.EventArgs e)
		{
			// Validated fires after the box loses focus with valid input, so the field follows the
			// last committed text.
			ipAddress = comboBoxHosts.Text;
		}

		private void comboBoxOID_Validated(object sender, System.EventArgs e)
		{
			oid = TrimOid(comboBoxOID.Text);
		}

		private void comboBoxHosts_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Pressing Enter adds the typed host to the drop-down unless the same text is already
			// listed.
			if(e.KeyValue == (int)Keys.Enter)
			{
				// 一致するアイテムがなければ追加
				foreach(Object item in comboBoxHosts.Items)
				{
					// The comparison is an exact, case-sensitive match, so the same host typed
					// differently is added again.
					if((String)item == comboBoxHosts.Text)
					{
						return;
					}
				}
				comboBoxHosts.Items.Add(comboBoxHosts.Text);
			}
		}

		private void listViewWalk_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(listViewWalk.SelectedItems.Count > 0)
			{
				// Columns are OID A, OID and value, copied into the matching editors.
				comboBoxOID.Text = listViewWalk.SelectedItems[0].SubItems[0].Text;
				textBoxOID.Text = listViewWalk.SelectedItems[0].SubItems[1].Text;
				tbValue.Text = listViewWalk.SelectedItems[0].SubItems[2].Text;
			}
		}

		private void OnProgressBarDrawItem(System.Object sender, System.Windows.Forms.StatusBarDrawItemEventArgs sbdevent) 
		{
			// The panel is owner-drawn but paints nothing itself. The separate progress bar is
			// moved onto its bounds, offset by the status bar's position, because both are
			// children of the form.
			if(sbdevent.Panel == statusBarPanelProgress)
			{
				System.Windows.Forms.StatusBar statusBar = (StatusBar)sender;
				Rectangle rect = sbdevent.Bounds;

				// Resize with StatusProgressBar 
				progressBar1.SetBounds(
					statusBar.Location.X + rect.X, 
					statusBar.Location.Y + rect.Y,
					rect.Width, rect.Height);
			}
		}

		private void SNMPApplication_Activated(object sender, System.EventArgs e)
		{
			// Restores full opacity each time the form gains focus.
			Opacity = 1.0f;//Normal
		}

		private void SNMPApplication_Deactivate(object sender, System.EventArgs e)
		{
		}

		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The host buttons are only usable while the Hosts tab is shown and no request of an
			// add, sweep or refresh is outstanding; the last answer enables them then.
			if(tabControl1.SelectedTab == tabPageStatus && threadCounter == 0)
			{
				EnableButtons();
			}
			else
			{
				DisableButtons();
			}
		}

		/// <summary>
		/// Parameterless delegate used with Control.Invoke to run the update methods on the UI
		/// thread.
		/// </summary>
		delegate void ControlDelegate();

		/// <summary>
		/// Setting the sorter makes later Sort calls, including the one after each rebuild, order
		/// rows by the clicked column.
		/// </summary>
		private void listViewSweep_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Specify the ListViewItemComparer object.
			this.listViewSweep.ListViewItemSorter =
				new ListViewItemComparer(e.Column);
			// Call the sort method to manually sort.
			listViewSweep.Sort();
		}

		/// <summary>
		/// Saves the Detail tab's walk rows, three fields per line. Any error from the dialog or
		/// the file is shown in a message box rather than thrown.
		/// </summary>
		private void SaveItems()
		{
			try
			{
				SaveFileDialog savefileDialog = new SaveFileDialog();
				savefileDialog.Filter = "CSV (*.csv)|*.csv|Text (*.txt)|*.txt|All files (*.*)|*.*";
				if(savefileDialog.ShowDialog() == DialogResult.OK)
				{
					string fileName = savefileDialog.FileName;
					// Overwrites the file and always writes Shift-JIS, whatever encoding is chosen
					// in the network setup. Fields are joined with ", " and are not quoted.
					StreamWriter sw = new StreamWriter(fileName, false, System.Text.Encoding.GetEncoding("SHIFT-JIS"));
					foreach (ListViewItem item in listViewWalk.Items)
					{
						sw.WriteLine("{0}, {1}, {2}",
							item.SubItems[0].Text, item.SubItems[1].Text, item.SubItems[2].Text);
					}
					sw.Close();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "SNMP Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void FindItem(string search)
		{
			try
			{
				// Building a Regex once here checks the pattern, so the loop below never meets an
				// invalid one.
				new Regex(search);
			}
			catch(ArgumentException ex)
			{
				MessageBox.Show(ex.Message, "SNMP Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			listViewWalk.SelectedItems.Clear();

			//listViewItem単位で検索
			int index = 0;
			if(listViewWalk.SelectedItems.Count > 0)
			{
				index = listViewWalk.SelectedItems[0].Index;
			}
			// Rows are scanned from the start index to the end, and Activate brings this form
			// forward from the find dialog.
			for(int i = index;i < listViewWalk.Items.Count;i++)
			{
				// 検索対象を取得する
				foreach (ListViewItem.ListViewSubItem item in listViewWalk.Items[i].SubItems)
				{
					// The search text is a regular expression; an invalid one was turned away above.
					// Every row with a matching cell is selected, and break moves on to the next
					// row.
					Regex regex = new Regex(search);
					if(regex.IsMatch(item.Text))
					{
						listViewWalk.Items[i].Selected = true;
						Activate();
						break;
					}
				}	
			}
		}

		private void contextMenuItemSave_Click(object sender, System.EventArgs e)
		{
			SaveItems();
		}

		/// <summary>
		/// FindDialog receives the form and this delegate, and calls FindItem with the text the
		/// user enters.
		/// </summary>
		public delegate void FindItemDeleg(string search);
		private void FindDetail()
		{
			FindItemDeleg findItemDeleg = new FindItemDeleg(FindItem);
			// One find dialog is created on first use and reused after that.
			if(findDialog == null)
			{
				findDialog = new FindDialog(this, findItemDeleg);
			}
			// Show is modeless, so the dialog stays open while matches are selected in the list.
			findDialog.Show();
		}

		private void contextMenuItemFindDetail_Click(object sender, System.EventArgs e)
		{
			FindDetail();
		}

		private void menuItemFindDetail_Click(object sender, System.EventArgs e)
		{
			FindDetail();
		}

		private void buttonSaveDetail_Click(object sender, System.EventArgs e)
		{
			SaveItems();
		}

		private void menuItemSaveDetails_Click(object sender, System.EventArgs e)
		{
			SaveItems();
		}

		/// <summary>
		/// Saves the Hosts tab rows in their displayed order, using the same overwrite and
		/// Shift-JIS settings as the detail save.
		/// </summary>
		private void SaveHosts()
		{
			try
			{
				SaveFileDialog savefileDialog = new SaveFileDialog();
				savefileDialog.Filter = "CSV (*.csv)|*.csv|Text (*.txt)|*.txt|All files (*.*)|*.*";
				if(savefileDialog.ShowDialog() == DialogResult.OK)
				{
					string fileName = savefileDialog.FileName;
					StreamWriter sw = new StreamWriter(fileName, false, System.Text.Encoding.GetEncoding("SHIFT-JIS"));
					foreach (ListViewItem item in listViewSweep.Items)
					{
						// Rows have five sub-items on both the success and the error path, so
						// indexes 0 to 4 always exist.
						sw.WriteLine("{0}, {1}, {2}, {3}, {4}",
							item.SubItems[0].Text,
							item.SubItems[1].Text,
							item.SubItems[2].Text,
							item.SubItems[3].Text,
							item.SubItems[4].Text);
					}
					sw.Close();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "SNMP Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void menuItemSaveHosts_Click(object sender, System.EventArgs e)
		{
			SaveHosts();
		}

		private void contextMenuItemSaveHosts_Click(object sender, System.EventArgs e)
		{
			SaveHosts();
		}

		private void SNMPApplication_Load(object sender, System.EventArgs e)
		{
			// Names the UI thread so it can be told apart from the callback threads.
			Thread.CurrentThread.Name = "Main Thread";
		}
	}

}
