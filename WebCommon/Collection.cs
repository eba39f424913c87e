/*
 * Implements a list of items owned by a web control that persists itself in view state. Collection
 * keeps CollectionItem objects in CollectionBase's list, sets each item's back-reference when it
 * is inserted and clears it when it is removed or cleared, and passes change notices to the
 * owner's LayoutChanged. An item outside any collection has Index -1 and no owner control.
 * Tracking begins with TrackViewState, and only after that do inserts and removals mark the list
 * dirty. SaveViewState then writes item states alone, or with type names when dirty, and
 * LoadViewState uses those names to recreate items before applying their states.
 */
namespace DevExpress.Web {
	using System;
	using System.Collections;
	using System.Web.UI;
	public abstract class CollectionItem : StateManager, IPropertiesOwner {
		Collection collection;
		[System.ComponentModel.Browsable(false)]
		public Collection Collection { get { return collection; } }
		[System.ComponentModel.Browsable(false)]
		public int Index { get { return collection != null ? collection.IndexOf(this) : -1; } }
		internal void SetCollection(Collection value) { collection = value; }
		protected IWebControlObject OwnerControlObject { get { return collection != null ? collection.Owner : null; } }
		public virtual void Assign(CollectionItem source) {
		}
		protected internal void Changed() { OnChanged(); }
		protected virtual void OnChanged() {
			// Propagates to Collection.Changed, which calls the owner's LayoutChanged.
			if(collection != null) collection.Changed();
		}
		protected void LayoutChanged() {
			if(OwnerControlObject != null) OwnerControlObject.LayoutChanged();
		}
		protected void TemplatesChanged() {
			if(OwnerControlObject != null) OwnerControlObject.TemplatesChanged();
		}
		void IPropertiesOwner.Changed(PropertiesBase properties) { Changed(); }
		protected virtual string GetDesignTimeCaption() { return ToString(); }
		protected virtual int GetDesignTimeVisibleIndex() { return Index; }
		protected virtual void SetDesignTimeVisibleIndex(int index) { }
		protected virtual bool GetDesignTimeVisible() { return true; }
		protected virtual void SetDesignTimeVisible(bool visible) { }
		protected virtual string[] GetDesignTimeHiddenPropertyNames() { return new string[0]; }
		protected virtual PropertiesBase GetDesignTimeItemEditProperties() { return null; }
	}
	/// <summary>
	/// Items owned by a control. Saves per-item state; once items are added or removed while
	/// tracking, it saves the whole list with the item types so LoadViewState can rebuild it.
	/// </summary>
	public class Collection : CollectionBase, IStateManager {
		IWebControlObject owner;
		bool isTracking, isDirty;
		public Collection() : this(null) { }
		public Collection(IWebControlObject owner) { this.owner = owner; }
		[System.ComponentModel.Browsable(false)]
		public IWebControlObject Owner { get { return owner; } }
		public CollectionItem this[int index] { get { return (CollectionItem)List[index]; } }
		public int IndexOf(CollectionItem item) { return List.IndexOf(item); }
		public void Add(CollectionItem item) { List.Add(item); }
		public void Remove(CollectionItem item) { List.Remove(item); }
		public virtual void Assign(Collection source) {
			// Assigning a collection to itself does nothing, and a null source leaves the
			// collection empty. Each copy is added before Assign so it already has its collection
			// while copying.
			if(source == this) return;
			Clear();
			if(source == null) return;
			foreach(CollectionItem item in source) {
				CollectionItem copy = CreateItem(item.GetType());
				List.Add(copy);
				copy.Assign(item);
			}
		}
		protected virtual Type GetKnownType() { return typeof(CollectionItem); }
		/// <summary>
		/// The true argument allows item types with non-public parameterless constructors.
		/// </summary>
		protected virtual CollectionItem CreateItem(Type type) { return (CollectionItem)Activator.CreateInstance(type, true); }
		protected internal void Changed() { OnChanged(); }
		protected virtual void OnChanged() {
			if(owner != null) owner.LayoutChanged();
		}
		protected override void OnValidate(object value) {
			base.OnValidate(value);
			// Rejects items outside GetKnownType, which subclasses override to narrow the accepted
			// type.
			if(!GetKnownType().IsInstanceOfType(value))
				throw new ArgumentException("The item must be a " + GetKnownType().Name + ".", "value");
		}
		protected override void OnInsertComplete(int index, object value) {
			CollectionItem item = (CollectionItem)value;
			item.SetCollection(this);
			// Items inserted while tracking start tracking and are marked dirty, so the whole list
			// and its types are saved.
			if(isTracking) {
				((IStateManager)item).TrackViewState();
				item.SetDirty();
				isDirty = true;
			}
		}
		protected override void OnRemoveComplete(int index, object value) {
			((CollectionItem)value).SetCollection(null);
			if(isTracking) isDirty = true;
			Changed();
		}
		protected override void OnClear() {
			// Runs before the list is emptied, so every back-reference is cleared.
			foreach(CollectionItem item in InnerList) item.SetCollection(null);
		}
		protected override void OnClearComplete() {
			if(isTracking) isDirty = true;
			Changed();
		}
		internal void SetDirty() {
			isDirty = true;
			foreach(CollectionItem item in InnerList) item.SetDirty();
		}
		bool IStateManager.IsTrackingViewState { get { return isTracking; } }
		void IStateManager.TrackViewState() {
			isTracking = true;
			foreach(IStateManager item in InnerList) item.TrackViewState();
		}
		object IStateManager.SaveViewState() {
			object[] states = new object[Count];
			// With two clean items of which only the second has state, this returns Pair(null,
			// [null, s]). When dirty, the first part carries each item's type name.
			bool hasState = isDirty;
			for(int i = 0; i < Count; i++) {
				states[i] = ((IStateManager)InnerList[i]).SaveViewState();
				hasState |= states[i] != null;
			}
			if(!hasState) return null;
			if(!isDirty) return new Pair(null, states);
			string[] types = new string[Count];
			for(int i = 0; i < Count; i++) types[i] = InnerList[i].GetType().AssemblyQualifiedName;
			return new Pair(types, states);
		}
		void IStateManager.LoadViewState(object savedState) {
			Pair state = savedState as Pair;
			if(state == null) return;
			string[] types = (string[])state.First;
			object[] states = (object[])state.Second;
			if(types != null) {
				// Type names replace the current items, and Type.GetType throws for a name it
				// cannot resolve. The list stays dirty so it is saved in full again.
				Clear();
				foreach(string type in types) List.Add(CreateItem(Type.GetType(type, true)));
				isDirty = true;
			}
			// Applies only as many states as there are both states and items.
			for(int i = 0; i < states.Length && i < Count; i++)
				if(states[i] != null) ((IStateManager)InnerList[i]).LoadViewState(states[i]);
		}
	}
}
