using System.ComponentModel;

namespace QuaraLor
{
	/// <summary>
	/// The window's DataContext; the status line is bound to BoxStatus.
	/// </summary>
	public class BoundItems : INotifyPropertyChanged
	{
		private connst boxStatus;

		public event PropertyChangedEventHandler PropertyChanged;

		public connst BoxStatus
		{
			get { return boxStatus; }
			set
			{
				boxStatus = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BoxStatus)));
			}
		}
	}
}
