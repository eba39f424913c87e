/// <summary>
/// Supplies fixed defaults, Level 1 and a medium border width; subclasses can override both.
/// </summary>
internal class DefaultDescriptor
{
	public virtual int Level
	{
		get
		{
			return 1;
		}
	}

	public virtual BorderWidth BorderWidth
	{
		get
		{
			return BorderWidth.Medium;
		}
	}

	public DefaultDescriptor()
	{
	}
}
