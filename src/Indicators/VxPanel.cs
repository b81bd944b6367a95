/*
 * Turns an account balance into a drawdown readout for a trading panel. VxPanelInputs holds the
 * rule settings, which ApplyPreset can fill from a preset. Evaluate updates the caller's
 * VxPanelState with the day key and balance, then derives the floor, room to floor, daily room and
 * consistency figures through the small helpers. It grades a status and returns all of it in a
 * VxPanelResult with a multi-line text block. The helpers take plain numbers and touch no shared
 * state; only Evaluate reads and changes the state object.
 */
using System;
using System.Globalization;
using System.Text;

namespace NinjaTrader.NinjaScript.Indicators
{
    /// <summary>Pure inputs used by VxPanelMath. No NinjaTrader state goes in here.</summary>
    public class VxPanelInputs
    {
        public string AccountName = "";
        public double StartingBalance = 50000.0;
        public double MaxDrawdown = 2500.0;
        public bool Trailing = true;
        public bool LockAtStart = true;
        /// <summary>
        /// Negative values act as zero, because Floor clamps this with Math.Max before adding it to
        /// the starting balance.
        /// </summary>
        public double LockExtra;
        /// <summary>
        /// Zero or less turns the daily limit off: DailyLeft then returns positive infinity, and
        /// Evaluate skips the daily breach check and the daily text.
        /// </summary>
        public double DailyLossLimit;
        public int DayStartHour = 17;
        /// <summary>
        /// Any value above 0 adds the best-day line, but ConsistencyWinRoom returns a figure only
        /// for values strictly between 0 and 100.
        /// </summary>
        public double ConsistencyLimitPercent;
        /// <summary>
        /// Zero, negative or NaN suppresses the stop-out line in StopOutText.
        /// </summary>
        public double StopRisk;
        /// <summary>
        /// Evaluate compares room-to-floor percentages against these two values, testing Critical
        /// before Warn, so Critical should sit below Warn.
        /// </summary>
        public int WarnPercent = 25;
        public int CriticalPercent = 10;
        public string PresetLabel = "";
    }

    /// <summary>
    /// Pure math for the VortexDrawdownPanel indicator. No NinjaScript state lives here.
    /// </summary>
    public static class VxPanelMath
    {
        /// <summary>
        /// Firm floor for an end of day drawdown account.
        /// Non trailing: fixed at starting balance minus the drawdown. Trailing: rides the
        /// balance peak. Lock at start: the floor stops rising once it reaches starting
        /// balance plus lockExtra.
        /// </summary>
        public static double Floor(double start, double maxDrawdown, bool trailing, bool lockAtStart, double peak, double lockExtra = 0)
        {
            // A non-trailing floor ignores the peak; 50000 start and 2000 drawdown always give
            // 48000.
            if (!trailing) return start - maxDrawdown;
            // The peak is never taken below the starting balance, so a peak of 49000 still gives
            // 50000 - 2000 = 48000.
            double f = Math.Max(peak, start) - maxDrawdown;
            double ceiling = start + Math.Max(0, lockExtra);
            // With start 50000, drawdown 2000, lockExtra 100 and peak 52500, f is 50500 but the
            // floor caps at 50100.
            return lockAtStart && f > ceiling ? ceiling : f;
        }

        /// <summary>
        /// How much a new day may add on top of the best-day cushion and still pass, or
        /// null when the rule is off.
        /// </summary>
        public static double? ConsistencyWinRoom(double limitPercent, double totalProfit, double dayPnl)
        {
            // Limits of 0 or 100 and above would make the division by (1 - share) meaningless or
            // disable the rule.
            if (limitPercent <= 0 || limitPercent >= 100) return null;
            double share = limitPercent / 100.0;
            double cushion = totalProfit - dayPnl;
            // A day D passes while D / (cushion + D) <= share, that is D <= share * cushion / (1 -
            // share). With limit 50, profit 3000 and today 1000, the cushion is 2000 and the
            // allowance is 2000, leaving 1000. With no cushion the allowance is 0, so the result
            // is just -dayPnl.
            return (cushion > 0 ? share * cushion / (1 - share) : 0) - dayPnl;
        }

        /// <summary>Plain statement of what sizing up to one stop's setup risk buys; null when it buys nothing.</summary>
        public static string StopOutText(double risk, double room, double dailyLeft)
        {
            // The negated comparisons also reject NaN risk or room.
            if (!(risk > 0) || !(room > 0)) return null;
            // The small epsilon stops an exact ratio, such as room 1000 over risk 500, from
            // rounding up to 3 because of float error. Room 1200 with risk 500 gives ceil(2.4) = 3
            // stops.
            int stops = (int)Math.Ceiling(room / risk - 1e-9);
            string text = "Stop risk " + Money(risk) + " = "
                + Math.Round(risk / room * 100, MidpointRounding.AwayFromZero).ToString("0", CultureInfo.InvariantCulture)
                + "% of room, " + stops + " in a row hit the floor";
            // Infinity means no daily limit, so the daily clause is left off; zero daily room also
            // skips it.
            if (!double.IsInfinity(dailyLeft) && dailyLeft > 0)
                text += ", " + (int)Math.Ceiling(dailyLeft / risk - 1e-9) + " the daily limit";
            return text;
        }

        /// <summary>
        /// Fills inputs from a plan preset. Returns false when the preset has no plan
        /// rules, in which case nothing is applied.
        /// </summary>
        public static bool ApplyPreset(VxFirmPreset p, VxPanelInputs i)
        {
            switch (p)
            {
                // The arguments after the inputs are drawdown, trailing, lock at start, lock
                // extra, daily limit, consistency percent and label. A zero daily limit or
                // consistency value leaves that rule off.
                case VxFirmPreset.TakeProfitTraderTest50K: Set(i, 2000, true, true, 0, 0, 50, "Take Profit Trader 50K Test"); return true;
                case VxFirmPreset.TakeProfitTraderPro50K: Set(i, 2000, true, true, 0, 0, 0, "Take Profit Trader 50K PRO"); return true;
                case VxFirmPreset.ApexEodEvalTradovate50K: Set(i, 2000, true, false, 0, 1000, 0, "Apex 50K EOD eval (Tradovate)"); return true;
                case VxFirmPreset.ApexEodEvalRithmic50K: Set(i, 2000, true, true, 3000, 1000, 0, "Apex 50K EOD eval (Rithmic)"); return true;
                case VxFirmPreset.ApexEodPerformance50K: Set(i, 2000, true, true, 100, 1000, 50, "Apex 50K EOD PA"); return true;
                case VxFirmPreset.LucidProEval50K: Set(i, 2000, true, true, 100, 1200, 0, "Lucid Pro 50K eval"); return true;
                case VxFirmPreset.LucidProFunded50K: Set(i, 2000, true, true, 100, 1200, 40, "Lucid Pro 50K funded"); return true;
                // Unknown presets leave every input as it was.
                default: return false;
            }
        }

        static void Set(VxPanelInputs i, double dd, bool trailing, bool lockAtStart, double lockExtra, double daily, double consistency, string label)
        {
            // Each preset assumes a 50000 account. Account name, day start hour, stop risk and the
            // warning thresholds are left untouched.
            i.StartingBalance = 50000;
            i.MaxDrawdown = dd;
            i.Trailing = trailing;
            i.LockAtStart = lockAtStart;
            i.LockExtra = lockExtra;
            i.DailyLossLimit = daily;
            i.ConsistencyLimitPercent = consistency;
            i.PresetLabel = label;
        }

        /// <summary>Share of profit held by the best day, or null when there is nothing to measure.</summary>
        public static double? ConsistencyShare(double bestDay, double totalProfit)
        {
            if (totalProfit <= 0 || bestDay <= 0) return null;
            return bestDay / totalProfit;
        }

        /// <summary>Daily room left. No daily limit means open-ended, not zero.</summary>
        public static double DailyLeft(double dailyLimit, double dayPnl)
        {
            // With a 1000 limit, a -300 day leaves 700 and a -1200 day leaves 0, never a negative
            // value.
            return dailyLimit > 0 ? Math.Max(0, dailyLimit + dayPnl) : double.PositiveInfinity;
        }

        /// <summary>Whole percent of a 0..1 fraction, e.g. 22%. Values over 100% read "100%+".</summary>
        public static string PercentText(double fraction)
        {
            // The small tolerance lets float results slightly above 1 still read 100%.
            if (fraction > 1.0001) return "100%+";
            if (fraction < 0) fraction = 0;
            return Math.Round(fraction * 100.0, MidpointRounding.AwayFromZero).ToString("0", CultureInfo.InvariantCulture) + "%";
        }

        /// <summary>Whole dollars with a thousands separator, e.g. $51,250 or -$2,310.</summary>
        public static string Money(double v)
        {
            // Rounding the absolute value before adding the sign gives -2310.4 as -$2,310.
            string s = Math.Round(Math.Abs(v), MidpointRounding.AwayFromZero).ToString("#,0", CultureInfo.InvariantCulture);
            return (v < 0 ? "-$" : "$") + s;
        }

        public static string DayKey(DateTime now, int dayStartHour)
        {
            // Shifting back by the start hour labels each trading day by the date on which it
            // starts. With hour 17, 18:00 and 16:00 the next morning share one key.
            return now.AddHours(-dayStartHour).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static VxPanelResult Evaluate(VxPanelInputs inp, VxPanelState st, double balance, double? sod, DateTime now)
        {
            var r = new VxPanelResult();
            // Update runs before st.Peak, st.DayPnl and st.BestClosedDay are read, and its return
            // value is passed back as Changed.
            r.Changed = st.Update(DayKey(now, inp.DayStartHour), balance, sod, inp.StartingBalance);
            r.Balance = balance;
            r.Peak = st.Peak;
            r.Floor = Floor(inp.StartingBalance, inp.MaxDrawdown, inp.Trailing, inp.LockAtStart, st.Peak, inp.LockExtra);
            r.Room = balance - r.Floor;
            // A zero drawdown gives fraction 0 instead of dividing by zero.
            r.RoomFraction = inp.MaxDrawdown > 0 ? r.Room / inp.MaxDrawdown : 0;
            r.DayPnl = st.DayPnl(balance);
            r.DailyLeft = DailyLeft(inp.DailyLossLimit, r.DayPnl);
            // Without a daily limit DailyLeft is infinite, so Available equals Room. Available can
            // go negative, and only the text clamps it.
            r.Available = Math.Min(r.Room, r.DailyLeft);
            r.DailyFraction = inp.DailyLossLimit > 0 ? r.DailyLeft / inp.DailyLossLimit : 1;
            r.Breached = r.Room <= 0 || (inp.DailyLossLimit > 0 && r.DailyLeft <= 0);

            double pct = r.RoomFraction * 100.0;
            // Room 200 of a 2000 drawdown is 10%, which is not below a Critical of 10, so it
            // grades Warn.
            r.Status = r.Breached ? VxPanelStatus.Breached
                : pct < inp.CriticalPercent ? VxPanelStatus.Critical
                : pct < inp.WarnPercent ? VxPanelStatus.Warn
                : VxPanelStatus.Ok;

            var sb = new StringBuilder();
            sb.AppendLine("VORTEX DRAWDOWN PANEL v1.1 (estimate)" + (string.IsNullOrEmpty(inp.PresetLabel) ? "" : "  -  " + inp.PresetLabel));
            sb.AppendLine("Account " + inp.AccountName + "   Balance " + Money(balance));
            sb.AppendLine("Highest " + Money(r.Peak) + "   Floor " + Money(r.Floor));
            sb.AppendLine("Room to floor " + Money(r.Room) + " (" + PercentText(r.RoomFraction) + ")");
            if (inp.DailyLossLimit > 0)
                sb.AppendLine("Today " + Money(r.DayPnl) + "   Daily room " + Money(r.DailyLeft) + "   Can lose " + Money(Math.Max(0, r.Available)));
            else
                sb.AppendLine("Today " + Money(r.DayPnl));
            if (inp.ConsistencyLimitPercent > 0)
            {
                // Today's running P&L counts as a candidate best day, so an open winning day can
                // push the share over the limit.
                r.BestDay = Math.Max(st.BestClosedDay(), r.DayPnl);
                // Total profit is measured from the starting balance, so any balance at or below
                // it yields a null share.
                r.Share = ConsistencyShare(r.BestDay, balance - inp.StartingBalance);
                if (r.Share != null)
                    sb.AppendLine("Best day " + Money(r.BestDay) + " = " + Math.Round(r.Share.Value * 100.0, MidpointRounding.AwayFromZero)
                        + "% of profit (limit " + inp.ConsistencyLimitPercent + "%)" + (r.Share.Value * 100.0 > inp.ConsistencyLimitPercent ? "  OVER" : ""));
                else
                    sb.AppendLine("Best day " + Money(r.BestDay) + "   no net profit yet");
                r.ConsistencyOver = r.Share != null && r.Share.Value * 100.0 > inp.ConsistencyLimitPercent;
                r.WinRoom = ConsistencyWinRoom(inp.ConsistencyLimitPercent, balance - inp.StartingBalance, r.DayPnl);
                // The win-room line is hidden once the share is already over the limit. When
                // consistency is off, BestDay, Share, WinRoom and ConsistencyOver keep their
                // defaults.
                if (r.WinRoom != null && !r.ConsistencyOver)
                {
                    double cushion = balance - inp.StartingBalance - r.DayPnl;
                    sb.AppendLine(cushion <= 0
                        ? "Win room today: starts once earlier days show a profit"
                        : "Win room today " + Money(Math.Max(0, r.WinRoom.Value)) + " more before today passes the " + inp.ConsistencyLimitPercent + "% limit");
                }
            }
            // Passing DailyLeft lets the stop-out text add a daily-limit count only when a finite
            // daily room remains.
            string stopOut = StopOutText(inp.StopRisk, r.Room, r.DailyLeft);
            if (stopOut != null) sb.AppendLine(stopOut);
            sb.Append("drawdown-panel.example  -  check your firm's dashboard");
            r.Text = sb.ToString();
            return r;
        }
    }

    /// <summary>Result of one evaluation pass.</summary>
    public class VxPanelResult
    {
        public bool Changed;
        public double Balance, Peak, Floor, Room, RoomFraction;
        public double DayPnl, DailyLeft, Available, DailyFraction;
        public double BestDay;
        public double? Share;
        public double? WinRoom;
        public bool ConsistencyOver;
        public bool Breached;
        public VxPanelStatus Status;
        public string Text;
    }
}
