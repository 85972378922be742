// Stand-in for the game's server, run as a console program: GameServer PORT
using System;
using System.Threading;

static class Program
{
	static int Main(string[] args)
	{
		int port;
		if (args.Length < 1 || !int.TryParse(args[0], out port))
		{
			Console.Error.WriteLine("usage: GameServer PORT");
			return 2;
		}
		GameServer server = new GameServer();
		server.Start(port);
		Console.WriteLine("GameServer listening on 127.0.0.1:" + port);
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}
}
