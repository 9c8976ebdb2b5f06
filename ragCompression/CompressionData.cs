/*
 * Two header-plus-payload formats built on CompressionData: a "CHF:" form that stores both
 * compressed and decompressed sizes and hands the payload to fiCompressDecompress, and a "CHN:"
 * form that stores one size and copies bytes unchanged. BuildHeader writes the prefix,
 * little-endian 32-bit sizes and ':' separators at a start index and returns the index just past
 * them. ParseHeader reads the same layout back and sets the size properties only once the prefix,
 * the separators and the declared payload length all check out. Each GetHeaderSize matches the
 * byte count its BuildHeader writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ragCompression
{
// 14	CHF:CompressedSize[4]:DecompressedSize[4]:
public class fiCompressionData : CompressionData
{
public fiCompressionData(): base() { }

public override CompressionData CreateNewInstance() { return new fiCompressionData(); }
public override uint GetCompressUpperBound(uint uncompressedSize) { return fiCompressDecompress.CompressUpperBound(uncompressedSize); }
/// <summary>
/// 14 = 4 prefix bytes + 4 compressed-size bytes + ':' + 4 decompressed-size bytes + ':'.
/// </summary>
public override int GetHeaderSize() { return 14; }
public override string GetHeaderPrefix(){ return GetStaticHeaderPrefix(); }

public override int BuildHeader(byte [] buf, int startIndex)
{	
	// "CHF:"
	string prefix = GetHeaderPrefix();
	int prefixLength = prefix.Length;
	for(int i=0;i<prefixLength;i++)
		buf[startIndex+i] = (byte) prefix[i];
	// The sizes start right after the prefix, and index advances once per byte written, so the
	// return value is startIndex + 14.
	int index = startIndex+prefixLength;

	// Written low byte first; e.g. 0x00000104 is stored as 04 01 00 00.
	uint m_sizeAndFlags = CompressedSize;
	buf[index++] = (byte) (m_sizeAndFlags); // least significant byte first
	buf[index++] = (byte) (m_sizeAndFlags>>8);
	buf[index++] = (byte) (m_sizeAndFlags>>16);
	buf[index++] = (byte) (m_sizeAndFlags>>24);

	buf[index++] = (byte) ':'; // 58;

	uint m_usize = DecompressedSize; // uncompressedSize
	buf[index++] = (byte) (m_usize); // least significant byte first
	buf[index++] = (byte) (m_usize>>8);
	buf[index++] = (byte) (m_usize>>16);
	buf[index++] = (byte) (m_usize>>24);

	buf[index++] = (byte) ':'; // 58

	// The comparison is strict, so in debug builds the buffer must hold at least one byte past the
	// header.
	Debug.Assert(index < buf.Length);
	return index;
}

public override bool ParseHeader(byte [] data, int startIndex)
{
	// This length check keeps the fixed-offset reads below inside the array.
	if(data.Length - startIndex < GetHeaderSize())
		return false;

	string signature = GetHeaderPrefix();
	int nSignatureLength = signature.Length;
	for(int i=0;i<nSignatureLength;i++)
		if(data[startIndex+i] != (byte) signature[i])
			return false;

	int pos = startIndex + nSignatureLength;

	uint nsize = data[pos++];
	nsize |= (uint) data[pos++] << 8;
	nsize |= (uint) data[pos++] << 16;
	nsize |= (uint) data[pos++] << 24;

	if(data[pos++] != ':')
		return false;

	uint ndecsize = data[pos++];
	ndecsize |= (uint) data[pos++] << 8;
	ndecsize |= (uint) data[pos++] << 16;
	ndecsize |= (uint) data[pos++] << 24;

	if(data[pos++] != ':')
		return false;

	// An int plus a uint is summed as a long, so a large nsize cannot wrap; e.g. nsize 100 needs
	// at least 114 bytes from startIndex.
	if(data.Length - startIndex < GetHeaderSize() + nsize)
		return false;

	// The properties are assigned only here, so every false return leaves their earlier values
	// untouched.
	CompressedSize = nsize;
	DecompressedSize = ndecsize;
	return true;
}

public override uint Compress(byte[] compressedData, byte[] uncompressedData, uint uncompressedSize)
{
	uint size = fiCompressDecompress.Compress(compressedData, uncompressedData, uncompressedSize, 16, false);
	Debug.Assert(size <= compressedData.Length);
	return size;
}

public override bool Decompress(byte [] decompressedData, uint decompressedSize, byte [] compressedData, uint compressedSize)
{
	// compressedSize is not passed on; the call receives the whole compressedData array.
	return fiCompressDecompress.Decompress(decompressedData, decompressedSize, compressedData);
}

public static string GetStaticHeaderPrefix(){ return "CHF:"; }

}

//*************************************************************************

// 9	CHN:Size[4]:
public class noCompressionData : CompressionData
{
public noCompressionData(): base() { }

public override CompressionData CreateNewInstance() { return new noCompressionData(); }
/// <summary>
/// The bound equals the input because the payload is copied verbatim.
/// </summary>
public override uint GetCompressUpperBound(uint uncompressedSize) { return uncompressedSize; }
/// <summary>
/// 9 = 4 prefix bytes + 4 size bytes + ':'.
/// </summary>
public override int GetHeaderSize() { return 9; }
public override string GetHeaderPrefix(){ return GetStaticHeaderPrefix(); }

public override int BuildHeader(byte [] buf, int startIndex)
{
	// "CHN:"
	string prefix = GetHeaderPrefix();
	int prefixLength = prefix.Length;
	for(int i=0;i<prefixLength;i++)
		buf[startIndex+i] = (byte) prefix[i];
	int index = startIndex+prefixLength;

	// One size field stands for both values, so the two must match.
	Debug.Assert(CompressedSize == DecompressedSize);
	uint m_sizeAndFlags = CompressedSize;
	buf[index++] = (byte) (m_sizeAndFlags); // least significant byte first
	buf[index++] = (byte) (m_sizeAndFlags>>8);
	buf[index++] = (byte) (m_sizeAndFlags>>16);
	buf[index++] = (byte) (m_sizeAndFlags>>24);

	buf[index++] = (byte) ':'; // 58;

	Debug.Assert(index < buf.Length);
	return index;
}

public override bool ParseHeader(byte [] data, int startIndex)
{
	if(data.Length - startIndex < GetHeaderSize())
		return false;

	string signature = GetHeaderPrefix();
	int nSignatureLength = signature.Length;
	for(int i=0;i<nSignatureLength;i++)
		if(data[startIndex+i] != (byte) signature[i])
			return false;

	int pos = startIndex + nSignatureLength;

	uint nsize = data[pos++];
	nsize |= (uint) data[pos++] << 8;
	nsize |= (uint) data[pos++] << 16;
	nsize |= (uint) data[pos++] << 24;

	if(data[pos++] != ':')
		return false;

	if(data.Length - startIndex < GetHeaderSize() + nsize)
		return false;

	CompressedSize = nsize;
	// Both properties take the single stored size.
	DecompressedSize = nsize;
	return true;
}

public override uint Compress(byte[] compressedData, byte[] uncompressedData, uint uncompressedSize)
{
	// Array.CopyTo copies the entire source array starting at offset 0 and throws if
	// compressedData is shorter; uncompressedSize only sets the return value.
	uncompressedData.CopyTo(compressedData, 0);
	return uncompressedSize;
}

public override bool Decompress(byte [] decompressedData, uint decompressedSize, byte [] compressedData, uint compressedSize)
{
	// This also copies all of compressedData, whatever the two size arguments say.
	compressedData.CopyTo(decompressedData, 0);
	return true;
}

public static string GetStaticHeaderPrefix(){ return "CHN:"; }

}

}
