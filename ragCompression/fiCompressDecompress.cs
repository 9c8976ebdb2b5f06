using System;
using System.IO;
using System.IO.Compression;

namespace ragCompression
{
/// <summary>
/// The compressor behind the "CHF:" header, handing on to deflate.
/// </summary>
public static class fiCompressDecompress
{
	/// <summary>
	/// Largest size that compressing <paramref name="size"/> bytes can give.
	/// </summary>
	public static uint CompressUpperBound(uint size)
	{
		// Integer division: 10000 bytes gives 10000 + 10 + 64 = 10074.
		return size + size / 1000 + 64;
	}

	/// <summary>
	/// Compresses size bytes of src into dst and returns the compressed size.
	/// </summary>
	/// <param name="searchDepth">how far the game's compressor searches for a match; deflate keeps its own.</param>
	/// <param name="fast">true to favour speed over size.</param>
	public static uint Compress(byte[] dst, byte[] src, uint size, int searchDepth, bool fast)
	{
		MemoryStream output = new MemoryStream();
		// The last argument leaves output open. Disposing the deflate stream before ToArray
		// flushes its final block into output.
		using (DeflateStream deflate = new DeflateStream(output, fast ? CompressionLevel.Fastest : CompressionLevel.Optimal, true))
		{
			deflate.Write(src, 0, (int)size);
		}
		byte[] compressed = output.ToArray();
		// Only as many bytes as dst holds are copied, but the return is always the full compressed
		// length.
		Array.Copy(compressed, dst, Math.Min(compressed.Length, dst.Length));
		return (uint)compressed.Length;
	}

	/// <summary>
	/// Decompresses src into the first size bytes of dst; true when exactly size bytes came out.
	/// </summary>
	public static bool Decompress(byte[] dst, uint size, byte[] src)
	{
		try
		{
			using (DeflateStream inflate = new DeflateStream(new MemoryStream(src), CompressionMode.Decompress))
			{
				int total = 0;
				int read;
				// Loops because Read may return fewer bytes than asked for.
				while (total < size && (read = inflate.Read(dst, total, (int)size - total)) > 0)
					total += read;
				// True only when exactly size bytes came out and the stream has nothing left.
				// Corrupt data throws InvalidDataException, which is reported as false.
				return total == size && inflate.ReadByte() == -1;
			}
		}
		catch (InvalidDataException)
		{
			return false;
		}
	}
}
}
