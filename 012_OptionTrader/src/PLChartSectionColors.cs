/*
 * Holds five brushes for the sections of a P/L chart and raises PropertyChanged when one of them
 * changes, so bound views can update. Color1 drives the rest. Setting it to red or green switches
 * Color2 to the other colour. It then copies Color1 into Color3 and Color5, and Color2 into
 * Color4, giving an alternating pattern. The other four setters only store the value and notify.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace OptionTrader
{
    public class PLChartSectionColors : INotifyPropertyChanged
    {
        /// <summary>
        /// This writes the fields directly and skips the setters, so it raises no PropertyChanged
        /// events for the reset.
        /// </summary>
        public void ClearColor()
        {
            _Color1 = Brushes.Transparent;
            _Color2 = Brushes.Transparent;
            _Color3 = Brushes.Transparent;
            _Color4 = Brushes.Transparent;
            _Color5 = Brushes.Transparent;
        }

        #region PropertyChanged Events -----------------------------------------------------
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            // With no subscribers the event is null, so the check avoids invoking a null delegate.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region Ctor ---------------------------------------------
        public PLChartSectionColors()
        {
            _Color1 = Brushes.Transparent;
            _Color2 = Brushes.Transparent;
            _Color3 = Brushes.Transparent;
            _Color4 = Brushes.Transparent;
            _Color5 = Brushes.Transparent;
        }
        #endregion

        #region Color1----------------------------------------------
        private Brush _Color1;
        public Brush Color1
        {
            get { return _Color1; }
            set
            {
                // Brush does not overload ==, so this compares references. An unchanged brush
                // returns early, which skips both the notification and the derived updates below.
                if (_Color1 == value) { return; }
                _Color1 = value;
                Notify("Color1");

                // For example, setting Red makes Color2 Green, Color3 Red, Color4 Green and Color5
                // Red. Any other brush leaves Color2 as it was, but the copies below still run.
                if (_Color1 == Brushes.Red)
                {
                    this.Color2 = Brushes.Green;
                }
                else if (_Color1 == Brushes.Green)
                {
                    this.Color2 = Brushes.Red;
                }
                // These assignments go through the setters, so each changed section raises its own
                // notification.
                this.Color3 = this.Color1;
                this.Color4 = this.Color2;
                this.Color5 = this.Color1;
            }
        }
        #endregion

        #region Color2----------------------------------------------
        private Brush _Color2;
        public Brush Color2
        {
            get { return _Color2; }
            set
            {
                if (_Color2 == value) { return; }
                _Color2 = value;
                Notify("Color2");
            }
        }
        #endregion

        #region Color3----------------------------------------------
        private Brush _Color3;
        public Brush Color3
        {
            get { return _Color3; }
            set
            {
                if (_Color3 == value) { return; }
                _Color3 = value;
                Notify("Color3");
            }
        }
        #endregion

        #region Color4----------------------------------------------
        private Brush _Color4;
        public Brush Color4
        {
            get { return _Color4; }
            set
            {
                if (_Color4 == value) { return; }
                _Color4 = value;
                Notify("Color4");
            }
        }
        #endregion

        #region Color5----------------------------------------------
        private Brush _Color5;
        public Brush Color5
        {
            get { return _Color5; }
            set
            {
                if (_Color5 == value) { return; }
                _Color5 = value;
                Notify("Color5");
            }
        }
        #endregion
    }
}
