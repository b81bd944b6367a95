// Stand-in of the NinjaTrader 8 host's NinjaScript base: the indicator base class with the states
// the host steps it through, and the chart's fixed text. What the chart and the Alerts window would
// show is printed and kept on the indicator.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using NinjaTrader.NinjaScript.DrawingTools;

namespace NinjaTrader.NinjaScript
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NinjaScriptPropertyAttribute : Attribute
    {
    }

    public enum State { SetDefaults, DataLoaded, Historical, Realtime, Terminated }

    public enum Calculate { OnEachTick }

    public enum Priority { Low, High }
}

namespace NinjaTrader.NinjaScript.Indicators
{
    public abstract class Indicator
    {
        public State State { get; private set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Calculate Calculate { get; set; }
        public bool IsOverlay { get; set; }
        public bool DisplayInDataBox { get; set; }
        public bool PaintPriceMarkers { get; set; }
        public bool IsSuspendedWhileInactive { get; set; }
        public int CurrentBar { get; private set; }
        public int Count { get; private set; }

        /// <summary>The chart: the last fixed text drawn under each tag.</summary>
        public readonly Dictionary<string, (string Text, TextPosition Position, Brush Brush)> Drawn =
            new Dictionary<string, (string Text, TextPosition Position, Brush Brush)>();

        /// <summary>The Alerts window: every alert raised, oldest first.</summary>
        public readonly List<(string Id, Priority Priority, string Message)> Alerts =
            new List<(string Id, Priority Priority, string Message)>();

        protected virtual void OnStateChange() { }

        protected virtual void OnBarUpdate() { }

        /// <summary>The host's side: moves the indicator to a state.</summary>
        public void SetState(State state)
        {
            State = state;
            OnStateChange();
        }

        /// <summary>The host's side: one bar update on the given bar.</summary>
        public void Update(int currentBar, int count)
        {
            CurrentBar = currentBar;
            Count = count;
            OnBarUpdate();
        }

        protected void Alert(string id, Priority priority, string message, string soundLocation,
            int rearmSeconds, Brush backBrush, Brush foreBrush)
        {
            Alerts.Add((id, priority, message));
            Console.WriteLine("ALERT " + priority + ": " + message);
        }
    }
}

namespace NinjaTrader.NinjaScript.DrawingTools
{
    public enum TextPosition { TopLeft, TopRight, BottomLeft, BottomRight }

    public class PriceLevel
    {
    }

    public static class Draw
    {
        public static void TextFixed(Indicators.Indicator owner, string tag, string text, TextPosition textPosition,
            Brush textBrush, Gui.Tools.SimpleFont font, Brush outlineBrush, Brush areaBrush, int areaOpacity)
        {
            owner.Drawn[tag] = (text, textPosition, textBrush);
            Console.WriteLine("[" + textPosition + " " + textBrush + "]");
            Console.WriteLine(text);
        }
    }
}
