/// <summary>
/// Collects XrefEntry objects in an array that ignores null. When full, the array grows to the
/// larger of capacity and double its length; EnsureCapacity only raises that floor for the next
/// growth. ResolveOffsets requires a non-empty boundaries array. It quicksorts entries by Offset,
/// then walks from the highest offset down. Each entry ends at the next higher entry's offset, at
/// endOffset for the last entry, or at a boundary between them, taken from the end of boundaries.
/// With offsets 10 and 50, boundaries {40} and endOffset 100, SetLength gets 100 and then 40.
/// </summary>
class XrefEntryList
{
	private XrefEntry[] entries;

	private int count = 0;

	private int capacity = 8;

	internal XrefEntryList()
	{
		this.entries = new XrefEntry[this.capacity];
	}

	internal void Add(XrefEntry entry)
	{
		if (entry == null)
		{
			return;
		}
		if (this.count == this.entries.Length)
		{
			XrefEntry[] grown = new XrefEntry[System.Math.Max(this.capacity, this.entries.Length * 2)];
			this.entries.CopyTo(grown, 0);
			this.entries = grown;
		}
		this.entries[this.count++] = entry;
	}

	internal void ResolveOffsets(int[] boundaries, int endOffset)
	{
		this.SortByOffset(this.entries, 0, this.count - 1);
		int boundaryIndex = boundaries.Length - 1;
		int boundary = boundaries[boundaryIndex];
		int limit = endOffset;
		for (int index = this.count - 1; index >= 0; index--)
		{
			if (this.entries[index].Offset <= boundary && boundary <= limit && boundaryIndex >= 0)
			{
				limit = boundary;
				if (--boundaryIndex >= 0)
				{
					boundary = boundaries[boundaryIndex];
				}
			}
			this.entries[index].SetLength(limit);
			limit = this.entries[index].Offset;
		}
	}

	private void SortByOffset(XrefEntry[] items, int low, int high)
	{
		if (high <= low)
		{
			return;
		}
		int left = low;
		int right = high;
		int pivot = items[(low + high) / 2].Offset;
		XrefEntry swap;
		while (left <= right)
		{
			while (items[left].Offset < pivot && left < high)
			{
				left++;
			}
			while (pivot < items[right].Offset && right > low)
			{
				right--;
			}
			if (left <= right)
			{
				swap = items[left];
				items[left] = items[right];
				items[right] = swap;
				left++;
				right--;
			}
		}
		if (low < right)
		{
			this.SortByOffset(items, low, right);
		}
		if (left < high)
		{
			this.SortByOffset(items, left, high);
		}
	}

	internal void EnsureCapacity(int size)
	{
		if (size > this.capacity)
		{
			this.capacity = size;
		}
	}
}
