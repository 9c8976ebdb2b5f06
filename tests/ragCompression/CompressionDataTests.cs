/*
 * Round-trips text through fiCompressionData and noCompressionData, packing each result as a
 * header plus payload in one buffer and reading it back. Pack sets both sizes before BuildHeader,
 * and Unpack reads them back through ParseHeader, so the header carries them. The last test edits
 * a good buffer to show which headers ParseHeader refuses.
 */
using System;
using System.Text;
using ragCompression;
using Xunit;

namespace FrontEnd.Tests.ragCompression
{
    public class CompressionDataTests
    {
        /// <summary>
        /// Compresses into a buffer sized by GetCompressUpperBound, keeps only the returned size,
        /// and writes the header and then the payload; BuildHeader returns the offset where the
        /// payload starts.
        /// </summary>
        private static byte[] Pack(CompressionData data, byte[] input)
        {
            byte[] compressed = new byte[data.GetCompressUpperBound((uint)input.Length)];
            data.CompressedSize = data.Compress(compressed, input, (uint)input.Length);
            data.DecompressedSize = (uint)input.Length;
            byte[] buffer = new byte[data.GetHeaderSize() + data.CompressedSize];
            int start = data.BuildHeader(buffer, 0);
            Array.Copy(compressed, 0, buffer, start, data.CompressedSize);
            return buffer;
        }

        /// <summary>
        /// ParseHeader must run first, as it fills in the two sizes; the payload starts right after
        /// GetHeaderSize bytes.
        /// </summary>
        private static byte[] Unpack(CompressionData data, byte[] buffer)
        {
            Assert.True(data.ParseHeader(buffer, 0));
            byte[] compressed = new byte[data.CompressedSize];
            Array.Copy(buffer, data.GetHeaderSize(), compressed, 0, compressed.Length);
            byte[] output = new byte[data.DecompressedSize];
            Assert.True(data.Decompress(output, data.DecompressedSize, compressed, data.CompressedSize));
            return output;
        }

        /// <summary>
        /// 23 characters repeated 200 times give 4600 bytes of highly repetitive text.
        /// </summary>
        private static readonly byte[] Text = Encoding.ASCII.GetBytes(string.Concat(System.Linq.Enumerable.Repeat("cutscene frame capture ", 200)));

        [Fact]
        public void FiRoundTripShrinksCompressibleData()
        {
            byte[] buffer = Pack(new fiCompressionData(), Text);
            Assert.Equal("CHF:", Encoding.ASCII.GetString(buffer, 0, 4));
            Assert.True(buffer.Length < Text.Length);
            Assert.Equal(Text, Unpack(new fiCompressionData(), buffer));
        }

        [Fact]
        public void NoCompressionRoundTripStoresData()
        {
            byte[] buffer = Pack(new noCompressionData(), Text);
            Assert.Equal("CHN:", Encoding.ASCII.GetString(buffer, 0, 4));
            // The stored form adds a 9-byte header, 4609 bytes in all, and starts with its own
            // CHN: tag.
            Assert.Equal(Text.Length + 9, buffer.Length);
            Assert.Equal(Text, Unpack(new noCompressionData(), buffer));
        }

        [Fact]
        public void ParseHeaderRefusesBadHeaders()
        {
            byte[] good = Pack(new fiCompressionData(), Text);

            byte[] wrongPrefix = (byte[])good.Clone();
            // Turning byte 2 from F to N gives the no-compression tag, which the fi parser
            // refuses.
            wrongPrefix[2] = (byte)'N';
            Assert.False(new fiCompressionData().ParseHeader(wrongPrefix, 0));

            // Ten zero bytes carry no tag.
            Assert.False(new fiCompressionData().ParseHeader(new byte[10], 0));

            byte[] noSeparator = (byte[])good.Clone();
            // Index 8 holds a separator that the parser checks.
            noSeparator[8] = (byte)'x';
            Assert.False(new fiCompressionData().ParseHeader(noSeparator, 0));

            // One byte short of the size the header declares.
            byte[] truncated = new byte[good.Length - 1];
            Array.Copy(good, truncated, truncated.Length);
            Assert.False(new fiCompressionData().ParseHeader(truncated, 0));
        }
    }
}
