namespace ceTe.BelleTor.Viewer
{
	using System;
	using Microsoft.VisualC;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Drawing.Text;

	/// <summary>
	/// This class provides properties that provide information about PdfViewer MouseDown() and MouseUp() mouse events.
	/// </summary>
	public class PdfViewerMouseEventArgs : EventArgs
	{
		private MouseButtons _Button;
		private int _Clicks;
		private Point _Location;
		private int _X;
		private int _Y;
		private int _PageIndex; 
		private int _PageX;
		private int _PageY;

		/// <summary>
		/// Gets which mouse button was pressed.
		/// </summary>
		public MouseButtons Button
		{
			get
			{
				return _Button;
			}
		}

		/// <summary>
		/// Gets the number of times the mouse button was pressed and released.
		/// </summary>
		public int Clicks
		{
			get
			{
				return _Clicks;
			}
		}

		/// <summary>
		/// Gets the location of the mouse during the generating mouse event.
		/// </summary>
		public Point Location
		{
			get
			{
				return _Location;
			}
			internal set
			{
				_Location = value;
				_X = value.X;
				_Y = value.Y;
			}
		}

		/// <summary>
		/// Gets the x-coordinate of the mouse during the generating mouse event.
		/// </summary>
		public int X
		{
			get
			{
				return _X;
			}
			internal set
			{
				_X = value;
				_Location.X = value;
			}
		}

		/// <summary>
		/// Gets the y-coordinate of the mouse during the generating mouse event.
		/// </summary>
		public int Y
		{
			get
			{
				return _Y;
			}
			internal set
			{
				_Y = value;
				_Location.Y = value;
			}
		}

		/// <summary>
		/// Gets the one-based page number where the mouse button was pressed.
		/// </summary>
		public int PageNumber
		{
			get
			{
				return _PageIndex+1;
			}
		}

		/// <summary>
		/// Gets the x-coordinate of the mouse during the generating mouse event relative to the upper-left corner of the page.
		/// </summary>
		public int PageX
		{
			get
			{
				return this._PageX;
			}
			internal set
			{
				this._PageX = value;
			}
		}

		/// <summary>
		/// Gets the y-coordinate of the mouse during the generating mouse event relative to the upper-left corner of the page.
		/// </summary>
		public int PageY
		{
			get
			{
				return this._PageY;
			}
			internal set
			{
				this._PageY = value;
			}
		}

		internal PdfViewerMouseEventArgs( MouseEventArgs e )
		{
			_Button = e.Button;
			_Clicks = e.Clicks;
			_Location = e.Location;
			this._PageIndex = -1;
			this._PageX = -1;
			this._PageY = -1;
			_X = e.X;
			_Y = e.Y;
		}
		internal PdfViewerMouseEventArgs()
		{
		}

		internal int PageIndex
		{
			get
			{
				return this._PageIndex;
			}
			set
			{
				this._PageIndex = value;
			}
		}

	}
}
