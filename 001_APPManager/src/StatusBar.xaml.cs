/*
 * Shows the logged-in ID and a connection light. ChangeLoginID writes the ID and sets the shared
 * StatusLightData that the light is bound to. The light turns green for any non-empty ID and grey
 * for an empty one.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace APPManager
{
    /// <summary>狀態列：登入帳號與連線燈號</summary>
    public partial class StatusBar : UserControl
    {
        public static StatusBar self = null;
        /// <summary>
        /// Static, so every StatusBar instance binds its light to this one state object.
        /// </summary>
        public static StatusLightData statusLightData = new StatusLightData();

        public StatusBar()
        {
            InitializeComponent();
            self = this;
            light.DataContext = statusLightData;
        }

        public void ChangeLoginID(string loginId)
        {
            text_loginId.Text = loginId;
            statusLightData.IsLogined = loginId != "";
        }
    }

    /// <summary>連線燈號：登入時綠燈，否則灰燈</summary>
    public class StatusLightData : INotifyPropertyChanged
    {
        private bool isLogined = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsLogined
        {
            get { return isLogined; }
            set
            {
                isLogined = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsLogined"));
                    // LightBrush is derived and has no setter, so this second notice is what makes
                    // the binding read it again.
                    PropertyChanged(this, new PropertyChangedEventArgs("LightBrush"));
                }
            }
        }

        public Brush LightBrush
        {
            get { return isLogined ? Brushes.LimeGreen : Brushes.Gray; }
        }
    }
}
