/*
 * Shows a modal about dialog: Show creates it with an optional owner, puts a fixed label and the
 * assembly's revision number in Msg1, and returns ShowDialog's result, which the Yes and Close
 * buttons set to true or false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using Microsoft.Win32;

namespace Solredex.CC
{
	/// <summary>
	/// AboutWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class AboutWindow
	{
		protected AboutWindow()
		{
			InitializeComponent();
			Loaded += AboutWindow_Loaded;
			YesButton.Click += YesButton_Click;
			CloseButton.Click += CloseButton_Click;
		}

		// Windowが開かれたら
		public void AboutWindow_Loaded(object sender, RoutedEventArgs e)
		{
        }
        // Window生成からダイアログ処理
        public static bool? Show(Window owner = null)
		{
			AboutWindow cd = new AboutWindow() { Owner = owner };
			string ver = Assembly.GetExecutingAssembly().GetName().Version.Revision.ToString();
			cd.Msg1.Text = "CC2013 beta4" + "(" + ver + ")";
            return cd.ShowDialog();
		}

		private void YesButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void MessageWindow_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// DragMove needs the left mouse button held down, so it runs on left-button-down.
			DragMove();
		}

	}
}
