/*
 * Holds the settings for one grid column: its Call and Put flags, display name, binding path and
 * whether it is the bar-value column. Each setter raises PropertyChanged only when the value
 * actually changes. IsBarValue is kept exclusive across ColumnSettingWindow.colDatas: switching it
 * on stores this column's path in Common.BarValuePropertyName and then switches the flag off on
 * the other entries.
 */
using System;
using System.ComponentModel;

namespace OptionTrader
{
    public class ColumnData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // 這個method在class內只需宣告一次即可。是用來通知property委給UI說這個屬性有被改變。
        protected void Notify(string propName)
        {
            // The event is null when no handler is subscribed, so it is checked before being
            // raised.
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private bool _Call;
        private bool _Put;
        private string _Name;
        private string _BindingPath;
        private bool _IsBarValue;

        public ColumnData(string name, bool call, bool put, string bindingpath)
        {
            _Name = name; _Call = call; _Put = put; _BindingPath = bindingpath;
            // The flag is set on the field, so construction raises no notification and clears no
            // other column.
            if (_BindingPath == Common.BarValuePropertyName) _IsBarValue = true;
            else _IsBarValue = false;
        }
        /// <summary>
        /// The getter always returns an empty string, and anything assigned is discarded.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }
        public bool Call
        {
            get { return _Call; }
            set {
                if (_Call == value) return;
                _Call = value;
                this.Notify("Call");
            }
        }
        public bool Put
        {
            get { return _Put; }
            set
            {
                if (_Put == value) return;
                _Put = value;
                this.Notify("Put");
            }
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value) return;
                _Name = value;
                this.Notify("Name");
            }
        }
        public string BindingPath
        {
            get { return _BindingPath; }
            set
            {
                if (_BindingPath == value) return;
                _BindingPath = value;
                this.Notify("BindingPath");
            }
        }
        public bool IsBarValue
        {
            get { return _IsBarValue; }
            set
            {
                if (_IsBarValue == value) return;
                _IsBarValue = value;
                this.Notify("IsBarValue");

                // Only switching on spreads to the shared name and the other columns; switching
                // off just notifies.
                if (_IsBarValue == false) return;
                Common.BarValuePropertyName = this.BindingPath;//讓主頁面重畫Column的Style。
                // The message is sent only when Common.BarValueShowHide equals "1".
                if (Common.BarValueShowHide == "1") I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Error, Common.BarValuePropertyName, "OptionTrader_ChangeBarValue");

                // Each cleared column raises its own notification and stops at the check above, so
                // the loop does not cascade. Entries whose path matches the new name are skipped
                // and keep their flag.
                foreach (ColumnData c in ColumnSettingWindow.colDatas)
                    if (c.BindingPath != Common.BarValuePropertyName) c.IsBarValue = false;
            }
        }
    }
}
