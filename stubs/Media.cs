// Stand-in of the WPF brushes that the host's drawing and alert calls take. WPF does not run here:
// a brush is only its name, which it prints.
namespace System.Windows.Media
{
    public class Brush
    {
        private readonly string name;

        public Brush(string name) { this.name = name; }

        public override string ToString() { return name; }
    }

    public static class Brushes
    {
        public static readonly Brush Black = new Brush("Black");
        public static readonly Brush DarkRed = new Brush("DarkRed");
        public static readonly Brush LimeGreen = new Brush("LimeGreen");
        public static readonly Brush Orange = new Brush("Orange");
        public static readonly Brush OrangeRed = new Brush("OrangeRed");
        public static readonly Brush Red = new Brush("Red");
        public static readonly Brush Transparent = new Brush("Transparent");
        public static readonly Brush White = new Brush("White");
    }
}
