//
// File: ProxyConnection.cs
// Description: Class to communicate with Proxy.
//

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// LitJson JSON utility classes
using LitJson;
using LORVIVIO.Base.Logging;

namespace ragCore
{
    /// <summary>
    /// Connection to the remote Proxy application.
    /// </summary>
    public class ProxyConnection
    {
        #region Variables
        private int _localPort;
        private int _remotePort;
        private string _proxyName;
        private TcpClient _client;
        private int _proxyUID;
        private bool _proxyConnected;
        private bool _userDisconnect;
        private Thread _checkProxyThread;
        private readonly ILog _log;

        /// <summary>
        /// Raised when the connection to the proxy is lost.
        /// </summary>
        public event EventHandler ProxyDisconnected;
        #endregion // Variables
        
        #region Properties
        /// <summary>
        /// Local port that proxy connected to.
        /// </summary>
        public int LocalPort
        {
            get { return (this._localPort); }
        }

        /// <summary>
        /// Port of the remote Proxy application.
        /// </summary>
        public int RemotePort
        {
            get { return (this._remotePort); }
            set { this._remotePort = value; }
        }

        /// <summary>
        /// TCP serving thread unique ID.
        /// </summary>
        public int ProxyUID
        {
            get { return (this._proxyUID); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="proxyName"></param>
        /// <param name="log"></param>
        public ProxyConnection(String proxyName, ILog log)
        {
            this._proxyName = proxyName;
            this._log = log;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Connect to Proxy application.  Returns a lock on a free local TCP port that the Proxy App
        /// is expected to connect to.  Blocks until connection established, throws an
        /// exception on failure.
        /// </summary>
        /// <param name="basePort"></param>
        public ProxyLock ConnectToProxy(int basePort)
        {
            // The port is locked before the proxy is contacted. That way the port sent in the JSON
            // is already listening when the proxy connects back.
            ProxyLock proxyLock = new ProxyLock(basePort);

            // On any failure the client is closed and the port released before rethrowing, so the
            // caller never holds a lock for a failed connection.
            try {
                // Get local port Proxy App will message.
                this._localPort = proxyLock.Port;

            // Get connection to remote Proxy App, send connection data as JSON.
            this._client = this.CreateClientToProxy();
            NetworkStream ns = _client.GetStream();

            JsonData connect = new JsonData();
            connect["action"] = "connect";
            connect["name"] = this._proxyName;
            // The proxy is reached on loopback and told to call back on loopback, so both ends
            // must be on this machine.
            connect["hostname"] = IPAddress.Loopback.ToString();
            connect["port"] = this._localPort;
            string json = connect.ToJson();
            Byte[] data = ASCIIEncoding.ASCII.GetBytes(json);
            _log.Message("Connected to proxy, sending JSON: {0}", json);
            ns.Write(data, 0, data.Length);

            // Parse JSON response from Proxy App over same network link.
            data = new Byte[128];
            // The reply is parsed from a single read of at most 128 bytes. The read gives up after
            // the 5 second ReceiveTimeout set in CreateClientToProxy.
            int bytesRead = ns.Read(data, 0, data.Length);
            string response = Encoding.ASCII.GetString(data, 0, bytesRead);
            JsonData jsonResponse = JsonMapper.ToObject(response);
            string result = (string)jsonResponse["connect"];
            // The reply must hold an integer "uid"; otherwise the cast throws and the catch below
            // releases everything.
            this._proxyUID = (int)jsonResponse["uid"];

            _log.Message("App connected to proxy: '{0}'[{1}] ", _proxyName, _proxyUID);
            // These are set before the verifier starts, because its loop exits at once unless
            // connected and not user-disconnected.
            this._proxyConnected = true;
            this._userDisconnect = false;

            // Create connection verifier thread.
            this._checkProxyThread = new Thread(VerifyProxyConnection);
            this._checkProxyThread.Name = "ProxyConnection Check Thread";
            // A background thread does not keep the process alive on exit.
            this._checkProxyThread.IsBackground = true;
            this._checkProxyThread.Start();
            }
            catch (Exception)
            {
                if (this._client != null)
                    this._client.Close();
                proxyLock.Release();
                throw;
            }
            return proxyLock;
        }

        /// <summary>
        /// Close our ProxyConnection to the remote Proxy App.
        /// </summary>
        public void DisconnectFromProxy()
        {
            Thread.Sleep(1000);
            if (!this._proxyConnected || this._userDisconnect)
            {
                _log.Message("ProxyConnection already disconnected.");
                return;
            }

            try
            {
                // This is set before anything is sent, so the verifier loop stops without raising
                // ProxyDisconnected for a disconnect asked for here.
                this._userDisconnect = true;

                JsonData action = new JsonData();
                action["action"] = "disconnect";
                action["name"] = this._proxyName;
                action["uid"] = this._proxyUID;
                string json = action.ToJson(); 

                // Get connection to remote Proxy App, send action as JSON.
                Byte[] data = ASCIIEncoding.ASCII.GetBytes(json);
                NetworkStream ns = _client.GetStream();
                // Waits at most 5 seconds for the acknowledgement.
                ns.ReadTimeout = 5000;

                _log.Message("{0}: Sending disconnect", _proxyName);
                ns.Write(data, 0, data.Length);

                // Parse JSON response from Proxy App over same network link.
                data = new Byte[128];
                int bytesRead = ns.Read(data, 0, data.Length);
                string response = Encoding.ASCII.GetString(data, 0, bytesRead);
                JsonData jsonResponse = JsonMapper.ToObject(response);
                string result = (string)jsonResponse["disconnect"];

                _log.Message("{0}: Received disconnect ACK: {1}", this._proxyName, result);
                ns.Close();
                this._client.Close();
            }
            catch (SocketException ex)
            {
                // Socket and IO failures are only logged. Other exceptions, such as a reply that
                // isn't JSON, still propagate after the finally.
                _log.ToolException(ex, "ProxyConnection presumably already disconnected.");
            }
            catch (System.IO.IOException ex)
            {
                _log.ToolException(ex, "ProxyConnection presumably already disconnected.");
            }
            finally
            {
                // Closes the client on every path, including those that already closed it above.
                this._client.Close();
            }
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Verify our proxy connection and emit a event if the connection is LOST.
        /// </summary>
        private void VerifyProxyConnection()
        {
            // Checks the link every 500 ms until it drops or a disconnect is requested.
            while (this._proxyConnected && !this._userDisconnect)
            {
                Thread.Sleep(500);
                UpdateConnectionStatus();
            }

            // Emit event if we have disconnected due to remote proxy app.
            if (!this._proxyConnected && this.ProxyDisconnected != null)
            {
                _log.Message("ProxyConnection lost connection to proxy.");
                this._proxyConnected = false;
                ProxyDisconnected(this, new EventArgs());
            }
        }

        /// <summary>
        /// Attempts to create a connection to the proxy tool. On failure, will retry 
        /// up to 8 more times. After these retries, this will return a timeout exception.
        /// </summary>
        /// <returns>A TcpClient object representing a connection to the Proxy.</returns>
        private TcpClient CreateClientToProxy()
        {
            TcpClient client = null;
            // Pre-decrementing from 10 gives at most 9 attempts, 3 seconds apart, so about 27
            // seconds of waiting before giving up.
            int retryCount = 10;
            int waitTime = 3000;

            while ((--retryCount)> 0)
            {
                try
                {
                    client = new TcpClient(IPAddress.Loopback.ToString(), RemotePort);
                    client.NoDelay = true;
                    // This timeout also bounds the reply read in ConnectToProxy.
                    client.Client.ReceiveTimeout = 5000;
                    break;
                }
                catch(SocketException ex)
                {
                    _log.ToolException(ex, "Could not connect to proxy.");
                }
                // Reached only after a failed attempt; a successful connect breaks out first.
                Thread.Sleep(waitTime);
            }
            // A break leaves retryCount at 1 or more. Only running out of attempts leaves it at 0.
            if (retryCount <= 0)
            {
                throw new TimeoutException("Timed out while waiting for proxy.");
            }

            return (client);
        }

        /// <summary>
        /// Checks whether the proxy connection is still alive.
        /// </summary>
        private void UpdateConnectionStatus()
        {
            if (this._proxyConnected)
            {
                // Any exception from the checks, a null client included, counts as a lost link.
                try
                {
                    // Sometimes our client connection is null.
                    if (this._client == null || !this._client.Connected)
                        this._proxyConnected = false;
                    
                    // A pending socket error means the link is gone.
                    if (this._client.Client.Poll(1, SelectMode.SelectError))
                        this._proxyConnected = false;

                    // Readable with nothing to read means the proxy closed its end.
                    if (this._client.Client.Poll(1, SelectMode.SelectRead))
                    {
                        if (this._client.Client.Available == 0)
                            _proxyConnected = false;
                    }
                }
                catch (Exception)
                { 
                    // Lost connection to proxy.
                    this._proxyConnected = false;
                }
            }
        }
        #endregion // Private Methods
    }
}
