/*
 * Declares editor property types in a hierarchy that is rooted in EditPropertiesBase. The text
 * box, memo, check box, hyperlink, image, binary image and progress bar types derive from the base
 * directly. Button editing is extended by drop-down editing, which combo box, date and color
 * editing build on, and token box builds on combo box; time editing sits directly under button
 * editing. Every type adds only two constructors and no members, so all of its state and behaviour
 * come from its base class.
 */
namespace DevExpress.Web {
	// The editor settings the columns create; each keeps DisplayFormatString from its base.
	public class TextBoxProperties : EditPropertiesBase {
		public TextBoxProperties() { }
		/// <summary>
		/// Passes the owner up, so the base can link these settings to the object that uses them;
		/// the parameterless form creates them unowned.
		/// </summary>
		public TextBoxProperties(IPropertiesOwner owner) : base(owner) { }
	}
	public class MemoProperties : EditPropertiesBase {
		public MemoProperties() { }
		public MemoProperties(IPropertiesOwner owner) : base(owner) { }
	}
	public class ButtonEditProperties : EditPropertiesBase {
		public ButtonEditProperties() { }
		public ButtonEditProperties(IPropertiesOwner owner) : base(owner) { }
	}
	public class DropDownEditProperties : ButtonEditProperties {
		public DropDownEditProperties() { }
		public DropDownEditProperties(IPropertiesOwner owner) : base(owner) { }
	}
	public class ComboBoxProperties : DropDownEditProperties {
		public ComboBoxProperties() { }
		public ComboBoxProperties(IPropertiesOwner owner) : base(owner) { }
	}
	/// <summary>
	/// Under combo box properties, so anything that accepts ComboBoxProperties also accepts token
	/// box settings.
	/// </summary>
	public class TokenBoxProperties : ComboBoxProperties {
		public TokenBoxProperties() { }
		public TokenBoxProperties(IPropertiesOwner owner) : base(owner) { }
	}
	public class DateEditProperties : DropDownEditProperties {
		public DateEditProperties() { }
		public DateEditProperties(IPropertiesOwner owner) : base(owner) { }
	}
	public class TimeEditProperties : ButtonEditProperties {
		public TimeEditProperties() { }
		public TimeEditProperties(IPropertiesOwner owner) : base(owner) { }
	}
	public class ColorEditProperties : DropDownEditProperties {
		public ColorEditProperties() { }
		public ColorEditProperties(IPropertiesOwner owner) : base(owner) { }
	}
	public class CheckBoxProperties : EditPropertiesBase {
		public CheckBoxProperties() { }
		public CheckBoxProperties(IPropertiesOwner owner) : base(owner) { }
	}
	public class HyperLinkProperties : EditPropertiesBase {
		public HyperLinkProperties() { }
		public HyperLinkProperties(IPropertiesOwner owner) : base(owner) { }
	}
	public class ImageEditProperties : EditPropertiesBase {
		public ImageEditProperties() { }
		public ImageEditProperties(IPropertiesOwner owner) : base(owner) { }
	}
	public class BinaryImageEditProperties : EditPropertiesBase {
		public BinaryImageEditProperties() { }
		public BinaryImageEditProperties(IPropertiesOwner owner) : base(owner) { }
	}
	public class ProgressBarProperties : EditPropertiesBase {
		public ProgressBarProperties() { }
		public ProgressBarProperties(IPropertiesOwner owner) : base(owner) { }
	}
}
