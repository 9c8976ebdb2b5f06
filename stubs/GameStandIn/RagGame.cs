// Stand-in for the game and its RAG proxy: answers the proxy's JSON, connects back to the
// client, sends the handshake and its widget tree, applies and prints the client's changes,
// answers sync, and captures a few frames when a cutscene is started with capture on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using ragClient;
using ragCore;
using ragWidgets;

namespace GameStandIn
{
    /// <summary>
    /// One widget of the game's bank.
    /// </summary>
    class GameWidget
    {
        public uint Id;
        public int Guid;
        public string Path;
        public object Value;
    }

    class RagGame
    {
        private const string StartCutscene = "Cut Scene Debug/Start or End Selected Cut scene";
        private const string ContinuousCapture = "Renderer/Post FX/Continuous Frame Capture/Continuous Frame Capture";
        private const string UseCutsceneName = "Renderer/Post FX/Continuous Frame Capture/Use cutscene name for path";
        private const string CutsceneList = "Cut Scene Debug/Cut Scenes";

        private readonly Dictionary<uint, GameWidget> m_Widgets = new Dictionary<uint, GameWidget>();
        private readonly Dictionary<string, GameWidget> m_ByPath = new Dictionary<string, GameWidget>();
        private readonly List<BankRemotePacket> m_Creates = new List<BankRemotePacket>();
        private BankPipe m_Bank;

        /// <summary>
        /// Waits for the client on the proxy port and serves it; returns when the client went away.
        /// </summary>
        public void Run(int proxyPort)
        {
            TcpListener proxy = new TcpListener(IPAddress.Loopback, proxyPort);
            proxy.Start();
            Console.WriteLine("RAG proxy listening on {0}", proxyPort);
            TcpClient control = proxy.AcceptTcpClient();
            NetworkStream stream = control.GetStream();
            JsonNode connect = ReadJson(stream);
            Reply(stream, "{\"connect\":\"ok\",\"uid\":1}");
            new Thread(() => ServeProxy(control, stream)) { IsBackground = true }.Start();

            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Parse((string)connect["hostname"]), (int)connect["port"]);
            NamedPipeSocket pipe = new NamedPipeSocket(socket);
            m_Bank = new BankPipe(pipe);
            SendHandshake(pipe);
            BuildTree();
            foreach (BankRemotePacket create in m_Creates)
                create.Send();
            Console.WriteLine("RAG client connected");

            BankRemotePacket packet = new BankRemotePacket(m_Bank);
            while (packet.ReceiveHeader(pipe) && packet.ReceiveStorage(pipe))
            {
                packet.Begin();
                Apply(packet);
            }
            Console.WriteLine("RAG client gone");
        }

        #region Proxy
        private static JsonNode ReadJson(NetworkStream stream)
        {
            byte[] data = new byte[1024];
            int read = stream.Read(data, 0, data.Length);
            return read <= 0 ? null : JsonNode.Parse(Encoding.ASCII.GetString(data, 0, read));
        }

        private static void Reply(NetworkStream stream, string json)
        {
            byte[] data = Encoding.ASCII.GetBytes(json);
            stream.Write(data, 0, data.Length);
        }

        private static void ServeProxy(TcpClient control, NetworkStream stream)
        {
            try
            {
                JsonNode action;
                while ((action = ReadJson(stream)) != null)
                {
                    if ((string)action["action"] == "disconnect")
                    {
                        Reply(stream, "{\"disconnect\":\"ok\"}");
                        break;
                    }
                }
            }
            catch (IOException)
            {
            }
            control.Close();
        }
        #endregion

        #region Handshake and tree
        private static void SendHandshake(INamedPipe pipe)
        {
            Send(pipe, ProxyHandshake.EnumPacketType.HANDSHAKE, p => p.Write_float(ProxyHandshake.RAG_VERSION));
            Send(pipe, ProxyHandshake.EnumPacketType.NUM_APPS, p => { p.Write_u32(1); p.Write_u32(0); });
            string[,] texts = {
                { "APP_NAME", "game_win64_bankrelease.exe" }, { "APP_VISIBLE_NAME", "Game stand-in" },
                { "PIPE_NAME_BANK", "bank_0" }, { "PIPE_NAME_OUTPUT", "output_0" }, { "PIPE_NAME_EVENTS", "events_0" },
                { "PLATFORM_INFO", "Win64" }, { "BUILD_CONFIG", "BankRelease" } };
            for (int i = 0; i < texts.GetLength(0); i++)
            {
                string text = texts[i, 1];
                Send(pipe, Enum.Parse<ProxyHandshake.EnumPacketType>(texts[i, 0]), p => { p.Write_u32(0); p.Write_const_char(text); });
            }
            Send(pipe, ProxyHandshake.EnumPacketType.END_OUTPUT, p => { });
        }

        private static void Send(INamedPipe pipe, ProxyHandshake.EnumPacketType type, Action<RemotePacket> write)
        {
            RemotePacket packet = new RemotePacket(pipe);
            packet.Begin((int)type, 0, 0);
            write(packet);
            packet.Send();
        }

        private uint Add(int guid, string parentPath, string title, object value, Action<BankRemotePacket> write)
        {
            GameWidget parent;
            m_ByPath.TryGetValue(parentPath ?? "", out parent);
            GameWidget widget = new GameWidget();
            widget.Id = (uint)m_Widgets.Count + 1;
            widget.Guid = guid;
            widget.Path = parent == null ? title : parent.Path + "/" + title;
            widget.Value = value;
            m_Widgets[widget.Id] = widget;
            m_ByPath[widget.Path] = widget;

            BankRemotePacket packet = new BankRemotePacket(m_Bank);
            packet.Begin(BankRemotePacket.EnumPacketType.CREATE, guid, widget.Id);
            packet.Write_u32(parent == null ? 0 : parent.Id);
            packet.Write_const_char(title);
            packet.Write_const_char(null);
            packet.Write_const_char(null);
            packet.Write_bool(false);
            if (write != null)
                write(packet);
            m_Creates.Add(packet);
            return widget.Id;
        }

        private void Group(string parent, string title) { Add(WidgetGroup.GetStaticGUID(), parent, title, null, null); }
        private void Button(string parent, string title) { Add(WidgetButton.GetStaticGUID(), parent, title, null, null); }
        private void Toggle(string parent, string title) { Add(WidgetToggle.GetStaticGUID(), parent, title, false, p => p.Write_bool(false)); }
        private void Text(string parent, string title, string value) { Add(WidgetText.GetStaticGUID(), parent, title, value, p => p.Write_const_char(value)); }

        private void Int(string parent, string title, int value)
        {
            Add(WidgetSliderInt.GetStaticGUID(), parent, title, value, p => { p.Write_s32(value); p.Write_s32(0); p.Write_s32(100000); p.Write_s32(1); });
        }

        private void Float(string parent, string title, float value)
        {
            Add(WidgetSliderFloat.GetStaticGUID(), parent, title, value, p => { p.Write_float(value); p.Write_float(0f); p.Write_float(1000f); p.Write_float(0.1f); p.Write_bool(false); });
        }

        private void Vector(string parent, string title)
        {
            Add(WidgetVector3.GetStaticGUID(), parent, title, "0 0 0", p => { for (int i = 0; i < 3; i++) p.Write_float(0f); p.Write_float(-100000f); p.Write_float(100000f); });
        }

        private void Data(string parent, string title, byte[] data)
        {
            Add(WidgetData.GetStaticGUID(), parent, title, data.Length + " bytes", p => { p.Write_s32(data.Length); p.WriteBytes(data); });
        }

        private void BuildTree()
        {
            const string cuts = "Cut Scene Debug", scene = cuts + "/Current Scene", playBack = scene + "/Play Back";
            const string editing = scene + "/Camera Editing", overrides = editing + "/Camera Overrides";
            const string postFx = "Renderer/Post FX", capture = postFx + "/Continuous Frame Capture";
            Group(null, cuts);
            Text(cuts, "Cut Scenes", "");
            Button(cuts, "Toggle Cut Scene Debug bank");
            Button(cuts, "Start or End Selected Cut scene");
            Group(cuts, "Current Scene");
            Group(scene, "Play Back");
            Add(WidgetVCR.GetStaticGUID(), playBack, "Playback", null, p => { p.Write_u32(0); p.Write_u32((uint)WidgetVCR.EnabledButton.All); });
            Int(playBack, "Current Frame", 0);
            Int(playBack, "Loop End Frame", 0);
            Group(scene, "Camera Editing");
            Group(editing, "Camera Overrides");
            Toggle(overrides, "Override Cam");
            Vector(overrides, "Cam Position");
            Vector(overrides, "Cam Rotation");
            Float(overrides, "Cam FOV", 45f);
            foreach (string plane in new[] { "Near Out Of Focus", "Near In Focus", "Far In Focus", "Far Out Of Focus" })
                Float(overrides, plane + " Dof Plane", 0f);
            Toggle(overrides, "Use Shallow Dof");
            Toggle(overrides, "Use Simple Dof");
            Float(overrides, "Cam Motion Blur", 0f);
            Float(overrides, "Circle of Confusion (Dof Plane Strength)", 0f);
            Toggle(overrides, "Override Cam Using Matrix");
            Data(editing, "Camera Override Data", new byte[16]);
            Data(scene, "Cutscene Data", new byte[16]);
            Group(null, "Renderer");
            Button("Renderer", "Create Renderer widgets");
            Group("Renderer", "Post FX");
            Button(postFx, "Create PostFX widgets");
            Group(postFx, "Continuous Frame Capture");
            foreach (string toggle in new[] { "Use cutscene name for path", "Single Frame Capture", "Continuous Frame Capture", "Wait for cutscene start" })
                Toggle(capture, toggle);
            Group(null, "Camera");
            Button("Camera", "Create camera widgets");
            Group(null, "Debug");
            Text("Debug", "Warp Player x y z h vx vy vz", "");
            Group(null, "Example");
            Add(WidgetTitle.GetStaticGUID(), "Example", "Example widgets", null, null);
            Add(WidgetSeparator.GetStaticGUID(), "Example", "", null, null);
            string[] qualities = { "Low", "Medium", "High" };
            uint combo = Add(Widget.ComputeGUID('c', 'o', 's', '3'), "Example", "Quality", 1, p => { p.Write_s32(1); p.Write_s32(qualities.Length); p.Write_s32(0); });
            for (int i = 0; i < qualities.Length; i++)
            {
                BankRemotePacket item = new BankRemotePacket(m_Bank);
                item.Begin(BankRemotePacket.EnumPacketType.BK_PACKET_COMBO_SEND_STRING, Widget.ComputeGUID('c', 'o', 's', '3'), combo);
                item.Write_s32(i);
                item.Write_const_char(qualities[i]);
                m_Creates.Add(item);
            }
            Add(WidgetMatrix44.GetStaticGUID(), "Example", "Transform", null, p => { for (int i = 0; i < 16; i++) p.Write_float(i % 5 == 0 ? 1f : 0f); p.Write_float(-1000f); p.Write_float(1000f); p.Write_float(0.1f); });
            Add(WidgetTreeList.GetStaticGUID(), "Example", "Tree", null, p => { for (int i = 0; i < 4; i++) p.Write_bool(false); });
        }
        #endregion

        #region Changes
        private void Apply(BankRemotePacket packet)
        {
            if (packet.BankCommand == BankRemotePacket.EnumPacketType.SYNC)
            {
                packet.Send();
                return;
            }
            GameWidget widget;
            if (!m_Widgets.TryGetValue(packet.Id, out widget))
            {
                Console.WriteLine("UNKNOWN widget {0}", packet.Id);
                return;
            }
            if (packet.BankCommand != BankRemotePacket.EnumPacketType.UPDATE)
            {
                Console.WriteLine("{0} {1}", packet.BankCommand, widget.Path);
                return;
            }
            if (widget.Guid == WidgetButton.GetStaticGUID())
            {
                Console.WriteLine("PRESS {0}", widget.Path);
                if (widget.Path == StartCutscene && (bool)m_ByPath[ContinuousCapture].Value)
                    StartCapture();
                return;
            }
            if (widget.Guid == WidgetToggle.GetStaticGUID()) widget.Value = packet.Read_bool();
            else if (widget.Guid == WidgetText.GetStaticGUID()) widget.Value = packet.Read_const_char();
            else if (widget.Guid == WidgetSliderFloat.GetStaticGUID()) widget.Value = packet.Read_float();
            else if (widget.Guid == WidgetVector3.GetStaticGUID()) widget.Value = String.Format("{0} {1} {2}", packet.Read_float(), packet.Read_float(), packet.Read_float());
            else if (widget.Guid == WidgetData.GetStaticGUID()) widget.Value = packet.Read_s32() + " bytes";
            else widget.Value = packet.Read_s32();
            Console.WriteLine("SET {0} = {1}", widget.Path, widget.Value);
        }

        private void StartCapture()
        {
            string folder = "x:/framecap";
            if ((bool)m_ByPath[UseCutsceneName].Value)
                folder += "/" + m_ByPath[CutsceneList].Value;
            Console.WriteLine("CAPTURE {0}", folder);
            new Thread(() =>
            {
                Directory.CreateDirectory(folder);
                for (int frame = 0; frame < 6; frame++)
                {
                    Thread.Sleep(500);
                    File.WriteAllBytes(Path.Combine(folder, String.Format("frame_{0:D4}.raw", frame)), new byte[] { (byte)frame });
                }
            }) { IsBackground = true }.Start();
        }
        #endregion
    }
}
