using System.Collections;
using System.Collections.Generic;
using System;
using System.Drawing;
using TalviMex.Manager;

namespace TalviMex.Controls {
    /// <summary>
    /// Walks objects in list order and tracks nesting of non-single separators with counters
    /// instead of recursion. The instance is its own enumerator (GetEnumerator returns this), so it
    /// can be iterated only once without Reset or RestartState.
    /// </summary>
    public abstract class ObjectsEnumerator<T>: IEnumerator<T> where T: IDocumentObject {

		#region ObjectsEnumeratorState Inner Class
		private class ObjectsEnumeratorState {
			/// <summary>
			/// The starting state for Reset. CurrentIndex -1 means "before the first element", and
			/// the filter setters only accept changes while it holds. An areaDelta of -1 means no
			/// collapsed area is open.
			/// </summary>
			public static readonly ObjectsEnumeratorState Empty = new ObjectsEnumeratorState() {
				CurrentIndex = -1,
				Current = default(T),
				topCorr = 0,
				topCorrAdditional = 0,
				Depth = 0,
				Visible = false,
				topCorrection = 0,
				topCorrectionAbs = 0,
				visibilityDeepness = 0,
				selectedDeepness = 0,
				evaluateDeepness = 0,
				protectedDeepness = 0,
				areaDelta = -1,
				Evaluable = false,
				Protected = false,
				Selected = false,
				topCorrAbs = 0
			};
			public int topCorr;
			public int topCorrAbs;
			public int topCorrAdditional;
			public int topCorrection;
			public int topCorrectionAbs;
			public int areaDelta;
			public int visibilityDeepness;
			public int selectedDeepness;
			public int evaluateDeepness;
			public int protectedDeepness;
			public int CurrentIndex;
			public T Current;
			public int Depth;
			public bool Visible;
			public bool Evaluable;
			public bool Protected;
			public bool Selected;
		}
		#endregion ObjectsEnumeratorState Inner Class

		#region Filter Private Fields
		private int topCorr; // self corrections for the current object (to be added to global correction for this and next objects dependent on visibility)
		private int topCorrAbs; // absolute vertical position
		private int topCorrAdditional;
		private int topCorrection; // collapsed area correction for the current object (to be added once to global correction for this objects)
		private int topCorrectionAbs; // same for absolute position
		private bool filterInvisible; // determines whether invisible objects will be included in enumeration
		private bool filterNonSelected; // determines whether non-selected objects will be included in enumeration
		private bool filterNonEvaluable; // determines whether non-evaluable objects will be included in enumeration
		private bool filterDeactivated; // determines whether deactivated objects will be included in enumeration
		private int startIndex; // determines which is the starting index of enumeration (absolutely, from beginning of the collection)
		private int count; // determines how many objects must be enumerated (and so which is the last index)
		#endregion Filter Private Fields

		#region Additional Private Fields
		// common vertical correction (values allow to recalculate location of the object from its relative position to the absolute one)
		// calculation is made as '(absolute coordinate) = (relative coordinate) - (global correction)'
		private int areaDelta; // spot vertical coordinate to check contains current point or object
		// collapsing areas deepness (to do not use unsafe recursion)
		private int visibilityDeepness;
		private int selectedDeepness;
		private int evaluateDeepness;
		private int protectedDeepness;
		#endregion Additional Private Fields

		internal bool filterProtected; // determines whether protected objects will be included in enumeration
		internal List<T> objects;

		public abstract ObjectsEnumerator<T> GetSubEnumerator(int stopIndex);

		#region States
			private ObjectsEnumeratorState state1;
			private ObjectsEnumeratorState state2;
			/// <summary>The state which applies after call of the constructor co copy a new enumerator from main one.</summary>
			private readonly ObjectsEnumeratorState newState;
		#endregion States

		#region Public Properties

		/// <summary>
		/// Gets the current object of the enumeration.
		/// </summary>
		public T Current { get; protected set; }
		/// <summary>
		/// Specifies the depth ("broken" ends for "collapsible" sections) of the document object tree (beginning from 0).
		/// </summary>
		public int Depth { get; protected set; }
		/// <summary>
		/// Specifies the current index within the list of objects.
		/// </summary>
		public int CurrentIndex { get; protected set; }

		/// <summary>
		/// Determines whether the current object is visible.
		/// This value makes physical sense if <see cref="FilterInvisible"/> was not set.
		/// </summary>
		public bool Visible { get; protected set; }
		/// <summary>
		/// Determines whether the current object is selected.
		/// This value makes physical sense if <see cref="FilterNonSelected"/> was not set.
		/// </summary>
		public bool Selected { get; protected set; }
		/// <summary>
		/// Determines whether the current object is evaluable.
		/// This value makes physical sense if <see cref="FilterNonEvaluable"/> was not set.
		/// </summary>
		public bool Evaluable { get; protected set; }
		/// <summary>
		/// Determines whether the current object is protected.
		/// </summary>
		public bool Protected { get; protected set; }

		/// <summary>
		/// Returns the index of the last object in the collection
		/// </summary>
		public int LastIndex { get { return objects.Count - 1; } }

		public ContentPlacement Placement { get; set; }
		#endregion Public enumerator

		#region Public methods
		/// <summary>
		/// Saves the current state of the enumeration.
		/// </summary>
		public void SaveState() {
			// Stores the snapshot in state2, which the next RestartState applies.
			this.ExtractState(false);
		}
		/// <summary>
		/// Restarts the enumeration (in the state after the constructor call, or after the previous call of this method).
		/// </summary>
		public void RestartState() {
			// With a saved snapshot, RestartState rewinds to it and promotes it to state1, which
			// sub-enumerators then start from. Without one, it records the current state as state1
			// instead of moving.
			if(state2 != null) {
				this.ApplyState(state2);
				this.state1 = this.state2;
				this.state2 = null;
			} else {
				this.ExtractState(true);
			}
		}
		#endregion Public methods

		#region Private state control methods
		private void ExtractState(bool main) {
			ObjectsEnumeratorState state = new ObjectsEnumeratorState() {
				topCorr = this.topCorr,
				topCorrAbs = this.topCorrAbs,
				topCorrAdditional = this.topCorrAdditional,
				topCorrection = this.topCorrection,
				topCorrectionAbs = this.topCorrectionAbs,
				areaDelta = this.areaDelta,
				visibilityDeepness = this.visibilityDeepness,
				selectedDeepness = this.selectedDeepness,
				evaluateDeepness = this.evaluateDeepness,
				protectedDeepness = this.protectedDeepness,
				CurrentIndex = this.CurrentIndex,
				Current = this.Current,
				Depth = this.Depth,
				Visible = this.Visible,
				Evaluable = this.Evaluable,
				Protected = this.Protected,
				Selected = this.Selected
			};
			if(main)
				this.state1 = state;
			else
				this.state2 = state;
		}

		private void ApplyState(ObjectsEnumeratorState state) {
			// A null state leaves every field unchanged. This lets a sub-enumerator built before
			// any state1 existed start from the beginning.
			if(state == null)
				return;
			this.topCorr = state.topCorr;
			this.topCorrAbs = state.topCorrAbs;
			this.topCorrAdditional = state.topCorrAdditional;
			this.topCorrection = state.topCorrection;
			this.topCorrectionAbs = state.topCorrectionAbs;
			this.areaDelta = state.areaDelta;
			this.visibilityDeepness = state.visibilityDeepness;
			this.selectedDeepness = state.selectedDeepness;
			this.evaluateDeepness = state.evaluateDeepness;
			this.protectedDeepness = state.protectedDeepness;
			this.Current = state.Current;
			this.CurrentIndex = state.CurrentIndex;
			this.Depth = state.Depth;
			this.Visible = state.Visible;
			this.Evaluable = state.Evaluable;
			this.Protected = state.Protected;
			this.Selected = state.Selected;
		}
		#endregion Private state control methods

		#region Private filtering methods
		private bool IsAllowed {
			get {
				// All filters must pass. startIndex only hides objects from the caller, because
				// MoveNext still walks and counts the earlier ones so nesting and corrections stay
				// correct.
				return this.startIndex <= this.CurrentIndex &&
					(this.Visible || !this.filterInvisible) &&
					(!this.Protected || !this.filterProtected) &&
					(this.Selected || !this.filterNonSelected) &&
					(this.Evaluable || !this.filterNonEvaluable);
			}
		}

		public int CollapsedHeight {
			get { return this.topCorrection + this.topCorrAdditional; }
			private set {
				// Changing the correction drops the extra height measured inside the previous
				// collapsed area. Setting the same value again keeps it.
				if(this.topCorrection != value) {
					this.topCorrAdditional = 0;
					this.topCorrection = value;
				}
			}
		}
		#endregion Private filtering methods

		/// <summary>
		/// Opens a collapsed area at y without a separator object, so the following objects count
		/// as hidden. Depth and visibilityDeepness are not decremented here; only a closing
		/// separator brings them back down.
		/// </summary>
		public void SetFakeCollapsedArea(int y) {
			++this.Depth;
			++this.visibilityDeepness;
			this.areaDelta = y;
		}

		/// <summary>
		/// Gives a "snapshot" of the absolute location for the current document object.
		/// This location is shifted by collapsed areas correction, so this value can be used in drawing methods with Y-axis corrections.
		/// This location may be simply inapplicable for drawing methods without these corrections.
		/// </summary>
		/// <remarks>This auto-calculated value is recommended to be used in drawing routines.
		/// Self-values of locations in objects is recommended to be used only in object-control routines.
		/// If no collapsed "separators" are encountered, these "locations" are equal till shifts absence in these methods.</remarks>
		public Point AbsoluteLocation {
			get {
				Point result = this.objects[this.CurrentIndex].Location;
				// Shifts the stored location by the difference between the absolute and relative
				// corrections. For example, topCorrectionAbs 40 and topCorrection 100 move Y up by
				// 60.
				result.Offset(0, this.topCorrectionAbs - this.topCorrection);
				return result;
			}
		}

		#region Filter Properties
		/// <summary>
		/// Sets whether invisible objects will be included in the enumeration.
		/// </summary>
		public bool FilterInvisible {
			set {
				// Filters can only change before enumeration starts, because the nesting counters
				// already reflect the objects walked so far.
				if(this.CurrentIndex != -1)
					throw new InvalidOperationException(GlobalProfile.FatalErrors[3]);
				this.filterInvisible = value;
			}
		}

		/// <summary>
		/// Sets whether non-selected objects will be included in the enumeration.
		/// </summary>
		public bool FilterNonSelected {
			set {
				if(this.CurrentIndex != -1)
					throw new InvalidOperationException(GlobalProfile.FatalErrors[3]);
				this.filterNonSelected = value;
			}
		}

		public bool FilterDeactivated {
			set {
				if(this.CurrentIndex != -1)
					throw new InvalidOperationException(GlobalProfile.FatalErrors[3]);
				this.filterDeactivated = value;
			}
		}

		/// <summary>
		/// Sets whether non-evaluable objects will be included in the enumeration.
		/// </summary>
		public bool FilterNonEvaluable {
			set {
				if(this.CurrentIndex != -1)
					throw new InvalidOperationException(GlobalProfile.FatalErrors[3]);
				this.filterNonEvaluable = value;
			}
		}

		/// <summary>
		/// Provides the opportunity to start the enumeration on nonzero index.
		/// </summary>
		public int FilterAllBefore {
			set {
				if(this.CurrentIndex != -1)
					throw new InvalidOperationException(GlobalProfile.FatalErrors[3]);
				this.startIndex = value; // the index is absolute (relative to the whole list) and can be out of range
			}
		}

		/// <summary>
		/// Provides the opportunity to stop the enumeration on non-maximal index.
		/// </summary>
		public int FilterAllAfter {
			set {
				if(this.CurrentIndex != -1)
					throw new InvalidOperationException(GlobalProfile.FatalErrors[3]);
				// value is the last included index, so count becomes value+1, capped at the list
				// size. For example, 9 on a 5-item list gives count 5.
				this.count = ++value > this.objects.Count ? this.objects.Count : value;
			}
		}
		#endregion Filter Properties

		#region Public constructors
		public ObjectsEnumerator(List<T> objects, ContentPlacement placement) {
			this.objects = objects;
			this.Placement = placement;
			this.startIndex = 0;
			this.filterInvisible = false;
			this.filterNonSelected = false;
			this.filterNonEvaluable = false;
			// Deactivated objects are skipped by default. Every other filter starts off.
			this.filterDeactivated = true;
			this.count = this.objects.Count;
			this.filterProtected = false;
			this.Reset();
		}
		#endregion Public constructors

		#region Protected construcor
		protected ObjectsEnumerator(ObjectsEnumerator<T> enumerator, int stopIndex)
			: this(enumerator.objects, enumerator.Placement) {
			// The sub-enumerator resumes from the parent's state1 on its first MoveNext. It stops
			// at the parent's current index, or at an earlier stopIndex.
			this.newState = enumerator.state1;
			// Used as the exclusive bound on indices (count).
			this.count = stopIndex != -1 && stopIndex < enumerator.CurrentIndex ? stopIndex : enumerator.CurrentIndex;
			this.filterInvisible = enumerator.filterInvisible;
			this.filterNonSelected = enumerator.filterNonSelected;
			this.filterNonEvaluable = enumerator.filterNonEvaluable;
			this.filterDeactivated = enumerator.filterDeactivated;
		}
		#endregion Protected constructor

		#region MakeCurrent
		protected virtual bool MakeCurrent(T obj) {
			if(!this.IsAllowed)
				return false;
			// set public properties
			this.CollapsedHeight = this.topCorr;
			this.topCorrectionAbs = this.topCorrAbs;
			this.Current = obj;
			T current = this.Current;
			// Written on the original object before any protected clone replaces Current.
			current.CurrentCollapsedHeight = this.topCorr;
			// When filtering protected objects, an outer password separator that is itself shown
			// is handed out as a protected clone.
			if(this.filterProtected && !this.Protected) {
				var separatorObject = this.Current as ISeparatorObject;
				if(separatorObject != null) {
					if(!string.IsNullOrEmpty(separatorObject.Password))
						this.Current = (T) (object) separatorObject.CloneProtected();
				}
			}
			return true;
		}
		#endregion MakeCurrent

		#region IEnumerator Members
		/// <summary>
		/// Advances the enumerator to the next element of the collection.
		/// </summary>
		/// <returns>true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.</returns>
		public bool MoveNext() {
			// On the first call of a sub-enumerator, it jumps to the saved parent state and yields
			// that object again instead of advancing.
			if(this.CurrentIndex == -1 && this.newState != null) {
				this.ApplyState(this.newState);
				if(this.CurrentIndex >= count) {
					return false;
				} else {
					return this.Current != null;
				}
			}
			// Shared with the skip loop below, so objects that are not yielded still advance the
			// index.
			++this.CurrentIndex; // now this value denotes the calling order, it may be greater than the actual index
			// is a loop because if object is deactivated, we"ll pass it as non-existent 
			while(this.CurrentIndex < this.count) {
				T obj = objects[this.CurrentIndex];
				if(!filterDeactivated || obj.IsActivated) {
					var separator = obj as ISeparatorObject;
					// Single separators, and non-separators, go through the plain-object branch.
					if(separator != null && !separator.Single) {
						if(separator.Top) {
							++this.Depth;
							// Once inside a collapsed, selected section, every nested object
							// reports as selected.
							if(this.selectedDeepness > 0 || this.selectedDeepness == 0 && separator.Collapsed && separator.Selected) {
								this.Selected = true;
								++this.selectedDeepness;
							} else
								this.Selected = separator.Selected;
							// Only the outermost collapsed separator stays visible and anchors
							// areaDelta at its Y. Objects inside it are hidden and measure their
							// offset from that anchor.
							if(this.visibilityDeepness == 0 && separator.Collapsed && this.areaDelta == -1) {
								this.Visible = true;
								++this.visibilityDeepness;
								this.areaDelta = separator.Location.Y;
							} else if(this.visibilityDeepness > 0) {
								this.Visible = false;
								this.topCorrAdditional = separator.Location.Y - this.areaDelta;
								++this.visibilityDeepness;
							} else {
								this.Visible = true;
							}
							// The outermost collapsed password separator is shown unprotected.
							// Everything nested within it is protected.
							if(this.protectedDeepness == 0 && separator.Collapsed && !string.IsNullOrEmpty(separator.Password)) {
								this.Protected = false;
								++this.protectedDeepness;
							} else if(this.protectedDeepness > 0) {
								this.Protected = true;
								++this.protectedDeepness;
							} else {
								this.Protected = !string.IsNullOrEmpty(separator.Password);
							}
							if(this.evaluateDeepness == 0 && !separator.Evaluable) {
								++this.evaluateDeepness;
							} else if(this.evaluateDeepness > 0) {
								++this.evaluateDeepness;
							}
						} else {
							if(!separator.Single)
								--this.Depth;
							if(this.selectedDeepness > 0) {
								this.Selected = true;
								--this.selectedDeepness;
							} else {
								this.Selected = separator.Selected;
							}
							if(this.visibilityDeepness > 0) {
								this.Visible = false;
								this.topCorrAdditional = separator.Location.Y - this.areaDelta;
								--this.visibilityDeepness;
								// Closing the outermost collapsed area adds its full height to the
								// corrections and clears the anchor. The absolute correction grows
								// only when this closing separator passes the filters.
								if(this.visibilityDeepness == 0) {
									if(IsAllowed)
										this.topCorrAbs += separator.Location.Y - this.areaDelta;
									this.topCorr += separator.Location.Y - this.areaDelta;
									this.areaDelta = -1;
								}
							} else {
								this.Visible = true;
							}
							if(this.protectedDeepness > 0) {
								this.Protected = true;
								--this.protectedDeepness;
							} else {
								this.Protected = false;
							}
							if(this.evaluateDeepness > 0) {
								--this.evaluateDeepness;
							}
						}
					} else {
						if(selectedDeepness > 0)
							this.Selected = true;
						else
							this.Selected = obj.Selected;
						if(this.visibilityDeepness > 0) {
							this.Visible = false;
							this.topCorrAdditional = obj.Location.Y - this.areaDelta;
						} else
							this.Visible = true;
						if(this.protectedDeepness > 0)
							this.Protected = true;
						else
							this.Protected = false;
					}
					// Separators and anything inside a non-evaluable section are never evaluable.
					if(separator != null || this.evaluateDeepness > 0) {
						this.Evaluable = false;
					} else {
						var actualObject = obj as IEvaluable;
						this.Evaluable = actualObject != null && actualObject.Evaluable;
					}
					if(MakeCurrent(obj))
						return true;
				}
				++this.CurrentIndex;
			}
			// Past the end, Current is reset to default.
			this.Current = default(T);
			return false;
		}

		/// <summary>
		/// Sets the enumerator to its initial position, which is before the first element in the collection.
		/// </summary>
		public virtual void Reset() {
			this.ApplyState(ObjectsEnumeratorState.Empty);
		}

		T IEnumerator<T>.Current {
			get { return Current;  }
		}
		object IEnumerator.Current {
			get { return Current;  }
		}
		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>An object that can be used to iterate through the collection.</returns>
		public IEnumerator<T> GetEnumerator() {
			return this;
		}
		void IDisposable.Dispose() {
			// no IDisposable needed, but the Dispose method is required by interface
		}
		#endregion
	}
}
