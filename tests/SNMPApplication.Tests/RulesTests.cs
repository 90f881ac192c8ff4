using System;
using Velsavex.Net.Snmp;
using Xunit;

[Collection("window")]
public class RulesTests
{
	private readonly App app;

	public RulesTests(App app)
	{
		this.app = app;
		app.EnsureWindow();
	}

	[Theory]
	[InlineData("    1.3.6.1.2.1.1 - SNMP MIB-2 System ", "1.3.6.1.2.1.1")]
	[InlineData(".1.3.6.1.4", "1.3.6.1.4")]
	public void TrimOidKeepsTheNumbersBeforeTheFirstSpace(string text, string oid)
	{
		Assert.Equal(oid, app.Call("TrimOid", text));
	}

	[Fact]
	public void ValueTypesText()
	{
		Assert.Equal("01:00:00", new CAsnTimeticks("", "", 360000).ToString());
		Assert.Equal("497.02:27:52.9500000", new CAsnTimeticks("", "", uint.MaxValue).ToString());
		Assert.Equal("255.255.255.0", new CAsnIpAddress("", "", "\u00ff\u00ff\u00ff\u0000").ToString());
	}
}
