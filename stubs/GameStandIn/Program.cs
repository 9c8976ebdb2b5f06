// Stand-in for the game: its RAG side (RagGame). It exits by itself when its RAG client goes away.
using System;
using ragClient;

namespace GameStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            new RagGame().Run(Client.ProxyPort);
            return 0;
        }
    }
}
