partial class XrefStreamReader
{
	private byte[] buffer;
	private int position;
	private PdfReader reader;
	private int entrySize = -1;
	private int nextOffset = -1;
	private FilterParams firstParams = null;
	private FilterParams secondParams = null;
	private PredictorParams filter = null;
	private int streamLength = -1;
	private int predictor = 1;
	private int trailerValue = -1;

	internal XrefStreamReader(PdfReader reader)
	{
		this.reader = reader;
	}

	/// <summary>
	/// Skips 6 bytes, scans to the first '&lt;', steps back onto it and reads the whole rest of the
	/// stream into buffer. The cursor starts at 2 to pass the opening '&lt;&lt;'. After
	/// ReadStreamDictionary, it passes two bytes, whitespace, five more bytes, then the rest of
	/// that line and one line break, treating CR LF as a single break.
	/// </summary>
	internal int ReadXrefStream(System.IO.Stream stream, PdfParseContext context)
	{
		stream.Seek(6, System.IO.SeekOrigin.Current);
		int current;
		do
		{
			current = stream.ReadByte();
		}
		while (current != 60 && current > 0);
		stream.Seek(-1, System.IO.SeekOrigin.Current);
		int start = (int)stream.Position;
		int length = (int)(stream.Length - stream.Position);
		this.buffer = new byte[length];
		stream.Read(this.buffer, 0, length);
		this.position = 2;
		this.SkipWhitespaceAndComments();
		this.ReadStreamDictionary(context);
		this.position = this.position + 2;
		this.SkipWhitespaceAndComments();
		this.position = this.position + 5;
		while (this.buffer[this.position] != 10 && this.buffer[this.position] != 13)
		{
			this.position++;
		}
		this.position++;
		if (this.buffer[this.position] == 10 && this.buffer[this.position - 1] == 13)
		{
			this.position++;
		}
		// A negative or oversized stream length is clamped to the bytes left after the cursor. For
		// example, a length of 900 with 700 bytes remaining becomes 700.
		int available = this.buffer.Length - this.position;
		if (this.streamLength < 0 || this.streamLength > available)
		{
			this.streamLength = available;
		}
		this.DecodeEntries();
		// nextOffset starts at -1 and is returned as is unless the dictionary parsing changed it.
		return this.nextOffset;
	}

	/// <summary>
	/// With no filter, entries are read raw. A filter whose name hash matches chooses by predictor:
	/// 10 or above selects PngUpFilterDecoder, 2 selects PngSubFilterDecoder and 1 selects
	/// FlateStreamDecoder. Any other hash or predictor leaves decoder null, which throws.
	/// </summary>
	private void DecodeEntries()
	{
		StreamFilter decoder = null;
		if (this.filter != null)
		{
			if (this.filter.GetNameHash() == 35923684)
			{
				if (this.predictor >= 10)
				{
					decoder = new PngUpFilterDecoder(this.buffer, this.position, this.streamLength, this.entrySize, this.firstParams, this.secondParams);
				}
				if (this.predictor == 2)
				{
					decoder = new PngSubFilterDecoder(this.buffer, this.position, this.streamLength, this.entrySize, this.firstParams, this.secondParams);
				}
				if (this.predictor == 1)
				{
					decoder = new FlateStreamDecoder(this.buffer, this.position, this.streamLength, this.entrySize, this.firstParams, this.secondParams);
				}
			}
		}
		else
		{
			decoder = new RawStreamDecoder(this.buffer, this.position, this.entrySize, this.firstParams, this.secondParams);
		}
		if (decoder == null)
		{
			throw new System.Exception("Invalid XRef Stream Filter Specified.");
		}
		decoder.ReadEntries(this.reader);
	}

	/// <summary>
	/// Uses the same whitespace and '%' comment rules as FileHeaderReader, but with no end check,
	/// so the buffer must hold a non-whitespace byte before its end.
	/// </summary>
	protected void SkipWhitespaceAndComments()
	{
		while (this.IsWhitespace())
		{
			this.position++;
		}
		if (this.buffer[this.position] == 37)
		{
			this.position++;
			while (!(this.buffer[this.position] == 10 || this.buffer[this.position] == 13))
			{
				this.position++;
			}
			this.SkipWhitespaceAndComments();
		}
	}

	protected bool IsWhitespace()
	{
		byte current = this.buffer[this.position];
		if (current == 0)
		{
			return true;
		}
		switch (current - 9)
		{
			case 0:
			{
				return true;
			}
			case 1:
			{
				return true;
			}
			case 2:
			{
				return false;
			}
			case 3:
			{
				return true;
			}
			case 4:
			{
				return true;
			}
		}
		return current == 32;
	}

	internal int TrailerValue
	{
		get
		{
			return this.trailerValue;
		}
	}
}
