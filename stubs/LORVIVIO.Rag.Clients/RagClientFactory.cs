// Stand-in for the maker's RAG client library (LORVIVIO.Rag.Clients): game connections and widget
// clients, handing on to ragClient.Client and LORVIVIO.TechArt.RemoteConnection.
using System;
using System.Collections.Generic;
using LORVIVIO.TechArt.RemoteConnection;
using ragCore;

namespace LORVIVIO.Rag.Clients
{
    /// <summary>
    /// Finds running games and creates clients for their widgets.
    /// </summary>
    public static class RagClientFactory
    {
        /// <summary>
        /// Sets up the RAG connection and returns the game it reached (the handshake's master
        /// application is the default connection); none when no game answers.
        /// </summary>
        public static IEnumerable<GameConnection> GetGameConnections()
        {
            ragClient.Client.ConsoleOnly = false;
            ragClient.Client.SetupConnection();
            List<GameConnection> connections = new List<GameConnection>();
            if (ragClient.Client.Context.Console.IsConnected())
                connections.Add(new GameConnection(ragClient.Client.Handshake.MasterIndex == 0));
            return connections;
        }

        /// <summary>
        /// A client for the widgets of the game.
        /// </summary>
        public static WidgetClient CreateWidgetClient(GameConnection connection)
        {
            return new WidgetClient();
        }
    }

    /// <summary>
    /// A RemoteConnection under the name the tools use.
    /// </summary>
    public class WidgetClient : RemoteConnection
    {
        /// <summary>
        /// Waits until every change sent before has reached the game.
        /// </summary>
        public void SendSyncCommand(int index)
        {
            SendSyncCommand();
        }
    }
}
