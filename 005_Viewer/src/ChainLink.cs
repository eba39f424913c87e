/// <summary>
/// Singly linked node that carries a PredictorParams and a PdfDictionary. It has a Processed flag
/// that callers read and set, and a Next link that only SetNext changes.
/// </summary>
internal class ChainLink
{
	private PredictorParams parameters;
	private PdfDictionary dictionary;
	private bool processed;
	private ChainLink next;

	internal PredictorParams Parameters
	{
		get
		{
			return this.parameters;
		}
	}

	internal bool Processed
	{
		get
		{
			return this.processed;
		}
		set
		{
			this.processed = value;
		}
	}

	internal PdfDictionary Dictionary
	{
		get
		{
			return this.dictionary;
		}
	}

	internal ChainLink Next
	{
		get
		{
			return this.next;
		}
	}

	internal void SetNext(ChainLink link)
	{
		this.next = link;
	}
}
