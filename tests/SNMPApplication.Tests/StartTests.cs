/*
 * Checks the main window's shell and a live SNMP query: the title, tab, menu and toolbar texts and
 * counts, the 16x16 images, and the system group read from an agent at 127.0.0.1.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Velsavex.Net.Snmp;
using Xunit;

/// <summary>
/// Sharing the "window" collection makes xUnit run these tests one at a time, together with the
/// other classes in that collection.
/// </summary>
[Collection("window")]
public class StartTests
{
	private readonly App app;

	public StartTests(App app)
	{
		this.app = app;
		app.EnsureWindow();
	}

	[Fact]
	public void WindowOpensWithTabsMenuToolbarAndStatusBar()
	{
		Assert.Equal("SNMP Test Tool", app.Ui(() => app.Form.Text));
		Assert.Equal(new[] { "Hosts", "Detail", "Trap" }, app.Ui(() => app.Get<TabControl>("tabControl1").TabPages.Cast<TabPage>().Select(p => p.Text).ToArray()));
		Assert.Equal(new[] { "File(&F)", "Edit(&E)", "Setup(&S)", "Help(&H)" }, app.Ui(() => app.Form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray()));
		Assert.Equal(4, app.Ui(() => app.Get<ToolBar>("toolBar1").Buttons.Count));
		Assert.True(app.Ui(() => app.Get<StatusBar>("statusBar1").Visible));
		ImageList images = app.Get<ImageList>("imageListforToolBar");
		Assert.Equal(4, app.Ui(() => images.Images.Count));
		Assert.Equal(new Size(16, 16), app.Ui(() => images.Images[3].Size));
		Assert.Equal(new Size(16, 16), app.Ui(() => app.Form.Icon.Size));
	}

	[Fact]
	public void SystemGroupOfTheTestAgent()
	{
		var mib = new SnmpMib2System("127.0.0.1");

		mib.Get();

		// An empty ErrorStatus is taken as success.
		Assert.Equal("", mib.ErrorStatus);
		Assert.Equal("test-agent", mib.SysName);
	}
}
