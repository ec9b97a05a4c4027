using System;
using System.Windows;
using System.Windows.Controls;

namespace QuaraLor
{
	/// <summary>
	/// One radio button per entry of MainWindow.TagMatchPrefInd; Answer is the chosen index.
	/// </summary>
	public partial class TagMatchDialog : Window
	{
		public string Answer;

		public TagMatchDialog(Window owner, string question, string currentMatch)
		{
			InitializeComponent();
			Owner = owner;
			tagMatchDialogLblQuestion.Content = question;
			int current = Convert.ToInt32(currentMatch, 16);
			// In decimal, as MainWindow reads it back, so OK with no choice keeps the current byte.
			Answer = current.ToString();
			for (int i = 0; i < MainWindow.TagMatchPrefInd.Length; i++)
			{
				tagMatchDialogChoices.Children.Add(new RadioButton() { Content = MainWindow.TagMatchPrefInd[i], Tag = i.ToString(), IsChecked = i == current, Margin = new Thickness(2) });
			}
		}

		private void btnDialogOk_Click(object sender, RoutedEventArgs e)
		{
			foreach (RadioButton choice in tagMatchDialogChoices.Children)
			{
				if (choice.IsChecked == true)
					Answer = choice.Tag.ToString();
			}
			DialogResult = true;
		}
	}
}
