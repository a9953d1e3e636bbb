/*
 * Locks the screen until the user enters the password whose MD5 hash, Base64-encoded, equals the
 * stored "IdlePwd" property. The OK button and the Enter key in the password box both run the same
 * check; a match sets "BlockStatus" to "0" and closes the dialog with true.
 */
using I4Framework;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IdleTimer
{
	/// <summary>
	/// Interaction logic for BlockWindow.xaml
	/// </summary>
	public partial class BlockWindow : Window
	{
		public BlockWindow()
		{
			try
			{
				InitializeComponent();
				btn_ok.Click += new System.Windows.RoutedEventHandler(btn_ok_Click);
				passwordBox.KeyDown += new KeyEventHandler(passwordBox_KeyDown);
				// Focus is set on Loaded so the user can type the password as soon as the window
				// appears.
				this.Loaded += BlockWindow_Loaded;
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.Error, this, ex.Message);
				Func.SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
			}
		}

		private void BlockWindow_Loaded(object sender, RoutedEventArgs e)
		{
			this.passwordBox.Focus();
		}

		private void passwordBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return || e.Key == Key.Return)
			{
				// Passing null event args is fine because btn_ok_Click never reads them.
				btn_ok_Click(sender, null);
			}
		}

		private void btn_ok_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				var md5 = System.Security.Cryptography.MD5.Create();
				byte[] bytes = Encoding.UTF8.GetBytes(passwordBox.Password);
				string md5pwd = Convert.ToBase64String(md5.ComputeHash(bytes));

				// The stored value must already be a Base64 MD5 hash, or no input can match.
				string pwd = Func.GetAppCommonProperty("IdlePwd", "").ToString();

				if (md5pwd == pwd)
				{
					Func.SetAppCommonProperty("BlockStatus", "0");
					// Setting DialogResult ends ShowDialog and returns true to the caller.
					this.DialogResult = true;
				}
				else
				{
					txtBlock1.Text = Func.GetResource("IdleTimer.k003", "Wrong password. Enter again.").ToString();
					// The box is cleared so the next try starts empty.
					passwordBox.Password = "";
				}
			}
			catch(Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.Error, this, ex.Message);
				Func.SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
			}
		}
	}
}
