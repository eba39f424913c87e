/*
 * Defines small event-argument classes for viewer state, zoom, printing, page index and selection;
 * their constructors and accessors are internal, so only code in this assembly can create and fill
 * them before raising an event.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters;

public class ViewerStateEventArgs : EventArgs
{
	private bool _Enabled;
	private bool _Flag1;
	private bool _Flag2;
	private bool _Flag3;

	internal ViewerStateEventArgs()
	{
	}
	internal bool Enabled
	{
		get
		{
			return _Enabled;
		}
		set
		{
			_Enabled = value;
		}
	}
}

public class ZoomChangedEventArgs : EventArgs
{
	private ceTe.BelleTor.Viewer.Zoom _ZoomMode;
	private float _ZoomFactor;

	internal float ZoomFactor
	{
		get
		{
			return _ZoomFactor;
		}
		set
		{
			_ZoomFactor = value;
		}
	}
	/// <summary>
	/// Neither zoom value is set by the constructor, so both keep their defaults until the raiser
	/// assigns them.
	/// </summary>
	internal ceTe.BelleTor.Viewer.Zoom ZoomMode
	{
		get
		{
			return _ZoomMode;
		}
		set
		{
			_ZoomMode = value;
		}
	}
	internal ZoomChangedEventArgs()
	{
	}
}

public class PrintStateEventArgs : EventArgs
{
	private bool _IsPrinting;
	private bool _Flag1;
	private bool _Flag2;

	internal PrintStateEventArgs()
	{
	}
	internal bool IsPrinting
	{
		get
		{
			return _IsPrinting;
		}
		set
		{
			_IsPrinting = value;
		}
	}
}

public class PageIndexEventArgs : EventArgs
{
	private int _PageIndex;

	internal PageIndexEventArgs()
	{
	}
	/// <summary>
	/// Defaults to zero until set, indistinguishable from an explicit zero.
	/// </summary>
	internal int PageIndex
	{
		get
		{
			return _PageIndex;
		}
		set
		{
			_PageIndex = value;
		}
	}
}

public class SelectionEventArgs : EventArgs
{
	private bool _Selected;
	private bool _Flag1;

	internal SelectionEventArgs()
	{
	}
	internal bool Selected
	{
		get
		{
			return _Selected;
		}
		set
		{
			_Selected = value;
		}
	}
}
