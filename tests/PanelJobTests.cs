/*
 * Drives the indicator through the host's states against an account object, then checks the drawn
 * text, corner and brush, the raised alerts and the saved state file. Each test gets its own
 * temporary user data folder and an account list holding only Eval1, so no saved state or account
 * leaks between tests. Load comes before Tick, and Tick waits out the refresh limit so every call
 * draws anew.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.NinjaScript.Indicators;
using Xunit;

// The tests share the host's accounts and user data folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The jobs of the indicator, driven as the host drives it.</summary>
public class PanelJobTests : IDisposable
{
    /// <summary>
    /// xUnit builds one instance per test, so each test starts with an empty folder.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("vxpanel").FullName;
    readonly Account account = new Account { Name = "Eval1" };

    public PanelJobTests()
    {
        // Saved state files go under this folder, which keeps the tests off real user data.
        Globals.UserDataDir = dir;
        Account.All.Clear();
        Account.All.Add(account);
    }

    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>Defaults, the given properties, DataLoaded, Historical, then Realtime.</summary>
    static VortexDrawdownPanel Load(Action<VortexDrawdownPanel> set = null)
    {
        // AccountName is set after SetDefaults, which would reset it to Sim101. The setter runs
        // before DataLoaded so the panel loads with the changed inputs.
        VortexDrawdownPanel p = new VortexDrawdownPanel();
        p.SetState(State.SetDefaults);
        p.AccountName = "Eval1";
        set?.Invoke(p);
        p.SetState(State.DataLoaded);
        p.SetState(State.Historical);
        p.SetState(State.Realtime);
        return p;
    }

    /// <summary>Reports the account's values, then one tick past the 400 ms refresh limit.</summary>
    (string Text, TextPosition Position, Brush Brush) Tick(VortexDrawdownPanel p, double netLiq,
        double unrealized = 0, double startOfDay = 0)
    {
        account.Set(AccountItem.NetLiquidation, netLiq);
        account.Set(AccountItem.UnrealizedProfitLoss, unrealized);
        account.Set(AccountItem.SodLiquidatingValue, startOfDay);
        // Waits past 400 ms so this update is allowed to redraw.
        Thread.Sleep(410);
        p.Update(0, 1);
        return p.Drawn["vxpanel"];
    }

    static string SavedState() { return File.ReadAllText(VxPanelState.FilePathFor("Eval1")); }

    [Fact]
    public void Defaults()
    {
        VortexDrawdownPanel p = new VortexDrawdownPanel();
        p.SetState(State.SetDefaults);
        Assert.Equal("VortexDrawdownPanel", p.Name);
        Assert.Contains("Places no orders", p.Description);
        Assert.Equal(Calculate.OnEachTick, p.Calculate);
        Assert.Equal(("Sim101", 50000.0, 2500.0, VxDrawdownType.Trailing, true, VxBalanceMode.NetLiquidation),
            (p.AccountName, p.StartingBalance, p.MaxDrawdown, p.DrawdownKind, p.LockAtStart, p.BalanceSource));
        Assert.Equal((0.0, 0.0, VxFirmPreset.Custom, 0.0, 0.0, 90, 17),
            (p.DailyLossLimit, p.ConsistencyLimitPercent, p.FirmPreset, p.LockExtra, p.StopRiskPerTrade,
             p.ConsistencyWarnPercent, p.DayStartHour));
        Assert.Equal((25, 10, true, TextPosition.TopLeft), (p.WarnPercent, p.CriticalPercent, p.PlayAlerts, p.Corner));
    }

    [Fact]
    public void AccountListOffersEveryAccountAndAcceptsOthers()
    {
        Account.All.Add(new Account { Name = "Eval2" });
        TypeConverter converter = TypeDescriptor.GetProperties(typeof(VortexDrawdownPanel))["AccountName"].Converter;
        Assert.Equal(new[] { "Eval1", "Eval2" }, converter.GetStandardValues(null).Cast<string>());
        Assert.False(converter.GetStandardValuesExclusive(null));
    }

    [Fact]
    public void LoadReadsTheSavedStateOfTheAccount()
    {
        Directory.CreateDirectory(Path.Combine(dir, "VortexPanel"));
        File.WriteAllText(VxPanelState.FilePathFor("Eval1"), "peak=51000\n");
        // The saved 51,000 peak less the 2,500 default drawdown gives the 48,500 floor.
        Assert.Contains("Highest $51,000   Floor $48,500", Tick(Load(), 50500).Text);
    }

    [Fact]
    public void UnreadableFolderLeavesAFreshStateAndNoSaving()
    {
        // The user data path is a file, so no folder can be made under it. The panel starts fresh,
        // with the 50,000 start as its highest value.
        Globals.UserDataDir = Path.Combine(dir, "file");
        File.WriteAllText(Globals.UserDataDir, "");
        VortexDrawdownPanel p = Load();
        Assert.Contains("Highest $50,000", Tick(p, 49000).Text);
        p.SetState(State.Terminated);
        // Terminated wrote nothing beside that file.
        Assert.Single(Directory.GetFileSystemEntries(dir));
    }

    [Fact]
    public void DrawdownRoomTrailsThePeakAndColoursThePanel()
    {
        VortexDrawdownPanel p = Load(x => x.Corner = TextPosition.BottomRight);
        var shown = Tick(p, 51000);
        Assert.Contains("Highest $51,000   Floor $48,500\nRoom to floor $2,500 (100%)", shown.Text.Replace("\r", ""));
        Assert.Equal((TextPosition.BottomRight, Brushes.LimeGreen), (shown.Position, shown.Brush));
        // At 49,000 room is 500, which is 20% of 2,500 and under the 25% warn level, so the panel
        // is orange. At 48,500 room is 0 and it turns red.
        shown = Tick(p, 49000);
        Assert.Contains("Room to floor $500 (20%)", shown.Text);
        Assert.Equal(Brushes.Orange, shown.Brush);
        Assert.Equal(Brushes.Red, Tick(p, 48500).Brush);
    }

    [Fact]
    public void OnlyTheLastHistoricalBarAndOneRefreshPer400msAreDrawn()
    {
        account.Set(AccountItem.NetLiquidation, 50000);
        VortexDrawdownPanel p = new VortexDrawdownPanel();
        p.SetState(State.SetDefaults);
        p.AccountName = "Eval1";
        p.SetState(State.DataLoaded);
        p.SetState(State.Historical);
        // Bar 0 of 3 is not the last bar, so nothing is drawn.
        p.Update(0, 3);
        Assert.Empty(p.Drawn);
        p.Update(2, 3);
        p.SetState(State.Realtime);
        account.Set(AccountItem.NetLiquidation, 49000);
        // This update comes within 400 ms of the last drawing, so the panel still shows 50,000.
        p.Update(2, 3);
        Assert.Contains("Balance $50,000", p.Drawn["vxpanel"].Text);
        Assert.Contains("Balance $49,000", Tick(p, 49000).Text);
    }

    [Fact]
    public void ClosedTradesOnlyLeavesOutOpenProfitAndTheBrokerDayStart()
    {
        // Closed trades only takes 50,300 less the 200 open profit and ignores the broker's 50,500
        // day start. The day therefore starts at this first balance, and today is 0.
        string text = Tick(Load(x => x.BalanceSource = VxBalanceMode.ClosedTradesOnly), 50300, 200, 50500).Text;
        Assert.Contains("Balance $50,100", text);
        Assert.Contains("Today $0", text);
        // The broker's day start replaces the saved one.
        text = Tick(Load(), 50300, 200, 50500).Text;
        // Here today is 50,300 less the broker's 50,500.
        Assert.Contains("Balance $50,300", text);
        Assert.Contains("Today -$200", text);
    }

    [Fact]
    public void DailyLossRoomFromTheBrokerDayStart()
    {
        VortexDrawdownPanel p = Load(x => x.DailyLossLimit = 1000);
        // Today is -400, leaving 600 of the 1,000 limit. Room to the 47,500 floor is 2,100, so the
        // smaller 600 is what can be lost.
        Assert.Contains("Today -$400   Daily room $600   Can lose $600", Tick(p, 49600, 0, 50000).Text);
        var shown = Tick(p, 49000, 0, 50000);
        // At -1,000 the daily room is 0, which draws red.
        Assert.Contains("Daily room $0   Can lose $0", shown.Text);
        Assert.Equal(Brushes.Red, shown.Brush);
    }

    [Fact]
    public void BestDayConsistencyCountsClosedDaysAndToday()
    {
        // The saved day ended at 51,000 from 50,400; today starts at the broker's 51,000.
        Directory.CreateDirectory(Path.Combine(dir, "VortexPanel"));
        File.WriteAllText(VxPanelState.FilePathFor("Eval1"),
            "peak=51000\ndaykey=2000-01-02\nlast=51000\ndaystart=50400\nday:2000-01-01=400\n");
        // Loading on a later day closes the saved day at 51,000 from 50,400, a 600 win. Profit is
        // 1,200 over 50,000, so that best day is 50%. Today is 200 from the broker's 51,000. The
        // earlier 1,000 lets today reach 1,000 before it is half the total, which leaves 800 more.
        string text = Tick(Load(x => x.ConsistencyLimitPercent = 50), 51200, 0, 51000).Text;
        Assert.Contains("Best day $600 = 50% of profit (limit 50%)\n", text.Replace("\r", ""));
        Assert.Contains("Win room today $800 more before today passes the 50% limit", text);
    }

    [Fact]
    public void StopRiskLine()
    {
        string text = Tick(Load(x => { x.StopRiskPerTrade = 500; x.DailyLossLimit = 1000; }), 50000).Text;
        // 500 is 20% of the 2,500 room. Five stops reach the floor, and two reach the 1,000 daily
        // limit.
        Assert.Contains("Stop risk $500 = 20% of room, 5 in a row hit the floor, 2 the daily limit", text);
    }

    [Fact]
    public void PresetOverridesTheRulesAndLabelsTheHeader()
    {
        VortexDrawdownPanel p = Load(x => { x.FirmPreset = VxFirmPreset.LucidProFunded50K; x.StartingBalance = 100000; });
        // Every preset sets 50,000 and 2,000, so the floor is 48,000. With no loss today, the
        // daily room is the preset's own limit.
        string text = Tick(p, 50000).Text;
        Assert.StartsWith("VORTEX DRAWDOWN PANEL v1.1 (estimate)  -  Lucid Pro 50K funded", text);
        Assert.Contains("Floor $48,000", text);
        Assert.Contains("Daily room $1,200", text);
        Assert.Contains("Best day $0   no net profit yet", text);
        // The preset leaves the user's property as it was set.
        Assert.Equal(100000, p.StartingBalance);
    }

    [Fact]
    public void RoomAlertsAreRaisedOnceAndReArmed()
    {
        VortexDrawdownPanel p = Load();
        // Rooms to the 47,500 floor run 500, 200, 0, 750, 500 and 0. The ids are compared in the
        // order they were raised.
        foreach (double balance in new[] { 48000, 47700, 47500, 48250, 48000, 47500 })
            Tick(p, balance);
        Assert.Equal(new[] { "vxwarn", "vxcrit", "vxbreach", "vxbreach", "vxcrit" }, p.Alerts.Select(a => a.Id));
        Assert.Equal(Priority.High, p.Alerts[2].Priority);
    }

    [Fact]
    public void DailyAndConsistencyAlerts()
    {
        VortexDrawdownPanel p = Load(x => { x.DailyLossLimit = 1000; x.ConsistencyLimitPercent = 50; });
        // Today runs -800, +400 and -800 from the broker's 50,000. The +400 day is all of the
        // profit.
        foreach (double balance in new[] { 49200, 50400, 49200 })
            Tick(p, balance, 0, 50000);
        Assert.Equal(new[] { "vxdaily", "vxconsover", "vxconswarn", "vxdaily" }, p.Alerts.Select(a => a.Id));
    }

    [Fact]
    public void NoAlertsWhenRaiseAlertsIsOff()
    {
        VortexDrawdownPanel p = Load(x => x.PlayAlerts = false);
        Tick(p, 47000);
        Assert.Empty(p.Alerts);
    }

    [Fact]
    public void StateIsSavedAtMostEvery20sAndAtTerminated()
    {
        VortexDrawdownPanel p = Load();
        // The first tick saves at once. The next, within 20 seconds, does not, and Terminated
        // writes the 51,000 peak.
        Tick(p, 50000);
        Assert.StartsWith("peak=50000\n", SavedState());
        Tick(p, 51000);
        Assert.StartsWith("peak=50000\n", SavedState());
        p.SetState(State.Terminated);
        Assert.StartsWith("peak=51000\n", SavedState());
        Assert.Contains("Highest $51,000", Tick(Load(), 50500).Text);
    }

    [Fact]
    public void Messages()
    {
        VortexDrawdownPanel p = Load(x => x.AccountName = "Eval9");
        Assert.Contains("Account 'Eval9' not found.", Tick(p, 50000).Text);
        Account.All.Add(new Account { Name = "Eval9" });
        // Eval9 now exists but has no net liquidation value.
        Assert.Contains("No balance yet for Eval9", Tick(p, 50000).Text);
        Account.All[1].Set(AccountItem.NetLiquidation, 50000);
        // A day start hour this far out makes the day key throw.
        p.DayStartHour = int.MaxValue;
        Thread.Sleep(410);
        p.Update(0, 1);
        // A failure while computing is drawn with this prefix in orange-red.
        Assert.StartsWith("Vortex Drawdown Panel: ", p.Drawn["vxpanel"].Text);
        Assert.Equal(Brushes.OrangeRed, p.Drawn["vxpanel"].Brush);
    }
}
