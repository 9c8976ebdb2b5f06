/*
 * Keeps at most one game connection and creates widget clients over it. EnsureConnection fills the
 * connection on demand, initClient relies on it, and Disconnect or Dispose clears it. Being
 * connected just means a connection is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Rag.Clients;
using ragCore;

namespace LORVIVIO.TechArt.Remote
{
    public class Remote
    {
        private GameConnection _gameConnection=null; 

        public GameConnection GameConnection 
        {
            get { return _gameConnection; }
            private set
            {
                if (_gameConnection != value)
                {
                    _gameConnection = value;
                }
            }
        }

        public bool IsConnected
        {
            // True only means a connection was stored; nothing here checks that the game is still
            // reachable.
            get { return _gameConnection != null; }
        }
        
        public bool EnsureConnection()
        {
            if (IsConnected)
            {
                return true;
            }

            try
            {
                IEnumerable<GameConnection> connections = RagClientFactory.GetGameConnections();
                // FirstOrDefault gives null when no connection is flagged as default, so the
                // method then returns false.
                GameConnection = connections.FirstOrDefault(connection => connection.DefaultConnection);
            }
            catch (Exception)
            {
                // Any failure while listing connections counts as not connected instead of being
                // thrown.
                GameConnection = null;
            }

            return IsConnected;
        }

        public void Disconnect()
        {
            if (!IsConnected)
                {
                    return;
                }

                else GameConnection = null;
        }

        public WidgetClient initClient()
        {
            WidgetClient theClient = null;
            // Without a stored connection this returns null, so callers should check the result.
            if (IsConnected)
            {
                theClient = RagClientFactory.CreateWidgetClient(_gameConnection);
            }
            return theClient;
            
        }
        #region IDisposable Implementation

        public void Dispose()
        {
            Disconnect();
        }

        #endregion // IDisposable Implementation
        }
    }
