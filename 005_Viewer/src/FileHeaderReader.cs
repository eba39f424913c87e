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
		stream.Seek((long)1, System.IO.SeekOrigin.Current);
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
			while (this.position < this.buffer.Length && !((int)this.buffer[this.position] == 10 || (int)this.buffer[this.position] == 13))
			{
				this.position++;
			}
			this.SkipWhitespaceAndComments();
		}
	}

	protected bool IsWhitespace()
	{
		bool result;
		byte current = this.buffer[this.position];
		if (current == 0)
		{
			result = true;
			return result;
		}
		switch (current - 9)
		{
			case 0:
			{
				result = true;
				return result;
			}
			case 1:
			{
				result = true;
				return result;
			}
			case 2:
			{
				result = false;
				return result;
			}
			case 3:
			{
				result = true;
				return result;
			}
			case 4:
			{
				result = true;
				return result;
			}
		}
		if (current == 32)
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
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
