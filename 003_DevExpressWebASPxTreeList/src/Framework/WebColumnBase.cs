/*
 * Columns keep Caption, Name, Visible and VisibleIndex in the property store, and each real change
 * is reported to an owner control that implements IWebColumnsOwner. Inside a
 * WebColumnCollectionBase, the Visible and VisibleIndex setters do not store the index themselves.
 * They pass the new position to the collection's UpdateVisibleIndex, which renumbers every visible
 * column. Outside a collection, the index is stored as given. The collection's insert and remove
 * hooks run the same renumbering, so adding, removing, showing or moving a column keeps the
 * positions gap-free.
 */
namespace DevExpress.Web {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;

	public interface IWebColumnsOwner {
		void OnColumnChanged(WebColumnBase column);
		void OnColumnCollectionChanged();
	}
	// Lets a date editor find the editor of another date column (the start of a date range).
	public interface IDateEditIDResolver {
		string GetDateEditIdByDataItemName(string dataItemName);
		string[] GetPossibleDataItemNames();
	}

	// A column: visible columns in a collection are numbered 0..n-1 by VisibleIndex; hidden ones have -1.
	public abstract class WebColumnBase : CollectionItem {
		[DefaultValue(""), Localizable(true), NotifyParentProperty(true)]
		public string Caption {
			get { return GetStringProperty("Caption", string.Empty); }
			set {
				// Null differs from the stored empty string, so assigning null to an empty caption
				// still stores "" and reports a change.
				if(value == Caption) return;
				SetStringProperty("Caption", string.Empty, value ?? string.Empty);
				OnColumnChanged();
			}
		}
		[DefaultValue(""), Localizable(false), NotifyParentProperty(true)]
		public string Name {
			get { return GetStringProperty("Name", string.Empty); }
			set {
				if(value == Name) return;
				SetStringProperty("Name", string.Empty, value ?? string.Empty);
				OnColumnChanged();
			}
		}
		[DefaultValue(true), NotifyParentProperty(true)]
		public virtual bool Visible {
			get { return GetBoolProperty("Visible", true); }
			set {
				if(value == Visible) return;
				SetBoolProperty("Visible", true, value);
				// int.MaxValue is clamped to the end of the visible list, so a newly shown column
				// goes last: with three visible columns it gets index 3.
				if(Columns != null)
					Columns.UpdateVisibleIndex(this, value ? int.MaxValue : -1);
				else if(!value)
					SetVisibleIndexCore(-1);
				OnColumnChanged();
			}
		}
		[DefaultValue(-1), NotifyParentProperty(true)]
		public virtual int VisibleIndex {
			get { return GetIntProperty("VisibleIndex", -1); }
			set {
				// Any negative value becomes -1, so -5 hides the column just as -1 does.
				value = Math.Max(-1, value);
				if(value == VisibleIndex) return;
				if(Columns != null) {
					// Writes the flag directly instead of through Visible, which would run a
					// second renumbering with the wrong position.
					SetBoolProperty("Visible", true, value >= 0);
					Columns.UpdateVisibleIndex(this, value);
				} else
					SetVisibleIndexCore(value);
				OnColumnChanged();
			}
		}
		[DefaultValue(true), NotifyParentProperty(true)]
		public bool ShowInCustomizationForm {
			get { return GetBoolProperty("ShowInCustomizationForm", true); }
			set {
				if(value == ShowInCustomizationForm) return;
				SetBoolProperty("ShowInCustomizationForm", true, value);
				OnColumnChanged();
			}
		}
		[Browsable(false)]
		public IWebControlObject OwnerControl { get { return OwnerControlObject; } }
		/// <summary>
		/// Null when the column is not in a WebColumnCollectionBase, which makes the index setters
		/// store values without renumbering.
		/// </summary>
		protected WebColumnCollectionBase Columns { get { return Collection as WebColumnCollectionBase; } }
		/// <summary>
		/// Writes the raw value with no renumbering and no notification; the collection calls this
		/// while it renumbers columns.
		/// </summary>
		internal void SetVisibleIndexCore(int value) { SetIntProperty("VisibleIndex", -1, value); }
		protected virtual void OnColumnChanged() {
			IWebColumnsOwner owner = OwnerControl as IWebColumnsOwner;
			if(owner != null) owner.OnColumnChanged(this);
		}
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			WebColumnBase src = source as WebColumnBase;
			if(src == null) return;
			Caption = src.Caption;
			Name = src.Name;
			ShowInCustomizationForm = src.ShowInCustomizationForm;
			// Visible is set first, which may place the column last; VisibleIndex then moves it to
			// the source's slot if the source is shown.
			Visible = src.Visible;
			if(src.VisibleIndex >= 0) VisibleIndex = src.VisibleIndex;
		}
	}

	public class WebColumnCollectionBase : Collection {
		public WebColumnCollectionBase(IWebControlObject owner) : base(owner) { }
		public new WebColumnBase this[int index] { get { return (WebColumnBase)List[index]; } }
		/// <summary>
		/// First column whose Name matches case-sensitively, or null; an empty name matches the
		/// first unnamed column.
		/// </summary>
		public WebColumnBase this[string name] { get { return this.Cast<WebColumnBase>().FirstOrDefault(c => c.Name == name); } }
		protected override Type GetKnownType() { return typeof(WebColumnBase); }
		// Visible columns ordered by VisibleIndex (collection order breaks ties).
		public IList<WebColumnBase> GetVisibleColumns() {
			return this.Cast<WebColumnBase>().Where(c => c.Visible && c.VisibleIndex >= 0)
				.OrderBy(c => c.VisibleIndex).ThenBy(c => List.IndexOf(c)).ToList();
		}
		// Puts the column at the given visible position (-1 hides it) and renumbers the visible columns.
		internal void UpdateVisibleIndex(WebColumnBase column, int index) {
			// The column is taken out first, so inserting it again cannot list it twice.
			List<WebColumnBase> visible = GetVisibleColumns().Where(c => c != column).ToList();
			if(index >= 0)
				visible.Insert(Math.Min(index, visible.Count), column);
			else
				column.SetVisibleIndexCore(-1);
			for(int i = 0; i < visible.Count; i++)
				visible[i].SetVisibleIndexCore(i);
		}
		protected override void OnInsertComplete(int index, object value) {
			base.OnInsertComplete(index, value);
			WebColumnBase column = (WebColumnBase)value;
			// Without a VisibleIndex of its own, a column shows after the visible columns before it.
			int position = this.Cast<WebColumnBase>().Take(index).Count(c => c.Visible && c.VisibleIndex >= 0);
			// For example, with A visible at 0 and B hidden, a new C without an index inserted at
			// position 2 counts one visible column before it and gets index 1.
			UpdateVisibleIndex(column, !column.Visible ? -1 : column.VisibleIndex >= 0 ? column.VisibleIndex : position);
		}
		protected override void OnRemoveComplete(int index, object value) {
			((WebColumnBase)value).SetVisibleIndexCore(-1);
			UpdateVisibleIndex((WebColumnBase)value, -1);
			base.OnRemoveComplete(index, value);
		}
	}

	// Shows a collection property as an empty text in a property grid, whatever its item type.
	public class UniversalCollectionTypeConverter : CollectionConverter {
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
			// Any conversion to string gives empty text; other target types go to the base
			// converter.
			if(destinationType == typeof(string)) return string.Empty;
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
