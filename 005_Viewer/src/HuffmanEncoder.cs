/*
 * Implements the Huffman stage of DEFLATE. The compressor feeds tokens through TallyLiteral and
 * TallyMatch, which store them in l_buf and d_buf and count symbol frequencies in the trees. When
 * a tally returns true the buffer is nearly full, and the caller then calls FlushBlock. FlushBlock
 * builds length-limited codes, estimates the size of a dynamic, static and stored block, and
 * writes the smallest one into the shared Output. Reset then clears the token count, extra bits
 * and frequencies for the next block. The nested HuffmanTree builds canonical codes and run-length
 * codes its code lengths through the bit-length tree.
 */
using System;

internal class HuffmanEncoder {
  /// The maximum number of bits in a Huffman code in literal tree.
  private const int LITERAL_TREE_MAX_BITS = 15;
  
  /// The maximum number of bits in a Huffman code in dist tree.
  private const int DIST_TREE_MAX_BITS = 15;
  
  /// The maximum number of bits in a Huffman code in bit length tree.
  private const int BIT_LEN_TREE_MAX_BITS = 7;
  
  /// <summary>
  /// Token buffer capacity. IsBufferFull reports full while 16 slots are still free.
  /// </summary>
  private static int BUFSIZE = 16384;
  
  /// The size of the literal tree.
  private static int L_CODES = 286;
  
  /// The size of the distance tree.
  private static int D_CODES = 30;
  
  /// <summary>
  /// There are 19 code-length symbols: lengths 0 to 15 plus the three repeat codes 16, 17 and 18.
  /// </summary>
  private static int BITLEN_CODES = 19;
  
  /// The Repeat previous bit length code.
  private static int REP_3_6 = 16;
  
  /// <summary>
  /// Repeats a zero length 3 to 10 times, with 3 extra bits.
  /// </summary>
  private static int REP_3_10 = 17;
  
  /// <summary>
  /// Repeats a zero length 11 to 138 times, with 7 extra bits.
  /// </summary>
  private static int REP_11_138 = 18;
  
  /// The end of block code.
  private static int EOF_SYMBOL = 256;
  
  /// <summary>
  /// DEFLATE sends the 3-bit code-length code lengths in this fixed order, so the header can stop
  /// after the last nonzero entry.
  /// </summary>
  private static int[] BL_ORDER = new int[] {REP_3_6, REP_3_10, REP_11_138, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15};
  
  /// Lookup table to reverse the bits of a nibble.
  private static byte[] bit4Reverse = new byte[] {0, 8, 4, 12, 2, 10, 6, 14, 1, 9, 5, 13, 3, 11, 7, 15};
  
  //** The receiver into which this encoder should add its
  //** deflated output.
  internal LargeOutputBuffer Output;
  
  /// <summary>
  /// Literal/length tree, symbols 0 to 285. At least 257 codes are always described.
  /// </summary>
  private HuffmanTree literalTree;
  
  /// The Distance tree encoder.
  private HuffmanTree distTree;
  
  /// <summary>
  /// Codes the code lengths of the literal and distance trees.
  /// </summary>
  private HuffmanTree blTree;
  
  /// Lit>Len, Dist Buffers (split from single array)
  private short[] d_buf;
  
  /// <summary>
  /// For each token this holds the literal byte or the match length minus 3. The matching d_buf
  /// entry holds the distance, with 0 marking a literal.
  /// </summary>
  private byte[] l_buf;
  /// <summary>
  /// Number of tokens buffered in the current block.
  /// </summary>
  private int last_lit;
  /// <summary>
  /// Running total of match extra bits. It is added to both the dynamic and the static size
  /// estimates.
  /// </summary>
  private int _extra_bits;
  
  /// <summary> Set static codes (Huffman static trees)
  /// </summary>
  private static short[] staticLCodes;
  
  /// <summary>
  /// The fixed-Huffman code tables are filled once by the static constructor and shared by
  /// reference.
  /// </summary>
  private static byte[] staticLLength;
  private static short[] staticDCodes;
  private static byte[] staticDLength;
  
  /// Reverses the bits of a 16 bit value. i.e. bit 0 swapped
  /// with bit 15, bit 1 swapped with bit 14, etc.
  /// 
  /// @param value The value to bit-reverse.
  /// @return The bit-reversed value.
  /// 
  internal static short BitReverse(int value)
  {
    // Reverses one nibble at a time. For example, 0x0001 becomes bit4Reverse[1] << 12 = 0x8000.
    // The top nibble is not masked, so the value must be below 0x10000. The codes are reversed
    // because WriteBits emits low bits first, while Huffman codes are sent starting from their
    // first bit.
    return (short) (bit4Reverse[value & 0xf] << 12 | bit4Reverse[(value >> 4) & 0xf] << 8 | bit4Reverse[(value >> 8) & 0xf] << 4 | bit4Reverse[(value >> 12)]);
  }
  
  /// <summary> Inits the static tree codes for the deflater
  /// Static Entropy-Encoding of Literals and Distances.</summary>
  static HuffmanEncoder()
  {
    staticLCodes = new short[L_CODES];
    staticLLength = new byte[L_CODES];
    int i = 0;
    while (i < 144)
    {
      // Literals 0 to 143 get 8-bit codes starting at 0x30, placed in the top of 16 bits before
      // reversal. For i = 0, 0x3000 reverses to 0x000C.
      staticLCodes[i] = BitReverse((0x30 + i) << 8);
      staticLLength[i++] = (byte) 8;
    }
    while (i < 256)
    {
      // Literals 144 to 255 get 9-bit codes starting at 0x190.
      staticLCodes[i] = BitReverse((0x190 - 144 + i) << 7);
      staticLLength[i++] = (byte) 9;
    }
    while (i < 280)
    {
      // Symbols 256 to 279 get 7-bit codes 0 to 23.
      staticLCodes[i] = BitReverse((i - 256) << 9);
      staticLLength[i++] = (byte) 7;
    }
    while (i < L_CODES)
    {
      // Symbols 280 to 285 get 8-bit codes starting at 0xC0.
      staticLCodes[i] = BitReverse((0xc0 - 280 + i) << 8);
      staticLLength[i++] = (byte) 8;
    }
    staticDCodes = new short[D_CODES];
    staticDLength = new byte[D_CODES];
    for (i = 0; i < D_CODES; i++)
    {
      // Each of the 30 distance codes is 5 bits: the value i sits in the top five bits.
      staticDCodes[i] = BitReverse(i << 11);
      staticDLength[i] = (byte) 5;
    }
  }
  
  /// Construct the Huffman encoder
  internal HuffmanEncoder(LargeOutputBuffer output)
  {
    Output = output;
    
    // The minimum code counts (257, 1 and 4) keep the header fields UsedCount-257, UsedCount-1 and
    // numLitCodes-4 from going negative.
    literalTree = new HuffmanTree(this, L_CODES, 257, LITERAL_TREE_MAX_BITS);
    distTree = new HuffmanTree(this, D_CODES, 1, DIST_TREE_MAX_BITS);
    blTree = new HuffmanTree(this, BITLEN_CODES, 4, BIT_LEN_TREE_MAX_BITS);
    
    d_buf = new short[BUFSIZE];
    l_buf = new byte[BUFSIZE];
  }
  
  /// Resets the internal state of the Huffman encoder
  internal void  Reset()
  {
    // Clears the per-block state only. Output is left untouched.
    last_lit = 0;
    _extra_bits = 0;
    literalTree.Reset();
    distTree.Reset();
    blTree.Reset();
  }
  
  /// <summary>
  /// Takes the match length minus 3 (0 to 255). Each halving while the value is 8 or more adds 4 to
  /// the code. For example, 10 halves to 5, giving code 261 + 5 = 266 (lengths 13 to 14). 255,
  /// which is length 258, is special-cased to 285.
  /// </summary>
  private int LengthCode(int length)
  {
    if (length == 255)
      return 285;
    
    int code = 257;
    while (length >= 8)
    {
      code += 4;
      length >>= 1;
    }
    return code + length;
  }
  
  /// <summary>
  /// Takes the distance minus 1. Each halving while the value is 4 or more adds 2 to the code. For
  /// example, 5 halves to 2, giving 2 + 2 = code 4 (distances 5 to 6).
  /// </summary>
  private int DistanceCode(int distance)
  {
    int code = 0;
    while (distance >= 4)
    {
      code += 2;
      distance >>= 1;
    }
    return code + distance;
  }
  
  /// Write all trees to pending buffer
  /// 
  /// <param name="numLitCodes">The number of bit length codes to write.
  /// </param>
  internal void  WriteTreeHeaders(int numLitCodes)
  {
  // All three code sets must exist before any tree is written. The header then sends HLIT (5
  // bits), HDIST (5 bits), HCLEN (4 bits) and 3-bit bit-length code lengths in BL_ORDER.
  blTree.BuildCodes();
  literalTree.BuildCodes();
  distTree.BuildCodes();
  Output.WriteBits(literalTree.UsedCount - 257, 5);
  Output.WriteBits(distTree.UsedCount - 1, 5);
  Output.WriteBits(numLitCodes - 4, 4);
  for (int rank = 0; rank < numLitCodes; rank++)
    Output.WriteBits(blTree.CodeLengths[BL_ORDER[rank]], 3);
    // After the bit-length code lengths, the literal and then the distance code lengths follow,
    // run-length coded through blTree, in the order the format requires.
    literalTree.WriteTreeCodes(blTree);
    distTree.WriteTreeCodes(blTree);
  }
  
  /// Send the block data compressed using the Huffman trees
  internal void CompressTokens()
  {
    for (int i = 0; i < last_lit; i++)
    {
      int litlen = l_buf[i] & 0xff;
      int dist = d_buf[i];
      // A nonzero distance marks a match. The post-decrement converts it to distance minus 1 for
      // DistanceCode and the extra bits.
      if (dist-- != 0)
      {
        int lc = LengthCode(litlen);
        literalTree.WriteSymbol(lc);
        
        // The number of extra length bits is 0 for codes 257 to 264 and up to 5 for 281 to 284.
        // Code 285 gives 6 and is excluded. For example, code 266 with stored length 11 (length
        // 14) sends 1 bit, value 1.
        int bits = (lc - 261) / 4;
        if (bits > 0 && bits <= 5)
          Output.WriteBits(litlen & ((1 << bits) - 1), bits);
        
        int dc = DistanceCode(dist);
        distTree.WriteSymbol(dc);
        
        // Distance codes 0 to 3 give no extra bits. For example, code 4 sends 1 bit, so distance
        // minus 1 of 5 sends 1 (distance 6).
        bits = dc / 2 - 1;
        if (bits > 0)
          Output.WriteBits(dist & ((1 << bits) - 1), bits);
      }
      else
      {
        literalTree.WriteSymbol(litlen);
      }
    }
    literalTree.WriteSymbol(EOF_SYMBOL);
  }
  
  /// Write a stored block
  internal void StoreBlock(byte[] stored, int storedOffset, int storedLength, bool lastBlock)
  {
    // The 3-bit header holds BFINAL and BTYPE 00. FlushBits pads to a byte boundary before LEN and
    // its one's complement NLEN, both little-endian.
    Output.WriteBits(lastBlock ? 1 : 0, 3);
    Output.FlushBits();
    Output.WriteShort(storedLength);
    Output.WriteShort(~storedLength);
    Output.WriteBytes(stored, storedOffset, storedLength);
    // The tallied tokens are discarded because the raw bytes were sent instead.
    Reset();
  }
  
  /// Write a block, choosing stored, static or dynamic encoding by size
  internal void FlushBlock(byte[] stored, int storedOffset, int storedLength, bool lastBlock)
  {
    // Counting end-of-block once guarantees that symbol 256 gets a code.
    literalTree.Frequencies[EOF_SYMBOL]++;
    
    literalTree.BuildHuffmanLengths();
    distTree.BuildHuffmanLengths();
    
    // Must run after the trees have code lengths and before blTree builds its lengths from the
    // counts gathered here.
    literalTree.CountTreeCodes(blTree);
    distTree.CountTreeCodes(blTree);
    
    blTree.BuildHuffmanLengths();
    
    // Scans BL_ORDER from the end and stops at the first nonzero length, keeping its rank plus 1,
    // with a minimum of 4. For example, if rank 15 is the last nonzero entry, 16 codes are sent.
    int blTreeCodes = 4;
    for (int i = 18; i > blTreeCodes; i--)
    {
      if (blTree.CodeLengths[BL_ORDER[i]] > 0)
        blTreeCodes = i + 1;
    }
    // Dynamic size in bits: 14 header bits, 3 bits per bit-length code, the encoded symbols of all
    // three trees, and the match extra bits.
    int opt_len = 14 + blTreeCodes * 3 + blTree.ComputeEncodedLength() + literalTree.ComputeEncodedLength() + distTree.ComputeEncodedLength() + _extra_bits;
    
    int static_len = _extra_bits;
    for (int i = 0; i < L_CODES; i++)
      static_len += literalTree.Frequencies[i] * staticLLength[i];
    for (int i = 0; i < D_CODES; i++)
      static_len += distTree.Frequencies[i] * staticDLength[i];
    
    // On a tie between dynamic and static, the static encoding is chosen.
    if (opt_len >= static_len)
      opt_len = static_len;
    
    // Stored is chosen only when the caller supplied raw bytes and those bytes plus 4 for LEN and
    // NLEN are fewer than the estimated bytes. For example, 100 + 4 < 900 >> 3 = 112.
    if (storedOffset >= 0 && storedLength + 4 < opt_len >> 3)
    {
      StoreBlock(stored, storedOffset, storedLength, lastBlock);
    }
    else if (opt_len == static_len)
    {
      // WriteBits puts BFINAL in bit 0, so 2 means BTYPE 01 (static) and 4 means BTYPE 10
      // (dynamic).
      Output.WriteBits(2 + (lastBlock ? 1 : 0), 3);
      // The static arrays are assigned by reference. Reset later drops only the references.
      literalTree.SetCodes(staticLCodes, staticLLength);
      distTree.SetCodes(staticDCodes, staticDLength);
      CompressTokens();
      Reset();
    }
    else
    {
      Output.WriteBits(4 + (lastBlock ? 1 : 0), 3);
      WriteTreeHeaders(blTreeCodes);
      CompressTokens();
      Reset();
    }
  }
  
  internal bool IsBufferFull()
  {
    return last_lit + 16 >= BUFSIZE;
  }
  
  /// <summary>
  /// The literal must be 0 to 255. A zero distance marks the token as a literal.
  /// </summary>
  internal bool TallyLiteral(int literal)
  {
    d_buf[last_lit] = 0;
    l_buf[last_lit++] = (byte) literal;
    literalTree.Frequencies[literal]++;
    return IsBufferFull();
  }
  
  /// <summary>
  /// The length must be 3 to 258 so that len-3 fits in a byte. The extra bits counted here match
  /// what CompressTokens will emit.
  /// </summary>
  internal bool TallyMatch(int dist, int len)
  {
    d_buf[last_lit] = (short) dist;
    l_buf[last_lit++] = (byte) (len - 3);
    
    int lc = LengthCode(len - 3);
    literalTree.Frequencies[lc]++;
    if (lc >= 265 && lc < 285)
      _extra_bits += (lc - 261) / 4;
    
    int dc = DistanceCode(dist - 1);
    distTree.Frequencies[dc]++;
    if (dc >= 4)
      _extra_bits += dc / 2 - 1;
    
    return IsBufferFull();
  }
  
  /// <summary>
  /// Holds one alphabet's frequencies, code lengths and codes. LengthCounts[b-1] is the number of
  /// symbols with length b. UsedCount is the larger of the highest used symbol plus 1 and the
  /// minimum SymbolCount.
  /// </summary>
  internal class HuffmanTree
  {
    /// <summary>
    /// Short counts hold up because a block has at most BUFSIZE tokens plus one end-of-block.
    /// </summary>
    internal short[] Frequencies;
    internal short[] Codes;
    internal byte[] CodeLengths;
    internal int[] LengthCounts;
    internal int SymbolCount;
    internal int UsedCount;
    internal int MaxLength;
    private HuffmanEncoder owner;
    
    internal HuffmanTree(HuffmanEncoder owner, int elems, int minCodes, int maxLength)
    {
      this.owner = owner;
      SymbolCount = minCodes;
      MaxLength = maxLength;
      Frequencies = new short[elems];
      LengthCounts = new int[maxLength];
    }
    
    internal void Reset()
    {
      for (int i = 0; i < Frequencies.Length; i++)
        Frequencies[i] = 0;
      Codes = null;
      CodeLengths = null;
    }
    
    internal void WriteSymbol(int code)
    {
      // The mask stops a negative short from sign-extending into bits beyond the code.
      owner.Output.WriteBits(Codes[code] & 0xffff, CodeLengths[code]);
    }
    
    internal void SetCodes(short[] codes, byte[] lengths)
    {
      Codes = codes;
      CodeLengths = lengths;
    }
    
    /// <summary>
    /// Builds canonical codes. nextCode[b-1] is the first code of length b, left-aligned in 16
    /// bits. For lengths {1, 2, 2} the codes are 0x0000, 0x8000 and 0xC000, which read as 0, 10 and
    /// 11. Within each length, symbols are assigned in index order.
    /// </summary>
    internal void BuildCodes()
    {
      int[] nextCode = new int[MaxLength];
      int code = 0;
      Codes = new short[Frequencies.Length];
      
      for (int bits = 0; bits < MaxLength; bits++)
      {
        nextCode[bits] = code;
        code += LengthCounts[bits] << (15 - bits);
      }
      
      for (int i = 0; i < UsedCount; i++)
      {
        int bits = CodeLengths[i];
        if (bits > 0)
        {
          Codes[i] = HuffmanEncoder.BitReverse(nextCode[bits - 1]);
          nextCode[bits - 1] += 1 << (16 - bits);
        }
      }
    }
    
    /// <summary> Builds the bit lengths from the tree of child nodes,
    /// limiting them to the maximum length.</summary>
    private void BuildLength(int[] childs)
    {
      // In childs, node i has two slots at 2i and 2i+1; -1 in the second slot marks a leaf, whose
      // first slot holds the symbol. Parents have higher indices than their children, so walking
      // from the root downward gives each node its depth before its children are visited.
      CodeLengths = new byte[Frequencies.Length];
      int numNodes = childs.Length / 2;
      int numLeafs = (numNodes + 1) / 2;
      int overflow = 0;
      
      for (int i = 0; i < MaxLength; i++)
        LengthCounts[i] = 0;
      
      int[] lengths = new int[numNodes];
      lengths[numNodes - 1] = 0;
      
      for (int i = numNodes - 1; i >= 0; i--)
      {
        if (childs[2 * i + 1] != - 1)
        {
          int bitLength = lengths[i] + 1;
          if (bitLength > MaxLength)
          {
            bitLength = MaxLength;
            // Depths past MaxLength are clamped, and overflow counts the leaves affected.
            overflow++;
          }
          lengths[childs[2 * i]] = lengths[childs[2 * i + 1]] = bitLength;
        }
        else
        {
          int bitLength = lengths[i];
          LengthCounts[bitLength - 1]++;
          CodeLengths[childs[2 * i]] = (byte) lengths[i];
        }
      }
      
      if (overflow == 0)
        return;
      
      // Each step moves one code from the deepest nonempty length below MaxLength down one level.
      // This frees 2^(MaxLength-1-incrBitLen) units of max-length code space and reduces overflow
      // by that amount until the lengths form a valid prefix code again.
      int incrBitLen = MaxLength - 1;
      do
      {
        while (LengthCounts[--incrBitLen] == 0)
        {
        }
        
        do
        {
          LengthCounts[incrBitLen]--;
          LengthCounts[++incrBitLen]++;
          overflow -= 1 << (MaxLength - 1 - incrBitLen);
        }
        while (overflow > 0 && incrBitLen < MaxLength - 1);
      }
      while (overflow > 0);
      
      LengthCounts[MaxLength - 1] += overflow;
      LengthCounts[MaxLength - 2] -= overflow;
      
      // Lengths are reassigned by walking the children of internal nodes in creation order. The
      // leaves merged earliest, which are the least frequent, receive the longest lengths.
      int nodePtr = 2 * numLeafs;
      for (int bits = MaxLength; bits != 0; bits--)
      {
        int n = LengthCounts[bits - 1];
        while (n > 0)
        {
          int childPtr = 2 * childs[nodePtr++];
          if (childs[childPtr + 1] == - 1)
          {
            CodeLengths[childs[childPtr]] = (byte) bits;
            n--;
          }
        }
      }
    }
    
    internal void BuildHuffmanLengths()
    {
      int numSymbols = Frequencies.Length;
      int[] heap = new int[numSymbols];
      int heapLen = 0;
      int maxCode = 0;
      
      // Inserts each used symbol into a min-heap ordered by frequency, sifting up from the end.
      for (int n = 0; n < numSymbols; n++)
      {
        int freq = Frequencies[n];
        if (freq != 0)
        {
          int pos = heapLen++;
          int ppos;
          while (pos > 0 && Frequencies[heap[ppos = (pos - 1) / 2]] > freq)
          {
            heap[pos] = heap[ppos];
            pos = ppos;
          }
          heap[pos] = n;
          maxCode = n;
        }
      }
      
      // tree has only one code, add a second one
      while (heapLen < 2)
      {
        int node = maxCode < 2 ? ++maxCode : 0;
        heap[heapLen++] = node;
      }
      
      UsedCount = Math.Max(maxCode + 1, SymbolCount);
      
      int numLeafs = heapLen;
      int[] childs = new int[4 * heapLen - 2];
      int[] values = new int[2 * heapLen - 1];
      int numNodes = numLeafs;
      for (int i = 0; i < heapLen; i++)
      {
        int node = heap[i];
        childs[2 * i] = node;
        childs[2 * i + 1] = - 1;
        // Frequency is stored in the high bits and depth in the low 8 bits, so equal frequencies
        // favor the shallower subtree.
        values[i] = Frequencies[node] << 8;
        // The leaves are relabelled as nodes 0 to heapLen-1 in heap order, so the heap stays
        // valid.
        heap[i] = i;
      }
      
      // Each pass pops the minimum, then replaces the new minimum with a merged node. The heap
      // shrinks by one per pass until only the root remains.
      do
      {
        int first = heap[0];
        int last = heap[--heapLen];
        
        int ppos = 0;
        int path = 1;
        while (path < heapLen)
        {
          if (path + 1 < heapLen && values[heap[path]] > values[heap[path + 1]])
            path++;
          
          heap[ppos] = heap[path];
          ppos = path;
          path = path * 2 + 1;
        }
        
        int lastVal = values[last];
        while ((path = ppos) > 0 && values[heap[ppos = (path - 1) / 2]] > lastVal)
          heap[path] = heap[ppos];
        heap[path] = last;
        
        int second = heap[0];
        
        last = numNodes++;
        childs[2 * last] = first;
        childs[2 * last + 1] = second;
        int mindepth = Math.Min(values[first] & 0xff, values[second] & 0xff);
        // The merged low byte becomes max depth + 1. For example, (3<<8|0) + (5<<8|2) - 0 + 1 =
        // 8<<8|3.
        values[last] = lastVal = values[first] + values[second] - mindepth + 1;
        
        ppos = 0;
        path = 1;
        while (path < heapLen)
        {
          if (path + 1 < heapLen && values[heap[path]] > values[heap[path + 1]])
            path++;
          
          heap[ppos] = heap[path];
          ppos = path;
          path = ppos * 2 + 1;
        }
        
        while ((path = ppos) > 0 && values[heap[ppos = (path - 1) / 2]] > lastVal)
          heap[path] = heap[ppos];
        heap[path] = last;
      }
      while (heapLen > 1);
      
      // The root must be the last node index, which is 2 × leaves − 2; otherwise the method
      // throws.
      if (heap[0] != childs.Length / 2 - 1)
        throw new Exception("Weird!");
      
      BuildLength(childs);
    }
    
    /// <summary>
    /// Counts symbol bits only. It needs CodeLengths, which Reset sets to null.
    /// </summary>
    internal int ComputeEncodedLength()
    {
      int len = 0;
      for (int i = 0; i < Frequencies.Length; i++)
        len += Frequencies[i] * CodeLengths[i];
      return len;
    }
    
    /// <summary>
    /// Repeats WriteTreeCodes' run-length walk exactly, tallying instead of writing, so that blTree
    /// has a code for every symbol written. A new nonzero length is sent literally once, then up to
    /// 6 repeats use code 16. Zero runs use 17 or 18. Runs shorter than 3 are sent literally.
    /// </summary>
    internal void CountTreeCodes(HuffmanTree blTree)
    {
      int max_count;
      int min_count;
      int count;
      int curlen = - 1;
      
      int i = 0;
      while (i < UsedCount)
      {
        count = 1;
        int nextlen = CodeLengths[i];
        if (nextlen == 0)
        {
          max_count = 138;
          min_count = 3;
        }
        else
        {
          max_count = 6;
          min_count = 3;
          if (curlen != nextlen)
          {
            blTree.Frequencies[nextlen]++;
            count = 0;
          }
        }
        curlen = nextlen;
        i++;
        
        // The count is capped at max_count. curlen carries over, so a split run of the same length
        // skips the literal and goes straight to code 16.
        while (i < UsedCount && curlen == CodeLengths[i])
        {
          i++;
          if (++count >= max_count)
            break;
        }
        
        if (count < min_count)
          blTree.Frequencies[curlen] += (short) count;
        else if (curlen != 0)
          blTree.Frequencies[REP_3_6]++;
        else if (count <= 10)
          blTree.Frequencies[REP_3_10]++;
        else
          blTree.Frequencies[REP_11_138]++;
      }
    }
    
    internal void WriteTreeCodes(HuffmanTree blTree)
    {
      int max_count;
      int min_count;
      int count;
      int curlen = - 1;
      
      int i = 0;
      while (i < UsedCount)
      {
        count = 1;
        int nextlen = CodeLengths[i];
        if (nextlen == 0)
        {
          max_count = 138;
          min_count = 3;
        }
        else
        {
          max_count = 6;
          min_count = 3;
          if (curlen != nextlen)
          {
            blTree.WriteSymbol(nextlen);
            count = 0;
          }
        }
        curlen = nextlen;
        i++;
        
        while (i < UsedCount && curlen == CodeLengths[i])
        {
          i++;
          if (++count >= max_count)
            break;
        }
        
        // For example, 12 zeros give count 12, which writes code 18 with 7 extra bits of value 1.
        // Four lengths of 5 after a different length write 5 followed by code 16 with value 0.
        if (count < min_count)
        {
          while (count-- > 0)
            blTree.WriteSymbol(curlen);
        }
        else if (curlen != 0)
        {
          blTree.WriteSymbol(REP_3_6);
          owner.Output.WriteBits(count - 3, 2);
        }
        else if (count <= 10)
        {
          blTree.WriteSymbol(REP_3_10);
          owner.Output.WriteBits(count - 3, 3);
        }
        else
        {
          blTree.WriteSymbol(REP_11_138);
          owner.Output.WriteBits(count - 11, 7);
        }
      }
    }
  }
}
