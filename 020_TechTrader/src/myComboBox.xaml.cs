using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TechLine.Controller;
using I4Framework;
using System.Security.Cryptography;



namespace TechTrader
{
    public partial class myComboBox : UserControl
    {
        //  Controller Interface
        MainControlInterface mainControl;
        List<string> brokerList = new List<string>();

        public int AccountCount = 0;

        public string m_account = "";
        public string m_brokerId = "";
        public string m_accName = "";

        public myComboBox()
        {
            InitializeComponent();
            // SelectionChanged
            this.cboAccount.SelectionChanged += new SelectionChangedEventHandler(cboAccount_SelectionChanged);
        }

        //  帳號變更
        void cboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared first so a lost selection leaves no stale account number; m_accName and
            // m_brokerId keep their previous values.
            this.m_account = "";
            if (this.cboAccount.SelectedIndex == -1)
            {
                this.txt_watermark.Visibility = Visibility.Visible;
                return ;
            }

            //  account..
            string[] tt = this.cboAccount.SelectedItem.ToString().Split(' ');
            this.m_account = tt[0];
            this.m_accName = tt[1];
            // brokerList is filled in step with the combo items, so the selected index also
            // indexes the broker of that row; adding or removing items anywhere else breaks this
            // pairing.
            this.m_brokerId = brokerList[this.cboAccount.SelectedIndex];
            this.txt_watermark.Visibility = Visibility.Collapsed;
        }

        //  傳入 mainControl 
        public void setMainControl(MainControlInterface mainCtrl)
        {
            this.mainControl = mainCtrl;
            //  Style
            this.cboAccount.Style = I4Framework.Func.GetResource("TechTrader.LineComboBox", null) as Style;
            this.txt_watermark.Text = I4Framework.Func.GetResource("TechTrader.k47", null).ToString();
        }

        public void setAccount(List<string> accList)
        {
            // Clearing the items raises SelectionChanged with index -1, which shows the watermark
            // again.
            this.cboAccount.Items.Clear();
            brokerList.Clear();
            AccountCount = 0;

            // accList => AccNo,AccName,Right,BrokerId
            foreach (string ai in accList)
            {
                string[] tt = ai.Split(',');
                // Only entries whose third field is "2" are listed; each entry needs at least four
                // comma-separated fields or indexing throws.
                if (tt[2] != "2")
                    continue;

                string showStr = string.Format("{0} {1}", tt[0], tt[1]);
                this.cboAccount.Items.Add(showStr);
                this.brokerList.Add(tt[3]);
                this.AccountCount++;
            }

            if (this.cboAccount.Items.Count > 0)
                this.txt_watermark.Text = I4Framework.Func.GetResource("TechTrader.k25", null).ToString();
            else
                this.txt_watermark.Text = I4Framework.Func.GetResource("TechTrader.k47", null).ToString();
        }
    }
}
