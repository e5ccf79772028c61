/*
 * Builds, once in a static constructor, a list of named colors for menus. It holds every public
 * static property of the WPF Colors class except Transparent, followed by two extra colors parsed
 * from hex strings.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace Inventory.Program.Utility
{
    public sealed class ColorMenuItem
    {
        public Color Color { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Creates a new SolidColorBrush on each read.
        /// </summary>
        public Brush Brush { get { return new SolidColorBrush(Color); } }
    }

    public static class ColorMenuItems
    {
        static ColorMenuItems()
        {
            All = new List<ColorMenuItem>();
            var propertyNameRegex = new Regex(@"([a-z])([A-Z])");

            foreach (var p in typeof(Colors).GetProperties(BindingFlags.Static | BindingFlags.Public))
            {
                // Inserts a space at each lower-to-upper case boundary, so AliceBlue becomes Alice
                // Blue; single-word names like Transparent stay unchanged, which lets the check
                // below match.
                var displayName = propertyNameRegex.Replace(p.Name, "$1 $2");
                if (displayName == "Transparent")
                    continue;

                var color = p.GetValue(null, null) as Color?;
                All.Add(new ColorMenuItem { Color = color.Value, Name = displayName });
            }

            All.Add(new ColorMenuItem { 
                Color = (ColorConverter.ConvertFromString("#E2725B") as Color?).Value,
                Name = "Terra Cotta" 
            });
            All.Add(new ColorMenuItem
            {
                Color = (ColorConverter.ConvertFromString("#DBD7D2") as Color?).Value,
                Name = "Timberwolf"
            });
        }

        public static ICollection<ColorMenuItem> All { get; private set; }
    }
}
