using NinjaTrader.Gui.Tools;

namespace NinjaTrader.NinjaScript.DrawingTools
{
    /// <summary>
    /// One horizontal price level on the chart, built on NinjaTrader's price level.
    /// </summary>
    public class TrendLevel : PriceLevel
    {
        /// <summary>
        /// Declares only an empty constructor, so all behaviour comes from PriceLevel.
        /// </summary>
        public TrendLevel()
        {
        }
    }
}
