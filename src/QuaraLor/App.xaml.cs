using System.Windows;

namespace QuaraLor
{
	public partial class App : Application
	{
	}
}
