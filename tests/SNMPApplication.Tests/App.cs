using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Velsavex;
using Xunit;

/// <summary>
/// The real main window, run on its own UI thread as Application.Run runs it. Tests drive it on
/// that thread: private handlers through reflection, modal dialogs answered from a timer of the
/// dialog's own message loop.
/// </summary>
public class App
{
	public const string TrapPort = "1162";
	public SNMPApplication Form;
	public Thread UiThread;
	private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

	public App()
	{
		Environment.SetEnvironmentVariable("SNMP_TRAP_PORT", TrapPort);
	}

	/// <summary>Opens a new window when there is none (File > Exit closes it).</summary>
	public void EnsureWindow()
	{
		if (Form != null && !Form.IsDisposed)
			return;
		var shown = new ManualResetEvent(false);
		UiThread = new Thread(() =>
		{
			Form = new SNMPApplication();
			Form.Shown += (s, e) => shown.Set();
			Application.Run(Form);
		});
		UiThread.SetApartmentState(ApartmentState.STA);
		UiThread.IsBackground = true;
		UiThread.Start();
		Assert.True(shown.WaitOne(30000), "the window did not open");
	}

	/// <summary>Runs f on the UI thread; fails instead of waiting for ever when that thread hangs.</summary>
	public T Ui<T>(Func<T> f)
	{
		if (!Form.InvokeRequired)
			return f();
		IAsyncResult result = Form.BeginInvoke(f);
		Assert.True(result.AsyncWaitHandle.WaitOne(30000), "the window hangs");
		return (T)Form.EndInvoke(result);
	}

	public void Ui(Action a) { Ui(() => { a(); return 0; }); }

	public object Call(string method, params object[] args)
	{
		return Ui(() => typeof(SNMPApplication).GetMethod(method, Any).Invoke(Form, args));
	}

	public T Get<T>(string field) { return Ui(() => (T)Field(Form, field)); }

	public static object Field(object o, string name)
	{
		for (Type t = o.GetType(); ; t = t.BaseType)
			if (t.GetField(name, Any) != null)
				return t.GetField(name, Any).GetValue(o);
	}

	public void WaitFor(Func<bool> condition, int seconds = 20)
	{
		var watch = Stopwatch.StartNew();
		while (!Ui(condition))
		{
			Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
			Thread.Sleep(50);
		}
	}

	/// <summary>Answers the next form for which match gives true, once it is shown.</summary>
	public void Answer(Func<Form, bool> match, Action<Form> act)
	{
		Ui(() =>
		{
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms)
				{
					if (f.Visible && match(f))
					{
						timer.Stop();
						act(f);
						return;
					}
				}
			};
			timer.Start();
		});
	}

	public void Answer<T>(Action<T> act) where T : Form
	{
		Answer(f => f is T, f => act((T)f));
	}

	/// <summary>Types a file name into the next Save dialog and presses its Save button.</summary>
	public void AnswerSave(string fileName)
	{
		Answer(f => f.GetType().Name == "DialogForm", f =>
		{
			object dialog = Field(f, "owner");
			((ComboBox)Field(dialog, "fileNameComboBox")).Text = fileName;
			((Button)Field(dialog, "openSaveButton")).PerformClick();
		});
	}

	public static void Click(Form f, string button)
	{
		((Button)f.Controls[button]).PerformClick();
	}

	public ListView List(string name) { return Get<ListView>(name); }

	/// <summary>The texts of the cells of every row of a list.</summary>
	public string[][] Rows(string list)
	{
		return Ui(() => ((ListView)Field(Form, list)).Items.Cast<ListViewItem>()
			.Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text).ToArray()).ToArray());
	}

	public string Status
	{
		get { return Ui(() => ((StatusBarPanel)Field(Form, "statusBarPanelStatus")).Text); }
		set { Ui(() => ((StatusBarPanel)Field(Form, "statusBarPanelStatus")).Text = value); }
	}
}

[CollectionDefinition("window")]
public class WindowCollection : ICollectionFixture<App> { }
