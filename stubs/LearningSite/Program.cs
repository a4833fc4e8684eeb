// Stand-in of the online-learning course site (not the real site): the program that starts Site
// on 127.0.0.1 at the port given (8089 if none) and serves until it is stopped (Ctrl+C).
using System;
using System.Threading;

namespace LearningSite
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8089;
			Site site = new Site();
			site.Start(port);
			Console.WriteLine("Learning site stand-in on 127.0.0.1:{0}: course {1}, user {2}, password {3}",
				port, site.Course.Id, site.Course.Username, site.Course.Password);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
