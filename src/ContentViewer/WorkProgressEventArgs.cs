using System;

namespace ContentViewer
{
	/// <summary>
	/// Custom event data for references/Update with progress window.
	/// </summary>
	public class WorkProgressEventArgs : EventArgs
	{
		private int _currentItem;
		private int _totalItems;

		
		/// <summary>
		/// No range check is made; the current item may exceed the total.
		/// </summary>
		public WorkProgressEventArgs(int intCurrentItem, int intTotalItem)
		{
			_currentItem = intCurrentItem;
			_totalItems  = intTotalItem;
		}

	
		public int CurrentItem
		{
			get	{return _currentItem; }
			set	{ _currentItem = value;}
		}

		public int TotalItems
		{
			get	{return _totalItems; }
			set	{ _totalItems = value;}
		}


	}
}
