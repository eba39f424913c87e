partial class PdfStringObject : PdfDictionary
{
	private PdfParseContext context;
	private int startOffset;
	private int endOffset;
	private int nextOffset;
	private string text;
	private byte[] bytes;
	private bool decoded;
	private bool isHex = false;

	/// <summary>
	/// Finds where the string ends. A '&lt;' at offset marks a hex string that runs to the next
	/// '&gt;'. Otherwise the first byte is taken as '(' and nested parentheses are counted, with a
	/// backslash skipping the byte after it. For "(a(b)c)" depth goes 1, 2, 1, 0, and position ends
	/// just past the last ')'.
	/// </summary>
	internal PdfStringObject(PdfParseContext context, byte[] data, int offset) : base(data)
	{
		this.context = context;
		this.startOffset = offset;
		int position = offset;
		this.isHex = (data[offset] == 60);
		position++;
		if (this.isHex)
		{
			while (data[position] != 62)
			{
				position++;
			}
			position++;
		}
		else
		{
			int depth = 1;
			while (depth > 0)
			{
				if (data[position] == 92)
				{
					position++;
				}
				else if (data[position] == 40)
				{
					depth++;
				}
				else if (data[position] == 41)
				{
					depth--;
				}
				position++;
			}
		}
		this.endOffset = position;
		// The position after any whitespace that follows the string is stored here, and EndOffset
		// reports it rather than endOffset.
		this.nextOffset = this.SkipWhitespace(position);
	}

	/// <summary>
	/// Decodes once and caches the result. Bytes starting 254, 255 (the UTF-16 big-endian byte
	/// order mark) are decoded as BigEndianUnicode from index 2. Anything else, including a lone
	/// 254, goes through PdfDocEncoding.
	/// </summary>
	internal string GetValue()
	{
		if (this.decoded)
		{
			return this.text;
		}
		this.bytes = this.DecodeBytes();
		if (this.bytes.Length > 1 && this.bytes[0] == 254 && this.bytes[1] == 255)
		{
			this.text = System.Text.Encoding.BigEndianUnicode.GetString(this.bytes, 2, this.bytes.Length - 2);
		}
		else
		{
			this.text = PdfDocEncoding.GetString(this.bytes);
		}
		this.decoded = true;
		return this.text;
	}

	/// <summary>
	/// zeroStart marks where the current run of zeros began and resets on any non-zero byte, so
	/// only the final run is cut. {65,0,66,0,0} becomes {65,0,66}; with no trailing zero the same
	/// array is returned.
	/// </summary>
	private byte[] TrimTrailingZeros(byte[] data)
	{
		int zeroStart = -1;
		int index = 0;
		while (index < data.Length)
		{
			if (data[index] == 0)
			{
				if (zeroStart == -1)
				{
					zeroStart = index;
				}
			}
			else
			{
				zeroStart = -1;
			}
			index++;
		}
		byte[] result = data;
		if (zeroStart != -1)
		{
			byte[] trimmed = new byte[zeroStart];
			System.Array.Copy(data, 0, trimmed, 0, zeroStart);
			result = trimmed;
		}
		return result;
	}

	private byte HexPairToByte(byte high, byte low)
	{
		return (byte)(this.HexDigitValue(high) << 4 | this.HexDigitValue(low));
	}

	/// <summary>
	/// Maps '0'-'9' to 0-9 and 'A'-'F' to 10-15, and subtracts 87 from anything above 'F', so
	/// 'a'-'f' also give 10-15. For example, HexPairToByte('4','f') is 4&lt;&lt;4|15 = 79.
	/// </summary>
	private int HexDigitValue(byte digit)
	{
		if (digit <= 57)
		{
			return digit - 48;
		}
		if (digit <= 70)
		{
			return digit - 55;
		}
		return digit - 87;
	}

	internal override int StartOffset
	{
		get
		{
			return this.startOffset;
		}
	}

	internal override int EndOffset
	{
		get
		{
			return this.nextOffset;
		}
	}
}
