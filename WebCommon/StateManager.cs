/*
 * Keeps property values in a StateBag that is created only on the first write, so reads of
 * untouched properties return the given default without allocating it, and writes equal to the
 * default leave no entry. SaveViewState packs the object's own bag at index 0 and each object from
 * GetStateManagedObjects at index i + 1. LoadViewState unpacks by the same positions, so an
 * override must return the same objects in the same order on save and on load. PropertiesBase adds
 * an owner that is told of changes, with a nestable update lock that folds changes into one
 * notice.
 */
namespace DevExpress.Web {
	using System;
	using System.Web.UI;
	using DevExpress.Web.Internal;
	/// <summary>View-state backed property store; saves its own StateBag and the objects GetStateManagedObjects lists.</summary>
	public abstract class StateManager : IStateManager {
		StateBag viewState;
		bool isTracking;
		protected internal StateBag ViewState {
			get {
				if(viewState == null) {
					viewState = new StateBag();
					// A bag created after TrackViewState must start tracking too; otherwise values
					// written now would not be marked dirty and would be missing from the saved
					// state.
					if(isTracking) ((IStateManager)viewState).TrackViewState();
				}
				return viewState;
			}
		}
		protected internal bool IsTrackingViewState { get { return isTracking; } }
		protected object GetObjectProperty(string name, object defaultValue) {
			object value = viewState != null ? viewState[name] : null;
			return value ?? defaultValue;
		}
		protected void SetObjectProperty(string name, object defaultValue, object value) {
			// Defaults are compared with object.Equals on boxed values, so SetIntProperty(name,
			// -1, -1) on a fresh object stores nothing.
			if(!object.Equals(value, defaultValue))
				ViewState[name] = value;
			else if(viewState != null && viewState[name] != null) {
				// once tracking, a change back to the default is kept (dirty) so the saved state carries it
				if(isTracking) viewState[name] = defaultValue;
				else viewState.Remove(name);
			}
		}
		/// <summary>
		/// These casts need the stored value to be of the requested type; a bag entry of another
		/// type throws InvalidCastException.
		/// </summary>
		protected bool GetBoolProperty(string name, bool defaultValue) { return (bool)GetObjectProperty(name, defaultValue); }
		protected void SetBoolProperty(string name, bool defaultValue, bool value) { SetObjectProperty(name, defaultValue, value); }
		protected int GetIntProperty(string name, int defaultValue) { return (int)GetObjectProperty(name, defaultValue); }
		protected void SetIntProperty(string name, int defaultValue, int value) { SetObjectProperty(name, defaultValue, value); }
		protected string GetStringProperty(string name, string defaultValue) { return (string)GetObjectProperty(name, defaultValue); }
		protected void SetStringProperty(string name, string defaultValue, string value) { SetObjectProperty(name, defaultValue, value); }
		protected object GetEnumProperty(string name, Enum defaultValue) { return GetObjectProperty(name, defaultValue); }
		protected void SetEnumProperty(string name, Enum defaultValue, Enum value) { SetObjectProperty(name, defaultValue, value); }
		protected virtual IStateManager[] GetStateManagedObjects() { return new IStateManager[0]; }
		protected virtual void TrackViewState() {
			isTracking = true;
			// Tracking is passed down to the bag, if any, and to every non-null child, so later
			// writes anywhere below are recorded as changes.
			if(viewState != null) ((IStateManager)viewState).TrackViewState();
			foreach(IStateManager obj in GetStateManagedObjects())
				if(obj != null) obj.TrackViewState();
		}
		protected virtual object SaveViewState() {
			IStateManager[] objects = GetStateManagedObjects();
			object[] state = new object[objects.Length + 1];
			bool hasState = false;
			// Example: with two children where only the second has state, the result is [null,
			// null, s]; when every slot is null the method returns null, so an unchanged object
			// adds nothing to the saved state.
			state[0] = viewState != null ? ((IStateManager)viewState).SaveViewState() : null;
			for(int i = 0; i < objects.Length; i++)
				if(objects[i] != null) state[i + 1] = objects[i].SaveViewState();
			foreach(object item in state)
				hasState |= item != null;
			return hasState ? state : null;
		}
		protected virtual void LoadViewState(object savedState) {
			object[] state = savedState as object[];
			if(state == null) return;
			// The ViewState getter creates the bag, if needed, before loading into it.
			if(state[0] != null) ((IStateManager)ViewState).LoadViewState(state[0]);
			IStateManager[] objects = GetStateManagedObjects();
			// The bounds let a saved array shorter than the current child list load what it has;
			// children without saved state keep their values.
			for(int i = 0; i < objects.Length && i + 1 < state.Length; i++)
				if(objects[i] != null && state[i + 1] != null) objects[i].LoadViewState(state[i + 1]);
		}
		/// <summary>Marks all state as changed, so an object added after tracking saves its whole state.</summary>
		internal void SetDirty() {
			if(viewState != null) viewState.SetDirty(true);
			foreach(IStateManager obj in GetStateManagedObjects()) {
				// Only children that are StateManager or Collection are marked; other
				// IStateManager children are left as they are.
				if(obj is StateManager) ((StateManager)obj).SetDirty();
				else if(obj is Collection) ((Collection)obj).SetDirty();
			}
		}
		/// <summary>
		/// The explicit members forward to the protected virtual methods, so a caller going through
		/// IStateManager reaches a derived class's overrides.
		/// </summary>
		bool IStateManager.IsTrackingViewState { get { return isTracking; } }
		void IStateManager.TrackViewState() { TrackViewState(); }
		object IStateManager.SaveViewState() { return SaveViewState(); }
		void IStateManager.LoadViewState(object state) { LoadViewState(state); }
	}
	public interface IPropertiesOwner {
		void Changed(PropertiesBase properties);
	}
	/// <summary>The control that owns collections: told when their layout or templates change.</summary>
	public interface IWebControlObject {
		void LayoutChanged();
		void TemplatesChanged();
	}
	public abstract class PropertiesBase : StateManager {
		IPropertiesOwner owner;
		int lockCount;
		bool changedWhileLocked;
		protected PropertiesBase() : this(null) { }
		protected PropertiesBase(IPropertiesOwner owner) { this.owner = owner; }
		public IPropertiesOwner Owner { get { return owner; } }
		public void BeginUpdate() { lockCount++; }
		public void EndUpdate() {
			// Example: BeginUpdate twice, three setter calls, then EndUpdate twice gives one
			// OnChanged, on the second EndUpdate. With no change while locked there is no notice,
			// and an EndUpdate without a matching BeginUpdate does nothing.
			if(lockCount > 0 && --lockCount == 0 && changedWhileLocked) {
				changedWhileLocked = false;
				Changed();
			}
		}
		protected internal bool IsUpdateLocked { get { return lockCount > 0; } }
		protected internal void Changed() {
			if(IsUpdateLocked)
				changedWhileLocked = true;
			else
				OnChanged();
		}
		protected virtual void OnChanged() {
			if(owner != null) owner.Changed(this);
		}
		/// <summary>
		/// The base copies nothing; derived classes call it first and then copy their own
		/// properties.
		/// </summary>
		public virtual void Assign(PropertiesBase source) {
		}
	}
}
