/*
 * Checks the calculations behind the panel one at a time: the drawdown floor, daily and
 * consistency room, stop-out text, rounding, the trading-day key, preset rules and status levels.
 * The defaults are a 50,000 start and a 2,500 drawdown.
 */
using System;
using System.Linq;
using NinjaTrader.NinjaScript.Indicators;
using Xunit;

public class VxPanelMathTests
{
    [Theory]
    [InlineData(false, true, 53000, 0, 47500)]   // static ignores the peak
    [InlineData(true, false, 51500, 0, 49000)]   // trailing rides the peak
    [InlineData(true, true, 49000, 0, 47500)]    // a peak below the start counts as the start
    [InlineData(true, true, 53000, 0, 50000)]    // locked at the start
    [InlineData(true, true, 53000, 100, 50100)]  // locked at the start plus the extra
    [InlineData(true, true, 53000, -100, 50000)] // a negative extra counts as 0
    [InlineData(true, false, 53000, 100, 50500)] // no lock, no cap
    public void Floor(bool trailing, bool lockAtStart, double peak, double lockExtra, double floor)
    {
        // With a 50,000 start and 2,500 drawdown, trailing at 51,500 gives 49,000. The lock stops
        // the floor at the start, 50,000, plus any positive extra.
        Assert.Equal(floor, VxPanelMath.Floor(50000, 2500, trailing, lockAtStart, peak, lockExtra));
    }

    [Fact]
    public void DailyRoomWidensOnAWinningDayAndNeverGoesBelowZero()
    {
        // Room is the limit plus today's result, so 1,000 + 200 = 1,200, and it never goes below
        // 0. A limit of 0 gives infinite room.
        Assert.Equal(1200, VxPanelMath.DailyLeft(1000, 200));
        Assert.Equal(0, VxPanelMath.DailyLeft(1000, -1300));
        Assert.Equal(double.PositiveInfinity, VxPanelMath.DailyLeft(0, -1300));
    }

    [Fact]
    public void WinRoom()
    {
        Assert.Null(VxPanelMath.ConsistencyWinRoom(0, 1800, 300));
        Assert.Null(VxPanelMath.ConsistencyWinRoom(100, 1800, 300));
        // Of 1,800 profit, 300 is today. The earlier 1,500 lets today reach 1,000 before it is 40%
        // of the total, so 700 more. With 200 profit the earlier days are at a loss, and today's
        // 300 is already 300 past.
        Assert.Equal(700, VxPanelMath.ConsistencyWinRoom(40, 1800, 300).Value, 6);
        Assert.Equal(-300, VxPanelMath.ConsistencyWinRoom(40, 200, 300).Value, 6);
    }

    [Fact]
    public void StopOutText()
    {
        Assert.Null(VxPanelMath.StopOutText(0, 2000, 1000));
        Assert.Null(VxPanelMath.StopOutText(double.NaN, 2000, 1000));
        Assert.Null(VxPanelMath.StopOutText(500, 0, 1000));
        // Counts round up: 2,000 / 500 = 4, 1,800 / 500 = 3.6 gives 4, and 300 / 500 = 0.6 gives
        // 1. An infinite daily limit drops the daily part.
        Assert.Equal("Stop risk $500 = 25% of room, 4 in a row hit the floor",
            VxPanelMath.StopOutText(500, 2000, double.PositiveInfinity));
        Assert.Equal("Stop risk $500 = 28% of room, 4 in a row hit the floor, 1 the daily limit",
            VxPanelMath.StopOutText(500, 1800, 300));
    }

    [Fact]
    public void PercentAndMoneyRounding()
    {
        // Above 100% shows a plus, yet 1.00005 still rounds to a plain 100%, and negatives show
        // 0%. Money rounds halves away from zero, so -2.5 is -$3.
        Assert.Equal("100%+", VxPanelMath.PercentText(1.01));
        Assert.Equal("100%", VxPanelMath.PercentText(1.00005));
        Assert.Equal("0%", VxPanelMath.PercentText(-0.2));
        Assert.Equal("23%", VxPanelMath.PercentText(0.225));
        Assert.Equal("$51,250", VxPanelMath.Money(51249.5));
        Assert.Equal("-$3", VxPanelMath.Money(-2.5));
    }

    [Fact]
    public void DayKeyTurnsAtTheStartHour()
    {
        // With a 17:00 start, 16:59 still takes the previous day's key and 17:00 begins the new
        // one.
        Assert.Equal("2026-12-14", VxPanelMath.DayKey(new DateTime(2026, 12, 15, 16, 59, 0), 17));
        Assert.Equal("2026-12-15", VxPanelMath.DayKey(new DateTime(2026, 12, 15, 17, 0, 0), 17));
    }

    [Fact]
    public void EveryPresetButCustomSetsItsRulesAndLabel()
    {
        var presets = Enum.GetValues<VxFirmPreset>().Where(p => p != VxFirmPreset.Custom).ToList();
        // Every preset but Custom reports true, overwrites the balance and drawdown with 50,000
        // and 2,000, and has a label of its own.
        Assert.Equal(7, presets.Select(p =>
        {
            VxPanelInputs i = new VxPanelInputs { StartingBalance = 100000, MaxDrawdown = 9000 };
            Assert.True(VxPanelMath.ApplyPreset(p, i));
            Assert.Equal((50000.0, 2000.0), (i.StartingBalance, i.MaxDrawdown));
            return i.PresetLabel;
        }).Distinct().Count());
        VxPanelInputs apex = new VxPanelInputs();
        VxPanelMath.ApplyPreset(VxFirmPreset.ApexEodEvalTradovate50K, apex);
        Assert.Equal((false, 1000.0, 0.0), (apex.LockAtStart, apex.DailyLossLimit, apex.ConsistencyLimitPercent));
        VxPanelInputs custom = new VxPanelInputs { StartingBalance = 100000 };
        Assert.False(VxPanelMath.ApplyPreset(VxFirmPreset.Custom, custom));
        Assert.Equal((100000.0, ""), (custom.StartingBalance, custom.PresetLabel));
    }

    [Theory]
    [InlineData(48200, 0, VxPanelStatus.Ok)]        // 28%
    [InlineData(48000, 0, VxPanelStatus.Warn)]      // 20%
    [InlineData(47700, 0, VxPanelStatus.Critical)]  // 8%
    [InlineData(47500, 0, VxPanelStatus.Breached)]  // on the floor
    [InlineData(49000, 1000, VxPanelStatus.Breached)] // daily limit reached
    public void StatusThresholds(double balance, double dailyLimit, VxPanelStatus status)
    {
        VxPanelState st = new VxPanelState();
        DateTime now = new DateTime(2026, 12, 15, 10, 0, 0);
        // Seeds the state at 50,000, so the second call measures from it. Room is the balance less
        // the 47,500 floor as a share of 2,500, and 49,000 is -1,000 against the daily limit.
        VxPanelMath.Evaluate(new VxPanelInputs(), st, 50000, null, now);
        VxPanelInputs inp = new VxPanelInputs { DailyLossLimit = dailyLimit };
        Assert.Equal(status, VxPanelMath.Evaluate(inp, st, balance, null, now).Status);
    }

    [Fact]
    public void ConsistencyOverAndNoEarlierProfit()
    {
        VxPanelInputs inp = new VxPanelInputs { ConsistencyLimitPercent = 40 };
        VxPanelState st = new VxPanelState();
        DateTime now = new DateTime(2026, 12, 15, 10, 0, 0);
        VxPanelMath.Evaluate(inp, st, 50000, null, now);
        VxPanelResult r = VxPanelMath.Evaluate(inp, st, 50500, null, now);
        Assert.True(r.ConsistencyOver);
        Assert.Contains("= 100% of profit (limit 40%)  OVER", r.Text);
        Assert.DoesNotContain("Win room", r.Text);
        // At 49,800 there is no profit before today, so the win room waits.
        r = VxPanelMath.Evaluate(inp, st, 49800, null, now);
        Assert.Contains("Win room today: starts once earlier days show a profit", r.Text);
    }
}
