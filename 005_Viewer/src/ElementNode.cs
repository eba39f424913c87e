/// <summary>
/// A PdfDictionary subclass that exposes its object number, generation, parse context and ChainLink
/// as read-only properties.
/// </summary>
internal class ElementNode : PdfDictionary
{
	private PdfParseContext context;
	private int objectNumber;
	private int firstOffset;
	private int streamLength;
	private int generation;
	private ChainLink link;

	internal ChainLink Link
	{
		get
		{
			return this.link;
		}
	}

	internal override int ObjectNumber
	{
		get
		{
			return this.objectNumber;
		}
	}

	internal override int Generation
	{
		get
		{
			return this.generation;
		}
	}

	internal PdfParseContext Context
	{
		get
		{
			return this.context;
		}
	}
}
