/*
 * Declares an empty internal class with only a parameterless constructor.
 */
using System.Windows.Controls;
using QuasaVan;
using I4Framework;


namespace FastOrderBox
{
    class Common
    {
        public Common() { }
    }
}
