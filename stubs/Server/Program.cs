// Stands in for the game server's start: `Server --port N --data file.json [--assets dir]`.
using System;
using System.Threading;

namespace Server
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 0;
            string data = null, assets = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--assets") assets = args[i + 1];
            }
            GameServer server = new GameServer(data, assets);
            server.Start(port);
            Console.WriteLine("server on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
