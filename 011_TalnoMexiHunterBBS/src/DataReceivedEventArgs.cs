using System;

namespace TalnoMex.iHunter.BBS
{
	public class DataReceivedEventArgs : EventArgs
	{
		private string str;
		/// <summary>
		/// Public setter lets listeners replace the received text; null allowed.
		/// </summary>
		public string Data { get => str; set => str = value; }

		public DataReceivedEventArgs(string str)
		{
			Data = str;
		}
	}
}
