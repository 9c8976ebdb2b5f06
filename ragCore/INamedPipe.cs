//
// File: INamedPipe.cs
// Description: A two-way byte pipe that packets travel over.
//

using System;

namespace ragCore
{
    /// <summary>
    /// A connected two-way byte pipe.
    /// </summary>
    public interface INamedPipe
    {
        /// <summary>
        /// True when bytes are waiting to be read.
        /// </summary>
        bool HasData();

        /// <summary>
        /// True while the other end is there.
        /// </summary>
        bool IsConnected();

        /// <summary>
        /// Reads exactly count bytes into buffer at offset, blocking until they arrive.
        /// Returns false when the pipe closed first.
        /// </summary>
        bool ReadData(byte[] buffer, int offset, int count);

        /// <summary>
        /// Writes count bytes of buffer; false when the pipe is closed.
        /// </summary>
        bool WriteData(byte[] buffer, int count);

        /// <summary>
        /// Closes the pipe.
        /// </summary>
        void Close();
    }
}
