/*
 * Holds one title/value line of product information plus an integer colour code, raising
 * PropertyChanged under the property's name whenever a setter stores a different value.
 */
using System.ComponentModel;

namespace LastFiveOrderBox
{
    public class ProductInfoData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Only the title is set here; Value stays null and Color stays 0 until assigned.
        /// </summary>
        public ProductInfoData(string title)
        {
            _Title = title;
        }

        /// <summary>
        /// Always reads as an empty string and ignores assignment.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }

        string _Title;

        public string Title
        {
            get { return _Title; }
            set { if (_Title == value) return; _Title = value; Notify("Title"); }
        }

        string _Value;

        public string Value
        {
            get { return _Value; }
            set { if (_Value == value) return; _Value = value; Notify("Value"); }
        }

        int _Color = 0;
        public int Color
        {
            get { return _Color; }
            set { if (_Color == value) return; _Color = value; Notify("Color"); }
        }
    }
}
