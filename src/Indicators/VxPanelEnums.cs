/*
 * Choices for the panel: whether the floor trails or stays put, which balance is tracked, which
 * rule preset overrides the inputs, and the status that colours the panel.
 */
namespace NinjaTrader.NinjaScript.Indicators
{
    public enum VxDrawdownType { Trailing, Static }

    public enum VxBalanceMode { NetLiquidation, ClosedTradesOnly }

    public enum VxFirmPreset
    {
        Custom,
        TakeProfitTraderTest50K,
        TakeProfitTraderPro50K,
        ApexEodEvalTradovate50K,
        ApexEodEvalRithmic50K,
        ApexEodPerformance50K,
        LucidProEval50K,
        LucidProFunded50K
    }

    public enum VxPanelStatus { Ok, Warn, Critical, Breached }
}
