/*
 * Checks the saved panel state: parsing the key=value text, writing it back, rolling over to a new
 * trading day, the broker's day start and the file path for each account.
 */
using System.IO;
using NinjaTrader.Core;
using NinjaTrader.NinjaScript.Indicators;
using Xunit;

public class VxPanelStateTests
{
    [Fact]
    public void ParseSkipsBadLinesAndKeepsTheLastOfARepeatedKey()
    {
        Assert.Equal(0, VxPanelState.Parse(null).Peak);
        // CRLF lines parse and the later peak wins. Lines with no key, no '=', a bad number or an
        // unknown key are skipped.
        VxPanelState s = VxPanelState.Parse("peak=1\r\npeak=51000\r\n=5\nnoequals\ndaystart=abc\nday:x=bad\nother=1\n");
        Assert.Equal(51000, s.Peak);
        Assert.False(s.HasDayStart);
        Assert.Empty(s.Days);
    }

    [Fact]
    public void SerializeAndParseBack()
    {
        VxPanelState s = new VxPanelState { Peak = 50123.456 };
        s.Update("2026-12-15", 50100, 50000, 50000);
        s.Days["2026-12-14"] = -250.5;
        VxPanelState back = VxPanelState.Parse(s.Serialize());
        // The peak is written to cents.
        Assert.Equal((50123.46, "2026-12-15", 50000.0, true, 50100.0), (back.Peak, back.DayKey, back.DayStart, back.HasDayStart, back.LastBalance));
        Assert.Equal(-250.5, back.Days["2026-12-14"]);
    }

    [Fact]
    public void DayRolloverRecordsTheClosedDay()
    {
        VxPanelState s = new VxPanelState();
        Assert.True(s.Update("2026-12-14", 50000, null, 50000));
        Assert.True(s.Update("2026-12-14", 50600, null, 50000));
        // A change of under a cent reports false.
        Assert.False(s.Update("2026-12-14", 50599.999, null, 50000));
        // The new day closes the old one at 50,600 from 50,000, a 600 win, and starts from 50,400.
        Assert.True(s.Update("2026-12-15", 50400, null, 50000));
        Assert.Equal(600, s.Days["2026-12-14"]);
        Assert.Equal((50600.0, 50400.0), (s.Peak, s.DayStart));
    }

    [Fact]
    public void BrokerDayStartWinsWithinTheDay()
    {
        VxPanelState s = new VxPanelState();
        s.Update("2026-12-15", 50000, null, 50000);
        Assert.True(s.Update("2026-12-15", 50000, 50300, 50000));
        // The broker's 50,300 replaces the day start, so 50,000 is -300 today.
        Assert.Equal(-300, s.DayPnl(50000));
    }

    [Fact]
    public void BestClosedDayIsZeroWithOnlyLosingDays()
    {
        VxPanelState s = new VxPanelState();
        s.Days["a"] = -100;
        Assert.Equal(0, s.BestClosedDay());
        s.Days["b"] = 300;
        s.Days["c"] = 200;
        Assert.Equal(300, s.BestClosedDay());
    }

    [Fact]
    public void FilePathReplacesEveryOtherCharacter()
    {
        // The dot and the space become underscores, and a null name falls back to account.txt.
        Assert.Equal(Path.Combine(Globals.UserDataDir, "VortexPanel", "a_b_1.txt"), VxPanelState.FilePathFor("a.b 1"));
        Assert.EndsWith("account.txt", VxPanelState.FilePathFor(null));
    }
}
