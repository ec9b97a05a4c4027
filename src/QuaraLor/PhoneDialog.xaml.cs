/*
 * Owned modal prompt. OK sets DialogResult true to close it, and Answer returns the text typed
 * into the box.
 */
using System.Windows;

namespace QuaraLor
{
	public partial class PhoneDialog : Window
	{
		public PhoneDialog(Window owner)
		{
			InitializeComponent();
			Owner = owner;
		}

		public string Answer
		{
			get { return phoneDialogTxtAnswer.Text; }
		}

		private void btnDialogOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
