/*
 * Checks the Trap tab end to end: tests send SNMPv1 traps to the window's trap port with snmptrap,
 * wait for rows in listViewTrap and check their columns, while GetTrapMessage is checked by
 * reflection. The list keeps rows from earlier tests, so each test counts the rows first and reads
 * only the rows added after that count.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Velsavex.Net.Snmp;
using Xunit;

[Collection("window")]
public class TrapTests
{
	private const string Enterprise = "1.3.6.1.4.1.8072.2.3";
	private readonly App app;

	public TrapTests(App app)
	{
		this.app = app;
		app.EnsureWindow();
		app.Ui(() => app.Get<TabControl>("tabControl1").SelectedTab = app.Get<TabPage>("tabPageTrap"));
	}

	private int Count()
	{
		return app.Ui(() => app.List("listViewTrap").Items.Count);
	}

	/// <summary>Sends a v1 trap with Debian's snmptrap to the window's trap port.</summary>
	private static void Send(string arguments)
	{
		// After the enterprise OID and the agent address come the generic type, the specific type,
		// the uptime, and then OID, type and value triples for the varbinds.
		var send = Process.Start(new ProcessStartInfo("snmptrap", "-v 1 -c public 127.0.0.1:" + App.TrapPort + " " + Enterprise + " 127.0.0.1 " + arguments)
			{ UseShellExecute = false });
		// Waiting for exit keeps the rows in send order.
		send.WaitForExit();
		Assert.Equal(0, send.ExitCode);
	}

	[Fact]
	public void TrapsThatArriveAreListed()
	{
		int before = Count();

		// Generic 6 is an enterprise-specific trap with specific type 17, uptime 4242 and one
		// string varbind; generic 0 is a cold start with no varbinds, so its Value column is
		// empty.
		Send("6 17 4242 1.3.6.1.2.1.1.5.0 s hello");
		Send("0 0 4343");
		app.WaitFor(() => Count() == before + 2);

		Assert.Equal(new[] { "Date/Time", "IP Address", "Status", "OID", "Value", "Time Stamp" },
			app.Ui(() => app.List("listViewTrap").Columns.Cast<ColumnHeader>().Select(c => c.Text).ToArray()));
		string[][] rows = app.Rows("listViewTrap");
		string[] specific = rows[before];
		string[] coldStart = rows[before + 1];
		Assert.True(DateTime.Now - DateTime.Parse(specific[0]) < TimeSpan.FromMinutes(1));
		// The uptime shows in the Time Stamp column, and the OID column shows the enterprise with
		// an iso prefix.
		Assert.Equal(new[] { "127.0.0.1", "Extraordinary Event.", "iso.3.6.1.4.1.8072.2.3", "hello", "4242" }, specific.Skip(1));
		Assert.Equal(new[] { "127.0.0.1", "Cold Start.", "iso.3.6.1.4.1.8072.2.3", "", "4343" }, coldStart.Skip(1));
	}

	[Fact]
	public void IpAddressValueShowsTheDottedAddress()
	{
		int before = Count();

		Send("6 1 0 1.3.6.1.2.1.4.20.1.3.127.0.0.1 a 255.255.255.0");
		app.WaitFor(() => Count() == before + 1);

		Assert.Equal("255.255.255.0", app.Rows("listViewTrap")[before][4]);
	}

	[Fact]
	public void TrapOfUnknownGenericTypeIsLeftOutAndLaterTrapsListed()
	{
		int before = Count();
		object unhandled = null;
		// The handler records an unhandled exception raised while the traps are handled; it is
		// removed before the asserts.
		UnhandledExceptionEventHandler seen = (s, e) => unhandled = e.ExceptionObject;
		AppDomain.CurrentDomain.UnhandledException += seen;

		Send("7 0 0");
		Send("6 2 0");
		// Only one row is expected: the type-7 trap adds none, and the type-6 trap after it adds
		// one.
		app.WaitFor(() => Count() == before + 1);
		AppDomain.CurrentDomain.UnhandledException -= seen;

		Assert.Null(unhandled);
		Assert.Equal("Extraordinary Event.", app.Rows("listViewTrap")[before][2]);
	}

	[Fact]
	public void DisposeOfAnUnregisteredSessionCloses()
	{
		new WinSNMP().Dispose();
	}

	[Fact]
	public void GenericTrapTexts()
	{
		MethodInfo message = typeof(SnmpTrapListener).GetMethod("GetTrapMessage", BindingFlags.NonPublic | BindingFlags.Static);

		Assert.Equal(new[] { "Cold Start.", "Warm Start.", "Link Down.", "Link Up.", "SNMP Authentication Failure.",
			"EGP peer has changed to the down state.", "Extraordinary Event." },
			Enumerable.Range(0, 7).Select(i => (string)message.Invoke(null, new object[] { i })));
		var unknown = Assert.Throws<TargetInvocationException>(() => message.Invoke(null, new object[] { 7 }));
		Assert.IsType<ArgumentException>(unknown.InnerException);
	}
}
