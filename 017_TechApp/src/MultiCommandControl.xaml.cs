/*
 * Hosts the chart command bar: the constructor reads app properties to pick the default bar
 * period, fill the minute list and hide period buttons, and only then attaches the event handlers.
 * setMainControl must run before the user acts, because every handler calls through mainControl.
 * Symbols arrive through OnFrameworkMessageEx or a direct changeSymbol call and go to the first or
 * second slot, depending on find_type as set by the two find buttons. The period radios and the
 * minute list reload K data for the first symbol with the current m_type and m_minute_interval,
 * sending a status message first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using I4Framework;
using ProductSelector;
using TechLine;

namespace TechApp
{
    /// <summary>
    /// MultiCommandControl.xaml 的互動邏輯
    /// </summary>
    public partial class MultiCommandControl : UserControl
    {
        public TechLine.Controller.MainControlInterface mainControl;
        private string defaultType = ""; //K線預設類型 日線 周線 月線 Tick
        public int m_type = 0;           //目前K線圖類型  日線 周線 月線  分鐘 Tick K線
        private int i_num1 = 1;          //顯示圖表條數
        private int i_num2 = 1;          //執行OnTimer條數數
        public string m_symbol = "";     //目前顯示的代碼
        public string m_symbol2 = "";    //目前顯示的代碼(第二筆)
        public int find_type = 1;        //目前操作第幾組
        public int m_minute_interval = 1; //分鐘暫存
        public MultiCommandControl()
        {
            InitializeComponent();


            // int.Parse throws if the property is not numeric; a value of "0" becomes 1, while a
            // negative value is kept as it is.
            m_minute_interval = int.Parse((Func.GetAppProperty("DefalutMinuteK", "1")).ToString());  //預設分線
            if (m_minute_interval == 0)
            {
                m_minute_interval = 1;
            }

            //取得分鐘設置
            string strMinute = (Func.GetAppProperty("MinuteK", "5,10,15,30,60,90")).ToString();
            string[] arr = strMinute.Split(',');
            for (int i = 0; i < arr.Count(); i++)
            {
                combobox_minute.Items.Add(arr[i]);
            }
            if (combobox_minute.Items.Count > 0)
            {
                combobox_minute.SelectedIndex = 0;
            }

            defaultType = Func.GetAppProperty("DefalutType", "0").ToString(); // 日 週月
            // A value other than "0" to "4" checks no radio and leaves m_type at its initial 0.
            switch (defaultType)
            {
                case "0":
                    radio_day.IsChecked = true;
                    m_type = 0;
                    break;
                case "1":
                    radio_week.IsChecked = true;
                    m_type = 1;
                    break;
                case "2":
                    radio_month.IsChecked = true;
                    m_type = 2;
                    break;
                case "3":
                    radio_year.IsChecked = true;
                    m_type = 3;
                    break;
                case "4":
                    radio_minute.IsChecked = true;
                    m_type = 4;
                    combobox_minute.Visibility = Visibility.Visible;

                    if (combobox_minute.Items.Count > 0)
                    {
                        combobox_minute.SelectedItem = m_minute_interval.ToString();
                    }

                    break;
            }
            // Each digit 1–4 present in the property keeps one period radio visible; "134" hides
            // only the week radio, and the default "" hides all four, while the minute radio is
            // never hidden here.
            string tech_bar_type = Func.GetAppProperty("Tech_Bar_Type", "").ToString(); // 1 2 3 4 5 Show Dsiable
            if (tech_bar_type.IndexOf("1") < 0)
            {
                radio_day.Visibility = Visibility.Collapsed;
            };
            if (tech_bar_type.IndexOf("2") < 0)
            {
                radio_week.Visibility = Visibility.Collapsed;
            };
            if (tech_bar_type.IndexOf("3") < 0)
            {
                radio_month.Visibility = Visibility.Collapsed;
            };
            if (tech_bar_type.IndexOf("4") < 0)
            {
                radio_year.Visibility = Visibility.Collapsed;
            };

            radio_day.Checked += new RoutedEventHandler(radio_Checked);
            radio_week.Checked += new RoutedEventHandler(radio_Checked);
            radio_month.Checked += new RoutedEventHandler(radio_Checked);
            radio_year.Checked += new RoutedEventHandler(radio_Checked);
            radio_minute.Checked += new RoutedEventHandler(radio_Checked);

            combobox_minute.SelectionChanged += new SelectionChangedEventHandler(combobox_minute_SelectionChanged);
            btn_find.Click += new RoutedEventHandler(btn_find_Click);
            btn_find2.Click += new RoutedEventHandler(btn_find2_Click);
            cbo_oprate.SelectionChanged += new SelectionChangedEventHandler(cbo_oprate_SelectionChanged);
            txt_num1.TextChanged += new TextChangedEventHandler(txt_num1_TextChanged);
            txt_num1.KeyDown += new System.Windows.Input.KeyEventHandler(intUpDown_KeyDown);
            txt_num2.TextChanged += new TextChangedEventHandler(txt_num2_TextChanged);
            txt_num2.KeyDown += new System.Windows.Input.KeyEventHandler(intUpDown_KeyDown);
        }
        #region ControlInterface setMainControl(object mainCtrl)
        /// <summary>
        /// mainControl is assigned first because setting SelectedIndex and the two text boxes just
        /// below fires handlers that call it.
        /// </summary>
        public void setMainControl(object mainCtrl)
        {
            mainControl = mainCtrl as TechLine.Controller.MainControlInterface;
            DrawCtrl.setMainControl(mainCtrl);
            cbo_oprate.SelectedIndex = 0;
            txt_num1.Text = i_num1.ToString();
            txt_num2.Text = i_num2.ToString();
            // Subscribes to the symbol-lookup group whose messages OnFrameworkMessageEx handles.
            Func.RegisterMessage(this, mainControl.TC_OrderBox_FindSymbol,false);
        }
        #endregion
        #region K線圖溯及筆數
        private void txt_num2_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TryParse leaves 0 on empty or bad text; 0 is stored but not sent, so a later change
            // to the other box or cbo_oprate sends i_num2 as 0.
            int.TryParse(txt_num2.Text, out i_num2);
            if (i_num2 > 0)
            {
                mainControl.TC_setOprate(cbo_oprate.SelectedIndex, i_num1, i_num2);
            }
        }

        private void txt_num1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same rule as txt_num2: only a positive count is pushed, together with the current
            // operation index and the other count.
            int.TryParse(txt_num1.Text, out i_num1);
            if (i_num1 > 0)
            {
                mainControl.TC_setOprate(cbo_oprate.SelectedIndex, i_num1, i_num2);
            }
        }
        #endregion
        #region +-筆數
        /// <summary>
        /// Marks every key other than NumPad0–NumPad9 as handled, including the top-row digit keys.
        /// </summary>
        private void intUpDown_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
        #endregion
        #region 切換商品
        public void changeSymbol(string symbol, string sname)
        {
            if (mainControl != null)
            {
                // find_type picks the slot; choosing the symbol already shown in that slot skips
                // the reload, but the status message below is still sent.
                if (m_symbol != symbol && find_type == 1)
                {
                    m_symbol = symbol;
                    text_name.Text = sname;
                    mainControl.TC_SymbolName = text_name.Text;
                    // A new symbol loads with TC_defaultViews, while period and minute changes
                    // reload with TC_ViewsCount.
                    mainControl.TC_GetKData(symbol, mainControl.TC_start_date_k, mainControl.TC_defaultViews, m_type, 0, m_minute_interval, mainControl.TC_day_count_minK); //顯示條數，回溯期日數
                }
                else if (m_symbol2 != symbol && find_type == 2)
                {
                    m_symbol2 = symbol;
                    text_name2.Text = sname;
                    // The second slot hands both code and name to TC_GetKData2 and uses none of
                    // the period or minute settings.
                    mainControl.TC_GetKData2(symbol, sname);
                }
                //Send Symbol To Group body 
                //Send Action To Group body
                Func.SendMessage(this, Define.MessageType.Normal, "Command:" + symbol, mainControl.TC_StatusChange);
            }

        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // A Group that is not a string gives null here, which matches no group name, so
                // the message is ignored.
                string Gp = Group as string;

                if (Gp == mainControl.TC_OrderBox_FindSymbol)
                {
                    // MsgData must be a string array holding the code at index 0 and the name at
                    // index 1; a wrong type or a shorter array throws and ends in the catch below.
                    string[] arrSymbol = (string[])MsgData;
                    string symbol = arrSymbol[0];
                    string sname = arrSymbol[1];

                    changeSymbol(symbol, sname);
                }

            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, not the exception message.
                Func.SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
            }
        }

        private void cbo_oprate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mainControl.TC_setOprate(cbo_oprate.SelectedIndex, i_num1, i_num2);
        }
        #endregion
        #region 查詢視窗
        private void btn_find_Click(object sender, RoutedEventArgs e)
        {
            find_type = 1;
            // The chosen product comes back later as a FindSymbol message, so find_type is set
            // before the window opens to route it to the first slot.
            ProductSelector.MainWindow.ShowWindow(1, null, this.mainControl.TC_OwnerWindow, false);
        }
        private void btn_find2_Click(object sender, RoutedEventArgs e)
        {
            find_type = 2;
            // Same window, but find_type 2 sends the result to the second slot.
            ProductSelector.MainWindow.ShowWindow(1, null, this.mainControl.TC_OwnerWindow, false);
        }
        #endregion
        #region 分鐘下拉選單
        private void combobox_minute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A non-numeric entry makes TryParse set the interval to 0, and that value is still
            // used for the reload.
            int.TryParse(combobox_minute.SelectedItem.ToString(), out m_minute_interval);
            Func.SendMessage(this, Define.MessageType.Normal, "ChangMins", mainControl.TC_StatusChange);
            // Only the first symbol is reloaded, even when find_type is 2.
            mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_ViewsCount, m_type, 0, m_minute_interval, mainControl.TC_day_count_minK);
        }
        #endregion
        #region 四個按鈕
        /// <summary>
        /// Each radio's Checked event runs this, and m_type is derived again from whichever radio
        /// is checked; picking the minute radio with "15" selected gives m_type 4 and an interval
        /// of 15.
        /// </summary>
        private void radio_Checked(object sender, RoutedEventArgs e)
        {
            // The minute list is hidden first and shown again only in the minute branch, so any
            // other period leaves it collapsed.
            combobox_minute.Visibility = Visibility.Collapsed;
            if (radio_day.IsChecked == true)
            {
                m_type = 0;
            }
            else if (radio_week.IsChecked == true)
            {
                m_type = 1;
            }
            else if (radio_month.IsChecked == true)
            {
                m_type = 2;
            }
            else if (radio_year.IsChecked == true)
            {
                m_type = 3;
            }
            else if (radio_minute.IsChecked == true)
            {
                m_type = 4;
                combobox_minute.Visibility = Visibility.Visible;
                if (combobox_minute.SelectedIndex >= 0)
                {
                    m_minute_interval = int.Parse(combobox_minute.SelectedItem.ToString());
                }
            }
            Func.SendMessage(this, Define.MessageType.Normal, "Command2", mainControl.TC_StatusChange);
            // Reloads with m_symbol as it stands, which is still "" if no symbol has been chosen
            // yet.
            mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_ViewsCount, m_type, 0, m_minute_interval, mainControl.TC_day_count_minK); //顯示條數，回溯期日數

        }
        #endregion
    }
}
