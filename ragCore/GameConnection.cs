//
// File: GameConnection.cs
// Description: A running game that the RAG client reached.
//

using System;

namespace ragCore
{
    /// <summary>
    /// A game that answered the RAG client's connection.
    /// </summary>
    public class GameConnection
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="defaultConnection">True for the handshake's master application.</param>
        public GameConnection(bool defaultConnection)
        {
            // Only the constructor sets this, so it never changes afterwards.
            DefaultConnection = defaultConnection;
        }

        /// <summary>
        /// True for the connection that tools use when none is named.
        /// </summary>
        public bool DefaultConnection { get; private set; }
    }
}
