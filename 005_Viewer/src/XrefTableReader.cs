partial class XrefTableReader
{
	private System.IO.Stream stream;

	private byte[] buffer;

	private int bufferPosition = 0;

	private int current = 0;

	private int trailerPosition = -1;

	/// <summary>
	/// Skips three bytes and primes current with the next one. ReadNumber, SkipWhitespace and
	/// IsDigit then use current as a one-byte lookahead.
	/// </summary>
	internal XrefTableReader(System.IO.Stream stream)
	{
		this.stream = stream;
		stream.Seek(3, System.IO.SeekOrigin.Current);
		this.current = stream.ReadByte();
	}

	/// <summary>
	/// Reads one subsection, then keeps reading while the lookahead byte is a digit. The first
	/// non-digit ends the loop.
	/// </summary>
	internal void ReadEntries(PdfReader reader)
	{
		this.ReadSubsection(reader);
		while (this.IsDigit())
		{
			this.ReadSubsection(reader);
		}
	}

	/// <summary>
	/// Works like ReadNumber on buffer at bufferPosition, but skips no whitespace first.
	/// </summary>
	private int ReadBufferedNumber()
	{
		int number = 0;
		while (this.buffer[this.bufferPosition] == 48)
		{
			this.bufferPosition++;
		}
		while (this.buffer[this.bufferPosition] >= 48 && this.buffer[this.bufferPosition] <= 57)
		{
			number = number * 10 + this.buffer[this.bufferPosition] - 48;
			this.bufferPosition++;
		}
		return number;
	}

	/// <summary>
	/// Skips bytes below 33, then leading '0's, then builds a decimal value, so "007" gives 7. The
	/// first non-digit stays in current, and end of stream (-1) ends every loop.
	/// </summary>
	private int ReadNumber()
	{
		int number = 0;
		while (this.current >= 0 && this.current < 33)
		{
			this.current = this.stream.ReadByte();
		}
		while (this.current == 48)
		{
			this.current = this.stream.ReadByte();
		}
		while (this.current >= 48 && this.current <= 57)
		{
			number = number * 10 + this.current - 48;
			this.current = this.stream.ReadByte();
		}
		return number;
	}

	/// <summary>
	/// Unlike ReadNumber, this stops at a 0 byte as well as at end of stream.
	/// </summary>
	private void SkipWhitespace()
	{
		while (this.current > 0 && this.current <= 32)
		{
			this.current = this.stream.ReadByte();
		}
	}

	private bool IsDigit()
	{
		return this.current >= 48 && this.current <= 57;
	}

	internal int TrailerPosition
	{
		get
		{
			return this.trailerPosition;
		}
	}
}
