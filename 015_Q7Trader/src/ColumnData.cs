/*
 * Holds one column's name, checked state and enabled state as a bindable item. Each setter raises
 * PropertyChanged with the property's name, and only when the stored value actually changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using I4Framework;

namespace Q7Trader
{
	//==============================================================================
    #region ColumnData
	public class ColumnData : INotifyPropertyChanged
	{
		//-----------------------------------------------------------------
		public event PropertyChangedEventHandler PropertyChanged;
		protected void Notify(string propName)
		{
			if (this.PropertyChanged != null) 
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}
		//-----------------------------------------------------------------

		public ColumnData(string name, bool check, bool enable)
		{
			_Name = name;
			_Check = check;
			_Enable = enable;
		}

		/// <summary>
		/// RowTitle always reads as an empty string and ignores writes, so it never raises a change
		/// notification.
		/// </summary>
		public string RowTitle
		{
			get { return ""; }
			set {  }
		}

		private bool _Check;
		public bool Check
		{
			get { return _Check; }
			set 
			{ 
				// Returning on an equal value keeps repeated assignments, such as a binding
				// writing back the same bool, from firing PropertyChanged.
				if(_Check == value)
					return;
				_Check = value; 
				this.Notify("Check");
			}
		}

		private bool _Enable;
		public bool Enable
		{
			get { return _Enable; }
			set 
			{ 
				if(_Enable == value)
					return;
				_Enable = value; 
				this.Notify("Enable");
			}
		}

		
		private string _Name;
		public string Name
		{
			get { return _Name; }
			set 
			{ 
				if(_Name == value)
					return;
				_Name = value; 
				this.Notify("Name");
			}
		}
	}
	#endregion
	//==============================================================================
}
