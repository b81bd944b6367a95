// Does the host's part for the indicator: connects the accounts named on standard input, loads the
// indicator with the properties given as Property=Value arguments, and hands it one tick for each
// input line (account netLiquidation [unrealizedProfitLoss [startOfDayValue]]).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators;

static class Program
{
    const int HistoricalBars = 3;

    static void Main(string[] args)
    {
        List<string[]> snapshots = new List<string[]>();
        string line;
        while ((line = Console.In.ReadLine()) != null)
            if (line.Trim().Length > 0)
                snapshots.Add(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        foreach (string name in snapshots.Select(s => s[0]).Distinct())
            Account.All.Add(new Account { Name = name });

        VortexDrawdownPanel panel = new VortexDrawdownPanel();
        panel.SetState(State.SetDefaults);

        PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(panel);
        Console.WriteLine("Account choices: " + string.Join(", ",
            properties["AccountName"].Converter.GetStandardValues(null).Cast<string>()));
        foreach (string arg in args)
        {
            int i = arg.IndexOf('=');
            PropertyDescriptor p = properties[arg.Substring(0, i)];
            string value = arg.Substring(i + 1);
            // A typed account name is taken as it is, as the property grid's editor does.
            p.SetValue(panel, p.PropertyType == typeof(string) ? value : p.Converter.ConvertFromInvariantString(value));
        }

        panel.SetState(State.DataLoaded);
        panel.SetState(State.Historical);
        for (int bar = 0; bar < HistoricalBars; bar++)
            panel.Update(bar, HistoricalBars);
        panel.SetState(State.Realtime);

        foreach (string[] s in snapshots)
        {
            Account account = Account.All.First(a => a.Name == s[0]);
            account.Set(AccountItem.NetLiquidation, Number(s, 1));
            account.Set(AccountItem.UnrealizedProfitLoss, Number(s, 2));
            account.Set(AccountItem.SodLiquidatingValue, Number(s, 3));
            Thread.Sleep(450);
            panel.Update(HistoricalBars - 1, HistoricalBars);
        }
        panel.SetState(State.Terminated);
    }

    static double Number(string[] fields, int index)
    {
        return index < fields.Length ? double.Parse(fields[index], CultureInfo.InvariantCulture) : 0;
    }
}
