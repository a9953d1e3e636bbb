// Stand-in for the Xceed WPF toolkit's ColorItem, not the toolkit itself: a named colour of a ColorPicker list.
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorItem
    {
        public ColorItem(Color color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color Color { get; set; }
        public string Name { get; set; }
    }
}
