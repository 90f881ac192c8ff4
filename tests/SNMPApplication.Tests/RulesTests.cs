/*
 * Checks how the SNMP code turns values into text: OID trimming through the app, timeticks and IP
 * addresses, and DateAndTime, which is reached by reflection on non-public members of SnmpSession.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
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
		// Timeticks count hundredths of a second, so 360000 is 3600 seconds, or one hour, and
		// uint.MaxValue, 4294967295, is 497 days 2:27:52.95.
		Assert.Equal("01:00:00", new CAsnTimeticks("", "", 360000).ToString());
		Assert.Equal("497.02:27:52.9500000", new CAsnTimeticks("", "", uint.MaxValue).ToString());
		Assert.Equal("255.255.255.0", new CAsnIpAddress("", "", "\u00ff\u00ff\u00ff\u0000").ToString());
	}

	/// <summary>An 11-byte DateAndTime, 2026-12-14 16:19:01 at the given offset, as the time in UTC.</summary>
	private static unsafe DateTime DateAndTime(char sign, byte hours, byte minutes)
	{
		byte[] octets = { 0x07, 0xEA, 12, 14, 16, 19, 1, 0, (byte)sign, hours, minutes };
		Type type = typeof(SnmpSession).GetNestedType("AsnOctetString", BindingFlags.NonPublic);
		// The 16-byte block holds the octet pointer at offset 0, the length at 8 and a zero at 12;
		// PtrToStructure copies it, so the block can be freed before the conversion runs.
		IntPtr native = Marshal.AllocHGlobal(16);
		// Pinning keeps the pointer in the struct valid until the conversion returns.
		fixed (byte* stream = octets)
		{
			Marshal.WriteIntPtr(native, (IntPtr)stream);
			Marshal.WriteInt32(native, 8, octets.Length);
			Marshal.WriteInt32(native, 12, 0);
			object ostr = Marshal.PtrToStructure(native, type);
			Marshal.FreeHGlobal(native);
			return DateTime.Parse((string)typeof(SnmpSession).GetMethod("AsnOctetStringToDateString", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { ostr }));
		}
	}

	[Fact]
	public void DateAndTimeTakesOffItsOffsetFromUtc()
	{
		// 16:19 at +09:00 is 07:19 UTC, and 16:19 at -05:30 is 21:49 UTC.
		Assert.Equal(new DateTime(2026, 12, 14, 7, 19, 1), DateAndTime('+', 9, 0));
		Assert.Equal(new DateTime(2026, 12, 14, 21, 49, 1), DateAndTime('-', 5, 30));
	}
}
