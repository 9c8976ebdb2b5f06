//
// File: RemotePacket.cs
// Description: A packet sent over a named pipe.
//

using System;
using System.Text;

namespace ragCore
{
    /// <summary>
    /// A packet over an <see cref="INamedPipe"/>. On the wire: a 16 byte header (payload length,
    /// command, widget type guid, widget id; each 4 bytes, least significant byte first), then the
    /// payload. Strings are a u16 byte count (0 for null, else length + 1) and their ASCII bytes.
    /// </summary>
    public class RemotePacket
    {
        #region Constants
        public const int HEADER_SIZE = 16;
        #endregion // Constants

        #region Variables
        private INamedPipe _pipe;
        /// <summary>
        /// Grows as needed and is reused by later packets; it never shrinks.
        /// </summary>
        private byte[] _storage = new byte[256];
        private int _length;
        private int _position;
        #endregion // Variables

        #region Properties
        /// <summary>
        /// The pipe this packet is sent over.
        /// </summary>
        public INamedPipe Pipe
        {
            get { return _pipe; }
            protected set { _pipe = value; }
        }

        /// <summary>
        /// The packet's command.
        /// </summary>
        public int Command { get; protected set; }

        /// <summary>
        /// The type guid of the widget the packet is for.
        /// </summary>
        public int Guid { get; protected set; }

        /// <summary>
        /// The id of the widget the packet is for.
        /// </summary>
        public uint Id { get; protected set; }

        /// <summary>
        /// Length of the payload.
        /// </summary>
        public int Length
        {
            get { return _length; }
        }
        #endregion // Properties

        #region Constructor(s)
        public RemotePacket(INamedPipe pipe)
        {
            _pipe = pipe;
        }
        #endregion // Constructor(s)

        #region Receiving
        /// <summary>
        /// Reads the header from the pipe; false when the pipe closed.
        /// </summary>
        public bool ReceiveHeader(INamedPipe pipe)
        {
            byte[] header = new byte[HEADER_SIZE];
            if (!pipe.ReadData(header, 0, HEADER_SIZE))
                return false;
            // BitConverter uses the host's byte order, which matches the least-significant-first
            // header on little-endian machines.
            _length = BitConverter.ToInt32(header, 0);
            Command = BitConverter.ToInt32(header, 4);
            Guid = BitConverter.ToInt32(header, 8);
            Id = BitConverter.ToUInt32(header, 12);
            // Reset so that reads start at the new payload.
            _position = 0;
            return true;
        }

        /// <summary>
        /// Reads the payload that the header announced.
        /// </summary>
        public bool ReceiveStorage(INamedPipe pipe)
        {
            EnsureCapacity(_length);
            // Reuses the storage, overwriting the previous payload.
            return pipe.ReadData(_storage, 0, _length);
        }

        /// <summary>
        /// Starts reading the payload from its beginning.
        /// </summary>
        public void Begin()
        {
            // Lets the payload be read again from the start.
            _position = 0;
        }

        /// <summary>
        /// Ends reading.
        /// </summary>
        public void End()
        {
        }
        #endregion // Receiving

        #region Sending
        /// <summary>
        /// Starts a new packet to send.
        /// </summary>
        public void Begin(int command, int guid, uint id)
        {
            Command = command;
            Guid = guid;
            Id = id;
            // Only the length is reset. Writes then overwrite the old storage from the start.
            _length = 0;
        }

        /// <summary>
        /// Sends the packet over its pipe; false when it has none or the pipe is closed.
        /// </summary>
        public virtual bool Send()
        {
            if (_pipe == null)
                return false;
            // Header and payload go out in one buffer and one WriteData, so with the pipe's write
            // lock a packet is never split by another.
            byte[] bytes = new byte[HEADER_SIZE + _length];
            BitConverter.GetBytes(_length).CopyTo(bytes, 0);
            BitConverter.GetBytes(Command).CopyTo(bytes, 4);
            BitConverter.GetBytes(Guid).CopyTo(bytes, 8);
            BitConverter.GetBytes(Id).CopyTo(bytes, 12);
            Array.Copy(_storage, 0, bytes, HEADER_SIZE, _length);
            return _pipe.WriteData(bytes, bytes.Length);
        }
        #endregion // Sending

        #region Reads
        /// <summary>
        /// Any nonzero byte reads as true.
        /// </summary>
        public bool Read_bool() { return ReadBytes(1)[0] != 0; }
        public byte Read_u8() { return ReadBytes(1)[0]; }
        public sbyte Read_s8() { return (sbyte)ReadBytes(1)[0]; }
        public ushort Read_u16() { return BitConverter.ToUInt16(ReadBytes(2), 0); }
        public short Read_s16() { return BitConverter.ToInt16(ReadBytes(2), 0); }
        public uint Read_u32() { return BitConverter.ToUInt32(ReadBytes(4), 0); }
        public int Read_s32() { return BitConverter.ToInt32(ReadBytes(4), 0); }
        public float Read_float() { return BitConverter.ToSingle(ReadBytes(4), 0); }

        public string Read_const_char()
        {
            // The count includes one byte that isn't sent. For example, "hi" arrives as 3 followed
            // by 'h','i', five bytes in all. A count of 1 gives "" rather than null.
            int count = Read_u16();
            if (count == 0)
                return null;
            return Encoding.ASCII.GetString(ReadBytes(count - 1));
        }

        /// <summary>
        /// Reads count raw bytes.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            // Reading past the payload throws and leaves the position unchanged.
            if (_position + count > _length)
                throw new InvalidOperationException("Read past the end of a packet of " + _length + " bytes.");
            byte[] bytes = new byte[count];
            Array.Copy(_storage, _position, bytes, 0, count);
            _position += count;
            return bytes;
        }
        #endregion // Reads

        #region Writes
        public void Write_bool(bool value) { WriteBytes(new byte[] { (byte)(value ? 1 : 0) }); }
        public void Write_u8(byte value) { WriteBytes(new byte[] { value }); }
        public void Write_s8(sbyte value) { WriteBytes(new byte[] { (byte)value }); }
        public void Write_u16(ushort value) { WriteBytes(BitConverter.GetBytes(value)); }
        public void Write_s16(short value) { WriteBytes(BitConverter.GetBytes(value)); }
        public void Write_u32(uint value) { WriteBytes(BitConverter.GetBytes(value)); }
        public void Write_s32(int value) { WriteBytes(BitConverter.GetBytes(value)); }
        public void Write_float(float value) { WriteBytes(BitConverter.GetBytes(value)); }

        public void Write_const_char(string value)
        {
            if (value == null)
            {
                Write_u16(0);
                return;
            }
            // Characters outside ASCII are written as '?'.
            byte[] bytes = Encoding.ASCII.GetBytes(value);
            Write_u16((ushort)(bytes.Length + 1));
            WriteBytes(bytes);
        }

        /// <summary>
        /// Writes raw bytes.
        /// </summary>
        public void WriteBytes(byte[] bytes)
        {
            EnsureCapacity(_length + bytes.Length);
            bytes.CopyTo(_storage, _length);
            _length += bytes.Length;
        }
        #endregion // Writes

        #region Private Methods
        private void EnsureCapacity(int size)
        {
            if (_storage.Length < size)
                Array.Resize(ref _storage, Math.Max(size, _storage.Length * 2));
        }
        #endregion // Private Methods
    }
}
