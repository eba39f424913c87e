/*
 * Parts of a PDF parser. They read a classic cross-reference subsection into the reader's object
 * table, pull the numbers a cross-reference stream dictionary needs using regular expressions, and
 * decode the bytes of literal and hex string objects. The subsection reader keeps one byte of
 * lookahead in current, so that byte goes first in its buffer and is read again after the entries.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>Cross-reference subsection: "first count" then count 20-byte entries.</summary>
partial class XrefTableReader
{
	private void ReadSubsection(PdfReader reader)
	{
		int first = this.ReadNumber();
		int count = this.ReadNumber();
		this.SkipWhitespace();
		// Each entry is a fixed 20 bytes. The lookahead byte becomes buffer[0] and the rest of the
		// block is read after it: 3 entries take 60 bytes, 59 of them read here.
		this.buffer = new byte[count * 20];
		this.buffer[0] = (byte)this.current;
		this.stream.Read(this.buffer, 1, this.buffer.Length - 1);
		// The object table is grown to hold numbers up to first + count before any store.
		reader.EnsureObjectTable(first + count);
		for (int i = 0; i < count; i++)
		{
			this.bufferPosition = i * 20;
			int offset = this.ReadBufferedNumber();
			// Byte 17 of an entry is its type letter. Only in-use 'n' entries are stored; other
			// entries are passed over, although their offset is still parsed.
			if (this.buffer[i * 20 + 17] == 110)
				reader.StoreObject(new XrefEntry(first + i, reader.Source, offset), first + i);
		}
		this.current = this.stream.ReadByte();
		this.SkipWhitespace();
		if (!this.IsDigit())
			this.trailerPosition = (int)this.stream.Position - 1;
	}
}

partial class PdfReader
{
	private void LoadCrossReferenceTable(Stream stream, PdfParseContext context)
	{
		XrefTableReader table = new XrefTableReader(stream);
		table.ReadEntries(this);
	}
}

/// <summary>The xref stream dictionary: /W, /Length, /Prev, /XRefStm and /Predictor.</summary>
partial class XrefStreamReader
{
	private int xrefStreamOffset;

	internal int XrefStreamOffset
	{
		get { return xrefStreamOffset; }
	}

	private void ReadStreamDictionary(PdfParseContext context)
	{
		int end = this.position;
		// The scan stops at the first '>>' where Nesting finds the inner '<<' and '>>' balanced,
		// so the closing marks of nested dictionaries are passed over.
		while (end + 1 < this.buffer.Length && !(this.buffer[end] == 62 && this.buffer[end + 1] == 62 && Nesting(end) == 0))
			end++;
		string text = Encoding.ASCII.GetString(this.buffer, this.position, end - this.position);
		Match w = Regex.Match(text, @"/W\s*\[\s*(\d+)\s+(\d+)\s+(\d+)\s*\]");
		if (w.Success)
			this.entrySize = int.Parse(w.Groups[1].Value) + int.Parse(w.Groups[2].Value) + int.Parse(w.Groups[3].Value);
		this.streamLength = Number(text, "Length", -1);
		this.nextOffset = Number(text, "Prev", -1);
		// Missing keys take fallbacks: -1 for Length and Prev, 0 for XRefStm and 1 for Predictor.
		this.xrefStreamOffset = Number(text, "XRefStm", 0);
		this.predictor = Number(text, "Predictor", 1);
		this.position = end;
	}

	private int Nesting(int end)
	{
		int depth = 0;
		for (int i = this.position; i < end; i++)
		{
			if (this.buffer[i] == 60 && this.buffer[i + 1] == 60) { depth++; i++; }
			else if (this.buffer[i] == 62 && this.buffer[i + 1] == 62) { depth--; i++; }
		}
		return depth;
	}

	private static int Number(string text, string key, int fallback)
	{
		Match m = Regex.Match(text, "/" + key + @"\s+(\d+)");
		// Only the first match counts; a key not followed by whitespace and digits gives the
		// fallback.
		return m.Success ? int.Parse(m.Groups[1].Value) : fallback;
	}
}

/// <summary>String literal decoding: escapes of a (...) string, pairs of a hex string.</summary>
partial class PdfStringObject
{
	/// <summary>The offset after the whitespace that follows position.</summary>
	private int SkipWhitespace(int position)
	{
		byte[] data = this.Data;
		while (position < data.Length && data[position] <= 32)
			position++;
		return position;
	}

	private byte[] DecodeBytes()
	{
		byte[] data = this.Data;
		MemoryStream output = new MemoryStream();
		// The loops skip the byte at startOffset and stop before endOffset - 1, leaving out the
		// string's two delimiters.
		int end = this.endOffset - 1;
		if (this.isHex)
		{
			int high = -1;
			for (int i = this.startOffset + 1; i < end; i++)
			{
				byte c = data[i];
				if (c <= 32)
					continue;
				if (high < 0)
					high = c;
				else
				{
					output.WriteByte(this.HexPairToByte((byte)high, c));
					high = -1;
				}
			}
			// Whitespace inside hex data is ignored. A lone final digit is paired with '0', so <4>
			// gives 0x40.
			if (high >= 0)
				output.WriteByte(this.HexPairToByte((byte)high, 48));
			return this.TrimTrailingZeros(output.ToArray());
		}
		for (int i = this.startOffset + 1; i < end; i++)
		{
			byte c = data[i];
			if (c != 92)
			{
				output.WriteByte(c);
				continue;
			}
			// After a backslash, n, r, t, b and f map to control bytes and a line end is dropped,
			// with CR LF taken as one. Up to three octal digits make one byte, so \101 gives 65,
			// and any other byte, such as '(' or a backslash, stands for itself.
			c = data[++i];
			switch (c)
			{
				case 110: output.WriteByte(10); break;
				case 114: output.WriteByte(13); break;
				case 116: output.WriteByte(9); break;
				case 98: output.WriteByte(8); break;
				case 102: output.WriteByte(12); break;
				case 10: break;
				case 13: if (data[i + 1] == 10) i++; break;
				default:
					if (c >= 48 && c <= 55)
					{
						int value = 0;
						for (int k = 0; k < 3 && data[i] >= 48 && data[i] <= 55; k++, i++)
							value = value * 8 + data[i] - 48;
						// Stepped back because the outer loop's i++ would otherwise skip the byte
						// after the digits.
						i--;
						output.WriteByte((byte)value);
					}
					else
						output.WriteByte(c);
					break;
			}
		}
		return output.ToArray();
	}
}

/// <summary>The descriptor of a lazily read node: level and borders from the defaults.</summary>
internal partial class LazyNode
{
	private DefaultDescriptor CreateDescriptor()
	{
		// A new default descriptor is returned on each call; nothing is kept on the node.
		return new DefaultDescriptor();
	}
}
