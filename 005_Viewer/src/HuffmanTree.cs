/*
 * Builds table-driven Huffman decoders from per-symbol code lengths and reads symbols with them.
 * BuildTree gives each symbol a canonical code and fills a 512-entry first-level table indexed by
 * 9 bits. Codes longer than 9 bits go into subtables that hang off that table. GetSymbol peeks 9
 * bits, and peeks again when the entry points into a subtable. The static constructor builds the
 * fixed literal and distance trees once.
 */
using System;

/** Huffman decoding tree built from a list of code lengths. */
internal class HuffmanTree
{
	private static int maxBitLength;
	private short[] tree;

	internal static HuffmanTree FixedLiteralTree;
	internal static HuffmanTree FixedDistanceTree;

	static HuffmanTree()
	{
		maxBitLength = 15;
		try
		{
			// With 288 literal lengths, 144×256 + 112×128 + 24×512 + 8×256 = 65536 in the 16-bit
			// code space, so the fixed code is complete.
			byte[] codeLengths = new byte[288];
			int i = 0;
			while (i < 144)
				codeLengths[i++] = 8;
			while (i < 256)
				codeLengths[i++] = 9;
			while (i < 280)
				codeLengths[i++] = 7;
			while (i < 288)
				codeLengths[i++] = 8;
			FixedLiteralTree = new HuffmanTree(codeLengths);

			codeLengths = new byte[32];
			i = 0;
			while (i < 32)
				codeLengths[i++] = 5;
			FixedDistanceTree = new HuffmanTree(codeLengths);
		}
		catch (Exception)
		{
			throw new ApplicationException("InflaterHuffmanTree: static tree length illegal");
		}
	}

	internal HuffmanTree(byte[] codeLengths)
	{
		BuildTree(codeLengths);
	}

	private void BuildTree(byte[] codeLengths)
	{
		int[] bitLengthCount = new int[maxBitLength + 1];
		int[] nextCode = new int[maxBitLength + 1];

		for (int i = 0; i < codeLengths.Length; i++)
		{
			int bits = codeLengths[i];
			if (bits > 0)
				bitLengthCount[bits]++;
		}

		// Codes are kept left-aligned in 16 bits, so each b-bit code adds 1<<(16-b). For lengths
		// of 10 or more, treeSize adds a subtable of 1<<(b-9) slots per 9-bit prefix that mask
		// 0x1ff80 picks out.
		int code = 0;
		int treeSize = 512;
		for (int bits = 1; bits <= maxBitLength; bits++)
		{
			nextCode[bits] = code;
			code += bitLengthCount[bits] << (16 - bits);
			if (bits >= 10)
			{
				int start = nextCode[bits] & 0x1ff80;
				int end = code & 0x1ff80;
				treeSize += (end - start) >> (16 - bits);
			}
		}

		// The sum must fill the 16-bit space exactly; over- or under-subscribed lengths are
		// rejected here.
		if (code != 65536)
			throw new Exception("Code lengths don't add up properly.");

		tree = new short[treeSize];
		int treePointer = 512;
		for (int bits = maxBitLength; bits >= 10; bits--)
		{
			int end = code & 0x1ff80;
			code -= bitLengthCount[bits] << (16 - bits);
			int start = code & 0x1ff80;
			for (int i = start; i < end; i += 1 << 7)
			{
				// Stores the negated subtable start shifted left by 4 with the length in the low 4
				// bits, so GetSymbol tells a pointer from a symbol by its sign.
				tree[HuffmanEncoder.BitReverse(i)] = (short)((-treePointer << 4) | bits);
				treePointer += 1 << (bits - 9);
			}
		}

		for (int i = 0; i < codeLengths.Length; i++)
		{
			int bits = codeLengths[i];
			if (bits == 0)
				continue;
			code = nextCode[bits];
			int reversed = HuffmanEncoder.BitReverse(code);
			if (bits <= 9)
			{
				do
				{
					// Each short code fills every slot whose low bits match it, stepping by
					// 1<<bits; a 7-bit code fills 4 of the 512 slots.
					tree[reversed] = (short)((i << 4) | bits);
					reversed += 1 << bits;
				} while (reversed < 512);
			}
			else
			{
				int subTree = tree[reversed & 511];
				int subTreeLength = 1 << (subTree & 15);
				subTree = -(subTree >> 4);
				do
				{
					tree[subTree | (reversed >> 9)] = (short)((i << 4) | bits);
					reversed += 1 << bits;
				} while (reversed < subTreeLength);
			}
			nextCode[bits] = code + (1 << (16 - bits));
		}
	}

	/// <summary>The next symbol from the input, or -1 when more input is needed.</summary>
	internal int GetSymbol(BitInput input)
	{
		int lookahead, symbol;
		if ((lookahead = input.PeekBits(9)) >= 0)
		{
			if ((symbol = tree[lookahead]) >= 0)
			{
				input.DropBits(symbol & 15);
				return symbol >> 4;
			}
			// lookahead>>9 drops the 9 bits already used by the first-level lookup and indexes
			// within the subtable.
			int subtree = -(symbol >> 4);
			int bitlen = symbol & 15;
			if ((lookahead = input.PeekBits(bitlen)) >= 0)
			{
				symbol = tree[subtree | (lookahead >> 9)];
				input.DropBits(symbol & 15);
				return symbol >> 4;
			}
		}
		return -1;
	}
}
