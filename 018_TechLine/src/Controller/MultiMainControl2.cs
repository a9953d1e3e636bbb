using System.Windows;
using System.Windows.Controls;
using QuasaVan;

using TechLine.Container;
using I4Framework.Define;
using I4Framework.DataCore.Format;
using I4Framework.DataCore.DB;
using I4Framework.DataCore.DataConvert;

namespace TechLine.Controller
{
    /// <summary>
    /// Takes everything from MultiMainControl and adds nothing. The binding name goes straight to
    /// the base constructor.
    /// </summary>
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
