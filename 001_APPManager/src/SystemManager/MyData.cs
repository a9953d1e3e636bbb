using System.ComponentModel;

namespace APPManager.common
{
    /// <summary>Download progress of the help page's remote-desktop program, in percent (0 to 100).</summary>
    public class MyData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private double ratio = 0;

        public double Ratio
        {
            get { return ratio; }
            set
            {
                ratio = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Ratio"));
            }
        }
    }
}
