/*
 * Drives the rag proxy handshake over an in-memory pair of pipes: the test writes packets on the
 * game side and DoHandshake reads them on the client side. A good exchange is a 2.0 handshake
 * packet, the app count, index-prefixed name, pipe, platform and build strings, and an empty
 * END_OUTPUT packet; a different version is refused, and silence ends in a timeout.
 */
using System;
using LORVIVIO.Base.Logging;
using ragClient;
using ragCore;
using Xunit;

namespace FrontEnd.Tests.rag
{
    public class HandshakeTests
    {
        /// <summary>
        /// Opens a packet whose command is the packet type, lets the caller write the payload, and
        /// requires the send to succeed.
        /// </summary>
        private static void Send(INamedPipe pipe, ProxyHandshake.EnumPacketType type, Action<RemotePacket> write)
        {
            RemotePacket packet = new RemotePacket(pipe);
            packet.Begin((int)type, 0, 0);
            write(packet);
            Assert.True(packet.Send());
        }

        /// <summary>
        /// These packets carry a u32 index, always 0 here, before their string.
        /// </summary>
        private static void SendIndexed(INamedPipe pipe, ProxyHandshake.EnumPacketType type, string text)
        {
            Send(pipe, type, packet => { packet.Write_u32(0); packet.Write_const_char(text); });
        }

        [Fact]
        public void GoodHandshakeIsRead()
        {
            using (RagPipes p = new RagPipes())
            {
                Send(p.GameSocket, ProxyHandshake.EnumPacketType.HANDSHAKE, packet => packet.Write_float(2.0f));
                Send(p.GameSocket, ProxyHandshake.EnumPacketType.NUM_APPS, packet => { packet.Write_u32(1); packet.Write_u32(0); });
                SendIndexed(p.GameSocket, ProxyHandshake.EnumPacketType.APP_NAME, "game.exe");
                SendIndexed(p.GameSocket, ProxyHandshake.EnumPacketType.PIPE_NAME_BANK, "bank_0");
                SendIndexed(p.GameSocket, ProxyHandshake.EnumPacketType.PIPE_NAME_OUTPUT, "output_0");
                SendIndexed(p.GameSocket, ProxyHandshake.EnumPacketType.PLATFORM_INFO, "x64");
                SendIndexed(p.GameSocket, ProxyHandshake.EnumPacketType.BUILD_CONFIG, "Release");
                Send(p.GameSocket, ProxyHandshake.EnumPacketType.END_OUTPUT, packet => { });

                ProxyHandshake.HandshakeResult result = new ProxyHandshake.HandshakeResult();
                bool timedOut;
                // DoHandshake fills the result passed by ref with the strings sent above.
                Assert.True(ProxyHandshake.DoHandshake(p.ClientSocket, LogFactory.CreateLog("test"), out timedOut, ref result));
                Assert.False(timedOut);
                Assert.Equal("game.exe", result.Path);
                Assert.Equal("bank_0", result.PipeNameBank.ToString());
                Assert.Equal("output_0", result.PipeNameOutput.ToString());
                Assert.Equal("x64", result.PlatformString);
                Assert.Equal("Release", result.BuildConfigString);
                // A successful handshake also leaves the loopback address in Sensor's static
                // field.
                Assert.Equal("127.0.0.1", Sensor.MainApplicationIpAddress);
            }
        }

        [Fact]
        public void OtherVersionIsRefusedAndSilenceTimesOut()
        {
            using (RagPipes p = new RagPipes())
            {
                ProxyHandshake.HandshakeResult result = new ProxyHandshake.HandshakeResult();
                bool timedOut;
                // A 1.5 handshake is refused at once, so the call fails without timing out.
                Send(p.GameSocket, ProxyHandshake.EnumPacketType.HANDSHAKE, packet => packet.Write_float(1.5f));
                Assert.False(ProxyHandshake.DoHandshake(p.ClientSocket, LogFactory.CreateLog("test"), out timedOut, ref result));
                Assert.False(timedOut);

                // Nothing more is sent, so this call fails with timedOut set.
                Assert.False(ProxyHandshake.DoHandshake(p.ClientSocket, LogFactory.CreateLog("test"), out timedOut, ref result));
                Assert.True(timedOut);
            }
        }
    }
}
