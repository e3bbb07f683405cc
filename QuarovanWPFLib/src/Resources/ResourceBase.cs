/*
 * Base for resources that a control reads at a given time. The constructor creates an animation
 * handler. Initialize then binds Active, ObjectName and Animations from a source object, and each
 * change to Animations rebuilds the handler's set. A caller stores a frame time in CurrentTime and
 * reads animated values through GetAnimateValue at that time. Timing, loop and dirty queries are
 * forwarded to Parent, and the loop and duration queries pass MyStage to pick the stage. Dispose
 * releases the handler and sets it to null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Resources {
	/// <summary>
	/// Base of brushes, matrices and polygons that a control reads at a given time. Values are
	/// animated on the resource's own properties; time, loop and dirty state follow Parent.
	/// </summary>
	public abstract class ResourceBase : DependencyObject, IBasicChildControl, IDisposable {
    /// <summary>
    /// Defaults to true.
    /// </summary>
    public static readonly DependencyProperty ActiveProperty =
        DependencyProperty.Register("Active", typeof(bool), typeof(ResourceBase), new PropertyMetadata(true));
    /// <summary>
    /// GetControl matches against this name.
    /// </summary>
    public static readonly DependencyProperty ObjectNameProperty =
        DependencyProperty.Register("ObjectName", typeof(string), typeof(ResourceBase), new PropertyMetadata(string.Empty));
    /// <summary>
    /// The change callback hands the new list to the handler so it can rebuild the animations.
    /// </summary>
    public static readonly DependencyProperty AnimationsProperty =
        DependencyProperty.Register("Animations", typeof(IList), typeof(ResourceBase), new PropertyMetadata(null, OnChangedAnimations));

    protected ResourceBase() {
      // The handler is created before Initialize can bind Animations, so the change callback that
      // binding triggers can find it.
      AnimationHandle = new AnimationHandler(this);
    }

    /// <summary>
    /// Parent is set by the caller, before or after this.
    /// </summary>
    public void Initialize(object source) {
      // Virtual, so subclasses bind their own properties and then call the base method for the
      // common ones.
      DataBinding(source);
    }

    protected virtual void DataBinding(object source) {
      BasicChildControlBase.DoBind(this, ActiveProperty, source);
      BasicChildControlBase.DoBind(this, ObjectNameProperty, source);
      BasicChildControlBase.DoBind(this, AnimationsProperty, source);
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Acts only when disposing is true. Setting the handler to null means a second Dispose call
    /// does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if (disposing && AnimationHandle != null) {
        AnimationHandle.Dispose();
        AnimationHandle = null;
      }
    }

    /// <summary>
    /// Not every resource is a renderer object; those that are override this.
    /// </summary>
    protected virtual CD2DResource GetResource(CD2DRenderTarget rendertarget) {
      // The default has no renderer object.
      return null;
    }

    /// <summary>
    /// The time is stored first so animated values are read at that frame.
    /// </summary>
    public CD2DResource GetResource(CD2DRenderTarget rendertarget, long time) {
      CurrentTime = time;
      return GetResource(rendertarget);
    }

    public virtual void ResourceCheck(List<string> checklist) {
    }

    public BasicChildControlBase Parent { get; set; }
    public PlayStage MyStage { get; set; }
    public long CurrentTime { get; set; }
    protected AnimationHandler AnimationHandle { get; private set; }

    public object GetAnimateValue(DependencyProperty dp) {
      // Delegates to the handler with the stored CurrentTime, so the caller sets the time before
      // reading.
      return AnimationHandle.GetAnimateValue(dp, CurrentTime);
    }

    private static void OnChangedAnimations(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var resource = d as ResourceBase;
      // Skips the rebuild once Dispose has cleared the handler.
      if (resource != null && resource.AnimationHandle != null) {
        resource.AnimationHandle.Recreate(e.NewValue as IList);
      }
    }

    public bool Active {
      get { return (bool)GetValue(ActiveProperty); }
      set { SetValue(ActiveProperty, value); }
    }

    public string ObjectName {
      get { return (string)GetValue(ObjectNameProperty); }
      set { SetValue(ObjectNameProperty, value); }
    }

    #region IBasicChildControl
    public void AddAnimation(string name, AnimationAction add) {
      AnimationHandle.AddAnimation(name, add);
    }

    public void RemoveAnimation(string name, AnimationAction remove) {
      AnimationHandle.RemoveAnimation(name, remove);
    }

    /// <summary>
    /// A resource's animations target its own properties.
    /// </summary>
    public string GetAnimationTarget(string name, out IBasicChildControl target) {
      // Animation names are returned unchanged, and the target is always this resource.
      target = this;
      return name;
    }

    public object GetControl(string name) {
      // Returns this resource only on an exact name match; otherwise it returns null.
      return ObjectName == name ? this : null;
    }

    /// <summary>
    /// These members read Parent, so Parent must be set before any of them is called.
    /// </summary>
    public void DoUpdate() { Parent.DoUpdate(); }
    public object ActualValueGetter(string prop) { return Parent.ActualValueGetter(prop); }
    public bool AnimationDirty { get { return Parent.AnimationDirty; } set { Parent.AnimationDirty = value; } }
    public long Duration { get { return Parent.Duration; } }
    /// <summary>
    /// Uses the resource's own CurrentTime instead of the parent's time.
    /// </summary>
    public long AnimationTime { get { return CurrentTime; } }
    /// <summary>
    /// Passes MyStage so the parent returns values for this resource's stage.
    /// </summary>
    public long AnimationDuration { get { return Parent.AnimationDurationByStage(MyStage); } }
    public AnimationLoopType ActiveAnimationLoop { get { return Parent.ActiveAnimationLoopByStage(MyStage); } }
    public int ActiveAnimationLoopCount { get { return Parent.ActiveAnimationLoopCountByStage(MyStage); } }
    public long ActiveAnimationLoopTime { get { return Parent.ActiveAnimationLoopTimeByStage(MyStage); } }
    public long AnimationTimeByStage(PlayStage stage) { return Parent.AnimationTimeByStage(stage); }
    public long AnimationDurationByStage(PlayStage stage) { return Parent.AnimationDurationByStage(stage); }
    public AnimationLoopType ActiveAnimationLoopByStage(PlayStage stage) { return Parent.ActiveAnimationLoopByStage(stage); }
    public int ActiveAnimationLoopCountByStage(PlayStage stage) { return Parent.ActiveAnimationLoopCountByStage(stage); }
    public long ActiveAnimationLoopTimeByStage(PlayStage stage) { return Parent.ActiveAnimationLoopTimeByStage(stage); }
    /// <summary>
    /// Neither method does anything.
    /// </summary>
    public void StandBy(StandByControlParam param) { }
    public void ReleaseResource(StandByControlParam param) { }
    #endregion
  }
}
