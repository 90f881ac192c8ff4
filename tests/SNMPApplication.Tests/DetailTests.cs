/*
 * xUnit tests of the Get/Set tab. They share one live main window through the App fixture and
 * query a local SNMP test agent. Each test drives private handlers on the UI thread by reflection,
 * then waits for the status bar to settle. Results are checked against the list cells, the
 * net-snmp snmpwalk tool, SnmpWalkData used directly, or saved files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Velsavex.Net.Snmp;
using Velsavex.Snmp;
using Xunit;

[Collection("window")]
public class DetailTests
{
	/// <summary>
	/// An OID box entry with a description around the OID. Get still lists the objects under
	/// 1.3.6.1.2.1.1.
	/// </summary>
	private const string System = "    1.3.6.1.2.1.1 - SNMP MIB-2 System ";
	private readonly App app;

	/// <summary>
	/// xUnit builds a new instance for each test. EnsureWindow reopens the window if an earlier
	/// test closed it with Exit.
	/// </summary>
	public DetailTests(App app)
	{
		this.app = app;
		app.EnsureWindow();
		app.Ui(() => app.Get<TabControl>("tabControl1").SelectedTab = app.Get<TabPage>("tabPageGetSet"));
	}

	/// <summary>
	/// The status is cleared first, so the wait cannot end on the status left by an earlier call.
	/// The wait ends on the first status that is neither empty nor "Working!".
	/// </summary>
	private void Get(string host, string oid, string status = "Completed!")
	{
		app.Ui(() =>
		{
			app.Get<ComboBox>("comboBoxHosts").Text = host;
			app.Get<ComboBox>("comboBoxOID").Text = oid;
			app.Status = "";
		});
		app.Call("buttonGet_Click", null, EventArgs.Empty);
		app.WaitFor(() => app.Status != "" && app.Status != "Working!");
		Assert.Equal(status, app.Status);
	}

	private string[][] Rows()
	{
		return app.Rows("listViewWalk");
	}

	/// <summary>
	/// Runs snmpwalk (SNMPv1, community public) on the local agent. The output is read to the end
	/// before WaitForExit, so a full pipe cannot block the child process.
	/// </summary>
	private static string[] Snmpwalk(string oid)
	{
		var walk = Process.Start(new ProcessStartInfo("snmpwalk", "-v1 -c public 127.0.0.1 " + oid)
			{ UseShellExecute = false, RedirectStandardOutput = true });
		string[] lines = walk.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		walk.WaitForExit();
		// A value that is not plain text goes on in lines of hex digits of its own.
		return lines.Where(l => l.Contains(" = ")).Select(l => l.Substring(0, l.IndexOf(" = "))).ToArray();
	}

	[Fact]
	public void GetListsEveryObjectUnderTheOid()
	{
		Get("127.0.0.1", System);

		string[][] rows = Rows();
		// The names snmpwalk prints must match the second column, row for row.
		Assert.Equal(Snmpwalk("1.3.6.1.2.1.1"), rows.Select(r => r[1]));
		Assert.All(rows, r => Assert.StartsWith("1.3.6.1.2.1.1.", r[0]));
		// Row 0 holds 1.1.0 and the agent's description. Row 2 holds 1.3.0, whose value parses as
		// a TimeSpan greater than zero.
		Assert.Equal(new[] { "1.3.6.1.2.1.1.1.0", "SNMP Test Tool test agent" }, new[] { rows[0][0], rows[0][2] });
		Assert.Equal("1.3.6.1.2.1.1.3.0", rows[2][0]);
		Assert.True(TimeSpan.Parse(rows[2][2]) > TimeSpan.Zero);
		Assert.True(app.Get<Button>("btnGet").Enabled && app.Get<Button>("btnSet").Enabled);
	}

	[Fact]
	public void GetWithoutAgentOrAddressShowsWhyWithAnEmptyList()
	{
		// An address with no agent reports the timeout. A name under the reserved .invalid domain
		// never resolves, so it reports the open failure. Both leave the list empty.
		Get("127.0.0.9", System, "SNMP_MGMTAPI_TIMEOUT");
		Assert.Empty(Rows());

		Get("no.such.host.invalid", System, "SnmpMgrOpen failed.");
		Assert.Empty(Rows());
	}

	[Fact]
	public void GetStopsAtTheEndOfTheSubtree()
	{
		// A subtree that holds one object lists that object only, and nothing that follows the
		// subtree.
		Get("127.0.0.1", "1.3.6.1.4.1.8072.9999.1");

		Assert.Equal(new[] { "1.3.6.1.4.1.8072.9999.1.0" }, Rows().Select(r => r[0]));
	}

	[Fact]
	public void WalkEndsAtTheEndOfTheAgentsObjects()
	{
		// Runs without the window. Starting past the agent's last object gives no data and an
		// empty ErrorStatus: the end of the objects is not an error.
		var walk = new SnmpWalkData("127.0.0.1");
		walk.StartOid = "1.3.6.1.9";

		walk.Walk();

		Assert.Empty(walk.WalkData);
		Assert.Equal("", walk.ErrorStatus);
	}

	[Fact]
	public void IpAddressValuesShowTheDottedAddress()
	{
		Get("127.0.0.1", "1.3.6.1.2.1.4.20");

		string[][] rows = Rows();
		// IpAddress values appear in dotted form. The ipAddrTable indexes end in the address
		// itself.
		Assert.Equal("127.0.0.1", rows.Single(r => r[0] == "1.3.6.1.2.1.4.20.1.1.127.0.0.1")[2]);
		Assert.Equal("255.0.0.0", rows.Single(r => r[0] == "1.3.6.1.2.1.4.20.1.3.127.0.0.1")[2]);
	}

	[Fact]
	public void SelectingARowFillsTheOidAndValueBoxes()
	{
		Get("127.0.0.1", System);

		// Selecting row 4 copies its three cells into the OID combo box, the OID text box and the
		// value box.
		app.Ui(() => app.List("listViewWalk").Items[4].Selected = true);

		string[] row = Rows()[4];
		Assert.Equal(row, app.Ui(() => new[] { app.Get<ComboBox>("comboBoxOID").Text, app.Get<TextBox>("textBoxOID").Text, app.Get<TextBox>("tbValue").Text }));
		Assert.Equal("test-agent", row[2]);
	}

	[Fact]
	public void SetChangesTheValueOnTheHostOfTheLatestGet()
	{
		// Non-ASCII text plus the tick count gives a value that differs from any value stored by
		// an earlier run.
		string location = "東京 " + DateTime.Now.Ticks;
		Get("127.0.0.2", System);
		app.Ui(() =>
		{
			app.Get<ComboBox>("comboBoxHosts").Text = "127.0.0.9";
			app.Get<ComboBox>("comboBoxOID").Text = "1.3.6.1.2.1.1.6.0";
			app.Get<TextBox>("tbValue").Text = location;
		});

		app.Call("buttonSet_Click", null, EventArgs.Empty);
		Get("127.0.0.1", "1.3.6.1.2.1.1.6");

		Assert.Equal(location, Rows().Single()[2]);
	}

	[Fact]
	public void SetShowsWhyTheWriteFailed()
	{
		Get("127.0.0.1", System);
		app.Ui(() =>
		{
			app.Get<ComboBox>("comboBoxOID").Text = "1.3.6.1.2.1.1.1.0";
			app.Get<TextBox>("tbValue").Text = "read-only";
		});

		app.Call("buttonSet_Click", null, EventArgs.Empty);
		// Writing the read-only description fails. The status shows the agent's error status and
		// error index as numbers.
		Assert.Equal("errorStatus=2, errorIndex=1", app.Status);

		var unknown = new SnmpWalkData("no.such.host.invalid");
		unknown.SetValue("1.3.6.1.2.1.1.6.0", "x");
		// The second SetValue shows that a repeated attempt still reports the open failure.
		unknown.SetValue("1.3.6.1.2.1.1.6.0", "x");
		Assert.Equal("SnmpMgrOpen failed.", unknown.ErrorStatus);
	}

	[Fact]
	public void SetWritesWithTheWriteCommunityWhateverTheReadOne()
	{
		string location = "Set " + DateTime.Now.Ticks;
		// Only the read community "public" is passed here. The Set succeeds anyway, which shows
		// that writing uses a separate write community.
		var walk = new SnmpWalkData("Shift-JIS", "127.0.0.1", "public", 100);

		walk.SetValue("1.3.6.1.2.1.1.6.0", location);

		Assert.Equal("", walk.ErrorStatus);
		Get("127.0.0.1", "1.3.6.1.2.1.1.6");
		Assert.Equal(location, Rows().Single()[2]);
	}

	[Fact]
	public void SaveDetailWritesThreeFieldsInShiftJis()
	{
		new SnmpWalkData("127.0.0.1").SetValue("1.3.6.1.2.1.1.6.0", "大阪");
		Get("127.0.0.1", "1.3.6.1.2.1.1.6");
		string[] row = Rows().Single();
		string file = Path.Combine(Path.GetTempPath(), "detail-" + Guid.NewGuid() + ".csv");

		app.AnswerSave(file);
		app.Call("menuItemSaveDetails_Click", null, EventArgs.Empty);

		// The file holds one line: OID, second cell and value, joined by ", " and encoded in
		// Shift-JIS.
		Assert.Equal(new[] { "1.3.6.1.2.1.1.6.0, " + row[1] + ", 大阪" }, File.ReadAllLines(file, Encoding.GetEncoding("Shift-JIS")));
		File.Delete(file);
	}

	[Fact]
	public void FindSelectsEveryRowWithAMatchingCell()
	{
		// Matches a whole cell equal to test-agent, or an OID ending in .1.7.0.
		const string pattern = "^test-agent$|\\.1\\.7\\.0$";
		Get("127.0.0.1", System);
		string[][] rows = Rows();

		app.Call("contextMenuItemFindDetail_Click", null, EventArgs.Empty);
		app.Ui(() =>
		{
			Form find = app.Get<Form>("findDialog");
			find.Controls["textBoxFind"].Text = pattern;
			App.Click(find, "buttonFind");
		});

		// The expected indices come from the rows, independently of the window. Exactly two rows
		// must match.
		int[] expected = Enumerable.Range(0, rows.Length).Where(i => rows[i].Any(c => Regex.IsMatch(c, pattern))).ToArray();
		Assert.Equal(2, expected.Length);
		Assert.Equal(expected, app.Ui(() => app.List("listViewWalk").SelectedIndices.Cast<int>().ToArray()));
	}

	[Fact]
	public void FindWithAnInvalidPatternShowsTheError()
	{
		Get("127.0.0.1", System);
		string title = null;
		// Armed before the call because the error box is modal. Call only returns after the timer
		// closes the box.
		app.Answer(f => f.Text == "SNMP Error", f => { title = f.Text; f.Close(); });

		app.Call("FindItem", "[");

		Assert.Equal("SNMP Error", title);
		Assert.Empty(app.Ui(() => app.List("listViewWalk").SelectedIndices.Cast<int>().ToArray()));
	}

	[Fact]
	public void EnterAddsTheTypedHostToTheListOnce()
	{
		app.Ui(() => app.Get<ComboBox>("comboBoxHosts").Text = "127.0.0.3");

		// Pressing Enter twice on the same text must leave exactly one list entry.
		app.Call("comboBoxHosts_KeyDown", null, new KeyEventArgs(Keys.Enter));
		app.Call("comboBoxHosts_KeyDown", null, new KeyEventArgs(Keys.Enter));

		Assert.Equal(1, app.Ui(() => app.Get<ComboBox>("comboBoxHosts").Items.Cast<string>().Count(h => h == "127.0.0.3")));
	}

	[Fact]
	public void NetworkSetupShowsWhatWasEntered()
	{
		object[] shown = null;
		// The first opening sets every field and presses OK. The second opening records what it
		// shows and presses Cancel, which proves the values were kept. The timeout comes back as
		// the decimal 250m.
		app.Answer<Configure>(f =>
		{
			f.tbGetCommunityString.Text = "community-a";
			f.tbSetCommunityString.Text = "community-b";
			f.comboBoxEncoding.Text = "UTF-8";
			f.numericUpDownTimeout.Value = 250;
			App.Click(f, "buttonOK");
		});
		app.Call("menuNetwork_Click", null, EventArgs.Empty);
		app.Answer<Configure>(f =>
		{
			shown = new object[] { f.tbGetCommunityString.Text, f.tbSetCommunityString.Text, f.comboBoxEncoding.Text, f.numericUpDownTimeout.Value };
			App.Click(f, "buttonCancel");
		});
		app.Call("menuNetwork_Click", null, EventArgs.Empty);

		Assert.Equal(new object[] { "community-a", "community-b", "UTF-8", 250m }, shown);
	}

	[Fact]
	public void AboutOpensAndCloses()
	{
		// The call returns while About is still open, so the window is not modal.
		app.Call("menuAbout_Click", null, EventArgs.Empty);
		About about = app.Ui(() => Application.OpenForms.OfType<About>().Single());

		Assert.Contains(app.Ui(() => about.Controls.Cast<Control>().Select(c => c.Text).ToArray()), t => t == "SNMP Test Tool");
		app.Ui(() => App.Click(about, "buttonOK"));
		Assert.True(app.Ui(() => about.IsDisposed));
	}

	[Fact]
	public void ExitClosesTheWindowAndEndsTheProgram()
	{
		// Queued with BeginInvoke and not awaited. The test thread waits only for Application.Run
		// to end on the UI thread.
		app.Form.BeginInvoke(new EventHandler((s, e) => app.Call("menuItemExit_Click", null, EventArgs.Empty)));

		Assert.True(app.UiThread.Join(10000));
		Assert.True(app.Form.IsDisposed);
	}
}
