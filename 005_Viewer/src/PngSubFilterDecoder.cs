/// <summary>
/// Inflates the given compressed range. Each ApplyPngSubFilter call fills one entry-sized row and
/// adds each byte to its left neighbour from index 2 onward, returning the same reused array every
/// time.
/// </summary>
class PngSubFilterDecoder : StreamFilter
{
	private byte[] row;

	private Inflater inflater;

	internal PngSubFilterDecoder(byte[] data, int offset, int length, int entrySize, FilterParams firstParams, FilterParams secondParams) : base(entrySize, firstParams, secondParams, 0)
	{
		this.row = new byte[this.EntrySize];
		this.inflater = new Inflater();
		this.inflater.SetInput(data, offset, length);
	}

	protected override byte[] ApplyPngSubFilter()
	{
		this.inflater.Inflate(this.row, 0, this.row.Length);
		for (int index = 2; index < this.row.Length; index++)
		{
			this.row[index] = (byte)(this.row[index] + this.row[index - 1]);
		}
		return this.row;
	}
}
