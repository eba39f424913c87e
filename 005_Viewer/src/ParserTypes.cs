// Types that the managed parser cluster names; nothing starts this cluster.
using System;
using System.IO;

internal class PdfSource
{
	internal byte[] Data;
	internal PdfSource(byte[] data) { Data = data; }
}

/// <summary>
/// Objects built with the protected constructor have object number 0 and a null Source. Generation
/// is 0 for every class here, since none overrides it.
/// </summary>
internal abstract class PdfObject
{
	private int objectNumber;
	private PdfSource source;
	protected PdfObject() { }
	internal PdfObject(int objectNumber, PdfSource source) { this.objectNumber = objectNumber; this.source = source; }
	internal virtual int ObjectNumber { get { return objectNumber; } }
	internal virtual int Generation { get { return 0; } }
	internal PdfSource Source { get { return source; } }
}

internal class PdfValue : PdfObject
{
}

internal class PdfDictionary : PdfObject
{
	private byte[] data;
	internal PdfDictionary() { }
	internal PdfDictionary(byte[] data) { this.data = data; }
	internal byte[] Data { get { return data; } }
	internal virtual int StartOffset { get { return 0; } }
	internal virtual int EndOffset { get { return data == null ? 0 : data.Length; } }
}

internal class PredictorParams : PdfDictionary
{
	private int nameHash;
	internal int GetNameHash() { return nameHash; }
}

internal class FilterParams : PdfDictionary
{
}

internal class PdfObjectReference : PdfObject
{
}

internal abstract class PdfParseContext
{
	private PdfSource source;
	internal PdfParseContext(PdfSource source) { this.source = source; }
	internal PdfSource Source { get { return source; } }
	internal virtual bool IsFixed { get { return false; } }
}

internal class ParseRequest
{
}

internal class AlternateDescriptor
{
}

internal abstract class SecurityHandlerBase
{
	internal abstract byte[] ComputeObjectKey(int objectNumber, int generation);
	internal abstract bool EncryptMetadata { get; }
}

internal class Rc4Cipher
{
	/// <summary>RC4 in place (encrypting and decrypting are the same).</summary>
	internal void Encrypt(byte[] data, byte[] key)
	{
		// Key schedule: the 256-byte state starts as the identity permutation and is shuffled
		// using the key, which repeats through i % key.Length; an empty key makes that modulo
		// throw DivideByZeroException.
		byte[] state = new byte[256];
		for (int i = 0; i < 256; i++) state[i] = (byte)i;
		for (int i = 0, j = 0; i < 256; i++)
		{
			j = (j + state[i] + key[i % key.Length]) & 255;
			byte t = state[i]; state[i] = state[j]; state[j] = t;
		}
		// A fresh state is built on each call, so every call starts the keystream from its
		// beginning. Data is changed in place, and zero-length data is left untouched.
		for (int n = 0, i = 0, j = 0; n < data.Length; n++)
		{
			i = (i + 1) & 255;
			j = (j + state[i]) & 255;
			byte t = state[i]; state[i] = state[j]; state[j] = t;
			data[n] ^= state[(state[i] + state[j]) & 255];
		}
	}
}

/// <summary>Least-significant-bit-first reader over a byte range.</summary>
internal class BitInput
{
	private byte[] data;
	private int position;
	private int end;
	/// <summary>
	/// bits holds bytes loaded but not yet consumed, with the oldest bits at the low end; count is
	/// how many of those bits are valid.
	/// </summary>
	private uint bits;
	private int count;

	internal BitInput(byte[] data, int offset, int length)
	{
		this.data = data; this.position = offset; this.end = offset + length;
	}

	/// <summary>The next n bits without consuming them, or -1 when the input is short.</summary>
	internal int PeekBits(int n)
	{
		// Each new byte is placed above the bits already held, so lower bits come out first.
		// Example: for data {0xB4}, PeekBits(3) loads 0xB4 with count 8 and returns 0xB4 & 7 = 4;
		// DropBits(3) then leaves 0x16 with count 5. n must be at most 25 so that a loaded byte
		// still fits in the 32-bit buffer.
		while (count < n && position < end)
		{
			bits |= (uint)data[position++] << count;
			count += 8;
		}
		return count < n ? -1 : (int)(bits & ((1u << n) - 1));
	}

	internal void DropBits(int n)
	{
		bits >>= n;
		count -= n;
	}
}

/// <summary>zlib stream inflater: SetInput sets the input, Inflate(buffer, offset, length) fills output.</summary>
internal class Inflater
{
	private System.IO.Compression.DeflateStream stream;

	internal void SetInput(byte[] data, int offset, int length)
	{
		// DeflateStream reads raw deflate data, so the two-byte zlib header is skipped; a length
		// under 2 gives an empty stream.
		stream = new System.IO.Compression.DeflateStream(new MemoryStream(data, offset + 2, Math.Max(0, length - 2)), System.IO.Compression.CompressionMode.Decompress);
	}

	internal int Inflate(byte[] buffer, int offset, int length)
	{
		int done = 0;
		int read;
		// Read may return fewer bytes than asked for, so the loop runs until the span is full or
		// the stream ends; a result below length means the data has ended.
		while (done < length && (read = stream.Read(buffer, offset + done, length - done)) > 0)
			done += read;
		return done;
	}
}

/// <summary>Xref stream rows deflated with the PNG Up predictor.</summary>
internal class PngUpFilterDecoder : StreamFilter
{
	private Inflater inflater = new Inflater();
	private byte[] previous;
	private byte[] row;

	internal PngUpFilterDecoder(byte[] data, int offset, int length, int entrySize, FilterParams firstParams, FilterParams secondParams)
		: base(entrySize, firstParams, secondParams, 0)
	{
		inflater.SetInput(data, offset, length);
		// Each row is EntrySize bytes plus one leading byte, the PNG per-row filter type, which is
		// dropped from results. previous starts as all zeros, so the first row passes through
		// unchanged.
		previous = new byte[EntrySize + 1];
		row = new byte[EntrySize + 1];
	}

	protected override byte[] ReadRaw()
	{
		if (inflater.Inflate(row, 0, row.Length) < row.Length)
			return null;
		// Each byte adds the byte above it modulo 256: previous {_, 0x01, 0xFF} and row {2, 0x02,
		// 0x03} decode to {_, 0x03, 0x02}. The copy below makes rows depend on being read in
		// order.
		for (int i = 1; i < row.Length; i++)
			row[i] = (byte)(row[i] + previous[i]);
		Array.Copy(row, previous, row.Length);
		byte[] result = new byte[EntrySize];
		Array.Copy(row, 1, result, 0, EntrySize);
		return result;
	}
}

/// <summary>Xref stream rows deflated without a predictor.</summary>
internal class FlateStreamDecoder : StreamFilter
{
	private Inflater inflater = new Inflater();

	internal FlateStreamDecoder(byte[] data, int offset, int length, int entrySize, FilterParams firstParams, FilterParams secondParams)
		: base(entrySize, firstParams, secondParams, 0)
	{
		inflater.SetInput(data, offset, length);
	}

	protected override byte[] ReadRaw()
	{
		byte[] row = new byte[EntrySize];
		return inflater.Inflate(row, 0, row.Length) < row.Length ? null : row;
	}
}

/// <summary>Characters of PDFDocEncoding (Latin-1 based).</summary>
internal static class PdfDocEncoding
{
	internal static string GetString(byte[] bytes)
	{
		// Code page 28591 maps each byte to the char of the same value, for example 0xE9 to 'é'.
		return System.Text.Encoding.GetEncoding(28591).GetString(bytes);
	}
}

internal abstract class StreamFilter
{
	private int entrySize;
	private FilterParams firstParams;
	private FilterParams secondParams;
	internal StreamFilter(int entrySize, FilterParams firstParams, FilterParams secondParams, int offset)
	{
		this.entrySize = entrySize; this.firstParams = firstParams; this.secondParams = secondParams;
	}
	internal int EntrySize { get { return entrySize; } }
	/// <summary>Decodes the rows into the reader (the cluster is not started by the viewer).</summary>
	internal void ReadEntries(PdfReader reader) { }
	protected virtual byte[] ApplyPngSubFilter() { return ReadRaw(); }
	/// <summary>
	/// The base returns an empty array rather than null, so a filter without an override never
	/// signals the end of data through null.
	/// </summary>
	protected virtual byte[] ReadRaw() { return new byte[0]; }
}
