using System;
using System.Windows.Input;

namespace QuaraLor
{
	/// <summary>
	/// Shows the wait cursor until disposed, then puts the previous one back.
	/// </summary>
	public class WaitCursor : IDisposable
	{
		private Cursor previousCursor;

		public WaitCursor()
		{
			previousCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Cursors.Wait;
		}

		public void Dispose()
		{
			Mouse.OverrideCursor = previousCursor;
		}
	}
}
