/*
 * Locks the host application after a period without mouse movement. A one-shot
 * System.Threading.Timer is kept in a static field that PreferenceWindow also uses. While the
 * stored flag EnableIdleTimer is "1", each mouse move over the main window starts its countdown
 * again. When the timer fires, ResetTimer covers the window with a half-transparent gray border
 * and shows a modal BlockWindow on the UI thread; only a true dialog result hides the border and
 * arms a new timer. Settings are read and written through Func's common properties.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;

namespace IdleTimer
{
	/// <summary>
	/// Interaction logic for MainControl.xaml
	/// </summary>
	public partial class MainControl : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Static so PreferenceWindow can dispose it; null means no countdown is pending.
		/// </summary>
		public static Timer idleTimer = null;
		/// <summary>
		/// Overlay added once to the main window's root panel and made visible while a modal window
		/// is up.
		/// </summary>
		public static Border disableBorder = new Border();

        public static string password = "";
		
		/// <summary>
		/// Countdown length in milliseconds, used as the timer's due time; PreferenceWindow stores
		/// minutes × 60000, so 5 minutes is 300000.
		/// </summary>
		private long idleTimeout;
		/// <summary>
		/// True while BlockWindow is open, so mouse moves and StartTimer don't restart the
		/// countdown behind the dialog.
		/// </summary>
		private bool showingBlockWin = false;

		public MainControl(string pwd, int time)
		{
			InitializeComponent();

			password = pwd;
			idleTimeout = time;

			// An empty pwd leaves the stored IdlePwd and IdleTime as they were.
			if(pwd != "")
			{
				Func.SetAppCommonProperty("IdlePwd", pwd);
				Func.SetAppCommonProperty("IdleTime", idleTimeout.ToString());
			}

			Application.Current.MainWindow.MouseMove += MainWindow_MouseMove;

			InitialTimer(); 
		}

		private void InitialTimer()
		{
			disableBorder.Background = Brushes.DarkGray;
			disableBorder.Visibility = Visibility.Hidden;
			disableBorder.CornerRadius = new CornerRadius(5,5,0,0);
			disableBorder.Opacity = 0.5;

			// If the window content isn't a Panel the overlay is never attached, and making it
			// visible later shows nothing.
			Panel panel = Prop.MainWindow.Content as Panel;
			if (panel != null)
			{
				panel.Children.Add(disableBorder);
			}

			// A period of 0 makes the timer fire once, idleTimeout ms after it is created.
			if (Func.GetAppCommonProperty("EnableIdleTimer", "0").ToString() == "1")
			{
				idleTimer = new Timer(new TimerCallback(this.ResetTimer), null, idleTimeout, 0);
			}
		}

		/// <summary>
		/// Every mouse move pushes the due time back, so the timer fires only after idleTimeout ms
		/// without motion.
		/// </summary>
		private void MainWindow_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if(Func.GetAppCommonProperty("EnableIdleTimer", "0").ToString() == "1" && !showingBlockWin)
			{
				if(idleTimer == null)
				{
					idleTimer = new Timer(new TimerCallback(this.ResetTimer), null, idleTimeout, 0);
				}
				else
				{
					idleTimer.Change(idleTimeout, 0);
				}
			}
		}

		/// <summary>
		/// Timer callback on a thread-pool thread. It drops the fired timer, then runs the overlay
		/// and the modal BlockWindow on the UI thread. Wait blocks here until the delegate returns,
		/// which is after ShowDialog closes. ret is captured by the closure, written on the UI
		/// thread and read here after Wait.
		/// </summary>
		public void ResetTimer(object state)
		{
			try
			{
				Func.SystemLogger(Define.LogStatus.Debug, this, "Dispose 2");
				idleTimer.Dispose();
				idleTimer = null;
				bool ret = false;

				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
				{
					try
					{
						disableBorder.Visibility = Visibility.Visible;

						BlockWindow win = new BlockWindow();
						win.Owner = Application.Current.MainWindow;
						showingBlockWin = true;
						Func.SetAppCommonProperty("BlockStatus", "1");
						win.ShowDialog();
						if (win.DialogResult.HasValue)
						{
							ret = win.DialogResult.Value;
						}
					}
					catch (Exception ee)
					{
						Func.SystemLogger(Define.LogStatus.Error, this, ee.Message + Environment.NewLine + ee.StackTrace);
					}
				}).Wait();

				// Cleared before the result is checked; on a false result no timer is created
				// here, and one is created again by StartTimer, a saved setting or the next mouse
				// move.
				showingBlockWin = false;
				if (ret)
				{
					this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
					{
						try
						{
							disableBorder.Visibility = Visibility.Hidden;
						}
						catch (Exception ee)
						{
							Func.SystemLogger(Define.LogStatus.Error, this, ee.Message + Environment.NewLine + ee.StackTrace);
						}
					});

					// After a successful unlock a fresh one-shot timer restarts the idle
					// countdown.
					idleTimer = new System.Threading.Timer(new TimerCallback(this.ResetTimer), null, idleTimeout, 0);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.Error, this, ex.Message);
				Func.SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
			}
		}

		/// <summary>
		/// Stores the Base64 MD5 digest of the UTF-8 bytes in IdlePwd, the same encoding
		/// PreferenceWindow writes.
		/// </summary>
		public void SetPassword(string pwd)
		{
			password = pwd;

			var md5 = System.Security.Cryptography.MD5.Create();
			byte[] bytes = Encoding.UTF8.GetBytes(password);
			string md5pwd = Convert.ToBase64String(md5.ComputeHash(bytes));

			Func.SetAppCommonProperty("IdlePwd", md5pwd);
		}

		/// <summary>
		/// Change re-arms a pending timer with the new length at once, even while the block window
		/// is open.
		/// </summary>
		public void SetIdleTime(int time)
		{
			idleTimeout = time;
			Func.SetAppCommonProperty("IdleTime", idleTimeout.ToString());
			if (idleTimer != null)
			{
				idleTimer.Change(idleTimeout, 0);
			}
		}

		/// <summary>
		/// Setting the flag lets mouse moves keep re-arming the timer; a pending timer isn't
		/// restarted while the block window shows.
		/// </summary>
		public void StartTimer()
		{
			if(idleTimer == null)
			{
				idleTimer = new Timer(new TimerCallback(this.ResetTimer), null, idleTimeout, 0);
			}
			else 
			{
				if (!showingBlockWin)
				{
					idleTimer.Change(idleTimeout, 0);
				}
			}

			Func.SetAppCommonProperty("EnableIdleTimer", "1");
		}

		/// <summary>
		/// Clearing the flag also stops MainWindow_MouseMove from creating a new timer.
		/// </summary>
		public void StopTimer()
		{
			Func.SystemLogger(Define.LogStatus.Debug, this, "Dispose 3");
			if (idleTimer != null)
			{
				idleTimer.Dispose();
				idleTimer = null;
			}

			Func.SetAppCommonProperty("EnableIdleTimer", "0");
		}

		/// <summary>
		/// Shows the block window on demand, with the same steps and result handling as ResetTimer.
		/// </summary>
		public void BlockWindow()
		{
			Func.SystemLogger(Define.LogStatus.Debug, this, "Dispose 2");
            if (idleTimer != null)
            {
                idleTimer.Dispose();
                idleTimer = null;
            }
			
			bool ret = false;
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
			{
				try
				{
					disableBorder.Visibility = Visibility.Visible;


					BlockWindow win = new BlockWindow();
					win.Owner = Application.Current.MainWindow;
					showingBlockWin = true;
					Func.SetAppCommonProperty("BlockStatus", "1");
					win.ShowDialog();
					if (win.DialogResult.HasValue)
					{
						ret = win.DialogResult.Value;
					}
				}
				catch (Exception ee)
				{
					Func.SystemLogger(Define.LogStatus.Error, this, ee.Message + Environment.NewLine + ee.StackTrace);
				}
			}).Wait();

			showingBlockWin = false;
			if (ret)
			{
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
				{
					try
					{
						disableBorder.Visibility = Visibility.Hidden;
					}
					catch (Exception ee)
					{
						Func.SystemLogger(Define.LogStatus.Error, this, ee.Message + Environment.NewLine + ee.StackTrace);
					}
				});

				idleTimer = new System.Threading.Timer(new TimerCallback(this.ResetTimer), null, idleTimeout, 0);
			}
			
		}

		/// <summary>
		/// The mouse handler is detached so mouse moves can't re-arm the timer while the settings
		/// dialog is open, and it is attached again after the dialog closes.
		/// </summary>
		public void ShowSettingWindow()
		{
			try
			{
				Application.Current.MainWindow.MouseMove -= MainWindow_MouseMove;
				disableBorder.Visibility = Visibility.Visible;
				PreferenceWindow win = new PreferenceWindow();
				win.Owner = Application.Current.MainWindow;
				win.ShowDialog();
				// True means the timer was enabled and saved; IdleTime then holds milliseconds,
				// and a new timer with that length replaces the old one.
				if (win.DialogResult != null && win.DialogResult == true)
				{
					idleTimeout = long.Parse(Func.GetAppCommonProperty("IdleTime","").ToString());

					if (idleTimer != null)
					{
						idleTimer.Dispose();
					}
					idleTimer = new System.Threading.Timer(new TimerCallback(this.ResetTimer), null, idleTimeout, 0);
				}
				Application.Current.MainWindow.MouseMove += MainWindow_MouseMove;
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.Error, this, ex.Message);
				Func.SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
			}
		}
	}
}
