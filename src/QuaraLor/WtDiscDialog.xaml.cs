/*
 * Owned modal prompt. OK sets DialogResult true to close it, and Answer hands back the text box
 * contents unchanged.
 */
using System.Windows;

namespace QuaraLor
{
	public partial class WtDiscDialog : Window
	{
		public WtDiscDialog(Window owner)
		{
			InitializeComponent();
			Owner = owner;
		}

		public string Answer
		{
			get { return wtDiscDialogTxtAnswer.Text; }
		}

		private void btnDialogOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
