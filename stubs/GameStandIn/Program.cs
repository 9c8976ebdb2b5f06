// Stand-in for the game: its RAG side (RagGame) and its REST service (RestGame).
// Usage: GameStandIn [outgoingChanges.xml]. The RAG proxy port is LORVIVIO_RAG_PROXY_PORT, the REST
// port LORVIVIO_GAME_REST_PORT (default 8080). It exits by itself when its RAG client goes away.
using System;
using System.Threading;
using ragClient;

namespace GameStandIn
{
    static class Program
    {
        public const string REST_PORT_VARIABLE = "LORVIVIO_GAME_REST_PORT";

        static int Main(string[] args)
        {
            int restPort;
            if (!int.TryParse(Environment.GetEnvironmentVariable(REST_PORT_VARIABLE), out restPort))
                restPort = 8080;
            RestGame rest = new RestGame(args.Length > 0 ? args[0] : null);
            new Thread(() => rest.Run(restPort)) { IsBackground = true }.Start();
            new RagGame().Run(Client.ProxyPort);
            return 0;
        }
    }
}
