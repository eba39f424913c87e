/// <summary>
/// Abstract base that keeps the PdfDictionary given at construction. Descriptor and Alternate
/// return null unless a subclass overrides them.
/// </summary>
internal abstract class NodeBase
{
	private PdfDictionary dictionary;

	internal NodeBase(PdfDictionary dictionary)
	{
		this.dictionary = dictionary;
	}

	internal PdfDictionary Dictionary
	{
		get
		{
			return this.dictionary;
		}
	}

	internal virtual DefaultDescriptor Descriptor
	{
		get
		{
			return null;
		}
	}

	internal virtual AlternateDescriptor Alternate
	{
		get
		{
			return null;
		}
	}
}
