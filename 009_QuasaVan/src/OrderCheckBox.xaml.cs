/*
 * Modal confirmation dialog that lists header/data rows in a grid and returns the user's choice
 * through DialogResult: Enter or OK gives true, while Escape or Cancel gives false. Callers add
 * rows with AddData and then call RecalculateLayout. Both queue work on the dispatcher at the same
 * priority, so they run in call order and the resize sees every row added before it. Row colours
 * are names or colour strings that ConfirmWindowColorConverter turns into brushes. SubTitle is
 * copied to the label once the window loads, and doNotShowAgain mirrors the checkbox for the
 * caller to read afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace QuasaVan
{
    public partial class OrderCheckBox : Window
    {
        /// <summary>
        /// Read only by the Loaded handler, so it must be assigned before the window is shown.
        /// </summary>
        public string SubTitle = "";
        public bool doNotShowAgain = false;
        /// <summary>
        /// Bound as the grid's ItemsSource, so adding to it adds rows; rows are only added from
        /// dispatcher callbacks on the window's thread.
        /// </summary>
        ObservableCollection<ConfirmData> dataList;

        public OrderCheckBox()
        {
            InitializeComponent();
            dataList = new ObservableCollection<ConfirmData>();
            myDataGrid.ItemsSource = dataList;
            this.Loaded += OrderCheckBox_Loaded;
            this.PreviewKeyDown += OrderCheckBox_PreviewKeyDown;
            btnOk.Click += btnOk_Click;
            btnCancel.Click += btnCancel_Click;
        }

        /// <summary>
        /// Queues the row instead of adding it directly, so it can be called from another thread.
        /// The colour arguments default to Header and Data, which the converter maps to theme
        /// brushes. Buy, Sell and Contract apply to foregrounds only, and any other value is parsed
        /// as a colour string such as #FF0000.
        /// </summary>
        public void AddData(string header, string data,
            string headerFG = "Header", string headerBG = "Header", string dataFG = "Data", string dataBG = "Data")
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(() =>
            {
                try
                {
                    dataList.Add(new ConfirmData(header, data, headerFG, headerBG, dataFG, dataBG));
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Grows the window so all rows fit, but never shrinks it. The height is the row count
        /// times RowHeight, plus a fixed 110, plus the checkbox height. For example, 5 rows at 24
        /// with a 20-high checkbox gives 120 + 110 + 20 = 250, applied only if the window is
        /// currently shorter than that.
        /// </summary>
        public void RecalculateLayout()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(() =>
            {
                try
                {
                    // Skips the resize when there are no rows or when RowHeight is not positive,
                    // for example when it is left as NaN, since NaN > 0 is false.
                    if (dataList.Count > 0 && myDataGrid.RowHeight > 0)
                    {
                        var calcHeight = (dataList.Count * myDataGrid.RowHeight)
                            + 110 + CheckNoMorePopup.ActualHeight;
                        if (calcHeight > this.ActualHeight)
                        {
                            this.Height = calcHeight;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// PreviewKeyDown tunnels down from the window, so Enter and Escape are seen before the
        /// focused grid or button handles them. Marking them handled stops them going further.
        /// </summary>
        private void OrderCheckBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    // Assigning DialogResult closes a window opened with ShowDialog; on a window
                    // not shown modally it throws, and the catch below logs that.
                    this.DialogResult = false;
                    e.Handled = true;
                }
                else if (e.Key == Key.Return)
                {
                    this.DialogResult = true;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // Windows Loaded
        private void OrderCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            // ContextIdle is a lower priority than Loaded, so this runs after the row and resize
            // work already queued by AddData and RecalculateLayout.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    this.Text_SubTitle.Content = this.SubTitle;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        // Cancel Button Click Event
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        // OK Button Click Event
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// 화면 템플릿에 닫기버튼/커스텀 타이틀바 구성
        public override void OnApplyTemplate()
        {
            // 커스텀 타이틀바 : PART_TITLEBAR
            Button closeBtn = this.GetTemplateChild("PART_Close") as Button;
            // Both template parts are looked up by name and may be missing from the applied
            // template; without them the window simply has no custom close button or drag area.
            if (closeBtn != null)
            {
                closeBtn.Click += new RoutedEventHandler(btn_close_Click);
            }
            Border MenuBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (MenuBar != null)
            {
                MenuBar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        /// 마우스 드래그 촉발
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which is why it is only called from a
            // MouseLeftButtonDown handler.
            this.DragMove();
        }

        /// 창 닫기
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Closes without assigning DialogResult, unlike the OK and Cancel buttons.
            this.Close();
        }

        private void CheckNoMorePopup_Click(object sender, RoutedEventArgs e)
        {
            // Copies the checkbox state on every click, so the field holds the last choice the
            // user made.
            doNotShowAgain = CheckNoMorePopup.IsChecked.Value;
        }
    }


    /// <summary>
    /// DataBinding 용 클래스
    /// </summary>
    public class ConfirmData : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Each row's four colour properties hold converter inputs (a name or a colour string), not
        /// brushes. Each setter raises PropertyChanged only when the value actually changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name so bindings to it refresh; does
        /// nothing when no handler is subscribed.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        private string _Header;
        private string _Data;
        private string _HeaderBackground;
        private string _HeaderForeground;
        private string _DataBackground;
        private string _DataForeground;

        /// <summary>
        /// Fills the fields directly, so building a row raises no change events. In each pair the
        /// foreground comes before the background, matching AddData.
        /// </summary>
        public ConfirmData(string header, string data, string headerFG, string headerBG, string dataFG, string dataBG)
        {
            this._Header = header;
            this._Data = data;
            this._HeaderBackground = headerBG;
            this._HeaderForeground = headerFG;
            this._DataBackground = dataBG;
            this._DataForeground = dataFG;
        }

        public string Header
        {
            get { return this._Header; }
            set
            {
                // An equal value returns early with no notification; every property below except
                // RowTitle follows the same pattern.
                if (this._Header == value)
                    return;

                this._Header = value;
                Notify("Header");
            }
        }

        public string Data
        {
            get { return this._Data; }
            set
            {
                if (this._Data == value)
                    return;

                this._Data = value;
                Notify("Data");
            }
        }

        public string HeaderBackground
        {
            get { return this._HeaderBackground; }
            set
            {
                if (this._HeaderBackground == value)
                    return;

                this._HeaderBackground = value;
                Notify("HeaderBackground");
            }
        }


        public string HeaderForeground
        {
            get { return this._HeaderForeground; }
            set
            {
                if (this._HeaderForeground == value)
                    return;

                this._HeaderForeground = value;
                Notify("HeaderForeground");
            }
        }

        public string DataBackground
        {
            get { return this._DataBackground; }
            set
            {
                if (this._DataBackground == value)
                    return;

                this._DataBackground = value;
                Notify("DataBackground");
            }
        }


        public string DataForeground
        {
            get { return this._DataForeground; }
            set
            {
                if (this._DataForeground == value)
                    return;

                this._DataForeground = value;
                Notify("DataForeground");
            }
        }
        
        /// <summary>
        /// Plain auto-property: changing it raises no PropertyChanged, so a bound view is not
        /// refreshed.
        /// </summary>
        public string RowTitle { get; set; }
    }

    /// <summary>
    /// Turns a colour name or colour string into a brush for the grid cells. The converter
    /// parameter picks the table: exactly FG means foreground, and any other value, null included,
    /// means background.
    /// </summary>
    internal class ConfirmWindowColorConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // Both casts throw if the argument is a non-string object; null passes through.
            var colorStr = (string)value;
            var type = (string)parameter;

            // Null is replaced so the comparisons and the parse below always receive a string.
            if (colorStr == null)
                colorStr = "";

            if (type == "FG")
            {
                // Known names map to theme brushes fetched by resource key; as yields null if the
                // resource is not a SolidColorBrush.
                if (colorStr == "Header")
                {
                    return Func.GetResource("KeyTrader.ConfirmWindow.FG_Header", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (colorStr == "Data")
                {
                    return Func.GetResource("KeyTrader.ConfirmWindow.FG_Data", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (colorStr == "Buy")
                {
                    return Func.GetResource("KeyTrader.ConfirmWindow.FG_Buy", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (colorStr == "Sell")
                {
                    return Func.GetResource("KeyTrader.ConfirmWindow.FG_Sell", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (colorStr == "Contract")
                {
                    return Func.GetResource("KeyTrader.ConfirmWindow.FG_Contract", null) as System.Windows.Media.SolidColorBrush;
                }
                else
                {
                    // Any other string is parsed as a colour, so Red or #FF0000 gives a new brush
                    // of that colour. A parse failure throws, is swallowed, and leaves result
                    // null, so the default foreground brush is returned instead.
                    System.Windows.Media.SolidColorBrush result = null;
                    try
                    {
                        result = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorStr));
                    }
                    catch (Exception)
                    {
                    }
                    if (result == null)
                    {
                        return Func.GetResource("KeyTrader.ConfirmWindow.FG_Default", null) as System.Windows.Media.SolidColorBrush;
                    }

                    return result;
                }
            }
            else
            {
                // Background knows only Header and Data, so Buy, Sell or Contract here go through
                // the colour parse and fall back to BG_Default because they are not colour names.
                if (colorStr == "Header")
                {
                    return Func.GetResource("KeyTrader.ConfirmWindow.BG_Header", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (colorStr == "Data")
                {
                    return Func.GetResource("KeyTrader.ConfirmWindow.BG_Data", null) as System.Windows.Media.SolidColorBrush;
                }
                else
                {
                    System.Windows.Media.SolidColorBrush result = null;
                    try
                    {
                        result = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorStr));
                    }
                    catch (Exception)
                    {
                    }
                    if (result == null)
                    {
                        return Func.GetResource("KeyTrader.ConfirmWindow.BG_Default", null) as System.Windows.Media.SolidColorBrush;
                    }

                    return result;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // Only one-way conversion is supported; converting a brush back to a name throws.
            throw new NotSupportedException();
        }
    }
}
