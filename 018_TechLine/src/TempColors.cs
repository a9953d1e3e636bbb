/*
 * Supplies palettes of named colors as Xceed ColorItem entries, each call building a new
 * collection that callers can change without affecting other callers. GetAvailableColorList
 * returns 80 entries in rows of ten: grays from black to white, ten standard hues, then six tint
 * and shade rows. GetStandardColorList repeats just the ten standard hues.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace TechLine
{
    public class TempColors
    {
        /// <summary>
        /// 取得系統定義的顏色清單
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<ColorItem> GetAvailableColorList()
        {
            // The tint and shade rows run light 3, light 2, light 1, then dark 1, dark 2, dark 3,
            // each in the standard row's hue order from plum to magenta. A row of any other length
            // would shift the hue order of every later row. DarkPlum and DarkRed2 share the color
            // (153, 0, 0) under different names.
            ObservableCollection<ColorItem> listColors=new ObservableCollection<ColorItem>(){
            //Monochromatic Black, white and grays
                new ColorItem(Colors.Black, "Black"),
                new ColorItem(Color.FromRgb(98, 91, 97), "IronGray"),
                new ColorItem(Colors.DimGray, "DimGray"),
                new ColorItem(Colors.Gray, "Gray"),
                new ColorItem(Colors.DarkGray, "DarkGray"),
                new ColorItem(Colors.Silver, "Silver"),
                new ColorItem(Colors.LightGray, "LightGray"),
                new ColorItem(Colors.Gainsboro, "Gainsboro"),
                new ColorItem(Colors.WhiteSmoke, "WhiteSmoke"),
                new ColorItem(Colors.White, "White"),

             //Standard
                new ColorItem(Color.FromRgb(153, 0, 0), "DarkPlum"),
                new ColorItem(Color.FromRgb(255, 0, 0), "Red"),
                new ColorItem(Color.FromRgb(255, 153, 0), "Marigold"),
                new ColorItem(Color.FromRgb(255, 255, 0), "Yellow"),
                new ColorItem(Color.FromRgb(0, 128, 0), "Green"),
                new ColorItem(Color.FromRgb(0, 255, 255), "Cyan"),
                new ColorItem(Color.FromRgb(70, 130, 180), "SteelBlue"),
                new ColorItem(Color.FromRgb(0, 0, 255), "Blue"),
                new ColorItem(Color.FromRgb(148, 0, 211), "DarkViolet"),
                new ColorItem(Color.FromRgb(255, 0, 255), "Magenta"),

             //Standard Extension
                new ColorItem(Color.FromRgb(229, 183, 174), "LightPlum3"),
                new ColorItem(Color.FromRgb(244, 205, 205), "LightRed3"),
                new ColorItem(Color.FromRgb(252, 230, 207), "LightMarigold3"),
                new ColorItem(Color.FromRgb(255, 242, 204), "LightYellow3"),
                new ColorItem(Color.FromRgb(216, 233, 210), "LightGreen3"),
                new ColorItem(Color.FromRgb(207, 223, 226), "LightCyan3"),
                new ColorItem(Color.FromRgb(201, 218, 248), "LightSteelBlue3"),
                new ColorItem(Color.FromRgb(206, 226, 243), "LightBlue3"),
                new ColorItem(Color.FromRgb(217, 211, 233), "LightViolet3"),
                new ColorItem(Color.FromRgb(234, 210, 220), "LightMagenta3"),

                new ColorItem(Color.FromRgb(221, 125, 105), "LightPlum2"),
                new ColorItem(Color.FromRgb(234, 153, 153), "LightRed2"),
                new ColorItem(Color.FromRgb(249, 201, 154), "LightMarigold2"),
                new ColorItem(Color.FromRgb(255, 230, 153), "LightYellow2"),
                new ColorItem(Color.FromRgb(182, 215, 168), "LightGreen2"),
                new ColorItem(Color.FromRgb(161, 196, 201), "LightCyan2"),
                new ColorItem(Color.FromRgb(164, 193, 244), "LightSteelBlue2"),
                new ColorItem(Color.FromRgb(161, 198, 232), "LightBlue2"),
                new ColorItem(Color.FromRgb(181, 168, 214), "LightViolet2"),
                new ColorItem(Color.FromRgb(213, 165, 188), "LightMagenta2"),

                new ColorItem(Color.FromRgb(203, 65, 37), "LightPlum1"),
                new ColorItem(Color.FromRgb(224, 103, 103), "LightRed1"),
                new ColorItem(Color.FromRgb(246, 178, 106), "LightMarigold1"),
                new ColorItem(Color.FromRgb(255, 217, 102), "LightYellow1"),
                new ColorItem(Color.FromRgb(148, 197, 125), "LightGreen1"),
                new ColorItem(Color.FromRgb(117, 163, 174), "LightCyan1"),
                new ColorItem(Color.FromRgb(107, 156, 235), "LightSteelBlue1"),
                new ColorItem(Color.FromRgb(111, 168, 220), "LightBlue1"),
                new ColorItem(Color.FromRgb(143, 126, 196), "LightViolet1"),
                new ColorItem(Color.FromRgb(194, 122, 159), "LightMagenta1"),

                new ColorItem(Color.FromRgb(168, 28, 0), "DarkPlum1"),
                new ColorItem(Color.FromRgb(204, 0, 0), "DarkRed1"),
                new ColorItem(Color.FromRgb(230, 146, 55), "DarkMarigold1"),
                new ColorItem(Color.FromRgb(241, 193, 50), "DarkYellow1"),
                new ColorItem(Color.FromRgb(105, 166, 78), "DarkGreen1"),
                new ColorItem(Color.FromRgb(68, 128, 141), "DarkCyan1"),
                new ColorItem(Color.FromRgb(59, 119, 216), "DarkSteelBlue1"),
                new ColorItem(Color.FromRgb(61, 135, 199), "DarkBlue1"),
                new ColorItem(Color.FromRgb(103, 78, 166), "DarkViolet1"),
                new ColorItem(Color.FromRgb(168, 77, 122), "DarkMagenta1"),

                new ColorItem(Color.FromRgb(131, 32, 12), "DarkPlum2"),
                new ColorItem(Color.FromRgb(153, 0, 0), "DarkRed2"),
                new ColorItem(Color.FromRgb(178, 95, 6), "DarkMarigold2"),
                new ColorItem(Color.FromRgb(189, 142, 0), "DarkYellow2"),
                new ColorItem(Color.FromRgb(56, 119, 29), "DarkGreen2"),
                new ColorItem(Color.FromRgb(19, 80, 93), "DarkCyan2"),
                new ColorItem(Color.FromRgb(16, 85, 203), "DarkSteelBlue2"),
                new ColorItem(Color.FromRgb(11, 84, 147), "DarkBlue2"),
                new ColorItem(Color.FromRgb(53, 28, 115), "DarkViolet2"),
                new ColorItem(Color.FromRgb(116, 27, 71), "DarkMagenta2"),

                new ColorItem(Color.FromRgb(92, 15, 0), "DarkPlum3"),
                new ColorItem(Color.FromRgb(102, 0, 0), "DarkRed3"),
                new ColorItem(Color.FromRgb(119, 63, 4), "DarkMarigold3"),
                new ColorItem(Color.FromRgb(128, 96, 0), "DarkYellow3"),
                new ColorItem(Color.FromRgb(39, 78, 19), "DarkGreen3"),
                new ColorItem(Color.FromRgb(12, 51, 60), "DarkCyan3"),
                new ColorItem(Color.FromRgb(28, 69, 135), "DarkSteelBlue3"),
                new ColorItem(Color.FromRgb(7, 55, 100), "DarkBlue3"),
                new ColorItem(Color.FromRgb(32, 18, 78), "DarkViolet3"),
                new ColorItem(Color.FromRgb(75, 17, 48), "DarkMagenta3")
            };

            return listColors;
        }

        /// <summary>
        /// These ten entries copy the Standard block of GetAvailableColorList with the same names,
        /// values and order. An edit to one list does not carry over to the other.
        /// </summary>
        public static ObservableCollection<ColorItem> GetStandardColorList()
        {
            ObservableCollection<ColorItem> listStandardColors = new ObservableCollection<ColorItem>(){
                new ColorItem(Color.FromRgb(153, 0, 0), "DarkPlum"),
                new ColorItem(Color.FromRgb(255, 0, 0), "Red"),
                new ColorItem(Color.FromRgb(255, 153, 0), "Marigold"),
                new ColorItem(Color.FromRgb(255, 255, 0), "Yellow"),
                new ColorItem(Color.FromRgb(0, 128, 0), "Green"),
                new ColorItem(Color.FromRgb(0, 255, 255), "Cyan"),
                new ColorItem(Color.FromRgb(70, 130, 180), "SteelBlue"),
                new ColorItem(Color.FromRgb(0, 0, 255), "Blue"),
                new ColorItem(Color.FromRgb(148, 0, 211), "DarkViolet"),
                new ColorItem(Color.FromRgb(255, 0, 255), "Magenta")
            };

            return listStandardColors;
        }
    }
}
