/*
 * Carries a file path that anyone can read but only this assembly can set.
 */
using System;


namespace ceTe.BelleTor.Viewer
{
	public class LaunchAction : Action
	{
		public string FilePath
		{
			get
			{
				return this.filePath;
			}
			internal set
			{
				this.filePath = value;
			}
		}

		private string filePath;
	}
}
