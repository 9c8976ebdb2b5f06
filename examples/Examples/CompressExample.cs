/*
 * Compresses the file named by the first argument and writes a header followed by the compressed
 * bytes to the second, then reads that file back, parses its header with a fresh instance,
 * decompresses and compares with the input. It returns 2 on a wrong argument count, 1 when the
 * header does not parse or the round trip differs, and 0 otherwise.
 */
using System;
using System.IO;
using ragCompression;

namespace Examples
{
    /// <summary>
    /// compress IN OUT: compresses IN behind a CHF header into OUT, then reads OUT back.
    /// </summary>
    public static class CompressExample
    {
        public static int Run(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: Examples compress IN OUT");
                return 2;
            }
            byte[] input = File.ReadAllBytes(args[0]);

            CompressionData writer = new fiCompressionData();
            byte[] compressed = new byte[writer.GetCompressUpperBound((uint)input.Length)];
            // Both sizes are set before GetHeaderSize and BuildHeader, since the reader later
            // recovers them from the header alone.
            writer.CompressedSize = writer.Compress(compressed, input, (uint)input.Length);
            writer.DecompressedSize = (uint)input.Length;
            // Only CompressedSize bytes follow the header, not the whole upper-bound buffer.
            byte[] output = new byte[writer.GetHeaderSize() + writer.CompressedSize];
            int dataStart = writer.BuildHeader(output, 0);
            Array.Copy(compressed, 0, output, dataStart, writer.CompressedSize);
            File.WriteAllBytes(args[1], output);

            byte[] stored = File.ReadAllBytes(args[1]);
            // The reader starts without sizes, so everything it knows comes from ParseHeader.
            CompressionData reader = writer.CreateNewInstance();
            if (!reader.ParseHeader(stored, 0))
            {
                Console.WriteLine("the header of {0} does not parse", args[1]);
                return 1;
            }
            byte[] data = new byte[reader.CompressedSize];
            Array.Copy(stored, reader.GetHeaderSize(), data, 0, data.Length);
            byte[] restored = new byte[reader.DecompressedSize];
            // The && stops the comparison from running when Decompress fails.
            bool same = reader.Decompress(restored, reader.DecompressedSize, data, reader.CompressedSize)
                && restored.AsSpan().SequenceEqual(input);
            Console.WriteLine("original {0} bytes, compressed {1} bytes (with header {2}), round trip {3}",
                input.Length, reader.CompressedSize, stored.Length, same ? "identical" : "DIFFERENT");
            return same ? 0 : 1;
        }
    }
}
