using System;

namespace TalnoMex.iHunter.Plugins.BBS
{
	public class DataReceivedEventArgs : EventArgs
	{
		private byte[] data;
		/// <summary>
		/// The received bytes, undecoded. Public setter lets listeners replace them; null allowed.
		/// </summary>
		public byte[] Data { get => data; set => data = value; }

		public DataReceivedEventArgs(byte[] data)
		{
			Data = data;
		}
	}
}
