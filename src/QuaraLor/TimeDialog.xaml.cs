/*
 * Owned prompt prefilled with the local time. OK sets DialogResult true, and Answer returns the
 * edited text.
 */
using System;
using System.Globalization;
using System.Windows;

namespace QuaraLor
{
	public partial class TimeDialog : Window
	{
		public TimeDialog(Window owner)
		{
			InitializeComponent();
			Owner = owner;
			// Invariant culture keeps ':' and '/' literal whatever the user's locale is.
			timeDialogTxtAnswer.Text = DateTime.Now.ToString("HH:mm:ss MM/dd/yy", CultureInfo.InvariantCulture);
		}

		public string Answer
		{
			get { return timeDialogTxtAnswer.Text; }
		}

		private void btnDialogOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
