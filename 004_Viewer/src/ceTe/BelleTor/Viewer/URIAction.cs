using System;

namespace ceTe.BelleTor.Viewer
{
	/// <summary>
	/// Stores any required information to execute the action.
	/// </summary>
	public class URIAction : Action
	{
		/// <summary>
		/// Only this assembly can set the address, through the internal setter.
		/// </summary>
		private string _URI;

		/// <summary>
		/// The URI to be redirected to ex: "www.something.com"
		/// </summary>
		public string URIpath
		{
			// Returns null until the address has been set.
			get { return _URI; }
			internal set { _URI = value; }
		}

	}
}
