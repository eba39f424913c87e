class XrefEntry : PdfObject
{
	private int offset;

	private int length = -1;

	internal XrefEntry(int objectNumber, PdfSource source, int offset) : base(objectNumber, source)
	{
		this.offset = offset;
	}

	private int ReadNumberBefore(byte[] data, int end)
	{
		int index = end - 1;
		while ((int)data[index] < 48)
		{
			index--;
		}
		bool hasDigits;
		if (data[index] == 48)
		{
			hasDigits = index != 0 && data[index - 1] > 32;
		}
		else
		{
			hasDigits = true;
		}
		int number = 0;
		if (hasDigits)
		{
			int factor = 1;
			while (index >= 0 && (int)data[index] >= 48)
			{
				number = number + (data[index--] - 48) * factor;
				factor = factor * 10;
			}
		}
		return number;
	}

	private int IndexOfObjKeyword(byte[] data)
	{
		int index = 1;
		while ((int)data[index] != 111)
		{
			index++;
		}
		return index;
	}

	private int FindContentStart(byte[] data)
	{
		int index = 0;
		while ((int)data[index] != 106)
		{
			index++;
		}
		index++;
		int result = this.SkipWhitespaceAndComments(data, index);
		return result;
	}

	private int SkipWhitespaceAndComments(byte[] data, int index)
	{
		int result;
		while ((int)data[index] <= 32)
		{
			index++;
		}
		if ((int)data[index] != 37)
		{
			result = index;
		}
		else
		{
			index++;
			while (!((int)data[index] == 10 || (int)data[index] == 13))
			{
				index++;
			}
			result = this.SkipWhitespaceAndComments(data, index);
		}
		return result;
	}

	private int FindContentStart(byte[] data, int start)
	{
		int index = start;
		while ((int)data[index] != 106)
		{
			index++;
		}
		index++;
		index = this.SkipWhitespaceAndComments(data, index);
		return index;
	}

	internal void SetLength(int end)
	{
		this.length = end - this.offset - 5;
	}

	internal int Offset
	{
		get
		{
			return this.offset;
		}
		set
		{
			this.offset = value;
		}
	}
}
