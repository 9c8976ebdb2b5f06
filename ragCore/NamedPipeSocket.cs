//
// File: NamedPipeSocket.cs
// Description: A named pipe carried over a connected TCP socket.
//

using System;
using System.Net;
using System.Net.Sockets;

namespace ragCore
{
    /// <summary>
    /// An <see cref="INamedPipe"/> over a connected socket.
    /// </summary>
    public class NamedPipeSocket : INamedPipe
    {
        #region Variables
        /// <summary>
        /// The connected socket passed in; Close shuts it down and closes it, after which every
        /// other member reports failure instead of throwing.
        /// </summary>
        private readonly Socket _socket;
        private readonly object _writeLock = new object();
        /// <summary>
        /// Set by Close so HasData and IsConnected answer false at once, without asking a socket
        /// that is already closed.
        /// </summary>
        private bool _closed;
        #endregion // Variables

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="socket">A connected socket.</param>
        public NamedPipeSocket(Socket socket)
        {
            this._socket = socket;
            // Turns off send coalescing so each small packet leaves at once instead of waiting for
            // more bytes.
            this._socket.NoDelay = true;
        }
        #endregion // Constructor(s)

        #region INamedPipe
        public bool HasData()
        {
            try
            {
                return !_closed && _socket.Available > 0;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        public bool IsConnected()
        {
            if (_closed)
                return false;
            // Poll and Available throw once the socket is disposed; that case counts as
            // disconnected.
            try
            {
                // Readable with nothing to read means the other end closed.
                return !(_socket.Poll(0, SelectMode.SelectRead) && _socket.Available == 0);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool ReadData(byte[] buffer, int offset, int count)
        {
            try
            {
                while (count > 0)
                {
                    // Receive can return fewer bytes than asked, so the loop moves offset and
                    // count on; for 10 bytes arriving as 6 then 4, it receives twice. A result of
                    // 0 means the other end closed.
                    int read = _socket.Receive(buffer, offset, count, SocketFlags.None);
                    if (read <= 0)
                        return false;
                    offset += read;
                    count -= read;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool WriteData(byte[] buffer, int count)
        {
            // Writers on different threads take turns, so the bytes of two packets never mix on
            // the wire.
            lock (_writeLock)
            {
                try
                {
                    _socket.Send(buffer, 0, count, SocketFlags.None);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public void Close()
        {
            _closed = true;
            try
            {
                // Shutdown first ends the stream for both sides, so a reader blocked in ReadData
                // returns false; its exception is ignored so Close always runs.
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            _socket.Close();
        }
        #endregion // INamedPipe

        /// <summary>
        /// The IP address of the other end.
        /// </summary>
        public string GetRemoteIpAddress()
        {
            return ((IPEndPoint)_socket.RemoteEndPoint).Address.ToString();
        }
    }
}
