using System;
using System.Net;
using System.Net.Sockets;
using ragCore;
using ragWidgets;
using Xunit;

namespace FrontEnd.Tests.rag
{
    /// <summary>
    /// A game end and a client end of a bank, joined by a connected loopback socket pair.
    /// </summary>
    public sealed class RagPipes : IDisposable
    {
        public readonly NamedPipeSocket GameSocket;
        public readonly NamedPipeSocket ClientSocket;
        public readonly BankPipe Game;
        public readonly BankPipe Client;
        public readonly BankRemotePacketProcessor Processor = new BankRemotePacketProcessor();

        public RagPipes()
        {
            // Port 0 lets the system pick a free loopback port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Connecting before AcceptSocket leaves the pending connection in the listener's
            // backlog, so the accept returns at once on this single thread. The other order would
            // wait forever.
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            GameSocket = new NamedPipeSocket(listener.AcceptSocket());
            // Only this one pair is needed, and stopping the listener leaves the accepted socket
            // open.
            listener.Stop();
            ClientSocket = new NamedPipeSocket(client);
            Game = new BankPipe(GameSocket);
            Client = new BankPipe(ClientSocket);
            // Registers the client's handlers on this processor, which Receive uses for every
            // packet.
            ragClient.Client.AddHandlers(Processor);
        }

        /// <summary>
        /// Starts a packet from the game; the caller writes its payload and calls Deliver.
        /// </summary>
        public BankRemotePacket FromGame(BankRemotePacket.EnumPacketType command, int guid, uint id)
        {
            BankRemotePacket packet = new BankRemotePacket(Game);
            packet.Begin(command, guid, id);
            return packet;
        }

        /// <summary>
        /// Starts a CREATE packet from the game with the header every widget reads.
        /// </summary>
        public BankRemotePacket Create(int guid, uint id, uint parent, string title)
        {
            BankRemotePacket packet = FromGame(BankRemotePacket.EnumPacketType.CREATE, guid, id);
            packet.Write_u32(parent);
            packet.Write_const_char(title);
            packet.Write_const_char("memo of " + title);
            packet.Write_const_char("#FF102030");
            packet.Write_bool(false);
            return packet;
        }

        /// <summary>
        /// Sends the game's packet and has the client end receive and handle it.
        /// </summary>
        public void Deliver(BankRemotePacket packet)
        {
            // Each Deliver sends one packet and has the client read and process exactly that one,
            // so tests stay in step without threads.
            Assert.True(packet.Send());
            string error;
            Assert.True(Receive(Client, ClientSocket, out error), error);
        }

        /// <summary>
        /// Returns the processor's result instead of asserting it, so a test can check that a bad
        /// packet is refused.
        /// </summary>
        public bool Receive(BankPipe bank, INamedPipe pipe, out string error)
        {
            BankRemotePacket packet = new BankRemotePacket(bank);
            Assert.True(packet.ReceiveHeader(pipe));
            Assert.True(packet.ReceiveStorage(pipe));
            return Processor.Process(packet, out error);
        }

        /// <summary>
        /// Reads the next packet the client sent to the game.
        /// </summary>
        public BankRemotePacket ToGame()
        {
            BankRemotePacket packet = new BankRemotePacket(Game);
            Assert.True(packet.ReceiveHeader(GameSocket));
            Assert.True(packet.ReceiveStorage(GameSocket));
            packet.Begin();
            return packet;
        }

        public T Find<T>(uint id) where T : Widget
        {
            T widget;
            string error;
            Assert.True(Client.RemoteToLocal(id, out widget, out error), error);
            return widget;
        }

        public void Dispose()
        {
            GameSocket.Close();
            ClientSocket.Close();
        }
    }
}
