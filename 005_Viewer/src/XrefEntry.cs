/// <summary>
/// Holds an object's byte offset and a length that stays -1 until SetLength sets it to end minus
/// offset minus 5, so offset 100 and end 120 give 15. The private scanners walk raw bytes.
/// ReadNumberBefore steps back over bytes below '0' and builds a decimal number from right to left;
/// a lone '0' at index 0 or after a byte of 32 or less gives 0. FindContentStart moves past the
/// first 'j', then past whitespace and '%' comments. IndexOfObjKeyword returns the first 'o' from
/// index 1.
/// </summary>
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
		while (data[index] < 48)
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
			while (index >= 0 && data[index] >= 48)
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
		while (data[index] != 111)
		{
			index++;
		}
		return index;
	}

	private int FindContentStart(byte[] data)
	{
		int index = 0;
		while (data[index] != 106)
		{
			index++;
		}
		index++;
		return this.SkipWhitespaceAndComments(data, index);
	}

	private int SkipWhitespaceAndComments(byte[] data, int index)
	{
		while (data[index] <= 32)
		{
			index++;
		}
		if (data[index] != 37)
		{
			return index;
		}
		else
		{
			index++;
			while (!(data[index] == 10 || data[index] == 13))
			{
				index++;
			}
			return this.SkipWhitespaceAndComments(data, index);
		}
	}

	private int FindContentStart(byte[] data, int start)
	{
		int index = start;
		while (data[index] != 106)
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
