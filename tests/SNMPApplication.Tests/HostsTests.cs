/*
 * xUnit tests of the Hosts tab, run on the shared window. Each test starts from an empty
 * SnmpHostTable singleton and an empty status. Hosts are added through the real dialogs, answered
 * by fixture timers, or through RefreshHostTable and SweepIPRange by reflection. Each test then
 * waits for "Completed!" and checks the sweep list, the host table, the button states or saved
 * files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Velsavex;
using Velsavex.Net.Snmp;
using Xunit;

[Collection("window")]
public class HostsTests
{
	private readonly App app;

	/// <summary>
	/// The table is cleared on the UI thread, so rows left by earlier tests cannot count.
	/// </summary>
	public HostsTests(App app)
	{
		this.app = app;
		app.EnsureWindow();
		app.Ui(() =>
		{
			SnmpHostTable.Instance.Clear();
			app.Get<TabControl>("tabControl1").SelectedTab = app.Get<TabPage>("tabPageStatus");
			app.Status = "";
		});
	}

	private string[][] Rows()
	{
		return app.Rows("listViewSweep");
	}

	private string[] RowOf(string address)
	{
		return Rows().Single(r => r[1] == address);
	}

	/// <summary>
	/// The answer must be armed before the call because the dialog is modal. Call returns once the
	/// dialog has closed.
	/// </summary>
	private void AddHost(string host)
	{
		app.Answer<AddHostForm>(f =>
		{
			f.Controls["textBoxHost"].Text = host;
			App.Click(f, "buttonOK");
		});
		app.Call("AddHost");
		app.WaitFor(() => app.Status == "Completed!");
	}

	/// <summary>
	/// No wait here: a bad range ends with an error status and never with "Completed!".
	/// </summary>
	private void AddHostRange(string start, string end)
	{
		app.Answer<AddHostRangeForm>(f =>
		{
			f.Controls["textBoxIpStart"].Text = start;
			f.Controls["textBoxIpEnd"].Text = end;
			App.Click(f, "buttonOK");
		});
		app.Call("AddHostRange");
	}

	/// <summary>Puts the hosts in the table and lists them through Refresh.</summary>
	private void Refresh(params string[] hosts)
	{
		foreach (string host in hosts)
			SnmpHostTable.Instance.Add(host);
		app.Call("RefreshHostTable");
		app.WaitFor(() => app.Status == "Completed!");
	}

	/// <summary>
	/// Reads the location live, since other tests keep changing it.
	/// </summary>
	private static string Location()
	{
		var mib = new SnmpMib2System("127.0.0.1");
		mib.Get();
		return mib.SysLocation;
	}

	private bool HostButtonsEnabled()
	{
		return app.Get<ToolBarButton>("toolBarButtonAdd").Enabled && app.Get<MenuItem>("menuItemAddHost").Enabled
			&& app.Get<ToolBarButton>("toolBarButtonRefresh").Enabled && app.Get<MenuItem>("menuItemDelete").Enabled;
	}

	[Fact]
	public void AddHostListsTheAgentsSystemGroup()
	{
		AddHost("127.0.0.1");

		// The columns are name, address, status, location and description.
		Assert.Equal(new[] { "test-agent", "127.0.0.1", "Ok", Location(), "SNMP Test Tool test agent" }, RowOf("127.0.0.1"));
		Assert.True(HostButtonsEnabled());
	}

	[Fact]
	public void HostWithoutAgentOrAddressGivesErrorRow()
	{
		AddHost("127.0.0.9");
		AddHost("no.such.host.invalid");

		// A failing host fills only the address and status columns.
		Assert.Equal(new[] { "", "127.0.0.9", "SNMP_MGMTAPI_TIMEOUT", "", "" }, RowOf("127.0.0.9"));
		Assert.Equal(new[] { "", "no.such.host.invalid", "SnmpMgrOpen failed.", "", "" }, RowOf("no.such.host.invalid"));
	}

	[Fact]
	public void AddHostRangeProbesEachAddress()
	{
		AddHostRange("127.0.0.1", "127.0.0.12");
		app.WaitFor(() => app.Status == "Completed!");

		string[][] rows = Rows();
		// The range has 12 addresses. Only .1 to .3 answer, and every other address times out.
		Assert.Equal(12, rows.Length);
		Assert.Equal(new[] { "127.0.0.1", "127.0.0.2", "127.0.0.3" }, rows.Where(r => r[2] == "Ok").Select(r => r[1]).OrderBy(a => a));
		Assert.All(rows.Where(r => r[2] != "Ok"), r => Assert.Equal("SNMP_MGMTAPI_TIMEOUT", r[2]));
		Assert.True(HostButtonsEnabled());
	}

	[Fact]
	public void AddHostRangeWithAMistypedAddressShowsWhy()
	{
		AddHostRange("127.0.0.x", "127.0.0.2");

		Assert.Equal("An invalid IP address was specified.", app.Status);
		Assert.True(HostButtonsEnabled());
	}

	[Fact]
	public void SweepDoesNotHangWhenAnAnswerArrivesDuringTheLoop()
	{
		SnmpHostTable.Instance.Add("127.0.0.1");
		// The test thread holds the form's monitor for a second while the UI thread refreshes and
		// then sweeps. The sweep must still finish and list three hosts.
		lock (app.Form)
		{
			app.Form.BeginInvoke(new Action(() =>
			{
				app.Call("RefreshHostTable");
				Thread.Sleep(500);
				app.Call("SweepIPRange", "127.0.0.2", "127.0.0.3");
			}));
			Thread.Sleep(1000);
		}
		app.WaitFor(() => app.Status == "Completed!");

		Assert.Equal(3, Rows().Length);
	}

	[Fact]
	public void HostButtonsStayDisabledWhenTheHostsTabIsShownAgainDuringASweep()
	{
		// Runs in a single UI call, so no message runs between the steps. Showing the tab again
		// must not re-enable the buttons until the sweep completes.
		bool enabled = app.Ui(() =>
		{
			app.Call("DisableButtons");
			app.Call("SweepIPRange", "127.0.0.4", "127.0.0.6");
			app.Get<TabControl>("tabControl1").SelectedTab = app.Get<TabPage>("tabPageGetSet");
			app.Get<TabControl>("tabControl1").SelectedTab = app.Get<TabPage>("tabPageStatus");
			return HostButtonsEnabled();
		});
		app.WaitFor(() => app.Status == "Completed!");

		Assert.False(enabled);
		Assert.True(HostButtonsEnabled());
	}

	[Fact]
	public void SweepSkipsNetworkAndBroadcastAddresses()
	{
		app.Call("SweepIPRange", "127.0.0.254", "127.0.1.1");
		app.WaitFor(() => app.Status == "Completed!");

		Assert.Equal(new[] { "127.0.0.254", "127.0.1.1" }, SnmpHostTable.Instance.Keys.Cast<string>().OrderBy(a => a));
	}

	[Fact]
	public void RefreshAsksEveryHostAgain()
	{
		Refresh("127.0.0.1", "127.0.0.2");
		var mib = (SnmpBase)SnmpHostTable.Instance["127.0.0.2"];
		// Forces a stale error on the stored object. A refresh must ask the host again and replace
		// both the status and the location.
		typeof(SnmpBase).GetField("errorStatus", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mib, "SNMP_MGMTAPI_TIMEOUT");
		string location = "Refreshed " + DateTime.Now.Ticks;
		new SnmpWalkData("127.0.0.2").SetValue("1.3.6.1.2.1.1.6.0", location);

		Refresh();

		Assert.Equal("Ok", RowOf("127.0.0.2")[2]);
		Assert.Equal(location, RowOf("127.0.0.2")[3]);
	}

	[Fact]
	public void DeleteKeyRemovesSelectedHosts()
	{
		Refresh("127.0.0.1", "127.0.0.2");
		app.Ui(() => app.List("listViewSweep").Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == "127.0.0.2").Selected = true);

		// The deleted host is also gone from the table, since the later Refresh does not bring it
		// back.
		app.Call("listViewSweep_KeyDown", null, new KeyEventArgs(Keys.Delete));
		Assert.DoesNotContain(Rows(), r => r[1] == "127.0.0.2");
		Refresh();

		Assert.Equal(new[] { "127.0.0.1" }, Rows().Select(r => r[1]));
	}

	[Fact]
	public void ColumnClickSortsByThatColumn()
	{
		Refresh("127.0.0.9", "127.0.0.1");
		// Before sorting, the rows appear in the order the hosts were added.
		Assert.Equal(new[] { "127.0.0.9", "127.0.0.1" }, Rows().Select(r => r[1]));

		// Sorting on column 1 compares the address texts as strings.
		app.Call("listViewSweep_ColumnClick", null, new ColumnClickEventArgs(1));

		Assert.Equal(new[] { "127.0.0.1", "127.0.0.9" }, Rows().Select(r => r[1]));
	}

	[Fact]
	public void SelectingAHostPutsItInTheDetailHostBox()
	{
		Refresh("127.0.0.2");

		app.Ui(() => app.List("listViewSweep").Items[0].Selected = true);

		Assert.Equal("127.0.0.2", app.Ui(() => app.Get<ComboBox>("comboBoxHosts").Text));
	}

	[Fact]
	public void SaveHostsWritesFiveFieldsInShiftJis()
	{
		Refresh("127.0.0.1");
		string file = Path.Combine(Path.GetTempPath(), "hosts-" + Guid.NewGuid() + ".csv");

		app.AnswerSave(file);
		app.Call("menuItemSaveHosts_Click", null, EventArgs.Empty);

		// The saved line holds the five columns joined by ", ", encoded in Shift-JIS.
		Assert.Equal(new[] { "test-agent, 127.0.0.1, Ok, " + Location() + ", SNMP Test Tool test agent" },
			File.ReadAllLines(file, Encoding.GetEncoding("Shift-JIS")));
		File.Delete(file);
	}
}
