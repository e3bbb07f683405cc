/*
 * Exposes a scene's reference to a stock image as a bindable view model. It stores values in the
 * SceneStockImage element that Parse extracts and mirrors every settable property write into an
 * attached StockImageViewModel. Parse must run before any property is used, because getters and
 * setters read _stockimage or Effects. AttachTarget pushes this object's values into the target
 * and then listens for its property changes, while InitializeByTarget copies the target's values
 * into this object. Handlers keep the effect and animation lists in step by rebuilding the
 * target's lists on each change, and media facts such as duration, size and frame rate come from
 * the target, defaulting to zero or empty without one.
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
using RectConverter = Quarovan.WPFLib.Common.RectConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
	public class SceneStockImageViewModel : ResourceViewModelBase, IRefferenceVariableViewModel
	{
		/// <summary>
		/// Model element behind every settable property; it stays null until Parse succeeds.
		/// </summary>
		private SceneStockImage   _stockimage;
		/// <summary>
		/// Attached stock image. While it is null, setters update only the model element and
		/// read-only getters return defaults.
		/// </summary>
		private StockImageViewModel _targetvariable;
		private ObservableCollection<PencilViewModelBase> _effects;

		public SceneStockImageViewModel(ContextHandlerViewModel handler): base(handler)
		{
			_targetvariable = null;
        }
        protected override void Parse(IBasicModelElement elm)
		{
			base.Parse(elm);

			// An element that is not a SceneStockImage is rejected before any effect view model is
			// created.
			_stockimage = elm as SceneStockImage;
			if(_stockimage == null)
				throw new PhotoMovieException(BasicErrorCode.TargetElementTypeWrong,
				"(SceneImageVariable)"+elm.GetType().FullName, GetType());
			////////////////////////////////////////////////////////////////////////
			ObservableCollection<PencilViewModelBase> effcoll = new ObservableCollection<PencilViewModelBase>();
			// Every model effect must yield an EffectViewModelBase, which is attached to that
			// element. Otherwise the parse throws, and Effects keeps its previous value because it
			// is assigned only after the loop.
			foreach(IBasicModelElement eff in _stockimage.Effects){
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
			this.Effects = effcoll;
			// The handlers are hooked after the loop, so building the list never touches a target.
			Effects.CollectionChanged += Effects_CollectionChanged;
			Animations.CollectionChanged += AnimationCollectionChange;
        }
       
		/// <summary>
		/// Tries the base lookup first, then each effect in order, and returns the first non-null
		/// result, or null when nothing matches.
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
        /// Rejects null and any target that is not a StockImageViewModel, then attaches through the
        /// TargetVariable setter.
        /// </summary>
        public virtual void AttachTarget(IDefineVariableViewModel target)
		{
			if(target == null)
				throw new PhotoMovieException(BasicErrorCode.ArgumentNull, "target", GetType());
			StockImageViewModel imagevar = target as StockImageViewModel;
			if(imagevar == null)
				throw new PhotoMovieException(BasicErrorCode.TargetElementTypeWrong,
				"(StockImageViewModel)"+target.GetType().FullName, GetType());
			TargetVariable = imagevar;	// PropertyChanged
        }
        /// <summary>
        /// Takes the target's values into this object, which is the reverse of AttachTarget.
        /// </summary>
        public virtual void InitializeByTarget(IDefineVariableViewModel target)
		{
			if(target == null)
				throw new PhotoMovieException(BasicErrorCode.ArgumentNull, "target", GetType());
			StockImageViewModel imagevar = target as StockImageViewModel;
			if(imagevar == null)
				throw new PhotoMovieException(BasicErrorCode.TargetElementTypeWrong,
				"(StockImageViewModel)"+target.GetType().FullName, GetType());
			////////////////////////////////////////////////////////////////////////
			TargetVariable = null;
			// Both list handlers are detached while the lists are refilled and hooked again once
			// _targetvariable is set, so later edits mirror into the new target.
			Animations.CollectionChanged -= AnimationCollectionChange;
			Effects.CollectionChanged -= Effects_CollectionChanged;
			Source = imagevar.Source;
			BeginPosition=imagevar.BeginPosition;
			Pitch = imagevar.Pitch;
			CopyList(imagevar.Effects, Effects);
			SourceRotate = imagevar.SourceRotate;
			SourceTrimming = imagevar.SourceTrimming;
			IsLoop = imagevar.IsLoop;
			CopyList(imagevar.Animations, Animations);
		    // The field is set directly rather than through TargetVariable, so nothing is pushed
		    // back and no PropertyChanged subscription on imagevar is made.
		    _targetvariable = imagevar;
			Effects.CollectionChanged += Effects_CollectionChanged;
			Animations.CollectionChanged += AnimationCollectionChange;
        }
		/// <summary>
		/// Clears dest and adds every item of src in order; an empty src leaves dest empty.
		/// </summary>
		private void CopyList(ICollection<PencilViewModelBase> src, ICollection<PencilViewModelBase> dest)
		{
			dest.Clear();
			foreach(PencilViewModelBase pvm in src)
				dest.Add(pvm);

		}
		private void CopyList(ICollection<IBasicViewModel> src, ICollection<IBasicViewModel> dest)
		{
			dest.Clear();
			foreach(IBasicViewModel pvm in src)
				dest.Add(pvm);
		}
		/// <summary>
		/// Any change to the animations rebuilds the target's whole list. Nothing happens while no
		/// target is attached.
		/// </summary>
		private void AnimationCollectionChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
		{
	        if(_targetvariable != null)
			    CopyList(Animations, _targetvariable.Animations);
        }
		private void Effects_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if(_targetvariable != null)
			    CopyList(Effects, _targetvariable.Effects);
        }
        public override string TargetModel
		{
			get{	return "SceneStockImage";	}
		}
		public override string TargetControl
		{
			get{	return string.Empty;	}
		}  
		public StockImageViewModel TargetVariable
		{
			get{	return _targetvariable;	}
			// A new value first releases the old target's subscription and then pushes values into
			// the new target; null only releases.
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
		protected virtual void ReleaseTarget(StockImageViewModel target)
		{
			if(target == null)
				throw new PhotoMovieException(BasicErrorCode.ArgumentNull, "target", GetType());
			target.PropertyChanged -= TargetVariablePropertyChanged;
		}
		/// <summary>
		/// Pushes this object's values into the target, including both lists, and subscribes last,
		/// so the target's events from these pushes are not forwarded.
		/// </summary>
		protected virtual void AttachToTarget(StockImageViewModel target)
		{
			if(target == null)
				throw new PhotoMovieException(BasicErrorCode.ArgumentNull, "target", GetType());
			target.Source = Source;
			target.BeginPosition=BeginPosition;
			target.Pitch = Pitch;
			CopyList(Effects, target.Effects);
		    CopyList(Animations, target.Animations);
			target.SourceRotate = SourceRotate;
			target.SourceTrimming = SourceTrimming;
			target.IsLoop = IsLoop;
			////////////////////////////////
			target.PropertyChanged += TargetVariablePropertyChanged;
		}
		/// <summary>
		/// Forwards every target property change under the same name, except the listed names.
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
        /// Setters write the model element, mirror to the target when one is attached, and raise
        /// PropertyChanged under their own name.
        /// </summary>
        public string Source
		{
			get { return _stockimage.Source; }
			set
			{
				_stockimage.Source = value;
				if(TargetVariable != null)
				    TargetVariable.Source = value;
				RaisePropertyChanged("Source");
			}
		}
        [Converter(typeof(TimeToLongConverter))]
        public long BeginPosition
		{
			get { return _stockimage.BeginPosition; }
			set
			{
				_stockimage.BeginPosition = value;
				if(TargetVariable != null)
				    TargetVariable.BeginPosition = value;
				RaisePropertyChanged("BeginPosition");
			}
		}
        [Converter(typeof(DoubleConverter))]
        public double Pitch
		{
			get {return _stockimage.Pitch;}
			set{
				_stockimage.Pitch= value;
				if(TargetVariable != null)
				    TargetVariable.Pitch= value;
				RaisePropertyChanged("Pitch");
			}
		} 
        /// <summary>
        /// Read from the target only. Without a target it returns 0, like the other pass-through
        /// getters below.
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
		////////////////////////////////////////////////////////////////////////////////
        [Converter(typeof(Design4x4MatrixConverter))]
        public DesignMatrix4x4 RenderMatrix
		{
			get {
				// Builds a new matrix on each read, filled by Copy from the target's matrix.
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
				// Without a target, this is a Rect with zero position and size, not Rect.Empty.
				Rect rcRect = new Rect();
                if(_targetvariable != null)
					rcRect = _targetvariable.ImageRenderRect;
				return rcRect;
			}
		}
		////////////////////////////////////////////////////////////////////////////////
		public override ActualValueGetterDelegate ActualDelegate
		{
			// Read from the target. The setter discards any assigned value.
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
		/// Assigned only by Parse. Afterwards, its contents change in place through CopyList.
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
			get { return _stockimage.SourceRotate; }
			set
			{
				_stockimage.SourceRotate = value;
                if(TargetVariable != null)
				    TargetVariable.SourceRotate = value;
				RaisePropertyChanged("SourceRotate");
			}
		}
		public Thickness SourceTrimming
		{
			get { return _stockimage.SourceTrimming; }
			set
			{
				_stockimage.SourceTrimming = value;
                if(TargetVariable != null)
				    TargetVariable.SourceTrimming = value;
				RaisePropertyChanged("SourceTrimming");
			}
		}
		/// <summary>
		/// As with the other settable properties, a write lands in the model element even without a
		/// target, so a later AttachTarget pushes the stored value.
		/// </summary>
		public bool IsLoop
		{
			get {return _stockimage.IsLoop; }
			set{
				_stockimage.IsLoop = value;
                if(TargetVariable != null)
				    TargetVariable.IsLoop = value;
				RaisePropertyChanged("IsLoop");
			}
		}
		
    }
}
