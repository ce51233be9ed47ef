// Stand-in for MaterialDesignColors: the program only names this namespace in `using` lines,
// so it holds one small type, a named colour.
using System.Windows.Media;

namespace MaterialDesignColors
{
    public class Hue
    {
        public Hue(string name, Color color)
        {
            Name = name;
            Color = color;
        }

        public string Name { get; }
        public Color Color { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
