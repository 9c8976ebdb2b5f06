//
// File: ProxyLock.cs
// Description: A lock on a free local TCP port that the Proxy App connects to.
//

using System;
using System.Net;
using System.Net.Sockets;

namespace ragCore
{
    /// <summary>
    /// Holds a listener on the first free loopback port from a base port.
    /// </summary>
    public class ProxyLock
    {
        #region Variables
        private TcpListener _listener;
        #endregion // Variables

        #region Properties
        /// <summary>
        /// The locked port.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// The listener on <see cref="Port"/>.
        /// </summary>
        public TcpListener Listener
        {
            get { return _listener; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Locks the first free loopback port from basePort.
        /// </summary>
        public ProxyLock(int basePort)
        {
            // Ports are tried upward from basePort. One that is already bound throws
            // SocketException and is skipped. The winning listener stays started, so the port
            // stays taken until Release.
            for (int port = basePort; port <= IPEndPoint.MaxPort; ++port)
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    listener.Start();
                }
                catch (SocketException)
                {
                    // A listener that failed to start holds nothing and needs no Stop.
                    continue;
                }
                _listener = listener;
                Port = port;
                return;
            }
            // Thrown when every port from basePort to 65535 is taken, and at once when basePort is
            // above 65535.
            throw new InvalidOperationException("No free port from " + basePort);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Releases the port.
        /// </summary>
        public void Release()
        {
            // Calling Release more than once is harmless.
            if (_listener != null)
            {
                _listener.Stop();
                _listener = null;
            }
        }
        #endregion // Controller Methods
    }
}
