using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

using ragCore;
using ragWidgets;
using LORVIVIO.Base.Logging;

namespace ragClient
{
    /// <summary>
    /// The RAG client: connects to a game through the RAG proxy and mirrors its widget banks.
    /// </summary>
    public static class Client
    {
        #region Constants
        /// <summary>
        /// The environment variable that holds the RAG proxy's port.
        /// </summary>
        public const string PROXY_PORT_VARIABLE = "LORVIVIO_RAG_PROXY_PORT";
        /// <summary>
        /// Used when the variable is unset or not an integer. Example: "61000" gives 61000, while
        /// unset or "abc" gives 60000.
        /// </summary>
        public const int DEFAULT_PROXY_PORT = 60000;
        /// <summary>
        /// How long SetupConnection waits for the proxy to connect back.
        /// </summary>
        private const int ACCEPT_TIMEOUT_MS = 10000;
        #endregion

        #region Variables
        private static readonly ILog s_log = LogFactory.CreateLog("ragClient");
        /// <summary>
        /// Serialises SetupConnection and CloseConnections, so one never sees the other half done.
        /// </summary>
        private static readonly object s_lock = new object();
        private static readonly ClientContext s_context = new ClientContext();
        private static readonly BankManager s_bankManager = new BankManager();
        private static ProxyConnection s_proxy;
        private static ProxyLock s_proxyLock;
        #endregion

        #region Properties
        /// <summary>
        /// True when only the console is wanted, with no banks.
        /// </summary>
        public static bool ConsoleOnly { get; set; }

        /// <summary>
        /// The connection's context: its console.
        /// </summary>
        public static ClientContext Context
        {
            get { return s_context; }
        }

        /// <summary>
        /// The bank manager: the mirrored widget tree.
        /// </summary>
        public static BankManager BM
        {
            get { return s_bankManager; }
        }

        /// <summary>
        /// What the game said in its handshake; null when not connected.
        /// </summary>
        public static ProxyHandshake.HandshakeResult Handshake { get; private set; }

        /// <summary>
        /// The RAG proxy's port: the PROXY_PORT_VARIABLE setting, else DEFAULT_PROXY_PORT.
        /// </summary>
        public static int ProxyPort
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable(PROXY_PORT_VARIABLE), out port) ? port : DEFAULT_PROXY_PORT;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Connects to the game through the proxy, unless already connected. On failure the
        /// client stays disconnected and the reason is logged.
        /// </summary>
        public static void SetupConnection()
        {
            // s_lock is held for the whole setup, including up to ACCEPT_TIMEOUT_MS of waiting and
            // the handshake, so CloseConnections blocks until setup ends.
            lock (s_lock)
            {
                if (s_context.Console.IsConnected())
                    return;

                NamedPipeSocket pipe = null;
                try
                {
                    s_proxy = new ProxyConnection("ragClient", s_log);
                    s_proxy.RemotePort = ProxyPort;
                    // ConnectToProxy is given ProxyPort + 1 (60001 with the default port). The
                    // wait below is on the listener of the lock it returns.
                    s_proxyLock = s_proxy.ConnectToProxy(ProxyPort + 1);

                    DateTime deadline = DateTime.Now.AddMilliseconds(ACCEPT_TIMEOUT_MS);
                    // Polls Pending every 50 ms instead of blocking in AcceptSocket. A proxy that
                    // never connects back then fails after the timeout rather than hanging with
                    // s_lock held.
                    while (!s_proxyLock.Listener.Pending())
                    {
                        if (DateTime.Now > deadline)
                            throw new TimeoutException("The proxy did not connect to port " + s_proxyLock.Port);
                        Thread.Sleep(50);
                    }
                    pipe = new NamedPipeSocket(s_proxyLock.Listener.AcceptSocket());

                    bool timedOut;
                    ProxyHandshake.HandshakeResult result = new ProxyHandshake.HandshakeResult();
                    if (!ProxyHandshake.DoHandshake(pipe, s_log, out timedOut, ref result))
                    {
                        throw new InvalidOperationException(timedOut ? "The game's handshake timed out." : "The game's handshake was refused.");
                    }
                    // Handshake is set only after a successful handshake, so it stays null after
                    // any failure.
                    Handshake = result;
                    // The console reader must already be running before the sync, since the reader
                    // records the game's answer. The sync result is not checked, so setup
                    // completes even if no answer comes.
                    s_context.Console.Start(pipe, s_bankManager.Bank);
                    s_context.Console.SendSyncCommand();
                }
                catch (Exception ex)
                {
                    // The pipe is closed here because the console may not hold it yet. Everything
                    // is then reset, so the next call starts again from scratch.
                    s_log.ToolException(ex, "Could not connect to the game.");
                    if (pipe != null)
                        pipe.Close();
                    CloseConnections();
                }
            }
        }

        /// <summary>
        /// Disconnects from the proxy, closes the pipe, releases the port and clears the widget tree.
        /// </summary>
        public static void CloseConnections()
        {
            // Order: leave the proxy, then stop the console (which closes the pipe and ends the
            // reader), then release the port, then clear the tree. Each step checks for null, so a
            // call with nothing open does nothing harmful.
            lock (s_lock)
            {
                if (s_proxy != null)
                    s_proxy.DisconnectFromProxy();
                s_proxy = null;
                s_context.Console.Stop();
                if (s_proxyLock != null)
                    s_proxyLock.Release();
                s_proxyLock = null;
                Handshake = null;
                // This is the same bank lock the reader holds while applying packets, so no packet
                // is applied partway through the clear.
                lock (s_bankManager.Bank)
                    s_bankManager.Bank.Clear();
            }
        }

        /// <summary>
        /// Registers the handlers of every widget type.
        /// </summary>
        public static void AddHandlers(BankRemotePacketProcessor processor)
        {
            // The reader builds its packet processor from this list, so every widget type the game
            // may send has to be registered here.
            WidgetGroup.AddHandlers(processor);
            WidgetTitle.AddHandlers(processor);
            WidgetSeparator.AddHandlers(processor);
            WidgetButton.AddHandlers(processor);
            WidgetToggle.AddHandlers(processor);
            WidgetText.AddHandlers(processor);
            WidgetSliderFloat.AddHandlers(processor);
            WidgetSliderInt.AddHandlers(processor);
            WidgetCombo.AddHandlers(processor);
            WidgetVector3.AddHandlers(processor);
            WidgetMatrix.AddHandlers(processor);
            WidgetVCR.AddHandlers(processor);
            WidgetTreeList.AddHandlers(processor);
            WidgetData.AddHandlers(processor);
        }
        #endregion
    }

    /// <summary>
    /// The context of the client's connection.
    /// </summary>
    public class ClientContext
    {
        private readonly ClientConsole m_Console = new ClientConsole();

        public ClientConsole Console
        {
            get { return m_Console; }
        }
    }

    /// <summary>
    /// The mirrored widget tree.
    /// </summary>
    public class BankManager
    {
        private readonly BankPipe m_Bank = new BankPipe();

        /// <summary>
        /// The bank pipe whose root holds the banks.
        /// </summary>
        public BankPipe Bank
        {
            get { return m_Bank; }
        }

        /// <summary>
        /// Walks "Bank/Group/Widget" from the root by titles; null when a title is not found.
        /// </summary>
        public Widget FindFirstWidgetFromPath(string path)
        {
            // Holds the bank lock so the reader cannot change the tree during the walk. Parts
            // split on '/' or '\', and each must equal a child's title exactly; the first match
            // wins. Example: "Camera/Free/FOV" walks three levels from the root.
            lock (m_Bank)
            {
                Widget widget = m_Bank.Root;
                foreach (string title in path.Split('/', '\\'))
                {
                    widget = widget.Children.Find(child => child.Title == title);
                    if (widget == null)
                        return null;
                }
                return widget;
            }
        }
    }

    /// <summary>
    /// The client's console: runs commands on widgets and keeps the pipe's reader.
    /// </summary>
    public class ClientConsole
    {
        #region Constants
        /// <summary>
        /// The longest SendSyncCommand waits for the game's answer.
        /// </summary>
        private const int SYNC_TIMEOUT_MS = 5000;
        #endregion

        #region Variables
        private readonly ILog m_Log = LogFactory.CreateLog("ragClient.Console");
        private readonly object m_SyncLock = new object();
        private INamedPipe m_Pipe;
        private BankPipe m_Bank;
        /// <summary>
        /// Volatile because the reader thread writes it while callers read it without a lock.
        /// </summary>
        private volatile bool m_Reading;
        /// <summary>
        /// Sync ids count up from 1. m_SyncAnswered holds the last id the game echoed back.
        /// </summary>
        private uint m_SyncSent;
        private uint m_SyncAnswered;
        #endregion

        #region Public Methods
        /// <summary>
        /// True while the game's pipe is open.
        /// </summary>
        public bool IsConnected()
        {
            // Copied to a local so that Stop clearing m_Pipe on another thread cannot null it
            // between the check and the call.
            INamedPipe pipe = m_Pipe;
            return m_Reading && pipe != null && pipe.IsConnected();
        }

        /// <summary>
        /// Runs a console command and returns its answer: widget "path" args… runs the widget's ProcessCommand.
        /// </summary>
        public string SendCommand(string command)
        {
            // Example: widget "Camera/Free Cam/FOV" 45 gives "widget", "Camera/Free Cam/FOV" and
            // "45". Everything after the path goes to ProcessCommand, possibly as an empty array.
            List<string> args = SplitCommand(command);
            if (args.Count < 2 || args[0] != "widget")
                return "unknown command '" + command + "'";
            Widget widget = Client.BM.FindFirstWidgetFromPath(args[1]);
            if (widget == null)
                return "widget '" + args[1] + "' not found";
            return widget.ProcessCommand(args.GetRange(2, args.Count - 2).ToArray());
        }

        /// <summary>
        /// Sends a sync packet and waits (bounded) for the game to answer it, so that every
        /// change sent before has reached the game. False when no answer came.
        /// </summary>
        public bool SendSyncCommand()
        {
            lock (m_SyncLock)
            {
                if (!IsConnected())
                    return false;
                // The id is incremented before sending, so each call waits only for its own id.
                // Because the check is "answered >= id", a later answer also ends an earlier wait.
                uint id = ++m_SyncSent;
                BankRemotePacket packet = new BankRemotePacket(m_Bank);
                packet.Begin(BankRemotePacket.EnumPacketType.SYNC, 0, id);
                if (!packet.Send())
                    return false;
                DateTime deadline = DateTime.Now.AddMilliseconds(SYNC_TIMEOUT_MS);
                // Stops waiting once the reader has ended, because no answer can arrive after
                // that.
                while (m_SyncAnswered < id && m_Reading)
                {
                    // The remaining time is recomputed after every wake, since PulseAll also wakes
                    // on other answers and on reader exit. Wait releases m_SyncLock so the reader
                    // can record the answer.
                    int left = (int)(deadline - DateTime.Now).TotalMilliseconds;
                    if (left <= 0)
                        return false;
                    Monitor.Wait(m_SyncLock, left);
                }
                return m_SyncAnswered >= id;
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Starts reading the game's packets from the pipe into the bank.
        /// </summary>
        internal void Start(INamedPipe pipe, BankPipe bank)
        {
            // m_Reading becomes true before the thread starts, so IsConnected holds as soon as
            // Start returns.
            m_Pipe = pipe;
            m_Bank = bank;
            bank.Pipe = pipe;
            m_Reading = true;
            // The reader captures this pipe and bank, so a later Start with a new pipe does not
            // redirect it. It is a background thread, so it does not keep the process alive.
            Thread reader = new Thread(() => Read(pipe, bank));
            reader.Name = "ragClient reader";
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>
        /// Closes the pipe; the reader ends.
        /// </summary>
        internal void Stop()
        {
            // Stop leaves m_Reading alone. The reader clears it when its read fails after the
            // close.
            INamedPipe pipe = m_Pipe;
            m_Pipe = null;
            if (m_Bank != null)
                m_Bank.Pipe = null;
            if (pipe != null)
                pipe.Close();
        }
        #endregion

        #region Private Methods
        private void Read(INamedPipe pipe, BankPipe bank)
        {
            BankRemotePacketProcessor processor = new BankRemotePacketProcessor();
            Client.AddHandlers(processor);
            BankRemotePacket packet = new BankRemotePacket(bank);
            // Reads until a header or body read fails, which happens once the pipe is closed.
            while (packet.ReceiveHeader(pipe) && packet.ReceiveStorage(pipe))
            {
                // A SYNC packet with Guid 0 is the game's answer to SendSyncCommand. It only wakes
                // waiters and never reaches the processor.
                if (packet.BankCommand == BankRemotePacket.EnumPacketType.SYNC && packet.Guid == 0)
                {
                    lock (m_SyncLock)
                    {
                        m_SyncAnswered = packet.Id;
                        Monitor.PulseAll(m_SyncLock);
                    }
                    continue;
                }
                string error;
                bool handled;
                // Packets are applied under the same bank lock taken by path lookups and by
                // CloseConnections.
                lock (bank)
                {
                    handled = processor.Process(packet, out error);
                }
                if (!handled)
                    m_Log.Error(error);
            }
            lock (m_SyncLock)
            {
                // Only the reader of the current pipe, or a reader whose pipe was cleared by Stop,
                // marks the console as down. A reader of an older pipe that ends after a reconnect
                // leaves the new connection alone.
                if (m_Pipe == pipe || m_Pipe == null)
                    m_Reading = false;
                Monitor.PulseAll(m_SyncLock);
            }
        }

        /// <summary>
        /// Splits a command line on spaces, keeping "quoted parts" whole.
        /// </summary>
        private static List<string> SplitCommand(string command)
        {
            // Example: widget "a b/c" 5 gives "widget", "a b/c" and "5". Runs of spaces are
            // skipped, and an unclosed quote runs to the end.
            List<string> args = new List<string>();
            int i = 0;
            while (i < command.Length)
            {
                if (command[i] == ' ')
                {
                    i++;
                    continue;
                }
                char end = command[i] == '"' ? '"' : ' ';
                int start = end == '"' ? i + 1 : i;
                int stop = command.IndexOf(end, start);
                if (stop < 0)
                    stop = command.Length;
                args.Add(command.Substring(start, stop - start));
                // Skips the closing quote or space. A closing quote ends the part even with no
                // space after it, so "a"b gives "a" and "b".
                i = stop + 1;
            }
            return args;
        }
        #endregion
    }
}
