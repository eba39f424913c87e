/// <summary>
/// Positions a stream just past the first '&lt;' byte and one more byte, stopping early at a 0 byte
/// or end of stream, then reads up to 416 bytes into a buffer scanned by a byte cursor.
/// SkipWhitespaceAndComments moves that cursor over bytes IsWhitespace accepts (0, 9, 10, 12, 13
/// and 32, but not 11) and over '%' comments running to a CR or LF, never past the buffer end.
/// FirstValue and SecondValue expose two integers that start at -1.
/// </summary>
class FileHeaderReader
{
	private byte[] buffer;
	private int position = 0;
	private int firstValue = -1;
	private int secondValue = -1;

	internal FileHeaderReader(System.IO.Stream stream)
	{
		int current;
		do
		{
			current = stream.ReadByte();
		}
		while (current != 60 && current > 0);
		stream.Seek(1, System.IO.SeekOrigin.Current);
		this.buffer = new byte[416];
		stream.Read(this.buffer, 0, this.buffer.Length);
	}

	protected void SkipWhitespaceAndComments()
	{
		while (this.position < this.buffer.Length && this.IsWhitespace())
		{
			this.position++;
		}
		if (this.position < this.buffer.Length && this.buffer[this.position] == 37)
		{
			this.position++;
			while (this.position < this.buffer.Length && !(this.buffer[this.position] == 10 || this.buffer[this.position] == 13))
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

	internal int FirstValue
	{
		get
		{
			return this.firstValue;
		}
	}

	internal int SecondValue
	{
		get
		{
			return this.secondValue;
		}
	}
}
