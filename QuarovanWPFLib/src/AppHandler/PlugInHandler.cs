/*
 * Wraps scene, audio, animation, effect, transition and matrix view models in element objects that
 * expose their settings as properties. Each wrapper is bound through Attach, where it casts the
 * handler to its own view-model type and keeps it; property setters write through to that view
 * model and then raise a change notification. ChildSceneElement also builds child CanvasElement
 * and VarElement wrappers from the scene's children and variables, and rebuilds them whenever the
 * template or canvas set changes. Effect and matrix wrappers recurse over nested view models and
 * pass the same Context down.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace Quarovan.WPFLib.AppHandler
{
	#region ChildSceneElement

	/// <summary>
	/// Element for a ChildSceneViewModel: mirrors the scene's canvas children as CanvasElement
	/// wrappers and its variables as VarElement wrappers, and forwards timing and clip settings to
	/// the scene.
	/// </summary>
	public class ChildSceneElement : StageChildElementBase
	{
		public ChildSceneViewModel SceneHandler { get; private set; }
		public ObservableCollection<CanvasElement> Canvases { get; private set; }
		public ObservableCollection<VarElement> Variables { get; private set; }

		public ChildSceneElement()
		{
			// Both collections are created here, so they are empty rather than null before Attach
			// fills them.
			Canvases = new ObservableCollection<CanvasElement>();
			Variables = new ObservableCollection<VarElement>();
		}

		/// <summary>
		/// Returns a new, not yet attached ChildSceneElement when target is a ChildSceneViewModel,
		/// otherwise null; the caller still has to attach the result.
		/// </summary>
		public static ChildElementBase IsCreate(IBasicViewModel target)
		{
			if (target as ChildSceneViewModel != null)
				return new ChildSceneElement();
			return null;
		}

		protected override void Attach(IBasicViewModel handler)
		{
			// The base attach runs before the canvas build, which hands Context to each new
			// CanvasElement.
			base.Attach(handler);
			// SceneHandler is null when handler is not a ChildSceneViewModel, and AttachCanvas and
			// every scene property below read through it.
			SceneHandler = handler as ChildSceneViewModel;
			AttachCanvas();
		}

		protected virtual void AttachCanvas()
		{
			// Old wrappers are disposed (when IDisposable) and removed before rebuilding, so
			// repeated attaches do not pile up duplicates.
			CollectionHelper.Disposing(Canvases);
			// Only CanvasViewModel children get a wrapper and other kinds are skipped, so Canvases
			// can be shorter than ChildElementItems. Example: children [canvas A, other X, canvas
			// B] give Canvases [A, B] in that order.
			foreach (IBasicViewModel item in SceneHandler.ChildElementItems)
			{
				CanvasViewModel canvas = item as CanvasViewModel;
				if (canvas != null)
				{
					// Each CanvasElement is attached with this element's Context.
					CanvasElement element = new CanvasElement();
					element.Attach(canvas, Context);
					Canvases.Add(element);
				}
			}

			// Variables are rebuilt on every canvas rebuild, so callers of AttachCanvas need not
			// refresh them separately.
			AttachVariable();
		}

		protected void AttachVariable()
		{
			// Unlike Canvases, the old VarElement wrappers are only removed, not disposed.
			Variables.Clear();
			foreach (IBasicViewModel item in SceneHandler.Variables)
			{
				// CreateVarElement returns null for variable view models it has no wrapper for;
				// those are left out, so Variables may hold fewer entries than
				// SceneHandler.Variables.
				VarElement element = VarElement.CreateVarElement(item);
				if (element != null)
				{
					Variables.Add(element);
				}
			}

		}

		/// <summary>
		/// 参照を共有しているので、nameで指定したCanvasEelementを消すと
		/// もとのCanvasが壊れる。気をつけて使うように。
		/// </summary>
		/// <param name="name"></param>
		/// <returns>nameで指定したCanvasEelement．なければnull</returns>
		public CanvasElement GetCanvas(string name)
		{
			// Linear scan; when names repeat, the first canvas in Canvases order wins.
			foreach (CanvasElement item in Canvases)
			{
				if (item.Name == name)
					return item;
			}
			return null;
		}

		public void SetCanvasElementFromTemplate(string name)
		{
			// The template lookup is delegated to the context; a null result means no template has
			// that name and is reported as a PhotoMovieException with ResourceNotFound.
			var canvas = Context.CreateCanvasFromTemplate(name);
			if (canvas == null)
				throw new PhotoMovieException(BasicErrorCode.ResourceNotFound, name, GetType());
			if (canvas != null)
			{
				// The wrapper list and the scene's own child list are cleared and refilled
				// together, so both hold exactly the one new canvas; every previous child view
				// model is dropped, canvas or not.
				CollectionHelper.Disposing(Canvases);
				SceneHandler.ChildElementItems.Clear();
				Canvases.Add(canvas);
				SceneHandler.ChildElementItems.Add(canvas.CanvasHandler);
			}
			// Variables are re-read afterwards so the wrappers match the scene's current variable
			// list.
			AttachVariable();
		}


		public override ChildElementBase GetChildElement(string name)
		{
			// Depth-first search: this scene's own name is checked first, then each canvas in
			// Canvases order searches itself and its children, and the first non-null hit is
			// returned.
			if (Name == name)
				return this;

			foreach (var item in Canvases)
			{
				ChildElementBase temp = item.GetChildElement(name);
				if (temp != null)
					return temp;
			}
			return null;
		}

		#region Scene関係

		/// <summary>
		/// Varの名前と型でVarElementを探し、一致した物があれば返す
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		private VarElement GetVar(string name, Type type)
		{
			// Matches on runtime type first, then on Name; IsAssignableFrom also accepts
			// subclasses of type. Example: GetVar("title", typeof(StringVarElement)) skips a
			// DoubleVarElement named title and returns the first StringVarElement named title, or
			// null.
			foreach (var item in Variables)
			{
				if (type.IsAssignableFrom(item.GetType()))
				{
					if (item != null && item.Name == name)
					{
						return item;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Varのキャプションと型でVarElementを探し、一致した物があれば返す
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		private VarElement GetVarFromCaption(string name, Type type)
		{
			// Same search as GetVar but compares Caption, which is read by property name and is
			// null for variables whose caption is not a string.
			foreach (var item in Variables)
			{
				if (type.IsAssignableFrom(item.GetType()))
				{
					if (item != null && item.Caption == name)
					{
						return item;
					}
				}
			}
			return null;
		}

		public StringVarElement GetStringVar(string name)
		{
			// The type argument narrows the search, and the as-cast yields null when nothing
			// matches; the other typed getters work the same way.
			return GetVar(name, typeof(StringVarElement)) as StringVarElement;
		}

		public StringVarElement GetStringVarByCaption(string name)
		{
			return GetVarFromCaption(name, typeof(StringVarElement)) as StringVarElement;
		}


		public DoubleVarElement GetDoubleVar(string name)
		{
			return GetVar(name, typeof(DoubleVarElement)) as DoubleVarElement;
		}

		public DoubleVarElement GetDoubleVarByCaption(string name)
		{
			return GetVarFromCaption(name, typeof(DoubleVarElement)) as DoubleVarElement;
		}

		public ImageVarElement GetImageVar(string name)
		{
			return GetVar(name, typeof(ImageVarElement)) as ImageVarElement;
		}

		public ImageVarElement GetImageVarByCaption(string name)
		{
			return GetVarFromCaption(name, typeof(ImageVarElement)) as ImageVarElement;
		}

		public StockImageElement GetStockImage(string name)
		{
			return GetVar(name, typeof(StockImageElement)) as StockImageElement;
		}

		public StockImageElement GetStockImageByCaption(string name)
		{
			return GetVarFromCaption(name, typeof(StockImageElement)) as StockImageElement;
		}

		/// <summary>
		/// scene テンプレートを再構築するときはこっち使って
		/// もとのシーンから分派した分はリロードしない
		/// </summary>
		public void RecreateVariable()
		{
			// The view model rebuilds its variables first, and AttachVariable must follow so the
			// wrappers point at the new variable objects rather than the discarded ones.
			SceneHandler.RecreateVariable();
			AttachVariable();
		}

		public string AttachTemplate
		{
			get { return SceneHandler.AttachTemplate; }
			set
			{
				SceneHandler.AttachTemplate = value;
				RaisePropertyChanged("AttachTemplate");
				// Setting a template rebuilds all canvas and variable wrappers, disposing the
				// previous CanvasElement objects, so references taken earlier from GetCanvas or
				// Variables no longer belong to this element.
				AttachCanvas();
			}
		}

		/// <summary>
		/// BeginTime and BeginTimeRate read the same scene parameter, as TimeValue or as TimeRate;
		/// this setter uses the long constructor, and each setter raises only its own property
		/// name.
		/// </summary>
		public long BeginTime
		{
			get { return SceneHandler.BeginTime.TimeValue; }
			set
			{
				SceneHandler.BeginTime = new AnimationTimeParameter(value);
				RaisePropertyChanged("BeginTime");
			}
		}

		/// <summary>
		/// Duration and DurationTimeRate share SceneHandler.Duration in the same way as the
		/// BeginTime pair.
		/// </summary>
		public long Duration
		{
			get { return SceneHandler.Duration.TimeValue; }
			set
			{
				SceneHandler.Duration = new AnimationTimeParameter(value);
				RaisePropertyChanged("Duration");
			}
		}

		public double BeginTimeRate
		{
			get { return SceneHandler.BeginTime.TimeRate; }
			set
			{
				// The double constructor of AnimationTimeParameter builds the rate form of the
				// parameter.
				SceneHandler.BeginTime = new AnimationTimeParameter(value);
				RaisePropertyChanged("BeginTimeRate");
			}
		}

		public double DurationTimeRate
		{
			get { return SceneHandler.Duration.TimeRate; }
			set
			{
				SceneHandler.Duration = new AnimationTimeParameter(value);
				RaisePropertyChanged("DurationTimeRate");
			}
		}

		public bool Clip
		{
			get { return SceneHandler.Clip; }
			set
			{
				SceneHandler.Clip = value;
				RaisePropertyChanged("Clip");
			}
		}

		#endregion // Scene関係
	}
	#endregion // ChildSceneElement

	#region AudioElement

	/// <summary>
	/// Forwards audio timing, source, volume and loop settings to an AudioViewModel; SourceDuration
	/// is read-only here and raises no notification.
	/// </summary>
	public class AudioElement : AnimatedElementBase
	{
		public AudioViewModel AudioHandler { get; private set; }

		public AudioElement()
		{

		}

		protected override void Attach(IBasicViewModel handler)
		{
			base.Attach(handler);
			// AudioHandler stays null if the handler is not an AudioViewModel, and every property
			// below reads through it.
			AudioHandler = handler as AudioViewModel;
		}

		public long BeginTime
		{
			get { return AudioHandler.BeginTime; }
			set
			{
				AudioHandler.BeginTime = value;
				RaisePropertyChanged("BeginTime");
			}
		}

		public long Duration
		{
			get { return AudioHandler.Duration; }
			set
			{
				AudioHandler.Duration = value;
				RaisePropertyChanged("Duration");
			}
		}

		public long BeginPosition
		{
			get { return AudioHandler.BeginPosition; }
			set
			{
				AudioHandler.BeginPosition = value;
				RaisePropertyChanged("BeginPosition");
			}
		}

		public string Source
		{
			get { return AudioHandler.Source; }
			set
			{
				AudioHandler.Source = value;
				RaisePropertyChanged("Source");
			}
		}

		public long SourceDuration
		{
			get { return AudioHandler.SourceDuration; }
		}

		public double BaseVolume
		{
			get { return AudioHandler.BaseVolume; }
			set
			{
				AudioHandler.BaseVolume = value;
				RaisePropertyChanged("BaseVolume");
			}
		}

		public bool Loop
		{
			get { return AudioHandler.Loop; }
			set
			{
				AudioHandler.Loop = value;
				RaisePropertyChanged("Loop");
			}
		}

	} // AudioElement
	#endregion // AudioElement

	#region AnimationElement

	/// <summary>
	/// Wraps an AnimationViewModelBase; From, To and Spline are reached by property name, and their
	/// types are taken from the concrete animation class at attach time.
	/// </summary>
	public class AnimationElement : ElementBase
	{
		/// <summary>
		/// Type of the concrete animation's From property; it stays null for key-frame animations,
		/// which Attach leaves unset.
		/// </summary>
		public Type ValueType { get; private set; }


		private AnimationViewModelBase _animation;

		/// <summary>
		/// True when the concrete animation type has a Spline property; false for key-frame
		/// animations.
		/// </summary>
		private bool _isspline;

		/// <summary>
		/// Returns null for a null root or for a view model that is not an AnimationViewModelBase;
		/// otherwise returns an element already attached to vm and root.
		/// </summary>
		public static AnimationElement Create(IBasicViewModel vm, ContextRoot root)
		{
			if (root == null)
				return null;

			if (vm as AnimationViewModelBase == null)
				return null;

			var element = new AnimationElement();
			element.Attach(vm, root);
			return element;
		}

		public AnimationElement()
		{ }

		protected override void Attach(IBasicViewModel handler)
		{
			base.Attach(handler);
			// keyfleme is non-null only for a KeyFrameAnimationViewModel or a subclass of it.
			var keyfleme = handler as KeyFrameAnimationViewModel;
			_animation = handler as AnimationViewModelBase;

			// Key-frame animations skip the reflection probe, so IsSpline stays false and
			// ValueType stays null for them.
			if (keyfleme == null)
			{
				// GetProperty(string) finds a public property by exact name on the runtime type,
				// inherited ones included.
				_isspline = _animation.GetType().GetProperty("Spline") != null;
				ValueType = _animation.GetType().GetProperty("From").PropertyType;
			}
		}

		public void SetTime(long begin, long duration)
		{
			// Builds both parameters from raw long values and assigns them directly, raising none
			// of the BeginTime, Duration or Param notifications.
			AnimationTimeParameter btime = new AnimationTimeParameter(begin);
			AnimationTimeParameter dr = new AnimationTimeParameter(duration);

			_animation.BeginTime = btime;
			_animation.Duration = dr;
		}

		public void SetTime(string begin, string duration)
		{
			// Parses both strings through the same converter as the BeginTime and Duration
			// properties, begin first; no change notification is raised.
			SetBeginTime(begin);
			SetDuration(duration);
		}

		public void SetTimeRatio(double begin, double duration)
		{
			// Same as SetTime(long, long) but uses the double constructor of
			// AnimationTimeParameter, as the scene's rate properties do.
			AnimationTimeParameter btime = new AnimationTimeParameter(begin);
			AnimationTimeParameter dr = new AnimationTimeParameter(duration);

			_animation.BeginTime = btime;
			_animation.Duration = dr;
		}



		public Type GetValueType(AnimationViewModelBase target)
		{
			// Reads From on the wrapped animation's runtime type and returns null when that type
			// has none.
			PropertyInfo info = _animation.GetType().GetProperty("From");

			if (info == null)
			{
				return null;
			}
			else
			{
				return info.PropertyType;
			}
		}


		public AnimationTimeParameter BeginTimeParam
		{
			get 
			{
				// BeginTimeParam exposes the parameter object itself, while BeginTime below is its
				// string form; both write the same _animation.BeginTime, and each setter raises
				// only its own name.
				return _animation.BeginTime;
			}
			set
			{
				_animation.BeginTime = value;
				RaisePropertyChanged("BeginTimeParam");
			}
		}

		public AnimationTimeParameter DurationParam
		{
			get 
			{
				return _animation.Duration;
			}
			set
			{
				_animation.Duration = value;
				RaisePropertyChanged("DurationParam");
			}
		}

		/// <summary>
		/// Both directions go through TimeToParamConverter with the invariant culture, so the text
		/// does not vary with the user's locale.
		/// </summary>
		public string BeginTime
		{
			get { return GetBeginTime(); }
			set
			{
				SetBeginTime(value);
				RaisePropertyChanged("BeginTime");
			}
		}

		public string Duration
		{
			get { return GetDuration(); }
			set
			{
				SetDuration(value);
				RaisePropertyChanged("Duration");
			}
		}

		public bool IsSpline
		{
			get { return _isspline; }
			private set
			{
				_isspline = value;
				RaisePropertyChanged("IsSpline");
			}
		}

		public KeySpline Spline
		{
			// Reads give null and writes are ignored when the animation has no Spline property,
			// yet the setter still raises Spline.
			get { return GetSpline(); }
			set
			{
				SetSpline(value);
				RaisePropertyChanged("Spline");
			}
		}

		public IEasingFunctionViewModel EasingFunction
		{
			get { return _animation.EasingFunction; }
			set
			{
				_animation.EasingFunction = value;
				RaisePropertyChanged("EasingFunction");
			}
		}

		public object From
		{
			get 
			{
				// From and To are passed as object and set by property name; ValueType gives the
				// type the concrete From property holds.
				return _animation.GetPropValue("From");
			}
			set
			{
				_animation.SetPropValue("From", value);
				RaisePropertyChanged("From");
			}
		}

		public object To
		{
			get
			{
				return _animation.GetPropValue("To");
			}
			set
			{
				_animation.SetPropValue("To", value);
				RaisePropertyChanged("To");
			}
		}

		public string TargetName
		{
			get
			{
				return _animation.TargetName;
			}
			set
			{
				_animation.TargetName = value;
				RaisePropertyChanged("TargetName");
			}
		}

		protected string GetBeginTime()
		{
			var cnv = new TimeToParamConverter();
			// ConvertBack produces the text and Convert parses it, and a new converter is created
			// on every call.
			return (string)cnv.ConvertBack(_animation.BeginTime, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture);
		}

		protected void SetBeginTime(string value)
		{
			var cnv = new TimeToParamConverter();
			_animation.BeginTime = (AnimationTimeParameter)cnv.Convert(value, typeof(AnimationTimeParameter), null, System.Globalization.CultureInfo.InvariantCulture);
		}
		protected string GetDuration()
		{
			var cnv = new TimeToParamConverter();
			return (string)cnv.ConvertBack(_animation.Duration, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture);
		}
		protected void SetDuration(string value)
		{
			var cnv = new TimeToParamConverter();
			_animation.Duration = (AnimationTimeParameter)cnv.Convert(value, typeof(AnimationTimeParameter), null, System.Globalization.CultureInfo.InvariantCulture);
		}
		protected void SetSpline(KeySpline spline)
		{
			// No-op for animations without a Spline property, as found in Attach.
			if (!_isspline)
				return;
			_animation.SetPropValue("Spline", spline);
		}
		protected KeySpline GetSpline()
		{
			if (!_isspline)
				return null;
			return _animation.GetPropValue("Spline") as KeySpline;
		}


	}
	#endregion // AnimationElement

	#region EffectElement

	/// <summary>
	/// Wraps an EffectViewModelBase and mirrors its nested view models as child EffectElement
	/// objects in ResourceElements.
	/// </summary>
	public class EffectElement : AnimatedElementBase
	{
		private EffectViewModelBase _effect;

		public EffectElement[] ResourceElements { get; private set; }

		public static EffectElement Create(IBasicViewModel handler, ContextRoot root)
		{
			if (root == null)
				return null;
			if (handler as EffectViewModelBase == null)
				return null;
			var element = new EffectElement();
			element.Attach(handler, root);
			return element;
		}

		public EffectElement()
		{
			// Starts as an empty array, so ResourceElements is not null even when the effect has
			// no nested view models.
			ResourceElements = new EffectElement[0];
		}

		protected override void Attach(IBasicViewModel handler)
		{
			base.Attach(handler);
			_effect = handler as EffectViewModelBase;
			// A null or empty ViewModels collection leaves the empty array in place.
			if (_effect.ViewModels != null && _effect.ViewModels.Count != 0)
			{
				ResourceElements = new EffectElement[_effect.ViewModels.Count];
				int index = 0;
				// Each nested view model is wrapped with the same Context, so a nested effect
				// builds its own ResourceElements in turn; the array keeps the ViewModels order.
				// Example: three nested items fill indexes 0, 1 and 2.
				foreach (PencilViewModelBase item in _effect.ViewModels)
				{
					var element = new EffectElement();
					element.Attach(item as IBasicViewModel, Context);
					ResourceElements[index++] = element;
				}
			}
		}
	}

	#endregion // EffectElement

	#region TransitionElement

	/// <summary>
	/// Wraps a TransitionViewModelBase and exposes only its Duration.
	/// </summary>
	public class TransitionElement : AnimatedElementBase
	{
		private TransitionViewModelBase _transiton;

		public static TransitionElement Create(IBasicViewModel handler, ContextRoot root)
		{
			// Null for a null root or a handler of another type; otherwise the result is already
			// attached.
			if (root == null)
				return null;

			if (handler as TransitionViewModelBase == null)
				return null;

			var element = new TransitionElement();
			element.Attach(handler, root);
			return element;
		}

		public TransitionElement()
		{ }

		protected override void Attach(IBasicViewModel handler)
		{
			base.Attach(handler);
			_transiton = handler as TransitionViewModelBase;
		}

		public long Duration
		{
			get { return _transiton.Duration; }
			set
			{
				_transiton.Duration = value;
				RaisePropertyChanged("Duration");
			}
		}


	}
	#endregion // TransitionElement

	#region MatrixElement

	/// <summary>
	/// Follows the same recursive pattern as EffectElement over a ResourceViewModelBase: each
	/// nested view model becomes a child MatrixElement sharing this element's Context.
	/// </summary>
	public class MatrixElement : AnimatedElementBase
	{
		private ResourceViewModelBase _matrix;


		public MatrixElement()
		{
			// Empty rather than null until Attach finds nested view models.
			ResourceElements = new MatrixElement[0];
		}

		protected override void Attach(IBasicViewModel handler)
		{
			base.Attach(handler);
			_matrix = handler as ResourceViewModelBase;
			if (_matrix.ViewModels != null && _matrix.ViewModels.Count != 0)
			{
				ResourceElements = new MatrixElement[_matrix.ViewModels.Count];
				int index = 0;
				foreach (PencilViewModelBase item in _matrix.ViewModels)
				{
					var element = new MatrixElement();
					element.Attach(item as IBasicViewModel, Context);
					ResourceElements[index++] = element;
				}
			}
		}

		public MatrixElement[] ResourceElements { get; private set; }
	}
	#endregion // MatrixElement


	#region TransitionPackElement

	/// <summary>
	/// Wraps a TransitionPackViewModel: timing and front order are forwarded with notifications,
	/// while the transition and the four effect and matrix collections are read-only accessors.
	/// </summary>
	public class TransitionPackElement : ElementBase
	{
		private TransitionPackViewModel _transition;

		public static TransitionPackElement Create(IBasicViewModel handler, ContextRoot root)
		{
			if (root == null)
				return null;

			if (handler as TransitionPackViewModel == null)
				return null;

			var element = new TransitionPackElement();
			element.Attach(handler, root);
			return element;
		}

		public TransitionPackElement()
		{

		}

		protected override void Attach(IBasicViewModel handler)
		{
			base.Attach(handler);
			_transition = handler as TransitionPackViewModel;
		}

		public TransitionElement Transition
		{
			get
			{
				// A new TransitionElement is built on every read, so two reads give different
				// objects over the same view model; the result is null when the pack has no
				// transition.
				if (_transition.Transition == null)
					return null;
				var element = new TransitionElement();
				element.Attach(_transition.Transition, Context);
				return element;
			}
		}

		public long BeginTime
		{
			get { return _transition.BeginTime; }
			set
			{
				_transition.BeginTime = value;
				RaisePropertyChanged("BeginTime");
			}
		}

		public long Duration
		{
			get { return _transition.Duration; }
			set
			{
				_transition.Duration = value;
				RaisePropertyChanged("Duration");
			}
		}

		public bool PrevFront
		{
			get { return _transition.PrevFront; }
			set
			{
				_transition.PrevFront = value;
				RaisePropertyChanged("PrevFront");
			}
		}

		public System.Collections.Generic.ICollection<PencilViewModelBase> PrevEffects
		{
			// Returns the view model's own collection, so changes made through it go straight into
			// the pack with no notification from this element.
			get { return _transition.PrevEffects; }
		}

		public System.Collections.Generic.ICollection<PencilViewModelBase> PrevMatrixs
		{
			get { return _transition.PrevMatrixs; }
		}


		public System.Collections.Generic.ICollection<PencilViewModelBase> PostEffects
		{
			get { return _transition.PostEffects; }
		}

		public System.Collections.Generic.ICollection<PencilViewModelBase> PostMatrixs
		{
			get { return _transition.PostMatrixs; }
		}
	}
	#endregion // TransitionPackElement
}
