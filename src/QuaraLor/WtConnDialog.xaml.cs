/*
 * Owned modal prompt. OK sets DialogResult true, which closes it, and Answer returns the text box
 * contents as typed.
 */
using System.Windows;

namespace QuaraLor
{
	public partial class WtConnDialog : Window
	{
		public WtConnDialog(Window owner)
		{
			InitializeComponent();
			Owner = owner;
		}

		public string Answer
		{
			get { return wtConnDialogTxtAnswer.Text; }
		}

		private void btnDialogOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
