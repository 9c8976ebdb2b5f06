using System;

namespace ragCompression
{
/// <summary>
/// Base of the compression headers: a prefix, the sizes, then the (compressed) data.
/// </summary>
public abstract class CompressionData
{
	/// <summary>
	/// Both sizes start at zero until they are set or parsed.
	/// </summary>
	public CompressionData() { }

	/// <summary>Size of the data that follows the header.</summary>
	public uint CompressedSize { get; set; }

	/// <summary>Size of the data once decompressed.</summary>
	public uint DecompressedSize { get; set; }

	/// <summary>
	/// Each header kind supplies its own prefix, header size, bound and codec. BuildHeader and
	/// ParseHeader work from startIndex within the buffer.
	/// </summary>
	public abstract CompressionData CreateNewInstance();
	public abstract uint GetCompressUpperBound(uint uncompressedSize);
	public abstract int GetHeaderSize();
	public abstract string GetHeaderPrefix();
	public abstract int BuildHeader(byte [] buf, int startIndex);
	public abstract bool ParseHeader(byte [] data, int startIndex);
	public abstract uint Compress(byte[] compressedData, byte[] uncompressedData, uint uncompressedSize);
	public abstract bool Decompress(byte [] decompressedData, uint decompressedSize, byte [] compressedData, uint compressedSize);
}
}
