/*
 * Owned modal prompt. OK sets DialogResult true, which closes it, and Answer returns whatever the
 * text box holds.
 */
using System.Windows;

namespace QuaraLor
{
	public partial class LpDialog : Window
	{
		public LpDialog(Window owner)
		{
			InitializeComponent();
			Owner = owner;
		}

		public string Answer
		{
			get { return lpDialogTxtAnswer.Text; }
		}

		private void btnDialogOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
