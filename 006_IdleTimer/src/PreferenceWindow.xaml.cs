/*
 * Lets the user turn the idle lock on or off and, when turning it on, set its password and
 * timeout. The values go into Func's common properties, where MainControl reads them. This window
 * also hides MainControl's static overlay and disposes its static timer directly. A DialogResult
 * of true means the lock was enabled and saved, and false means cancelled or disabled.
 */
using I4Framework;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace IdleTimer
{
	/// <summary>
	/// Interaction logic for PreferenceWindow.xaml
	/// </summary>
	public partial class PreferenceWindow : Window
	{
		public PreferenceWindow()
		{
			InitializeComponent();

			// The Checked handlers are attached only after the initial selection, so setting it
			// doesn't clear or toggle the inputs.
			this.btn_ok.Click += new System.Windows.RoutedEventHandler(this.btn_ok_Click);
			this.btn_no.Click += new System.Windows.RoutedEventHandler(this.btn_no_Click);
			if (Func.GetAppCommonProperty("EnableIdleTimer", "0").ToString() == "1")
			{
				radioButton1.IsChecked = true;
			}
			else
			{
				radioButton2.IsChecked = true;
			}
			radioButton1.Checked += new System.Windows.RoutedEventHandler(this.radioButton1_Checked);
			radioButton2.Checked += new System.Windows.RoutedEventHandler(this.radioButton2_Checked);
		}

		/// <summary>
		/// Disabling clears and locks the inputs, since only the enable path reads them.
		/// </summary>
		private void radioButton2_Checked(object sender, RoutedEventArgs e)
		{
			passwordBox.Password = "";
			passwordBox.IsEnabled = false;
			intUpDown_time.IsEnabled = false;
		}

		private void radioButton1_Checked(object sender, RoutedEventArgs e)
		{
			passwordBox.Password = "";
			passwordBox.IsEnabled = true;
			intUpDown_time.IsEnabled = true;
		}

		private void btn_no_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			MainControl.disableBorder.Visibility = Visibility.Hidden;
			this.DialogResult = false;
		}

		/// <summary>
		/// On the enable path an empty password or time stops the save and shows a message, leaving
		/// the dialog open.
		/// </summary>
		private void btn_ok_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (radioButton1.IsChecked == true)
			{
				string pwd = passwordBox.Password;
				if (pwd == "")
				{
					text_msg.Text = Func.GetResource("IdleTimer.k009", "Invalid password.").ToString();
					return;
				}
				else
				{
					// Only the Base64 MD5 digest of the UTF-8 password is stored, matching
					// MainControl.SetPassword.
					var md5 = System.Security.Cryptography.MD5.Create();
					byte[] bytes = Encoding.UTF8.GetBytes(pwd);
					string md5pwd = Convert.ToBase64String(md5.ComputeHash(bytes));
					Func.SetAppCommonProperty("IdlePwd", md5pwd);
					
					if (!intUpDown_time.Value.HasValue)
					{
						text_msg.Text = Func.GetResource("IdleTimer.k010", "Invalid time value.").ToString();
						return;
					}
					// Converts minutes to milliseconds for the timer: 5 becomes 5 × 60 × 1000 =
					// 300000.
					int value = intUpDown_time.Value.Value * 60 * 1000;
					Func.SetAppCommonProperty("IdleTime", value.ToString());
					
					Func.SetAppCommonProperty("EnableIdleTimer", "1");

					MainControl.disableBorder.Visibility = Visibility.Hidden;
					this.DialogResult = true;
				}
			}
			else
			{
				// Disabling disposes the shared timer and returns false, so ShowSettingWindow
				// creates no new one and mouse moves don't re-arm it.
				Func.SetAppCommonProperty("EnableIdleTimer", "0");
				if (MainControl.idleTimer != null)
				{
					MainControl.idleTimer.Dispose();
					MainControl.idleTimer = null;
				}

				MainControl.disableBorder.Visibility = Visibility.Hidden;
				this.DialogResult = false;
			}
		}
	}
}
