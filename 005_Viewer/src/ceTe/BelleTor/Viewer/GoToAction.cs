/*
 * Stores a navigation target as a zero-based page index and an unmanaged destination pointer, both
 * set only internally.
 */
using System;



namespace ceTe.BelleTor.Viewer
{
	public class GoToAction : Action
	{
		public int PageNumber
		{
			get
			{
				// One-based: index 0 yields page 1.
				return this.pageIndex + 1;
			}
		}

		internal unsafe void* Destination
		{
			get
			{
				return this.destination;
			}
			set
			{
				this.destination = value;
			}
		}

		internal int PageIndex
		{
			get
			{
				return this.pageIndex;
			}
			set
			{
				this.pageIndex = value;
			}
		}

		private int pageIndex;

		private unsafe void* destination;
	}
}
