internal partial class LazyNode : NodeBase
{
	private DefaultDescriptor descriptor = null;

	internal LazyNode(PdfDictionary dictionary)
		: base(dictionary)
	{
	}

	/// <summary>
	/// Creates the descriptor through CreateDescriptor on first access and caches it. A null result
	/// is created again on later accesses.
	/// </summary>
	internal override DefaultDescriptor Descriptor
	{
		get
		{
			if (descriptor == null)
			{
				descriptor = this.CreateDescriptor();
			}
			return descriptor;
		}
	}
}
