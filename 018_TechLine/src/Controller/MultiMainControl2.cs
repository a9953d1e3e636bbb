/*
 * Subclass of MultiMainControl that adds no members; its constructor passes the binding name
 * straight to the base constructor.
 */
using System.Windows;
using System.Windows.Controls;
using QuasaVan;

using TechLine.Container;
using static I4Framework.Define;

namespace TechLine.Controller
{
    public class MultiMainControl2 : MultiMainControl
    {
        #region Constructor

        public MultiMainControl2(string GlogbalBindingName)
            : base(GlogbalBindingName)
        {
        }

        #endregion

    }
}
