/*
 * Decodes a whole LZW stream in the constructor, reading codes most significant bit first. Code
 * 256 resets the dictionary, and code 257 or exhausted input ends the stream. Each code writes a
 * table entry and adds the previous entry plus one byte. Code width grows from 9 to 12 bits as the
 * table fills. Output can be longer than the decoded data, so only the first OutputLength bytes
 * are valid.
 */
using System;

/** Decodes LZW compressed data. */
internal class LzwDecoder
{
	private byte[] input;
	private byte[] output;
	private int outputLength;
	private int codeLength = 9;
	private int codeMask = 511;
	private int inputPosition = 0;
	private int bitBuffer = 0;
	private int bitsInBuffer = 0;
	private byte[][] table = new byte[4096][];
	private int tableIndex = 258;

	internal LzwDecoder(byte[] data, int expectedLength)
	{
		output = new byte[expectedLength];
		input = data;

		for (int i = 0; i < 256; i++)
			table[i] = new byte[] { (byte)i };

		int oldCode = 0;
		int code;
		// Decoding also stops once expectedLength bytes exist, though the last Write may go past
		// it.
		while ((code = NextCode()) != 257 && outputLength < expectedLength)
		{
			if (code == 256)
			{
				ResetTable();
				code = NextCode();
				if (code == 257)
					break;
				Write(GetEntry(code));
				oldCode = code;
			}
			else if (IsInTable(code))
			{
				Write(GetEntry(code));
				AddEntry(Append(GetEntry(oldCode), GetEntry(code)[0]));
				oldCode = code;
			}
			else
			{
				// A code not yet in the table can only be the entry being defined: the old entry
				// plus its own first byte.
				byte[] entry = Append(GetEntry(oldCode), GetEntry(oldCode)[0]);
				Write(entry);
				AddEntry(entry);
				oldCode = code;
			}
		}
	}

	private void IncreaseCodeLength()
	{
		codeLength++;
		codeMask = (codeMask << 1) | 1;
	}

	private void Write(byte[] data)
	{
		if (outputLength + data.Length > output.Length)
		{
			byte[] grown = new byte[Math.Max(output.Length * 2, outputLength + data.Length)];
			output.CopyTo(grown, 0);
			output = grown;
		}
		data.CopyTo(output, outputLength);
		outputLength += data.Length;
	}

	private void ResetTable()
	{
		tableIndex = 258;
		codeLength = 9;
		codeMask = 511;
	}

	private void AddEntry(byte[] entry)
	{
		if (tableIndex >= table.Length)
			return;
		table[tableIndex++] = entry;
		// Width grows one entry early: at 511 entries reads switch to 10 bits, at 1023 to 11, at
		// 2047 to 12. New entries are dropped once 4096 exist.
		switch (tableIndex)
		{
			case 511:
				IncreaseCodeLength();
				break;
			case 1023:
				IncreaseCodeLength();
				break;
			case 2047:
				IncreaseCodeLength();
				break;
		}
	}

	private byte[] Append(byte[] entry, byte value)
	{
		byte[] result = new byte[entry.Length + 1];
		entry.CopyTo(result, 0);
		result[entry.Length] = value;
		return result;
	}

	private byte[] GetEntry(int code)
	{
		return table[code];
	}

	private bool IsInTable(int code)
	{
		return code < tableIndex;
	}

	private int NextCode()
	{
		while (bitsInBuffer < codeLength && inputPosition < input.Length)
		{
			bitBuffer = (bitBuffer << 8) | input[inputPosition++];
			bitsInBuffer += 8;
		}
		// With fewer than codeLength bits left, returns 257, so truncated input ends decoding like
		// the end code.
		bitsInBuffer -= codeLength;
		if (bitsInBuffer < 0)
			return 257;
		return (bitBuffer >> bitsInBuffer) & codeMask;
	}

	internal byte[] Output
	{
		get
		{
			return output;
		}
	}

	internal int OutputLength
	{
		get
		{
			return outputLength;
		}
	}
}
