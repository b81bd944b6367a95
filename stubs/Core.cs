// Stand-in of the NinjaTrader 8 host's folders, property-grid attributes and fonts.
using System;
using System.IO;

namespace NinjaTrader.Core
{
    public static class Globals
    {
        /// <summary>The user's Documents/NinjaTrader 8 folder; tests point it elsewhere.</summary>
        public static string UserDataDir = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), "NinjaTrader 8");

        public static string InstallDir = AppContext.BaseDirectory;
    }
}

namespace NinjaTrader.Data
{
    // Only so that the indicator's using line finds the namespace.
    internal static class DataNamespace
    {
    }
}

namespace NinjaTrader.Gui
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyEditorAttribute : Attribute
    {
        public PropertyEditorAttribute(string editorTypeName) { }
    }
}

namespace NinjaTrader.Gui.Tools
{
    public class SimpleFont
    {
        public SimpleFont(string family, double size) { }
    }
}
