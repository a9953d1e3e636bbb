/*
 * Holds margin figures for one broker account and raises PropertyChanged for BrokerID, Account and
 * ExcessEquityQuery when a setter changes their value; equal assignments are ignored.
 */
using System.ComponentModel;

namespace NewOrderBox
{
	public class MarginData : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// The string fields start as empty strings, so assigning "" first is treated as no change.
		/// </summary>
		private string _BrokerID = "";

		private string _Account = "";

		/// <summary>
		/// Starts at -9223372036854775808 rather than 0, so a first assignment of 0 differs from
		/// the stored value and still notifies.
		/// </summary>
		private decimal _ExcessEquityQuery = -9223372036854775808m;

		private string _Currency2System = "";

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Does nothing when no handler is attached.
		/// </summary>
		protected void Notify(string propName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
			}
		}

		public MarginData()
		{
		}

		public string BrokerID
		{
			get
			{
				return this._BrokerID;
			}
			set
			{
				if (this._BrokerID == value)
				{
					return;
				}
				this._BrokerID = value;
				this.Notify("BrokerID");
			}
		}

		public string Account
		{
			get
			{
				return this._Account;
			}
			set
			{
				if (this._Account == value)
				{
					return;
				}
				this._Account = value;
				this.Notify("Account");
			}
		}

		public decimal ExcessEquityQuery
		{
			get
			{
				return this._ExcessEquityQuery;
			}
			set
			{
				if (this._ExcessEquityQuery == value)
				{
					return;
				}
				this._ExcessEquityQuery = value;
				this.Notify("ExcessEquityQuery");
			}
		}

		public string Currency2System
		{
			get
			{
				return this._Currency2System;
			}
			set
			{
				if (this._Currency2System == value)
				{
					return;
				}
				this._Currency2System = value;
			}
		}
	}
}
