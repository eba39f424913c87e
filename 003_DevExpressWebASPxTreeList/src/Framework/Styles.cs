/*
 * Holds image settings, a set of three button styles, the tree list cell styles and the template
 * containers. Image settings keep their values in the property store, where each has a default,
 * and report every change through Changed. The button styles pass view state tracking, saving and
 * loading to their normal, hovered and pressed Style objects, always in that order. Cell styles
 * replace their values through Assign, and the containers give templates their column and, for
 * data cells, the node and its field value.
 */
namespace DevExpress.Web {
	using System.ComponentModel;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	public class ImageProperties : PropertiesBase {
		public ImageProperties() { }
		public ImageProperties(string url) { Url = url; }
		[DefaultValue(""), NotifyParentProperty(true), UrlProperty]
		public string Url {
			get { return GetStringProperty("Url", string.Empty); }
			// Null is stored as an empty string, which is what IsEmpty checks.
			set { SetStringProperty("Url", string.Empty, value ?? string.Empty); Changed(); }
		}
		[DefaultValue(""), NotifyParentProperty(true), Localizable(true)]
		public string AlternateText {
			get { return GetStringProperty("AlternateText", string.Empty); }
			set { SetStringProperty("AlternateText", string.Empty, value ?? string.Empty); Changed(); }
		}
		[NotifyParentProperty(true)]
		public Unit Width {
			// An unset width reads as Unit.Empty.
			get { return (Unit)GetObjectProperty("Width", Unit.Empty); }
			set { SetObjectProperty("Width", Unit.Empty, value); Changed(); }
		}
		[NotifyParentProperty(true)]
		public Unit Height {
			get { return (Unit)GetObjectProperty("Height", Unit.Empty); }
			set { SetObjectProperty("Height", Unit.Empty, value); Changed(); }
		}
		/// <summary>
		/// Only the URL decides; alternate text or a size without a URL still counts as empty.
		/// </summary>
		public bool IsEmpty { get { return Url.Length == 0; } }
		public override void Assign(PropertiesBase source) {
			base.Assign(source);
			ImageProperties src = source as ImageProperties;
			if(src == null) return;
			Url = src.Url;
			AlternateText = src.AlternateText;
			Width = src.Width;
			Height = src.Height;
		}
	}

	// The styles of a button: normal, hovered and pressed. The owner (a control) may be null.
	public class ButtonControlStyles : IStateManager {
		/// <summary>
		/// The three styles are readonly, so CopyFrom and view state always work on the same
		/// instances that the properties expose.
		/// </summary>
		readonly Style style = new Style(), hoveredStyle = new Style(), pressedStyle = new Style();
		bool tracking;
		public ButtonControlStyles(object owner) { Owner = owner; }
		[Browsable(false)]
		public object Owner { get; private set; }
		[NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty)]
		public Style Style { get { return style; } }
		[NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty)]
		public Style HoveredStyle { get { return hoveredStyle; } }
		[NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty)]
		public Style PressedStyle { get { return pressedStyle; } }
		/// <summary>
		/// Builds a new array on each call over the same instances; its order (normal, hovered,
		/// pressed) is also the order of the saved state slots.
		/// </summary>
		Style[] All { get { return new[] { style, hoveredStyle, pressedStyle }; } }
		public void CopyFrom(ButtonControlStyles source) {
			// Copying from itself would first reset every style and then copy from the now-empty
			// styles, losing all values.
			if(source == null || source == this) return;
			for(int i = 0; i < All.Length; i++) {
				// Style.CopyFrom copies only the properties set on the source, so the reset stops
				// the target's old values from surviving.
				All[i].Reset();
				All[i].CopyFrom(source.All[i]);
			}
		}
		public override string ToString() { return string.Empty; }
		bool IStateManager.IsTrackingViewState { get { return tracking; } }
		void IStateManager.TrackViewState() {
			tracking = true;
			foreach(IStateManager s in All) s.TrackViewState();
		}
		object IStateManager.SaveViewState() {
			object[] state = new object[3];
			bool any = false;
			// A style with no changes saves null; if all three are null, the method returns null
			// and nothing is stored.
			for(int i = 0; i < 3; i++) any |= (state[i] = ((IStateManager)All[i]).SaveViewState()) != null;
			return any ? state : null;
		}
		void IStateManager.LoadViewState(object state) {
			object[] states = state as object[];
			// Null state, or state that is not an array, is ignored. A null slot leaves that
			// style's current values unchanged.
			if(states == null) return;
			for(int i = 0; i < 3; i++)
				if(states[i] != null) ((IStateManager)All[i]).LoadViewState(states[i]);
		}
	}
}
namespace DevExpress.Web.ASPxTreeList {
	using System.Web.UI;
	using System.Web.UI.WebControls;

	public class TreeListCellStyle : TableItemStyle {
		public void Assign(Style source) {
			// Resets first, so the result matches the source exactly; a null source leaves the
			// style empty.
			Reset();
			if(source != null) CopyFrom(source);
		}
	}
	public class TreeListHeaderStyle : TreeListCellStyle {
	}

	/// <summary>
	/// As a naming container it makes IDs of template controls unique within each container.
	/// </summary>
	public abstract class TreeListTemplateContainerBase : Control, INamingContainer {
		protected TreeListTemplateContainerBase(TreeListColumn column) { Column = column; }
		public TreeListColumn Column { get; private set; }
	}
	public class TreeListHeaderTemplateContainer : TreeListTemplateContainerBase {
		public TreeListHeaderTemplateContainer(TreeListColumn column) : base(column) { }
	}
	public class TreeListFooterCellTemplateContainer : TreeListTemplateContainerBase {
		public TreeListFooterCellTemplateContainer(TreeListColumn column) : base(column) { }
	}
	public class TreeListDataCellTemplateContainer : TreeListTemplateContainerBase {
		public TreeListDataCellTemplateContainer(TreeListDataColumn column, TreeListNode node) : base(column) { Node = node; }
		public TreeListNode Node { get; private set; }
		/// <summary>
		/// Gives null without a node, and otherwise reads the node's value under the column's
		/// FieldName; the cast holds because this constructor accepts only data columns.
		/// </summary>
		public object Value { get { return Node == null ? null : Node.GetValue(((TreeListDataColumn)Column).FieldName); } }
	}
	public class TreeListEditCellTemplateContainer : TreeListDataCellTemplateContainer {
		public TreeListEditCellTemplateContainer(TreeListDataColumn column, TreeListNode node) : base(column, node) { }
	}
}
