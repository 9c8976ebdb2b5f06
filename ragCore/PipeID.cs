//
// File: PipeID.cs
// Description: The name of a pipe, as the game's handshake gives it.
//

using System;

namespace ragCore
{
    /// <summary>
    /// A pipe name, built from the strings the handshake sends.
    /// </summary>
    public struct PipeID
    {
        private string _name;

        /// <summary>
        /// Appends a part of the name.
        /// </summary>
        public void AddString(string part)
        {
            // Parts are joined in call order with no separator. Appending to the null start gives
            // just the part.
            _name += part;
        }

        public override string ToString()
        {
            // A pipe with no parts gives an empty string, not null.
            return _name ?? String.Empty;
        }
    }

    /// <summary>
    /// Addresses found while connecting, kept for debugging.
    /// </summary>
    public static class Sensor
    {
        public static string MainApplicationIpAddress { get; set; }
        public static string PS3TargetIpAddress { get; set; }
    }
}
