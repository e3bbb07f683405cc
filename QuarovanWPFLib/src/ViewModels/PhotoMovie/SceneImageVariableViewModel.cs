/*
 * Exposes a scene's reference to an image variable as a bindable view model. Its values live in
 * the SceneImageVariable element that Parse extracts, and once an ImageVariableViewModel target is
 * attached, every settable property write is mirrored to that target as well. Parse must run
 * first, because every property getter and setter reads _imagevariable or Effects. AttachTarget
 * pushes this object's values into the target and then listens for the target's property changes,
 * while InitializeByTarget works the other way and copies the target's values into this object.
 * Handlers keep the effect and animation lists in step by rebuilding the target's lists on every
 * change, and media facts such as duration, size and frame rate come only from the target, falling
 * back to zero or empty when none is attached.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using DoubleConverter = Quarovan.WPFLib.Common.DoubleConverter;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;
using RectConverter = Quarovan.WPFLib.Common.RectConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class SceneImageVariableViewModel : ResourceViewModelBase, IRefferenceVariableViewModel
	{
		/// <summary>
		/// Model element behind every settable property; it stays null until Parse succeeds.
		/// </summary>
		private SceneImageVariable   _imagevariable;
		/// <summary>
		/// Attached image variable. While it is null, setters update only the model element and
		/// target-derived getters return defaults.
		/// </summary>
		private ImageVariableViewModel _targetvariable;
		private ObservableCollection<PencilViewModelBase> _effects;

		public SceneImageVariableViewModel(ContextHandlerViewModel handler): base(handler)
		{
			_targetvariable = null;
        }
        protected override void Parse(IBasicModelElement elm)
		{
			base.Parse(elm);

			// An element that is not a SceneImageVariable is rejected with TargetElementTypeWrong
			// before any effect is built, so a failed Parse leaves Effects as it was.
			_imagevariable = elm as SceneImageVariable;
			if(_imagevariable == null)
				throw new PhotoMovieException(BasicErrorCode.TargetElementTypeWrong,
				"(SceneImageVariable)"+elm.GetType().FullName, GetType());
			////////////////////////////////////////////////////////////////////////
			ObservableCollection<PencilViewModelBase> effcoll = new ObservableCollection<PencilViewModelBase>();
			// Each model effect gets a view model created from its TargetViewModel and attached to
			// that element. The first one that is not an EffectViewModelBase aborts the parse, and
			// the partly filled collection is dropped because Effects is assigned only after the
			// loop.
			foreach(IBasicModelElement eff in _imagevariable.Effects){
				IBasicViewModel vm = CreateViewModel(eff.TargetViewModel);
				EffectViewModelBase pvm = vm as EffectViewModelBase;
				if(pvm != null){
					pvm.Attach(eff);
					effcoll.Add(pvm);
				}
				else
				    throw new PhotoMovieException(BasicErrorCode.ViewModelTypeWrong,
				   "(EffectViewModelBase):"+vm.GetType().FullName, GetType());
			}
			// The handlers are hooked only after the collection is assigned, so the adds made in
			// the loop above never reach a target.
			this.Effects = effcoll;
			Effects.CollectionChanged += Effects_CollectionChanged;
			Animations.CollectionChanged += AnimationCollectionChange;
        }
       
		/// <summary>
		/// Tries the base lookup first and then each effect in list order, returning the first
		/// non-null match. Effects that are not IBasicViewModel are skipped, and the result is null
		/// when nothing matches, including when Effects is empty.
		/// </summary>
		public override IBasicViewModel GetViewModel(string name)
		{
			IBasicViewModel target = base.GetViewModel(name);
			if(target != null)
				return target;
		    foreach(PencilViewModelBase pvm in Effects){
                IBasicViewModel ivm = pvm as IBasicViewModel;
				if(ivm != null){
					target = ivm.GetViewModel(name);
					if(target != null)
						return target;
				}
			}
			return null;
		}
		/// <summary>
		/// Uses the same search order as the single-name overload and passes the property name to
		/// the base and to each effect.
		/// </summary>
		public override IBasicViewModel GetViewModel(string name, string prop)
		{
			IBasicViewModel target = base.GetViewModel(name, prop);
			if(target != null)
				return target;
		    foreach(PencilViewModelBase pvm in Effects){
                IBasicViewModel ivm = pvm as IBasicViewModel;
				if(ivm != null){
					target = ivm.GetViewModel(name, prop);
					if(target != null)
						return target;
				}
			}
			return null;
		}
        /// <summary>
        /// Rejects null and any target that is not an ImageVariableViewModel. Otherwise it goes
        /// through the TargetVariable setter, which unhooks the previous target and pushes this
        /// object's values into the new one.
        /// </summary>
        public virtual void AttachTarget(IDefineVariableViewModel target)
		{
			if(target == null)
				throw new PhotoMovieException(BasicErrorCode.ArgumentNull, "target", GetType());
			ImageVariableViewModel imagevar = target as ImageVariableViewModel;
			if(imagevar == null)
				throw new PhotoMovieException(BasicErrorCode.TargetElementTypeWrong,
				"(ImageVariableViewModel)"+target.GetType().FullName, GetType());
			TargetVariable = imagevar;	// PropertyChanged
        }
        /// <summary>
        /// Copies values in the opposite direction to AttachTarget: the target's current values
        /// become this object's values and are written into the model element.
        /// </summary>
        public virtual void InitializeByTarget(IDefineVariableViewModel target)
		{
			if(target == null)
				throw new PhotoMovieException(BasicErrorCode.ArgumentNull, "target", GetType());
			ImageVariableViewModel imagevar = target as ImageVariableViewModel;
			if(imagevar == null)
				throw new PhotoMovieException(BasicErrorCode.TargetElementTypeWrong,
				"(ImageVariableViewModel)"+target.GetType().FullName, GetType());
			////////////////////////////////////////////////////////////////////////
			TargetVariable = null;
			// The animation handler stays detached while the list is refilled and is hooked again
			// at the end, after _targetvariable is set, so later edits mirror into the new target.
			// The effects handler stays hooked but does nothing here because _targetvariable is
			// still null.
			Animations.CollectionChanged -= AnimationCollectionChange;
			Source = imagevar.Source;
			BeginPosition=imagevar.BeginPosition;
			Pitch = imagevar.Pitch;
			CopyList(imagevar.Effects, Effects);
			ClipImage = imagevar.ClipImage;
			BaseImageScale = imagevar.BaseImageScale;
			BaseImageTranslate = imagevar.BaseImageTranslate;
			BaseImageRotate = imagevar.BaseImageRotate;
			SourceRotate = imagevar.SourceRotate;
			SourceTrimming = imagevar.SourceTrimming;
			Stretch = imagevar.Stretch;
			IsLoop = imagevar.IsLoop;
			StretchHorzAlign = imagevar.StretchHorzAlign;
			StretchVertAlign = imagevar.StretchVertAlign;
		    CopyList(imagevar.Animations, Animations);
		    // The field is set directly rather than through TargetVariable, so no values are
		    // pushed back and no PropertyChanged subscription on imagevar is made.
		    _targetvariable = imagevar;
			Animations.CollectionChanged += AnimationCollectionChange;
        }
		/// <summary>
		/// Replaces the contents of dest with every item of src, in src order. An empty src leaves
		/// dest empty.
		/// </summary>
		private void CopyList(ICollection<PencilViewModelBase> src, ICollection<PencilViewModelBase> dest)
		{
			dest.Clear();
			foreach(PencilViewModelBase pvm in src)
				dest.Add(pvm);

		}
		/// <summary>
		/// Performs the same replacement for the IBasicViewModel lists used by Animations.
		/// </summary>
		private void CopyList(ICollection<IBasicViewModel> src, ICollection<IBasicViewModel> dest)
		{
			dest.Clear();
			foreach(IBasicViewModel pvm in src)
				dest.Add(pvm);
		}
		/// <summary>
		/// Any kind of change to this object's animations rebuilds the target's whole animation
		/// list. Nothing happens while no target is attached.
		/// </summary>
		private void AnimationCollectionChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
		{
	        if(_targetvariable != null)
			    CopyList(Animations, _targetvariable.Animations);
        }
		/// <summary>
		/// Mirrors effect edits the same way: the target's Effects list is cleared and refilled
		/// from this object's list.
		/// </summary>
		private void Effects_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if(_targetvariable != null)
			    CopyList(Effects, _targetvariable.Effects);
        }
        public override string TargetModel
		{
			get{	return "SceneImageVariable";	}
		}
		public override string TargetControl
		{
			get{	return string.Empty;	}
		}  
		/// <summary>
		/// Assigning a new value releases the previous target's subscription before replacing it,
		/// then pushes values into the new target. Assigning null only releases.
		/// </summary>
		public ImageVariableViewModel TargetVariable
		{
			get{	return _targetvariable;	}
			private set{
				if(_targetvariable != null)
					ReleaseTarget(_targetvariable);
				_targetvariable = value;
				if(_targetvariable != null)
					AttachToTarget(_targetvariable);
			}
		}
		private void TargetVariablePropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			TargetVariablePropertyChanged(args.PropertyName);
		}
		protected virtual void ReleaseTarget(ImageVariableViewModel target)
		{
			if(target == null)
				throw new PhotoMovieException(BasicErrorCode.ArgumentNull, "target", GetType());
			target.PropertyChanged -= TargetVariablePropertyChanged;
		}
		/// <summary>
		/// Pushes this object's values and both lists into the target, then subscribes. Because the
		/// subscription comes last, the change events raised by these pushes are not forwarded back
		/// through TargetVariablePropertyChanged.
		/// </summary>
		protected virtual void AttachToTarget(ImageVariableViewModel target)
		{
			if(target == null)
				throw new PhotoMovieException(BasicErrorCode.ArgumentNull, "target", GetType());
			target.Source = Source;
			target.BeginPosition=BeginPosition;
			target.Pitch = Pitch;
			CopyList(Effects, target.Effects);
		    CopyList(Animations, target.Animations);
			target.ClipImage = ClipImage;
			target.BaseImageScale = BaseImageScale;
			target.BaseImageTranslate = BaseImageTranslate;
			target.BaseImageRotate = BaseImageRotate;
			target.SourceRotate = SourceRotate;
			target.SourceTrimming = SourceTrimming;
			target.Stretch = Stretch;
			target.IsLoop = IsLoop;
			////////////////////////////////
			target.PropertyChanged += TargetVariablePropertyChanged;
		}
		/// <summary>
		/// Re-raises each property change of the target under the same name on this object, so
		/// bindings to pass-through properties such as SourceDuration or RenderMatrix refresh. Only
		/// the listed names are swallowed.
		/// </summary>
		protected virtual void TargetVariablePropertyChanged(string name)
		{
			if(name == "Source"||
				name == "BeginTime"||
				name == "Pitch"||
				name == "Effects"||
				false)
				return;
			RaisePropertyChanged(name);
		}
	
        /// <summary>
        /// Each settable property follows the same pattern: write the model element, mirror the
        /// value into the target when one is attached, then raise PropertyChanged under the
        /// property's name.
        /// </summary>
        public string Source
		{
			get { return _imagevariable.Source; }
			set
			{
				_imagevariable.Source = value;
				if(TargetVariable != null)
				    TargetVariable.Source = value;
				RaisePropertyChanged("Source");
			}
		}
        [Converter(typeof(TimeToLongConverter))]
        public long BeginPosition
		{
			get { return _imagevariable.BeginPosition; }
			set
			{
				_imagevariable.BeginPosition = value;
				if(TargetVariable != null)
				    TargetVariable.BeginPosition = value;
				RaisePropertyChanged("BeginPosition");
			}
		}
        [Converter(typeof(DoubleConverter))]
        public double Pitch
		{
			get {return _imagevariable.Pitch;}
			set{
				_imagevariable.Pitch= value;
				if(TargetVariable != null)
				    TargetVariable.Pitch= value;
				RaisePropertyChanged("Pitch");
			}
		} 
        /// <summary>
        /// Pass-through getters like this one read the target and return 0, or an empty string,
        /// false or a default struct further below, when no target is attached.
        /// </summary>
        [Converter(typeof(TimeToLongConverter))]
        public long SourceDuration
		{
			get{	
                if(_targetvariable != null)
					return _targetvariable.SourceDuration;
				return 0;
			}
		} 
        [Converter(typeof(TimeToLongConverter))]
        public long CalcDuration
		{
			get{	
                if(_targetvariable !=null)
					return _targetvariable.CalcDuration;
 				return 0;
			}
		} 	
        [Converter(typeof(DoubleConverter))]
        public double SourceWidth
		{
			get{	
                if(_targetvariable != null)
					return _targetvariable.SourceWidth;
 				return 0;
			}
		} 	
        [Converter(typeof(DoubleConverter))]
        public double SourceHeight
		{
			get{	
                if(_targetvariable != null)
					return _targetvariable.SourceHeight;
 				return 0;
			}
		}
        [Converter(typeof(BoolConverter))]
        public bool ClipImage
		{
			get {return _imagevariable.ClipImage;}
			set{
				_imagevariable.ClipImage = value;
                if(TargetVariable!= null)
				    TargetVariable.ClipImage= value;
				RaisePropertyChanged("ClipImage");
			}
		}
        [Converter(typeof(DoubleConverter))]
        public double BaseImageScale
		{
			get {return _imagevariable.BaseImageScale;}
			set{
				_imagevariable.BaseImageScale = value;
				if(TargetVariable != null)
				    TargetVariable.BaseImageScale= value;
				RaisePropertyChanged("BaseImageScale");
			}
		}   
        [Converter(typeof(PointConverter))]
        public Point BaseImageTranslate
		{
			get {return _imagevariable.BaseImageTranslate;}
			set{
				_imagevariable.BaseImageTranslate = value;
                if(TargetVariable != null)
				    TargetVariable.BaseImageTranslate= value;
				RaisePropertyChanged("BaseImageTranslate");
			}
		}
        [Converter(typeof(DoubleConverter))]
        public double BaseImageRotate
		{
			get {return _imagevariable.BaseImageRotate;}
			set{
				_imagevariable.BaseImageRotate = value;
				if(TargetVariable != null)
				    TargetVariable.BaseImageRotate= value;
				RaisePropertyChanged("BaseImageRotate");
			}
		}
        [Converter(typeof(Design4x4MatrixConverter))]
        public DesignMatrix4x4 RenderMatrix
		{
			// Builds a new matrix on every read and fills it with Copy from the target's matrix.
			// With no target, the caller gets a freshly constructed DesignMatrix4x4.
			get {
				DesignMatrix4x4 mtx = new DesignMatrix4x4();
                if(_targetvariable != null)
					mtx.Copy(_targetvariable.RenderMatrix);
				return mtx;
			}
		}
        [Converter(typeof(RectConverter))]
        public Rect ImageRenderRect
		{
			get {
				// With no target, this is a Rect whose position and size are all zero, not
				// Rect.Empty.
				Rect rcRect = new Rect();
                if(_targetvariable != null)
					rcRect = _targetvariable.ImageRenderRect;
				return rcRect;
			}
		}
		////////////////////////////////////////////////////////////////////////////////
		public override ActualValueGetterDelegate ActualDelegate
		{
			// Read from the target. The setter discards any assigned value, so this object never
			// holds a delegate of its own.
			get { return TargetVariable != null ? TargetVariable.ActualDelegate : null; }
			set{}
		}
        [Converter(typeof(BoolConverter))]
        public bool IsSeeking
		{
			get{	return (_targetvariable != null && _targetvariable.IsSeeking); }
		}
        [Converter(typeof(DoubleConverter))]
        public double SourceFramerate
		{
			get{	
                if(_targetvariable != null)
					return _targetvariable.SourceFramerate;
 				return 0;
			}
		}
        public string SourceFormat
		{
			get{	
                if(_targetvariable != null)
					return _targetvariable.SourceFormat;
 				return "";
			}
		}
	    public string Caption
		{
			get{	if(_targetvariable != null)
					return _targetvariable.Caption;
 				return string.Empty;
			}
		}
		public string Explanation
		{
			get{	if(_targetvariable != null)
					return _targetvariable.Explanation;
 				return string.Empty;
			}
		}
		/// <summary>
		/// Assigned only by Parse. After that, the collection's contents change in place, for
		/// example through CopyList in InitializeByTarget, without this setter running again.
		/// </summary>
		public ObservableCollection<PencilViewModelBase> Effects
		{
			get { return _effects; }
			private set
			{
                _effects = value;
				RaisePropertyChanged("Effects");
			}
		}
        public RotateMode SourceRotate
		{
			get { return _imagevariable.SourceRotate; }
			set
			{
				_imagevariable.SourceRotate = value;
                if(TargetVariable != null)
				    TargetVariable.SourceRotate = value;
				RaisePropertyChanged("SourceRotate");
			}
		}
		public Thickness SourceTrimming
		{
			get { return _imagevariable.SourceTrimming; }
			set
			{
				_imagevariable.SourceTrimming = value;
                if(TargetVariable != null)
				    TargetVariable.SourceTrimming = value;
				RaisePropertyChanged("SourceTrimming");
			}
		}
		public StretchMode Stretch
		{
			get {return _imagevariable.Stretch; }
			set{
				_imagevariable.Stretch = value;
                if(TargetVariable != null)
				    TargetVariable.Stretch = value;
				RaisePropertyChanged("Stretch");
			}
		}
		public bool IsLoop
		{
			get {return _imagevariable.IsLoop; }
			set{
				_imagevariable.IsLoop = value;
                if(TargetVariable != null)
				    TargetVariable.IsLoop = value;
				RaisePropertyChanged("IsLoop");
			}
		}
        /// <summary>
        /// AttachToTarget does not push this value. It reaches a target only through this setter
        /// while that target is attached.
        /// </summary>
        [Converter(typeof(ObjectAlignHorz))]
		public ObjectAlignHorz StretchHorzAlign
		{
			get {return _imagevariable.StretchHorzAlign; }
			set{
				_imagevariable.StretchHorzAlign = value;
                if(TargetVariable != null)
				    TargetVariable.StretchHorzAlign = value;
				RaisePropertyChanged("StretchHorzAlign");
			}
		}
        /// <summary>
        /// Like the horizontal alignment, this value is copied from a target by InitializeByTarget
        /// but is not pushed by AttachToTarget.
        /// </summary>
        [Converter(typeof(ObjectAlignVert))]
        public ObjectAlignVert StretchVertAlign
		{
			get {return _imagevariable.StretchVertAlign; }
			set{
				_imagevariable.StretchVertAlign = value;
                if(TargetVariable != null)
				    TargetVariable.StretchVertAlign = value;
				RaisePropertyChanged("StretchVertAlign");
			}
		}
   }
}
