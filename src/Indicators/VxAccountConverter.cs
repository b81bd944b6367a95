/*
 * Fills the Account dropdown with the names in Account.All, read under that collection's lock. The
 * list is not exclusive, so a name not currently listed can still be typed in.
 */
using System.Collections.Generic;
using System.ComponentModel;
using NinjaTrader.Cbi;

namespace NinjaTrader.NinjaScript.Indicators
{
    // Lists account names for the account dropdown.
    public class VxAccountConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return false; }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> names = new List<string>();
            lock (Account.All)
            {
                foreach (Account a in Account.All)
                    names.Add(a.Name);
            }
            return new StandardValuesCollection(names);
        }
    }
}
