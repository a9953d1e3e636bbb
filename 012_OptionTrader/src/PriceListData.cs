/*
 * Holds the text and colour codes behind a price popup's ladder as bindable properties: five rows
 * above and five below, each with a price, a volume and an int colour code, plus the limit price
 * and volume. Every setter compares the new value with the stored one and returns early when they
 * are equal; otherwise it stores the value and raises PropertyChanged with the property's name.
 * Bindings therefore refresh only on real changes. Strings start empty and colour codes start at
 * zero, so an unfilled row shows blank text. Nothing here fills or orders the rows: a writer sets
 * them one property at a time.
 */
using System.ComponentModel;

namespace OptionTrader
{
    /// <summary>
    /// The price ladder of a leg's price popup: five prices (and volumes) above and below the leg's price, their
    /// colour codes, and the price itself.
    /// </summary>
    public class PriceListData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name and skips the call when nothing has
        /// subscribed. The name must match the property exactly, or a binding on that property will
        /// not refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Text fields start as empty strings rather than null, so a row with no data binds to
        /// blank text. String == compares contents, so assigning equal text raises no notice.
        /// </summary>
        private string _UpPrice1 = "";
        /// <summary>
        /// Assigning null to a property that holds "" counts as a change: the setter notifies, and
        /// the field holds null afterwards.
        /// </summary>
        public string UpPrice1 { get { return _UpPrice1; } set { if (_UpPrice1 == value) return; _UpPrice1 = value; Notify("UpPrice1"); } }
        private string _UpVolume1 = "";
        public string UpVolume1 { get { return _UpVolume1; } set { if (_UpVolume1 == value) return; _UpVolume1 = value; Notify("UpVolume1"); } }
        /// <summary>
        /// The colour code is a plain int that defaults to 0. This class gives the numbers no
        /// meaning; it only stores them and notifies when they change.
        /// </summary>
        private int _ColorUpPrice1;
        public int ColorUpPrice1 { get { return _ColorUpPrice1; } set { if (_ColorUpPrice1 == value) return; _ColorUpPrice1 = value; Notify("ColorUpPrice1"); } }
        private string _UpPrice2 = "";
        public string UpPrice2 { get { return _UpPrice2; } set { if (_UpPrice2 == value) return; _UpPrice2 = value; Notify("UpPrice2"); } }
        private string _UpVolume2 = "";
        public string UpVolume2 { get { return _UpVolume2; } set { if (_UpVolume2 == value) return; _UpVolume2 = value; Notify("UpVolume2"); } }
        private int _ColorUpPrice2;
        public int ColorUpPrice2 { get { return _ColorUpPrice2; } set { if (_ColorUpPrice2 == value) return; _ColorUpPrice2 = value; Notify("ColorUpPrice2"); } }
        private string _UpPrice3 = "";
        public string UpPrice3 { get { return _UpPrice3; } set { if (_UpPrice3 == value) return; _UpPrice3 = value; Notify("UpPrice3"); } }
        private string _UpVolume3 = "";
        public string UpVolume3 { get { return _UpVolume3; } set { if (_UpVolume3 == value) return; _UpVolume3 = value; Notify("UpVolume3"); } }
        private int _ColorUpPrice3;
        public int ColorUpPrice3 { get { return _ColorUpPrice3; } set { if (_ColorUpPrice3 == value) return; _ColorUpPrice3 = value; Notify("ColorUpPrice3"); } }
        private string _UpPrice4 = "";
        public string UpPrice4 { get { return _UpPrice4; } set { if (_UpPrice4 == value) return; _UpPrice4 = value; Notify("UpPrice4"); } }
        private string _UpVolume4 = "";
        public string UpVolume4 { get { return _UpVolume4; } set { if (_UpVolume4 == value) return; _UpVolume4 = value; Notify("UpVolume4"); } }
        private int _ColorUpPrice4;
        public int ColorUpPrice4 { get { return _ColorUpPrice4; } set { if (_ColorUpPrice4 == value) return; _ColorUpPrice4 = value; Notify("ColorUpPrice4"); } }
        /// <summary>
        /// UpPrice5 closes the upper five. The rows are numbered 1 to 5 with no index, so code
        /// walking the ladder must name each property in turn.
        /// </summary>
        private string _UpPrice5 = "";
        public string UpPrice5 { get { return _UpPrice5; } set { if (_UpPrice5 == value) return; _UpPrice5 = value; Notify("UpPrice5"); } }
        private string _UpVolume5 = "";
        public string UpVolume5 { get { return _UpVolume5; } set { if (_UpVolume5 == value) return; _UpVolume5 = value; Notify("UpVolume5"); } }
        private int _ColorUpPrice5;
        public int ColorUpPrice5 { get { return _ColorUpPrice5; } set { if (_ColorUpPrice5 == value) return; _ColorUpPrice5 = value; Notify("ColorUpPrice5"); } }
        /// <summary>
        /// The Down rows mirror the Up rows field for field. Renaming a property means changing its
        /// Notify string too, since the names are written as literals.
        /// </summary>
        private string _DownPrice1 = "";
        public string DownPrice1 { get { return _DownPrice1; } set { if (_DownPrice1 == value) return; _DownPrice1 = value; Notify("DownPrice1"); } }
        private string _DownVolume1 = "";
        public string DownVolume1 { get { return _DownVolume1; } set { if (_DownVolume1 == value) return; _DownVolume1 = value; Notify("DownVolume1"); } }
        private int _ColorDownPrice1;
        public int ColorDownPrice1 { get { return _ColorDownPrice1; } set { if (_ColorDownPrice1 == value) return; _ColorDownPrice1 = value; Notify("ColorDownPrice1"); } }
        private string _DownPrice2 = "";
        public string DownPrice2 { get { return _DownPrice2; } set { if (_DownPrice2 == value) return; _DownPrice2 = value; Notify("DownPrice2"); } }
        private string _DownVolume2 = "";
        public string DownVolume2 { get { return _DownVolume2; } set { if (_DownVolume2 == value) return; _DownVolume2 = value; Notify("DownVolume2"); } }
        private int _ColorDownPrice2;
        public int ColorDownPrice2 { get { return _ColorDownPrice2; } set { if (_ColorDownPrice2 == value) return; _ColorDownPrice2 = value; Notify("ColorDownPrice2"); } }
        private string _DownPrice3 = "";
        public string DownPrice3 { get { return _DownPrice3; } set { if (_DownPrice3 == value) return; _DownPrice3 = value; Notify("DownPrice3"); } }
        private string _DownVolume3 = "";
        public string DownVolume3 { get { return _DownVolume3; } set { if (_DownVolume3 == value) return; _DownVolume3 = value; Notify("DownVolume3"); } }
        private int _ColorDownPrice3;
        public int ColorDownPrice3 { get { return _ColorDownPrice3; } set { if (_ColorDownPrice3 == value) return; _ColorDownPrice3 = value; Notify("ColorDownPrice3"); } }
        private string _DownPrice4 = "";
        public string DownPrice4 { get { return _DownPrice4; } set { if (_DownPrice4 == value) return; _DownPrice4 = value; Notify("DownPrice4"); } }
        private string _DownVolume4 = "";
        public string DownVolume4 { get { return _DownVolume4; } set { if (_DownVolume4 == value) return; _DownVolume4 = value; Notify("DownVolume4"); } }
        private int _ColorDownPrice4;
        public int ColorDownPrice4 { get { return _ColorDownPrice4; } set { if (_ColorDownPrice4 == value) return; _ColorDownPrice4 = value; Notify("ColorDownPrice4"); } }
        private string _DownPrice5 = "";
        public string DownPrice5 { get { return _DownPrice5; } set { if (_DownPrice5 == value) return; _DownPrice5 = value; Notify("DownPrice5"); } }
        private string _DownVolume5 = "";
        public string DownVolume5 { get { return _DownVolume5; } set { if (_DownVolume5 == value) return; _DownVolume5 = value; Notify("DownVolume5"); } }
        private int _ColorDownPrice5;
        public int ColorDownPrice5 { get { return _ColorDownPrice5; } set { if (_ColorDownPrice5 == value) return; _ColorDownPrice5 = value; Notify("ColorDownPrice5"); } }
        /// <summary>
        /// LimitPrice and LimitVolume have no colour code, unlike the ten ladder rows, and start
        /// empty like the rest.
        /// </summary>
        private string _LimitPrice = "";
        public string LimitPrice { get { return _LimitPrice; } set { if (_LimitPrice == value) return; _LimitPrice = value; Notify("LimitPrice"); } }
        private string _LimitVolume = "";
        public string LimitVolume { get { return _LimitVolume; } set { if (_LimitVolume == value) return; _LimitVolume = value; Notify("LimitVolume"); } }
    }
}
