/*
 * Opens a child window owned by the application's main window, using its icon and a themed
 * background. On the first load only, it selects the first visible tab of order_tabControl once
 * the dispatcher is idle, and logs any exception instead of letting it escape.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using I4Framework;
using System.Windows.Threading;
using System.Threading;
using System.Diagnostics;

namespace OptionTrader
{
	/// <summary>
	/// QueryWindow.xaml 的互動邏輯
	/// </summary>
	public partial class QueryWindow : Window
	{
		/// <summary>
		/// Guards the tab selection so a later Loaded event leaves the user's chosen tab alone.
		/// </summary>
		private bool isFirstLoaded = true;
		public QueryWindow()
		{
			this.InitializeComponent();

			Owner = Application.Current.MainWindow;
			Icon = Application.Current.MainWindow.Icon;

			this.Background = Func.GetResource("DataGridBG") as SolidColorBrush;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (isFirstLoaded)
			{
				isFirstLoaded = false;
				// ContextIdle runs this after pending layout and binding work, so tab visibility
				// is settled before it is read.
				this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
				{
					try
					{
						foreach (var it in order_tabControl.Items)
						{
							TabItem tItem = it as TabItem;
							// Hidden tabs are skipped; if none is visible, the selection is left
							// unchanged.
							if (tItem != null && tItem.Visibility == Visibility.Visible)
							{
								tItem.IsSelected = true;
								break;
							}
						}
					}
					catch (Exception ex)
					{
						Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
					}
				}));
			}
		}
	}
}
