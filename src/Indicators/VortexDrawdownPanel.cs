/*
 * Shows a read-only text panel on the chart that estimates drawdown, daily-loss and consistency
 * room for one named account. Each refresh gathers the settings into a VxPanelInputs object and
 * passes it through VxPanelMath.ApplyPreset. It then hands those inputs, the persisted
 * VxPanelState, the live balance and the clock to VxPanelMath.Evaluate, whose result sets the
 * panel text, its colour and the alerts. The state is read from a per-account text file when data
 * loads and passed by reference on every refresh. It is written back at most every 20 seconds when
 * the result reports a change, and once more on termination. Work is triggered on each tick but
 * held to one refresh per 400 ms.
 */
#region Using declarations
using System;
using System.Linq;
using System.Windows.Media;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
#endregion

// Vortex Drawdown Panel
//
// A read-only display indicator for NinjaTrader 8 that estimates how much drawdown
// room is left on one account, using an evaluation firm's published rules.
//
// It places no orders. It cannot cause a trading rule violation. A mistake in it is
// an estimate, not a broker function. Firm rules change, check yours.

namespace NinjaTrader.NinjaScript.Indicators
{
    public class VortexDrawdownPanel : Indicator
    {
        #region inputs
        [NinjaScriptProperty]
        [TypeConverter(typeof(VxAccountConverter))]
        [PropertyEditor("NinjaTrader.Gui.Tools.StringStandardValuesEditor")]
        [Display(Name = "Account", Description = "The account to watch (read only).", Order = 1, GroupName = "Rules")]
        public string AccountName { get; set; }

        [NinjaScriptProperty]
        [Range(1, double.MaxValue)]
        [Display(Name = "Starting balance $", Description = "Your evaluation's starting balance.", Order = 2, GroupName = "Rules")]
        public double StartingBalance { get; set; }

        [NinjaScriptProperty]
        [Range(1, double.MaxValue)]
        [Display(Name = "Max drawdown $", Description = "Your firm's maximum drawdown amount.", Order = 3, GroupName = "Rules")]
        public double MaxDrawdown { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Drawdown type", Description = "Trailing follows your highest balance, Static is fixed from the starting balance.", Order = 4, GroupName = "Rules")]
        public VxDrawdownType DrawdownKind { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Trailing stops at starting balance", Description = "Many firms stop the trailing floor once it reaches the starting balance.", Order = 5, GroupName = "Rules")]
        public bool LockAtStart { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Balance used", Description = "NetLiquidation includes open profit and loss (stricter). ClosedTradesOnly leaves it out.", Order = 6, GroupName = "Rules")]
        public VxBalanceMode BalanceSource { get; set; }

        [NinjaScriptProperty]
        [Range(0, double.MaxValue)]
        [Display(Name = "Daily loss limit $ (0 = off)", Description = "Your firm's daily loss limit, measured from the start of the trading day.", Order = 7, GroupName = "Rules")]
        public double DailyLossLimit { get; set; }

        [NinjaScriptProperty]
        [Range(0, 100)]
        [Display(Name = "Consistency limit % (0 = off)", Description = "Best day as a share of total profit.", Order = 8, GroupName = "Rules")]
        public double ConsistencyLimitPercent { get; set; }

        [NinjaScriptProperty]
        [Range(0, 23)]
        [Display(Name = "Trading day starts at hour", Description = "PC clock hour when your firm's trading day starts (17 = 5 pm).", Order = 9, GroupName = "Rules")]
        public int DayStartHour { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Warn below % room", Description = "Panel turns orange and one alert is raised below this share of the drawdown room.", Order = 1, GroupName = "Alerts")]
        [Range(1, 100)]
        public int WarnPercent { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Critical below % room", Description = "Panel turns red and an alert is raised below this share.", Order = 2, GroupName = "Alerts")]
        [Range(1, 100)]
        public int CriticalPercent { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Raise alerts", Description = "Use NinjaTrader's alert window and sound.", Order = 3, GroupName = "Alerts")]
        public bool PlayAlerts { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Panel corner", Order = 1, GroupName = "Display")]
        public TextPosition Corner { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Firm preset (50K example values)", Description = "Fills the rule boxes with example values copied from the firm's public rules page in November 2026. Overrides starting balance, drawdown, daily limit and consistency while selected. Choose Custom to use your own numbers. Firms change rules: check yours.", Order = 0, GroupName = "Rules")]
        public VxFirmPreset FirmPreset { get; set; }
        [NinjaScriptProperty]
        [Range(0, double.MaxValue)]
        [Display(Name = "Floor stops this many $ above start", Description = "Custom only. Where a locked trailing floor stops, in dollars above the starting balance (0 for most firms, 100 for some).", Order = 10, GroupName = "Rules")]
        public double LockExtra { get; set; }

        [NinjaScriptProperty]
        [Range(0, double.MaxValue)]
        [Display(Name = "Stop risk per trade $ (0 = off)", Description = "Total dollars you plan to risk on one trade. The panel shows how much of your room that is and how many in a row reach the floor.", Order = 11, GroupName = "Rules")]
        public double StopRiskPerTrade { get; set; }

        [NinjaScriptProperty]
        [Range(0, 100)]
        [Display(Name = "Consistency warn at % of limit (0 = off)", Description = "One alert when your best day reaches this share of the consistency limit, and another when it is over.", Order = 4, GroupName = "Alerts")]
        public int ConsistencyWarnPercent { get; set; }
        #endregion

        /// <summary>
        /// Replaced by the parsed file contents in DataLoaded; if the file is missing or unreadable
        /// it stays a fresh state with zero peak and no day start.
        /// </summary>
        private VxPanelState state = new VxPanelState();
        /// <summary>
        /// Looked up by name in DataLoaded and again on every refresh while null, so an account
        /// that connects after the indicator loads is still picked up.
        /// </summary>
        private Account account;
        /// <summary>
        /// Null when the path could not be prepared or the file could not be read; SaveState then
        /// does nothing.
        /// </summary>
        private string stateFile;
        /// <summary>
        /// Wall-clock times that hold saving to one per 20 seconds and refreshing to one per 400
        /// ms; MinValue lets the first of each go through.
        /// </summary>
        private DateTime lastSave = DateTime.MinValue;
        private DateTime lastDraw = DateTime.MinValue;
        /// <summary>
        /// One latch per alert: set when the alert is raised and cleared when its condition goes
        /// away, so each alert fires once per episode rather than on every refresh.
        /// </summary>
        private bool alertedRoomWarn, alertedRoomCrit, alertedDaily, alertedBreach;
        private bool alertedConsWarn, alertedConsOver;

        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
            {
                Description = "Read-only estimate of prop-firm drawdown room, daily loss room and " +
                              "best-day consistency for one account. Places no orders.";
                Name = "VortexDrawdownPanel";
                // Every tick reaches OnBarUpdate, which drops calls closer than 400 ms apart, so
                // the panel follows account changes without redrawing on each tick.
                Calculate = Calculate.OnEachTick;
                IsOverlay = true;
                DisplayInDataBox = false;
                PaintPriceMarkers = false;
                // Keeps refreshing and alerting while the chart is not the active tab.
                IsSuspendedWhileInactive = false;

                AccountName = "Sim101";
                // Sensible evaluation-style defaults, clearly meant to be edited.
                StartingBalance = 50000;
                MaxDrawdown = 2500;
                DrawdownKind = VxDrawdownType.Trailing;
                LockAtStart = true;
                BalanceSource = VxBalanceMode.NetLiquidation;
                DailyLossLimit = 0;
                ConsistencyLimitPercent = 0;

                FirmPreset = VxFirmPreset.Custom;
                LockExtra = 0;
                StopRiskPerTrade = 0;
                ConsistencyWarnPercent = 90;
                DayStartHour = 17;
                WarnPercent = 25;
                CriticalPercent = 10;
                PlayAlerts = true;
                Corner = TextPosition.TopLeft;
            }
            else if (State == State.DataLoaded)
            {
                account = null;
                // Account.All is shared with the platform, so it is read under its own lock; a
                // missing account leaves null here and Refresh keeps retrying.
                lock (Account.All)
                    account = Account.All.FirstOrDefault(a => a.Name == AccountName);

                try
                {
                    // One file per account name, so changing AccountName also changes which peak
                    // and day history are loaded and saved.
                    stateFile = VxPanelState.FilePathFor(AccountName);
                    // Must run before the first SaveState write; it does nothing if the folder
                    // already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(stateFile));
                    if (File.Exists(stateFile))
                        state = VxPanelState.Parse(File.ReadAllText(stateFile));
                }
                catch (Exception)
                {
                    stateFile = null;  // run without a saved state
                }
            }
            else if (State == State.Terminated)
            {
                // force skips the 20-second throttle so the latest peak and day start reach the
                // file when the indicator shuts down.
                SaveState(true);
            }
        }

        protected override void OnBarUpdate()
        {
            // Account values are live rather than per bar, so every historical bar except the last
            // is skipped; the last one lets the panel appear before real-time data arrives.
            if (State == State.Historical && CurrentBar != Count - 1)
                return;
            // Refresh at most a few times a second so the panel does not do the work
            // on every tick.
            DateTime now = DateTime.Now;
            if ((now - lastDraw).TotalMilliseconds < 400)
                return;
            // Set before Refresh runs, so a refresh that throws is also held off for 400 ms
            // instead of retrying on every tick.
            lastDraw = now;

            try
            {
                Refresh(now);
            }
            catch (Exception ex)
            {
                // Uses the same tag as Show, so the error text replaces the panel in place until a
                // later refresh succeeds.
                Draw.TextFixed(this, "vxpanel", "Vortex Drawdown Panel: " + ex.Message,
                    Corner, Brushes.OrangeRed, new SimpleFont("Segoe UI", 12),
                    Brushes.Transparent, Brushes.Transparent, 0);
            }
        }

        private void Refresh(DateTime now)
        {
            if (account == null)
            {
                lock (Account.All)
                    account = Account.All.FirstOrDefault(a => a.Name == AccountName);
                if (account == null)
                {
                    Show("Vortex Drawdown Panel\nAccount '" + AccountName + "' not found.\n" +
                         "Pick an account in the indicator properties.", Brushes.Orange);
                    return;
                }
            }

            double netLiq = account.Get(AccountItem.NetLiquidation, Currency.UsDollar);
            double unrealized = account.Get(AccountItem.UnrealizedProfitLoss, Currency.UsDollar);
            // A zero net liquidation value is read as an account with no data yet. Nothing is
            // evaluated or saved, and the stored peak is left untouched.
            if (netLiq == 0 && StartingBalance > 0)
            {
                Show("Vortex Drawdown Panel\nNo balance yet for " + AccountName +
                     " (connect the account).", Brushes.Orange);
                return;
            }

            // Example: net liquidation 50,300 with 200 open profit gives a balance of 50,100 in
            // ClosedTradesOnly mode and 50,300 in NetLiquidation mode.
            double balance = BalanceSource == VxBalanceMode.ClosedTradesOnly
                ? netLiq - unrealized : netLiq;

            // The broker's own start-of-day value, when it exposes one.
            double? brokerDayStart = null;
            double sodValue = account.Get(AccountItem.SodLiquidatingValue, Currency.UsDollar);
            // Used only in NetLiquidation mode; otherwise brokerDayStart stays null and
            // VxPanelState.Update takes the first balance seen on the new day as the day start.
            if (sodValue > 0 && BalanceSource == VxBalanceMode.NetLiquidation)
                brokerDayStart = sodValue;

            VxPanelInputs inp = new VxPanelInputs
            {
                AccountName = AccountName,
                StartingBalance = StartingBalance,
                MaxDrawdown = MaxDrawdown,
                Trailing = DrawdownKind == VxDrawdownType.Trailing,
                LockAtStart = LockAtStart,
                DailyLossLimit = DailyLossLimit,
                ConsistencyLimitPercent = ConsistencyLimitPercent,
                DayStartHour = DayStartHour,
                WarnPercent = WarnPercent,
                CriticalPercent = CriticalPercent,
                LockExtra = LockExtra,
                StopRisk = StopRiskPerTrade,
            };
            // Called after inp is filled from the properties, so any field it sets replaces the
            // property value; for the same reason CheckAlerts reads the daily and consistency
            // limits from inp.
            VxPanelMath.ApplyPreset(FirmPreset, inp);

            // state is passed by reference and may be changed inside; r.Changed then decides
            // whether a save is attempted.
            VxPanelResult r = VxPanelMath.Evaluate(inp, state, balance, brokerDayStart, now);

            Brush colour = Brushes.LimeGreen;
            // Breached and Critical share red, Warn is orange, and any other status stays green.
            if (r.Status == VxPanelStatus.Breached || r.Status == VxPanelStatus.Critical)
                colour = Brushes.Red;
            else if (r.Status == VxPanelStatus.Warn)
                colour = Brushes.Orange;

            Show(r.Text, colour);
            CheckAlerts(r, inp);

            // Throttled save: changes made inside the 20-second window are written on a later
            // changed refresh or at termination.
            if (r.Changed)
                SaveState(false);
        }

        private void Show(string text, Brush color)
        {
            // The fixed tag "vxpanel" makes each call replace the previous text rather than add a
            // drawing; 70 is the opacity of the black area behind the text.
            Draw.TextFixed(this, "vxpanel", text, Corner, color,
                new SimpleFont("Consolas", 13), Brushes.Transparent, Brushes.Black, 70);
        }

        /// <summary>
        /// Each alert is raised once per crossing. Warn levels re-arm only after the value moves 5
        /// points back past the threshold; breach, critical and consistency-over re-arm as soon as
        /// their condition clears.
        /// </summary>
        private void CheckAlerts(VxPanelResult r, VxPanelInputs inp)
        {
            if (!PlayAlerts)
                return;
            // RoomFraction and DailyFraction are fractions, scaled here to compare against the
            // whole-number percent settings.
            double roomPct = r.RoomFraction * 100;
            double dailyPct = r.DailyFraction * 100;

            if (r.Breached)
            {
                if (!alertedBreach)
                {
                    alertedBreach = true;
                    Raise("vxbreach", "Drawdown or daily limit reached on " + AccountName + " (estimate)", Priority.High);
                }
            }
            else
                alertedBreach = false;

            if (roomPct < CriticalPercent)
            {
                if (!alertedRoomCrit)
                {
                    alertedRoomCrit = true;
                    Raise("vxcrit", "Only " + VxPanelMath.Money(r.Room) + " left before the drawdown floor on " + AccountName, Priority.High);
                }
            }
            else
                alertedRoomCrit = false;

            // Example with WarnPercent 25: the alert fires at 24.9, stays latched from 25 up to
            // 30, and re-arms once room passes 30.
            if (roomPct < WarnPercent)
            {
                if (!alertedRoomWarn)
                {
                    alertedRoomWarn = true;
                    Raise("vxwarn", "Drawdown room is below " + WarnPercent + "% on " + AccountName, Priority.Low);
                }
            }
            else if (roomPct > WarnPercent + 5)
                alertedRoomWarn = false;   // re-arm once you recover a little

            if (inp.DailyLossLimit > 0)
            {
                // The daily check reuses WarnPercent; there is no separate daily threshold.
                if (dailyPct < WarnPercent)
                {
                    if (!alertedDaily)
                    {
                        alertedDaily = true;
                        Raise("vxdaily", "Daily loss room is below " + WarnPercent + "% on " + AccountName, Priority.Low);
                    }
                }
                else if (dailyPct > WarnPercent + 5)
                    alertedDaily = false;
            }

            // Best-day consistency, two levels: getting there, and over it.
            if (inp.ConsistencyLimitPercent > 0 && ConsistencyWarnPercent > 0)
            {
                // Percent of the limit reached. Example: a best-day share of 0.27 against a 30%
                // limit gives 27 / 30 * 100 = 90, which meets the default ConsistencyWarnPercent
                // of 90. No share gives 0, which keeps the warning off or re-arms it.
                double sharePct = r.Share.HasValue
                    ? r.Share.Value * 100 / inp.ConsistencyLimitPercent * 100 : 0;
                if (r.ConsistencyOver)
                {
                    if (!alertedConsOver)
                    {
                        alertedConsOver = true;
                        Raise("vxconsover", "Best day is over the " + inp.ConsistencyLimitPercent +
                              "% consistency limit on " + AccountName + " (estimate)", Priority.High);
                    }
                }
                else
                    alertedConsOver = false;

                if (sharePct >= ConsistencyWarnPercent)
                {
                    if (!alertedConsWarn)
                    {
                        alertedConsWarn = true;
                        // Negative win room is shown as zero.
                        Raise("vxconswarn", "Best day is " + Math.Round(sharePct) + "% of the consistency limit on " +
                              AccountName + (r.WinRoom.HasValue ? ", win room today " +
                              VxPanelMath.Money(Math.Max(0, r.WinRoom.Value)) : ""), Priority.Low);
                    }
                }
                else if (sharePct < ConsistencyWarnPercent - 5)
                    alertedConsWarn = false;
            }
        }

        private void Raise(string id, string message, Priority priority)
        {
            // The 10 is the platform's re-arm time in seconds for this alert id, on top of the
            // latches in CheckAlerts.
            Alert(id, priority, message,
                NinjaTrader.Core.Globals.InstallDir + @"\sounds\Alert2.wav", 10, Brushes.DarkRed, Brushes.White);
        }

        private void SaveState(bool force)
        {
            if (string.IsNullOrEmpty(stateFile))
                return;
            if (!force && (DateTime.Now - lastSave).TotalSeconds < 20)
                return;
            // Set before the write, so a failed write also waits the full 20 seconds before the
            // next try.
            lastSave = DateTime.Now;
            try
            {
                File.WriteAllText(stateFile, state.Serialize());
            }
            catch (Exception)
            {
                // Remembering the peak and the day start is a convenience, not a guarantee.
            }
        }
    }
}
