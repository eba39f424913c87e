using System;

namespace ceTe.BelleTor.Viewer
{
	/// <summary>
	/// Stores any required information to execute the action.
	/// </summary>
	public class RemoteGoToAction : Action
	{
		/// <summary>
		/// Null until the internal setter assigns a path.
		/// </summary>
		private string _FilePath;
		/// <summary>
		/// Raw native pointers: they are only valid while the native memory they point to stays
		/// alive.
		/// </summary>
		private unsafe void* _RemoteDestination;
		private unsafe void* _RemoteNamedDestination;

		/// <summary>
		/// The file to navigate to, passed in ex: "myfilename.pdf"
		/// </summary>
		public string FilePath
		{
			get { return _FilePath; }
			internal set { _FilePath = value; }
		}

		/// <summary>
		/// Internal, unsafe and settable, so only code in this assembly compiled with unsafe
		/// enabled can read or change the destination.
		/// </summary>
		internal unsafe void* RemoteDestination
		{
			get { return _RemoteDestination; }
			set { _RemoteDestination = value; }
		}
	}
}
