using System;
using System.IO;
using System.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.TechArt.RemoteConnection;
using ragCore;
using Xunit;

namespace FrontEnd.Tests.rag
{
    [Collection("game stand-in")]
    public class RemoteConnectionTests
    {
        private const string Overrides = "Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/";

        [Fact]
        public void WidgetsAreWrittenToTheGameAndReadBack()
        {
            using (StandIn game = new StandIn())
            using (RemoteConnection connection = new RemoteConnection())
            {
                Assert.True(connection.IsConnected());
                Assert.True(connection.WriteBoolWidget(Overrides + "Override Cam", true));
                Assert.True(connection.WriteStringWidget("Cut Scene Debug/Cut Scenes", "intro"));
                Assert.True(connection.WriteIntWidget("Cut Scene Debug/Current Scene/Play Back/Current Frame", 42));
                Assert.True(connection.WriteFloatWidget(Overrides + "Cam FOV", 60f));
                Assert.True(connection.WriteComboSelectedWidget("Example/Quality", 2));
                Assert.True(connection.WriteVector3Widget(Overrides + "Cam Position", new[] { 1f, 2f, 3f }));
                Assert.True(connection.WriteDataWidget("Cut Scene Debug/Current Scene/Cutscene Data", new MemoryStream(new byte[] { 1, 2, 3 })));
                Assert.True(connection.PressButton("Renderer/Create Renderer widgets"));
                Assert.True(connection.SendVCRCommand("Cut Scene Debug/Current Scene/Play Back/Playback", "play"));
                connection.SendSyncCommand();

                game.WaitFor("SET " + Overrides + "Override Cam = True");
                game.WaitFor("SET Cut Scene Debug/Cut Scenes = intro");
                game.WaitFor("SET Cut Scene Debug/Current Scene/Play Back/Current Frame = 42");
                game.WaitFor("SET " + Overrides + "Cam FOV = 60");
                game.WaitFor("SET Example/Quality = 2");
                game.WaitFor("SET " + Overrides + "Cam Position = 1 2 3");
                game.WaitFor("SET Cut Scene Debug/Current Scene/Cutscene Data = 3 bytes");
                game.WaitFor("PRESS Renderer/Create Renderer widgets");
                // The "play" command shows up as a USER_6 event on the playback widget.
                game.WaitFor("USER_6 Cut Scene Debug/Current Scene/Play Back/Playback");

                Assert.True(connection.ReadBoolWidget(Overrides + "Override Cam"));
                Assert.Equal("intro", connection.ReadStringWidget("Cut Scene Debug/Cut Scenes"));
                Assert.Equal(42, connection.ReadIntWidget("Cut Scene Debug/Current Scene/Play Back/Current Frame"));
                Assert.Equal(60f, connection.ReadFloatWidget(Overrides + "Cam FOV"));
                Assert.Equal(2, connection.ReadComboSelectedWidget("Example/Quality"));
                // The combo's item names come back from the game in order.
                Assert.Equal(new[] { "Low", "Medium", "High" }, connection.ReadComboListWidget("Example/Quality"));
                Assert.Equal(new[] { 1f, 2f, 3f }, connection.ReadVector3Widget(Overrides + "Cam Position"));
                Stream data;
                Assert.True(connection.ReadDataWidget("Cut Scene Debug/Current Scene/Cutscene Data", out data));
                Assert.Equal(3, data.Length);

                // A console command naming a missing widget returns error text instead of
                // throwing.
                Assert.Equal("widget 'Example/Missing' not found", ragClient.Client.Context.Console.SendCommand("widget \"Example/Missing\" x"));
                // Setting the combo to "medium" through the console reads back as "Medium".
                Assert.Equal("Medium", Answer("widget \"Example/Quality\" medium", "widget \"Example/Quality\""));
            }
        }

        /// <summary>
        /// Sends a set command, which must answer with an empty string, then returns the reply to
        /// the get command.
        /// </summary>
        private static string Answer(string set, string get)
        {
            Assert.Equal("", ragClient.Client.Context.Console.SendCommand(set));
            return ragClient.Client.Context.Console.SendCommand(get);
        }

        [Fact]
        public void MissingPathsAndOtherKindsGiveFalseOrDefault()
        {
            using (StandIn game = new StandIn())
            using (RemoteConnection connection = new RemoteConnection())
            {
                // A widget of another kind counts as existing, but pressing it or writing a bool
                // to it fails.
                Assert.False(connection.WidgetExists("Cut Scene Debug/Missing"));
                Assert.True(connection.WidgetExists("Cut Scene Debug/Cut Scenes"));
                Assert.False(connection.PressButton("Cut Scene Debug/Cut Scenes"));
                Assert.False(connection.WriteBoolWidget("Cut Scene Debug/Cut Scenes", true));
                Assert.False(connection.WriteIntWidget("Missing", 1));
                // Reads that cannot be served give defaults: 0 for a float, an empty string, null
                // for a combo list, false for a data widget.
                Assert.Equal(0f, connection.ReadFloatWidget("Cut Scene Debug/Cut Scenes"));
                Assert.Equal("", connection.ReadStringWidget("Missing"));
                Assert.Null(connection.ReadComboListWidget(Overrides + "Cam FOV"));
                Stream data;
                Assert.False(connection.ReadDataWidget("Missing", out data));
                Assert.False(connection.SendVCRCommand("Cut Scene Debug/Current Scene/Play Back/Playback", "stop"));
            }
        }

        [Fact]
        public void ReconnectsAfterTheGameDropped()
        {
            StandIn first = new StandIn();
            using (RemoteConnection connection = new RemoteConnection())
            {
                Assert.True(connection.IsConnected());
                first.Kill();
                for (int i = 0; i < 100 && connection.IsConnected(); i++)
                    Thread.Sleep(50);
                Assert.False(connection.IsConnected());

                using (StandIn second = new StandIn(first.Port))
                using (RemoteConnection again = new RemoteConnection())
                {
                    Assert.True(again.IsConnected());
                    Assert.True(again.WriteIntWidget("Cut Scene Debug/Current Scene/Play Back/Loop End Frame", 7));
                    again.SendSyncCommand();
                    second.WaitFor("SET Cut Scene Debug/Current Scene/Play Back/Loop End Frame = 7");
                }
            }
            // Once both connections are disposed, the widget tree no longer holds the game's
            // widgets.
            Assert.Null(ragClient.Client.BM.FindFirstWidgetFromPath("Cut Scene Debug"));
        }

        [Fact]
        public void ProxyConnectionConnectsDisconnectsAndSeesTheProxyGo()
        {
            using (StandIn game = new StandIn())
            {
                ProxyConnection proxy = new ProxyConnection("test", LogFactory.CreateLog("test"));
                proxy.RemotePort = game.Port;
                // Connecting through a free local port returns a lock for that port; the first
                // proxy gets ID 1, and the lock must be released after disconnecting.
                ProxyLock proxyLock = proxy.ConnectToProxy(StandIn.FreePort());
                Assert.Equal(1, proxy.ProxyUID);
                Assert.Equal(proxyLock.Port, proxy.LocalPort);
                proxy.DisconnectFromProxy();
                proxyLock.Release();
            }
            using (StandIn game = new StandIn())
            {
                ProxyConnection proxy = new ProxyConnection("test", LogFactory.CreateLog("test"));
                proxy.RemotePort = game.Port;
                ManualResetEventSlim lost = new ManualResetEventSlim();
                proxy.ProxyDisconnected += (s, e) => lost.Set();
                ProxyLock proxyLock = proxy.ConnectToProxy(StandIn.FreePort());
                // While the game is alive, no disconnect event may arrive within 700 ms; after the
                // kill it must arrive within 5 s.
                Assert.False(lost.Wait(700));
                game.Kill();
                Assert.True(lost.Wait(5000));
                proxyLock.Release();
            }
        }
    }
}
