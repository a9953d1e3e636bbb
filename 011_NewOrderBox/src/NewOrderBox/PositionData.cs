/*
 * Holds one position row with broker, account and symbol text, plus Qty, TQty, YQty and Available
 * counts. Each setter ignores an equal value and otherwise stores it and raises PropertyChanged
 * under its own name; no count is derived from another here.
 */
using System.ComponentModel;

namespace NewOrderBox
{
	public class PositionData : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// The identity strings start as "", so assigning "" first raises nothing, while assigning
		/// null counts as a change.
		/// </summary>
		private string _BrokerID = "";

		private string _Account = "";

		private string _Symbol = "";

		private int _Qty;

		private int _TQty;

		private int _YQty;

		/// <summary>
		/// Available is stored on its own; nothing here computes it from Qty, TQty or YQty.
		/// </summary>
		private int _Available;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged for the given name; with no handler attached the call does
		/// nothing.
		/// </summary>
		protected void Notify(string propName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
			}
		}

		public PositionData()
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

		public string Symbol
		{
			get
			{
				return this._Symbol;
			}
			set
			{
				if (this._Symbol == value)
				{
					return;
				}
				this._Symbol = value;
				this.Notify("Symbol");
			}
		}

		public int Qty
		{
			get
			{
				return this._Qty;
			}
			set
			{
				// Integer counts start at 0; any value, negative included, is accepted as given.
				if (this._Qty == value)
				{
					return;
				}
				this._Qty = value;
				this.Notify("Qty");
			}
		}

		public int TQty
		{
			get
			{
				return this._TQty;
			}
			set
			{
				if (this._TQty == value)
				{
					return;
				}
				this._TQty = value;
				this.Notify("TQty");
			}
		}

		public int YQty
		{
			get
			{
				return this._YQty;
			}
			set
			{
				if (this._YQty == value)
				{
					return;
				}
				this._YQty = value;
				this.Notify("YQty");
			}
		}

		public int Available
		{
			get
			{
				return this._Available;
			}
			set
			{
				if (this._Available == value)
				{
					return;
				}
				this._Available = value;
				this.Notify("Available");
			}
		}
	}
}
