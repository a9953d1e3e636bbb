/*
 * A floating symbol search window. Text typed into the auto-complete box is looked up through the
 * quote API, and the matches fill an observable list bound to the box. Choosing a match sends a
 * watch-list add command and a change-symbol action. The window is then hidden rather than closed,
 * so the same instance can be shown again and primed through ResetSymbolLookup. If QuoteAPI has
 * not been set when the window loads, the quote connection is made on a background thread.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TCQuoteWrapperAPILib;
using I4Framework;
using System.Windows.Input;

namespace Q7Trader
{
    /// <summary>
    /// SymbolLookupWindow2.xaml 的互動邏輯
    /// </summary>
    public partial class SymbolLookupWindow2 : Window
    {
        public TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// The upper bound on raw lookup rows examined per search. The constructor replaces it with
        /// the KeyTrader.SymbolLookup.ResultCount setting.
        /// </summary>
        private int listResultCount = 20;
        private ObservableCollection<SymbolLookupData> symbolList;
        public SymbolLookupWindow2()
        {
            InitializeComponent();

            Owner = Application.Current.MainWindow;
            Loaded += new RoutedEventHandler(SymbolLookupWindow2_Loaded);
            MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(SymbolLookupWindow2_MouseLeftButtonDown);

            PreviewKeyDown += new KeyEventHandler(SymbolLookupWindow2_PreviewKeyDown);

            symbolList = new ObservableCollection<SymbolLookupData>();
            TextContract.DataContext = symbolList;
            TextContract.Populating += new PopulatingEventHandler(TextContract_Populating);
            TextContract.DropDownClosing += new System.Windows.Controls.RoutedPropertyChangingEventHandler<bool>(TextContract_DropDownClosing);
            ButtonClose.Click += new RoutedEventHandler(ButtonClose_Click);
            String resultCount = Func.GetAppCommonProperty("KeyTrader.SymbolLookup.ResultCount", "20").ToString();
            // Convert.ToInt16 throws here, inside the constructor, if the setting is not a whole
            // number within Int16 range.
            listResultCount = Convert.ToInt16(resultCount);
        }

        void SymbolLookupWindow2_Loaded(object sender, RoutedEventArgs e)
        {
            // The connection is created off the UI thread. A search made before this thread
            // assigns QuoteAPI uses whatever the field holds at that moment.
            if (QuoteAPI == null)
                new Thread(() =>
                {
                    QuoteAPI = new TCQuoteAPIEx();
                    QuoteAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), Func.GetAppGlobalPermanentData("TCSystemName", ""));
                }).Start();
        }

        void SymbolLookupWindow2_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        void SymbolLookupWindow2_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
                HideWindow();
        }
         
        private void TextContract_DropDownClosing(object sender, System.Windows.Controls.RoutedPropertyChangingEventArgs<bool> e)
        {
            // Closing the drop-down with no selection does nothing and leaves the window open.
            if(TextContract.SelectedItem == null) return;
            String symbol;
            String sideCode = "1";
            SymbolLookupData data = TextContract.SelectedItem as SymbolLookupData;
            symbol = data.ID;
            String securityName = data.Name;
            // A blank ID sends no messages, but the window is still hidden below.
            if (symbol != null && symbol != "")
            {
                // The watch-list command text is "ADD,id,name,true"; for example, ID A1 and name
                // Foo give "ADD,A1,Foo,true".
                String symbolInfo = String.Format("ADD,{0},{1},true", symbol, securityName);
                Func.SendMessage(this, I4Framework.Define.MessageType.DoCommand, symbolInfo, "KeyTrader_EditWatchList");
                var dataObject = new QuasaVan.DataObject();
                dataObject.Symbol = symbol;
                dataObject.SecurityName = data.Name;
                dataObject.Side = sideCode;

                Func.SendMessage(this, I4Framework.Define.MessageType.DoAction, dataObject, "I4_ChangeSymbol");
            }
            HideWindow();
        }

        void TextContract_Populating(object sender, PopulatingEventArgs e)
        {
            DoSymbolLookup(TextContract.Text);
        }

        private void HideWindow()
        {
            // Clearing is queued on the dispatcher, so it runs after the current handler, such as
            // DropDownClosing, returns. Hide takes effect at once.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(
            delegate
            {
                TextContract.SelectedItem = null;
                symbolList.Clear();
                TextContract.Text = "";
            }));
            Hide();
        }

        void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            HideWindow();
        }
        private bool bAssistDropDown = false;
        public void ResetSymbolLookup(String text = "")
        {
            // Reaches the TextBox inside the auto-complete box's template. If there is none yet,
            // nothing is changed.
            var txt = Common.FindVisualChild<TextBox>(TextContract);
            if(txt != null)
            {
                bAssistDropDown = true;
                txt.Focus();
                Keyboard.Focus(txt);
                txt.Text = text;
                // The caret goes after the pre-filled text, so further typing appends to it.
                txt.CaretIndex = text.Length;                
            }            
        }


        /// <summary>
        /// Fills the list with the lookup's "id,name" rows, at most listResultCount of them; rows
        /// without a comma are skipped.
        /// </summary>
        private void DoSymbolLookup(string contract)
        {
            try
            {
                // Blank input returns before Clear, so the previous matches stay listed.
                if (string.IsNullOrWhiteSpace(contract))
                    return;
                List<string> strList = QuasaVan.Quote.SymbolLookup(QuoteAPI, 0, contract);
                symbolList.Clear();
                // i counts raw rows, not added items, so skipped rows still use up the limit. With
                // a limit of 20 and 3 comma-less rows among the first 20, only 17 matches are
                // listed. Fields after the second are ignored; for example, "A,B,C" gives ID A and
                // name B.
                for (int i = 0; i < strList.Count && i < listResultCount; i++)
                {
                    string[] p = strList[i].Split(',');
                    if (p.Length > 1)
                        symbolList.Add(new SymbolLookupData(p[0], p[1]));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ResetList() {
            symbolList.Clear();
        }
         
    }
}
