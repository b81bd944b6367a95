/*
 * Holds and persists, per account, the highest balance seen, the current trading day's key and
 * start value, the last balance and each finished day's profit. Parse and Serialize convert it to
 * and from key=value lines, with day:KEY lines for the daily history. Update takes a day key and a
 * balance and rolls the day over when the key changes. DayPnl and BestClosedDay read the stored
 * values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace NinjaTrader.NinjaScript.Indicators
{
    // Remembered state for one account: its highest balance and the start of today.
    public class VxPanelState
    {
        public double Peak;
        public string DayKey = "";
        public double DayStart;
        public bool HasDayStart;
        public double LastBalance;
        // Each trading day's profit, by day key.
        public SortedDictionary<string, double> Days = new SortedDictionary<string, double>();

        public static VxPanelState Parse(string text)
        {
            VxPanelState s = new VxPanelState();
            // Null or empty text returns the default state.
            if (string.IsNullOrEmpty(text))
                return s;
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                int i = line.IndexOf('=');
                // Lines with no '=' or starting with it are skipped, and unknown keys and
                // unparsable numbers are ignored, leaving the defaults.
                if (i <= 0)
                    continue;
                string k = line.Substring(0, i);
                // Only the first '=' splits the line, so a value may itself contain '='.
                string v = line.Substring(i + 1);
                double d;
                if (k == "peak")
                {
                    if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        s.Peak = d;
                }
                else if (k == "daykey")
                    s.DayKey = v;
                else if (k == "last")
                {
                    if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        s.LastBalance = d;
                }
                else if (k == "daystart")
                {
                    if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    {
                        s.DayStart = d;
                        // HasDayStart comes only from a readable daystart line, matching
                        // Serialize, which omits that line when there is no day start.
                        s.HasDayStart = true;
                    }
                }
                else if (k.StartsWith("day:"))
                {
                    if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        s.Days[k.Substring(4)] = d;
                }
            }
            return s;
        }

        /// <summary>
        /// Invariant culture keeps the decimal point stable on any PC locale so Parse can read it
        /// back. "0.##" keeps cents, e.g. 50123.456 is written as 50123.46.
        /// </summary>
        public string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("peak=").Append(Peak.ToString("0.##", CultureInfo.InvariantCulture)).Append('\n');
            sb.Append("daykey=").Append(DayKey).Append('\n');
            sb.Append("last=").Append(LastBalance.ToString("0.##", CultureInfo.InvariantCulture)).Append('\n');
            if (HasDayStart)
                sb.Append("daystart=").Append(DayStart.ToString("0.##", CultureInfo.InvariantCulture)).Append('\n');
            foreach (KeyValuePair<string, double> p in Days)
                sb.Append("day:").Append(p.Key).Append('=')
                  .Append(p.Value.ToString("0.##", CultureInfo.InvariantCulture)).Append('\n');
            return sb.ToString();
        }

        // Returns true if the state changed.
        public bool Update(string dayKey, double balance, double? brokerDayStart,
                           double startingBalance)
        {
            bool changed = false;
            // The peak never drops below the starting balance. Example: a starting balance of
            // 50,000 and a first balance of 49,800 on a fresh state give a peak of 50,000.
            double minPeak = Math.Max(startingBalance, 0);
            if (Peak < Math.Max(balance, minPeak))
            {
                Peak = Math.Max(balance, minPeak);
                changed = true;
            }
            if (DayKey != dayKey)
            {
                // A new trading day. Keep the one that ended.
                if (!string.IsNullOrEmpty(DayKey) && HasDayStart)
                    Days[DayKey] = Math.Round(LastBalance - DayStart, 2);
                DayKey = dayKey;
                DayStart = brokerDayStart.HasValue ? brokerDayStart.Value : balance;
                HasDayStart = true;
                changed = true;
            }
            else if (brokerDayStart.HasValue &&
                     Math.Abs(DayStart - brokerDayStart.Value) > 0.005)
            {
                // Within a day, a broker start-of-day value replaces the stored one; the half-cent
                // tolerance keeps rounding noise from marking the state changed.
                DayStart = brokerDayStart.Value;
                changed = true;
            }
            if (Math.Abs(LastBalance - balance) > 0.005)
            {
                LastBalance = balance;
                changed = true;
            }
            return changed;
        }

        public double DayPnl(double balance)
        {
            return HasDayStart ? balance - DayStart : 0;
        }

        // The most profitable day we have a full record of.
        public double BestClosedDay()
        {
            // Starting at 0 means no history, or only losing days, returns 0.
            double best = 0;
            foreach (KeyValuePair<string, double> p in Days)
                if (p.Value > best)
                    best = p.Value;
            return best;
        }

        public static string FilePathFor(string accountName)
        {
            // Every character that is not a letter or digit becomes '_', so names differing only
            // in those characters share one file; a null name becomes "account".
            string safe = new string((accountName ?? "account")
                .Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
            string folder = Path.Combine(NinjaTrader.Core.Globals.UserDataDir, "VortexPanel");
            return Path.Combine(folder, safe + ".txt");
        }
    }
}
