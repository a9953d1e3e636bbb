/*
 * Holds four bid prices and four ask prices as strings, their four integer volumes, and Symbol and
 * Product text. Each setter compares the new value with the stored one and returns early when they
 * are equal. Otherwise it stores the value and calls Notify with the property's own name, so a
 * binding sees one PropertyChanged per real change. No property is derived from another, and no
 * setter checks ranges or order, so callers may fill the values in any order.
 */
using System.ComponentModel;

namespace NewOrderBox
{
	public class FiveData : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Every string field starts as null and every volume field as 0 until its setter is first
		/// called.
		/// </summary>
		private string _Symbol;

		private string _Product;

		private string _Bid1;

		private string _Bid2;

		private string _Bid3;

		private string _Bid4;

		private string _Ask1;

		private string _Ask2;

		private string _Ask3;

		private string _Ask4;

		/// <summary>
		/// Volumes are int rather than string, unlike the prices, so their equality check is
		/// numeric.
		/// </summary>
		private int _BidVolume1;

		private int _BidVolume2;

		private int _BidVolume3;

		private int _BidVolume4;

		private int _AskVolume1;

		private int _AskVolume2;

		private int _AskVolume3;

		private int _AskVolume4;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged with the given name; with no handler attached the call does
		/// nothing.
		/// </summary>
		protected void Notify(string propName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
			}
		}

		public FiveData()
		{
		}

		public string Symbol
		{
			get
			{
				return this._Symbol;
			}
			set
			{
				// String == compares content, so assigning an equal string, or null over null,
				// returns without raising Symbol.
				if (this._Symbol == value)
				{
					return;
				}
				this._Symbol = value;
				this.Notify("Symbol");
			}
		}

		public string Product
		{
			get
			{
				return this._Product;
			}
			set
			{
				if (this._Product == value)
				{
					return;
				}
				this._Product = value;
				this.Notify("Product");
			}
		}

		public string Bid1
		{
			get
			{
				return this._Bid1;
			}
			set
			{
				// Prices are text, so "10.0" replacing "10" counts as a change and notifies, while
				// the same text repeated does not.
				if (this._Bid1 == value)
				{
					return;
				}
				this._Bid1 = value;
				this.Notify("Bid1");
			}
		}

		public string Bid2
		{
			get
			{
				return this._Bid2;
			}
			set
			{
				if (this._Bid2 == value)
				{
					return;
				}
				this._Bid2 = value;
				this.Notify("Bid2");
			}
		}

		public string Bid3
		{
			get
			{
				return this._Bid3;
			}
			set
			{
				if (this._Bid3 == value)
				{
					return;
				}
				this._Bid3 = value;
				this.Notify("Bid3");
			}
		}

		public string Bid4
		{
			get
			{
				return this._Bid4;
			}
			set
			{
				if (this._Bid4 == value)
				{
					return;
				}
				this._Bid4 = value;
				this.Notify("Bid4");
			}
		}

		public string Ask1
		{
			get
			{
				return this._Ask1;
			}
			set
			{
				if (this._Ask1 == value)
				{
					return;
				}
				this._Ask1 = value;
				this.Notify("Ask1");
			}
		}

		public string Ask2
		{
			get
			{
				return this._Ask2;
			}
			set
			{
				if (this._Ask2 == value)
				{
					return;
				}
				this._Ask2 = value;
				this.Notify("Ask2");
			}
		}

		public string Ask3
		{
			get
			{
				return this._Ask3;
			}
			set
			{
				if (this._Ask3 == value)
				{
					return;
				}
				this._Ask3 = value;
				this.Notify("Ask3");
			}
		}

		public string Ask4
		{
			get
			{
				return this._Ask4;
			}
			set
			{
				if (this._Ask4 == value)
				{
					return;
				}
				this._Ask4 = value;
				this.Notify("Ask4");
			}
		}

		public int BidVolume1
		{
			get
			{
				return this._BidVolume1;
			}
			set
			{
				// Volumes compare as integers; setting 0 on a fresh instance matches the default
				// and raises nothing.
				if (this._BidVolume1 == value)
				{
					return;
				}
				this._BidVolume1 = value;
				this.Notify("BidVolume1");
			}
		}

		public int BidVolume2
		{
			get
			{
				return this._BidVolume2;
			}
			set
			{
				if (this._BidVolume2 == value)
				{
					return;
				}
				this._BidVolume2 = value;
				this.Notify("BidVolume2");
			}
		}

		public int BidVolume3
		{
			get
			{
				return this._BidVolume3;
			}
			set
			{
				if (this._BidVolume3 == value)
				{
					return;
				}
				this._BidVolume3 = value;
				this.Notify("BidVolume3");
			}
		}

		public int BidVolume4
		{
			get
			{
				return this._BidVolume4;
			}
			set
			{
				if (this._BidVolume4 == value)
				{
					return;
				}
				this._BidVolume4 = value;
				this.Notify("BidVolume4");
			}
		}

		public int AskVolume1
		{
			get
			{
				return this._AskVolume1;
			}
			set
			{
				if (this._AskVolume1 == value)
				{
					return;
				}
				this._AskVolume1 = value;
				this.Notify("AskVolume1");
			}
		}

		public int AskVolume2
		{
			get
			{
				return this._AskVolume2;
			}
			set
			{
				if (this._AskVolume2 == value)
				{
					return;
				}
				this._AskVolume2 = value;
				this.Notify("AskVolume2");
			}
		}

		public int AskVolume3
		{
			get
			{
				return this._AskVolume3;
			}
			set
			{
				if (this._AskVolume3 == value)
				{
					return;
				}
				this._AskVolume3 = value;
				this.Notify("AskVolume3");
			}
		}

		public int AskVolume4
		{
			get
			{
				return this._AskVolume4;
			}
			set
			{
				// The guard, store, notify order matters: notifying before storing would let
				// handlers read the old value.
				if (this._AskVolume4 == value)
				{
					return;
				}
				this._AskVolume4 = value;
				this.Notify("AskVolume4");
			}
		}
	}
}
