/*
 * Holds per-column layout settings for a tree list's edit form: cell spans, visibility, position
 * and caption placement. Each property reads and writes through the base class's keyed property
 * store with a default value. Each setter calls Changed only when the stored value actually
 * differs. Assign runs the base copy and then copies all five values from another instance of the
 * same type.
 */
namespace DevExpress.Web.ASPxTreeList {
	using System.ComponentModel;
	using System.Web.UI;
	using DevExpress.Data;
	using DevExpress.Data.Filtering;
	using DevExpress.Utils;
	using DevExpress.Web.Internal;

	public class TreeListColumnEditFormSettings : PropertiesBase {
		public TreeListColumnEditFormSettings(TreeListDataColumn column) :  base(column) { }
		/// <summary>
		/// Owner cast to a data column; yields null if the owner is some other type.
		/// </summary>
		protected TreeListDataColumn Column { get { return Owner as TreeListDataColumn; } }
		#region Properties
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListColumnEditFormSettingsColumnSpan"),
		DefaultValue(1), NotifyParentProperty(true)
		]
		public int ColumnSpan {
			get { return GetIntProperty("ColumnSpan", 1); }
			set {
				// Spans below one are clamped to one, so setting 0 or -3 stores 1. The comparison
				// runs after clamping, so setting 0 while the span is already 1 raises no Changed.
				if(value < 1) value = 1;
				if(value != ColumnSpan) {
					SetIntProperty("ColumnSpan", 1, value);
					Changed();
				}
			}
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListColumnEditFormSettingsRowSpan"),
		DefaultValue(1), NotifyParentProperty(true)
		]
		public int RowSpan {
			get { return GetIntProperty("RowSpan", 1); }
			set {
				// Same clamp-to-one rule as ColumnSpan.
				if(value < 1) value = 1;
				if(value != RowSpan) {
					SetIntProperty("RowSpan", 1, value);
					Changed();
				}
			}
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListColumnEditFormSettingsVisible"),
		DefaultValue(DefaultBoolean.Default), NotifyParentProperty(true)
		]
		public DefaultBoolean Visible {
			get { return (DefaultBoolean)GetEnumProperty("Visible", DefaultBoolean.Default); }
			set {
				if(value != Visible) {
					SetEnumProperty("Visible", DefaultBoolean.Default, value);
					Changed();
				}
			}
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListColumnEditFormSettingsVisibleIndex"),
		DefaultValue(-1), NotifyParentProperty(true)
		]
		public int VisibleIndex {
			// The default is -1, and the setter stores any value, negatives included, without
			// clamping.
			get { return GetIntProperty("VisibleIndex", -1); }
			set {
				if(value != VisibleIndex) {
					SetIntProperty("VisibleIndex", -1, value);
					Changed();
				}
			}
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListColumnEditFormSettingsCaptionLocation"),
		DefaultValue(TreeListColumnEditCaptionLocation.Near), NotifyParentProperty(true)
		]
		public TreeListColumnEditCaptionLocation CaptionLocation {
			get { return (TreeListColumnEditCaptionLocation)GetEnumProperty("CaptionLocation", TreeListColumnEditCaptionLocation.Near); }
			set {
				if(value != CaptionLocation) {
					SetEnumProperty("CaptionLocation", TreeListColumnEditCaptionLocation.Near, value);
					Changed();
				}
			}
		}
		#endregion
		public override void Assign(PropertiesBase source) {
			base.Assign(source);
			TreeListColumnEditFormSettings info = source as TreeListColumnEditFormSettings;
			// For a source of another PropertiesBase type, only the base copy runs and these five
			// settings stay as they were.
			if(info == null)
				return;
			// Copying through the setters clamps the spans again and raises Changed once for each
			// value that differs.
			ColumnSpan = info.ColumnSpan;
			RowSpan = info.RowSpan;
			Visible = info.Visible;
			VisibleIndex = info.VisibleIndex;
			CaptionLocation = info.CaptionLocation;
		}
	}
}
