/*
 * Editor settings kept through the inherited view-state helpers: each property getter reads a
 * named value with its default, and each setter stores the value and then calls Changed, which
 * informs the owner or, inside BeginUpdate/EndUpdate, folds into one later notice. Assign copies
 * settings from another instance: each level calls base.Assign first, then copies its own
 * properties when the source is of its type. The spin settings add range clamping and rounding
 * through GetValidValue, and ListEditItem with its collection holds text/value pairs that can be
 * looked up by value.
 */
namespace DevExpress.Web {
	using System;
	using System.ComponentModel;
	/// <summary>Settings of an in-place editor; owned by a column or a ribbon item.</summary>
	public abstract class EditPropertiesBase : PropertiesBase {
		protected EditPropertiesBase() : base() { }
		protected EditPropertiesBase(IPropertiesOwner owner) : base(owner) { }
		[DefaultValue(""), NotifyParentProperty(true), Localizable(false), AutoFormatDisable]
		public string DisplayFormatString {
			get { return GetStringProperty("DisplayFormatString", string.Empty); }
			set {
				// An unchanged value returns before storing, so no Changed notice is raised; null
				// is stored as the empty string, which is the default.
				if(value == DisplayFormatString) return;
				SetStringProperty("DisplayFormatString", string.Empty, value ?? string.Empty);
				Changed();
			}
		}
		public override void Assign(PropertiesBase source) {
			base.Assign(source);
			EditPropertiesBase src = source as EditPropertiesBase;
			// A source of another PropertiesBase type copies only what base.Assign copies and
			// leaves DisplayFormatString as it is.
			if(src != null) DisplayFormatString = src.DisplayFormatString;
		}
	}
	/// <summary>Numeric spin editor: MinValue = MaxValue means no range; DecimalPlaces -1 keeps the typed precision.</summary>
	public class SpinEditProperties : EditPropertiesBase {
		public SpinEditProperties() : base() { }
		public SpinEditProperties(IPropertiesOwner owner) : base(owner) { }
		[DefaultValue(-1), NotifyParentProperty(true), AutoFormatDisable]
		public int DecimalPlaces {
			get { return GetIntProperty("DecimalPlaces", -1); }
			set {
				// -1 is the keep-typed-precision value; anything lower throws before the store, so
				// neither the state bag nor the owner sees it.
				if(value < -1) throw new ArgumentOutOfRangeException("DecimalPlaces", value, "DecimalPlaces must be -1 or more.");
				SetIntProperty("DecimalPlaces", -1, value);
				Changed();
			}
		}
		[DefaultValue(typeof(decimal), "1"), NotifyParentProperty(true), AutoFormatDisable]
		public decimal Increment {
			get { return (decimal)GetObjectProperty("Increment", 1M); }
			set {
				if(value <= 0) throw new ArgumentOutOfRangeException("Increment", value, "Increment must be greater than zero.");
				SetObjectProperty("Increment", 1M, value);
				Changed();
			}
		}
		[DefaultValue(typeof(decimal), "0"), NotifyParentProperty(true), AutoFormatDisable]
		public decimal MinValue {
			get { return (decimal)GetObjectProperty("MinValue", 0M); }
			set { SetObjectProperty("MinValue", 0M, value); Changed(); }
		}
		[DefaultValue(typeof(decimal), "0"), NotifyParentProperty(true), AutoFormatDisable]
		public decimal MaxValue {
			get { return (decimal)GetObjectProperty("MaxValue", 0M); }
			set { SetObjectProperty("MaxValue", 0M, value); Changed(); }
		}
		/// <summary>
		/// Both bounds default to 0, so a new instance has no range; any MinValue equal to
		/// MaxValue, such as 5 and 5, also means none.
		/// </summary>
		public bool HasRange { get { return MinValue != MaxValue; } }
		/// <summary>Clamps to the range (when set) and rounds to DecimalPlaces (when not -1).</summary>
		public decimal GetValidValue(decimal value) {
			// The bounds are ordered with Min/Max first, so swapped bounds still work: MinValue
			// 10, MaxValue 0 and value 12.345 give 10. With DecimalPlaces 2, 2.345 rounds to 2.35,
			// because midpoints go away from zero, and Math.Round throws for DecimalPlaces above
			// 28.
			if(HasRange) value = Math.Min(Math.Max(value, Math.Min(MinValue, MaxValue)), Math.Max(MinValue, MaxValue));
			return DecimalPlaces >= 0 ? Math.Round(value, DecimalPlaces, MidpointRounding.AwayFromZero) : value;
		}
		public override void Assign(PropertiesBase source) {
			base.Assign(source);
			SpinEditProperties src = source as SpinEditProperties;
			if(src == null) return;
			// Each setter raises its own Changed, so the owner is notified once per copied
			// property unless the caller wraps Assign in BeginUpdate/EndUpdate; the setters'
			// checks pass because the source already holds valid values.
			DecimalPlaces = src.DecimalPlaces;
			Increment = src.Increment;
			MinValue = src.MinValue;
			MaxValue = src.MaxValue;
		}
	}
	public class ListEditItem : CollectionItem {
		public ListEditItem() { }
		public ListEditItem(string text, object value) {
			Text = text;
			Value = value;
		}
		[DefaultValue(""), NotifyParentProperty(true), Localizable(true)]
		public string Text {
			get { return GetStringProperty("Text", string.Empty); }
			set { SetStringProperty("Text", string.Empty, value); Changed(); }
		}
		[DefaultValue(null), NotifyParentProperty(true)]
		public object Value {
			get { return GetObjectProperty("Value", null); }
			set { SetObjectProperty("Value", null, value); Changed(); }
		}
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			ListEditItem src = source as ListEditItem;
			if(src == null) return;
			Text = src.Text;
			Value = src.Value;
		}
		public override string ToString() { return Text; }
	}
	public class ListEditItemCollection : Collection {
		public ListEditItemCollection() : base() { }
		public ListEditItemCollection(IWebControlObject owner) : base(owner) { }
		public new ListEditItem this[int index] { get { return (ListEditItem)List[index]; } }
		public ListEditItem Add(string text, object value) {
			ListEditItem item = new ListEditItem(text, value);
			List.Add(item);
			return item;
		}
		/// <summary>
		/// A linear scan returns the first item whose Value matches by object.Equals, or null;
		/// boxed values must match in type too, so an item holding int 1 is not found by long 1L.
		/// </summary>
		public ListEditItem FindByValue(object value) {
			foreach(ListEditItem item in this)
				if(object.Equals(item.Value, value)) return item;
			return null;
		}
		protected override System.Type GetKnownType() { return typeof(ListEditItem); }
	}
}
