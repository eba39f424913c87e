/*
 * Reads the header of a dynamic deflate block as a resumable state machine. TryDecode reads the
 * literal, distance and code-length counts, then the code-length code lengths, and builds a tree
 * from them. It then decodes the literal and distance lengths, which include run-length repeats.
 * When input runs out, TryDecode returns false and keeps mode and pointer, so a later call
 * continues from the same place. After it returns true, GetLiteralTree and GetDistanceTree split
 * the shared lengths array into the two code trees.
 */
using System;

/** Reads the header of a dynamic Huffman block and builds its code trees. */
internal class DynamicHeaderDecoder
{
	/// <summary>
	/// Each stage sets the next mode and falls through to it, so a single call can pass through
	/// several stages.
	/// </summary>
	private const int ModeLiteralCount = 0;
	private const int ModeDistanceCount = 1;
	private const int ModeBitLengthCount = 2;
	private const int ModeBitLengths = 3;
	private const int ModeLengths = 4;
	private const int ModeRepeats = 5;

	private byte[] bitLengths;
	private byte[] lengths;
	private HuffmanTree bitLengthTree;
	private int mode;
	private int literalCount;
	private int distanceCount;
	private int bitLengthCount;
	private int totalCount;
	private int repeatSymbol;
	private byte lastLength;
	private int pointer;

	/// <summary>
	/// Indexed by symbol minus 16. Symbol 16 repeats the previous length 3 to 6 times, symbol 17
	/// repeats zero 3 to 10 times and symbol 18 repeats zero 11 to 138 times.
	/// </summary>
	private static readonly int[] RepeatMin = new int[] { 3, 3, 11 };
	private static readonly int[] RepeatBits = new int[] { 2, 3, 7 };
	private static readonly int[] BitLengthOrder = new int[] { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

	internal DynamicHeaderDecoder()
	{
	}

	internal bool TryDecode(BitInput input)
	{
		while (true)
		{
			if (mode == ModeLiteralCount)
			{
				// A negative peek means too few bits are buffered; nothing is dropped, so the same
				// stage is retried on the next call. Example: the value 29 gives 286 literal
				// codes.
				literalCount = input.PeekBits(5);
				if (literalCount < 0)
					return false;
				literalCount += 257;
				input.DropBits(5);
				mode = ModeDistanceCount;
			}

			if (mode == ModeDistanceCount)
			{
				distanceCount = input.PeekBits(5);
				if (distanceCount < 0)
					return false;
				distanceCount++;
				input.DropBits(5);
				totalCount = literalCount + distanceCount;
				lengths = new byte[totalCount];
				mode = ModeBitLengthCount;
			}

			if (mode == ModeBitLengthCount)
			{
				bitLengthCount = input.PeekBits(4);
				if (bitLengthCount < 0)
					return false;
				bitLengthCount += 4;
				input.DropBits(4);
				bitLengths = new byte[19];
				pointer = 0;
				mode = ModeBitLengths;
			}

			if (mode == ModeBitLengths)
			{
				while (pointer < bitLengthCount)
				{
					int length = input.PeekBits(3);
					if (length < 0)
						return false;
					input.DropBits(3);
					// Entries at or beyond bitLengthCount in this order are left at zero.
					bitLengths[BitLengthOrder[pointer]] = (byte)length;
					pointer++;
				}
				bitLengthTree = new HuffmanTree(bitLengths);
				bitLengths = null;
				pointer = 0;
				mode = ModeLengths;
			}

			if (mode == ModeLengths)
			{
				int symbol;
				// The mask test accepts only 0 to 15, which are plain lengths; repeat symbols and
				// negative results leave the loop.
				while (((symbol = bitLengthTree.GetSymbol(input)) & ~15) == 0)
				{
					lengths[pointer++] = lastLength = (byte)symbol;
					if (pointer == totalCount)
						return true;
				}
				if (symbol < 0)
					return false;
				// Symbol 16 copies the previous length, so it cannot be the first symbol.
				if (symbol >= 17)
					lastLength = 0;
				else if (pointer == 0)
					throw new Exception();
				repeatSymbol = symbol - 16;
				mode = ModeRepeats;
			}

			if (mode == ModeRepeats)
			{
				int bits = RepeatBits[repeatSymbol];
				int count = input.PeekBits(bits);
				if (count < 0)
					return false;
				input.DropBits(bits);
				count += RepeatMin[repeatSymbol];
				// A run may cross from literal lengths into distance lengths because both share
				// one array, but it must not pass totalCount. Example: symbol 18 with 127 in its
				// extra bits writes 138 zeros.
				if (pointer + count > totalCount)
					throw new Exception();
				while (count-- > 0)
					lengths[pointer++] = lastLength;
				if (pointer == totalCount)
					return true;
				mode = ModeLengths;
			}
		}
	}

	/// <summary>
	/// Valid only after TryDecode has returned true.
	/// </summary>
	internal HuffmanTree GetLiteralTree()
	{
		byte[] literalLengths = new byte[literalCount];
		Array.Copy(lengths, 0, literalLengths, 0, literalCount);
		return new HuffmanTree(literalLengths);
	}

	internal HuffmanTree GetDistanceTree()
	{
		byte[] distanceLengths = new byte[distanceCount];
		Array.Copy(lengths, literalCount, distanceLengths, 0, distanceCount);
		return new HuffmanTree(distanceLengths);
	}
}
