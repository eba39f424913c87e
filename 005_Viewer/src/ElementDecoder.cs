internal partial class ElementDecoder
{
	private ElementNode primaryNode;
	private ElementNode secondaryNode;
	private PdfDictionary sectionName;
	private PdfDictionary markerName;
	private PdfDictionary dictionary;
	private ElementNode currentNode;
	private int startIndex;
	private int? startValue;
	private int endIndex;
	private int? endValue;

	/// <summary>
	/// The name hash of the marker dictionary, read through its PredictorParams view, selects the
	/// quality. The result is null when no marker is set or the hash matches none of the listed
	/// cases.
	/// </summary>
	internal RenderQuality? ReadMarkerKind()
	{
		if (markerName == null)
			return null;

		// The cast throws InvalidCastException if the dictionary is not a PredictorParams.
		switch (((PredictorParams)markerName).GetNameHash())
		{
			case 365844490:
				return RenderQuality.Low;
			case 353930651:
				return RenderQuality.Normal;
			case 365843395:
				return RenderQuality.High;
			case 561825891:
				return RenderQuality.Medium;
			case 568231786:
				return RenderQuality.Ultra;
			case 622629501:
				return RenderQuality.Maximum;
			default:
				return null;
		}
	}

	/// <summary>
	/// Works the same way as ReadMarkerKind, but on the section dictionary. Its cast can throw in
	/// the same way. It returns null for a missing dictionary or an unlisted hash.
	/// </summary>
	internal LoadState? ReadSectionKind()
	{
		if (sectionName == null)
			return null;

		switch (((PredictorParams)sectionName).GetNameHash())
		{
			case 252251009:
				return LoadState.Ready;
			case 860503411:
				return LoadState.Stopped;
			case 860607602:
				return LoadState.Failed;
			case 920973321:
				return LoadState.Idle;
			case 940208855:
				return LoadState.Busy;
			case 950948169:
				return LoadState.Paused;
			default:
				return null;
		}
	}

	/// <summary>
	/// The cast makes overload resolution pick the Apply overload that takes FilterParams, so this
	/// method does not call itself. A null source passes through the cast unchanged.
	/// </summary>
	private void Apply(ParseRequest request, PdfDictionary source)
	{
		this.Apply(request, (FilterParams)source);
	}

	/// <summary>
	/// Returns the stored value, which stays null until some member of the class assigns it;
	/// EndValue works the same way.
	/// </summary>
	internal int? StartValue
	{
		get
		{
			return this.startValue;
		}
	}

	internal int? EndValue
	{
		get
		{
			return this.endValue;
		}
	}
}
