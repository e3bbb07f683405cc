/*
 * Exposes a DesignPath model to the view and keeps child view models for its brushes and tip
 * effects in step with it. Parse builds a view model for the face brush, the path brush and each
 * extra path brush, and fills six tip-effect lists from the model. AttachStyle rebuilds the
 * brushes and the style-side lists. AttachLists, AttachPrevList and AttachPostList then point each
 * Active property at the element's own list when that list has entries, and otherwise at the
 * style's list. RecalcLists writes the current order of ExtPathBrushes back to the model, and
 * ArcViewModel adds begin, end and peak values for arc models.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Collections.ObjectModel;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
	/// <summary>
	/// Most properties write straight through to the DesignPath held in _pathelement, so Parse must
	/// have run before any of them is read or set.
	/// </summary>
	class PathViewModel : StageHandleViewModelBase
	{
		/// <summary>
		/// View models for the model's face and path brushes; each stays null when the model has no
		/// such brush.
		/// </summary>
		private IBasicViewModel _facebrush;
		private IBasicViewModel _pathbrush;
		private DesignPath _pathelement;
		/// <summary>
		/// The four Active fields hold a reference to one of two existing lists, either the
		/// element's own or the style's, and never a merged copy.
		/// </summary>
		private ObservableCollection<IBasicViewModel> _activeextpathbrush;
		private ObservableCollection<PencilViewModelBase> _activetipeffects;
		private ObservableCollection<PencilViewModelBase> _activeprevtipeffects;
		private ObservableCollection<PencilViewModelBase> _activeposttipeffects;
		/// <summary>
		/// Only the two ext-brush collections are created here; the six tip-effect lists stay null
		/// until Parse assigns them, and AttachLists reads their Count.
		/// </summary>
		public PathViewModel(ContextHandlerViewModel handler) : base(handler)
		{
			_facebrush = null;
			_pathbrush = null;
			this.StyleExtPathBrushes = new ObservableCollection<IBasicViewModel>();
			this.ExtPathBrushes = new ObservableCollection<IBasicViewModel>();
		}
		/// <summary>
		/// Every list is built before base.Parse is called last, so any Attach override reached
		/// from the base finds the lists already assigned.
		/// </summary>
		protected override void Parse(DesignBaseElement elm)
		{
			// Checked before the cast, since the CastFailed message calls elm.GetType() and would
			// throw on null.
			if (elm == null)
				throw new PhotoMovieException(BasicErrorCode.ParameterIsNothing, "elm", this.GetType());
			_pathelement = elm as DesignPath;
			if (_pathelement == null)
				throw new PhotoMovieException(BasicErrorCode.CastFailed, "(DesignPath):" + elm.GetType().FullName, this.GetType());
			// A brush view model is built only when the model holds that brush; it is created from
			// the name in the model's TargetViewModel, and the model is then attached to it.
			if (_pathelement.FaceBrush != null)
			{
				_facebrush = this.CreateViewModel(_pathelement.FaceBrush.TargetViewModel);
				_facebrush.Attach(_pathelement.FaceBrush);
			}
			if (_pathelement.PathBrush != null)
			{
				_pathbrush = this.CreateViewModel(_pathelement.PathBrush.TargetViewModel);
				_pathbrush.Attach(_pathelement.PathBrush);
			}
			// The existing collection is cleared and refilled rather than replaced, so anything
			// bound to ExtPathBrushes keeps the same instance; a second Parse therefore adds no
			// duplicates.
			this.ExtPathBrushes.Clear();
			foreach (IBasicModelElement pen in _pathelement.ExtPathBrushes)
			{
				IBasicViewModel vm = this.CreateViewModel(pen.TargetViewModel);
				vm.Attach(pen);
				this.ExtPathBrushes.Add(vm);
			}
			// Each tip-effect property is assigned whatever CreateEffectList returns for the
			// matching model list; note that the style prev and post lists come from
			// PrevStyleEffects and PostStyleEffects.
			this.TipEffects = this.CreateEffectList(_pathelement.TipEffects);
			this.PrevTipEffects = this.CreateEffectList(_pathelement.PrevTipEffects);
			this.PostTipEffects = this.CreateEffectList(_pathelement.PostTipEffects);
			this.StyleTipEffects = this.CreateEffectList(_pathelement.StyleTipEffects);
			this.StylePrevTipEffects = this.CreateEffectList(_pathelement.PrevStyleEffects);
			this.StylePostTipEffects = this.CreateEffectList(_pathelement.PostStyleEffects);
			base.Parse(elm);
		}
        /// <summary>
        /// viewmodelの交通整理と共にモデルの交通整理も行う
        /// ※各子はViewModelみたいなものなので、個別の基幹メソッドで代用する
        /// </summary>
        public override void RecalcLists()
        {
            // Base lists are recalculated first; then the model's ExtPathBrushes is rebuilt in
            // view-model order, with each child synced first. For example, if the view reorders
            // brushes A, B, C into C, A, B, the model's list becomes C, A, B. Style brushes and
            // tip effects are not written back here.
            base.RecalcLists();
            this._pathelement.ExtPathBrushes.Clear();
            foreach (IBasicViewModel vm in this.ExtPathBrushes)
            {
                vm.RecalcLists();
                IBasicModelElement m = vm.AttachedModel as IBasicModelElement;
                this._pathelement.ExtPathBrushes.Add(m);
            }
        }
		/// <summary>
		/// Both brush view models are dropped and rebuilt from the model. Only the style-side ext
		/// brushes and tip effects are refreshed; the element's own ExtPathBrushes and TipEffects
		/// are left as they are.
		/// </summary>
		protected override void AttachStyle()
		{
			_facebrush = null;
			_pathbrush = null;
			if (_pathelement.FaceBrush != null)
			{
				_facebrush = this.CreateViewModel(_pathelement.FaceBrush.TargetViewModel);
				_facebrush.Attach(_pathelement.FaceBrush);
			}
			if (_pathelement.PathBrush != null)
			{
				_pathbrush = this.CreateViewModel(_pathelement.PathBrush.TargetViewModel);
				_pathbrush.Attach(_pathelement.PathBrush);
			}
			// StyleExtPathBrushes is filled from the model's StyleExtPathBrush.
			this.StyleExtPathBrushes.Clear();
			foreach (IBasicModelElement pen in _pathelement.StyleExtPathBrush)
			{
				IBasicViewModel vm = this.CreateViewModel(pen.TargetViewModel);
				vm.Attach(pen);
				this.StyleExtPathBrushes.Add(vm);
			}
			this.StyleTipEffects = this.CreateEffectList(_pathelement.StyleTipEffects);
			this.StylePrevTipEffects = this.CreateEffectList(_pathelement.PrevStyleEffects);
			this.StylePostTipEffects = this.CreateEffectList(_pathelement.PostStyleEffects);
			// AttachLists must run after the style lists are rebuilt and before the base, so that
			// the Active properties already point at the fresh lists.
			this.AttachLists();
			base.AttachStyle();
		}
		protected override void AttachLists()
		{
			// Own list wins when it is non-empty. Example: with no own ext brushes (Count 0),
			// ActiveExtPathBrushes shows the style's list; once one is added it switches to the
			// own list, but only the next time AttachLists runs.
			this.ActiveExtPathBrushes = (this.ExtPathBrushes.Count != 0) ? this.ExtPathBrushes : this.StyleExtPathBrushes;
			this.ActiveTipEffects = (this.TipEffects.Count != 0) ? this.TipEffects : this.StyleTipEffects;
			base.AttachLists();
		}
		protected override void AttachPrevList()
		{
			// Same rule for preview tip effects: the own list is used if it has any entry,
			// otherwise the style's.
			this.ActivePrevTipEffects = (this.PrevTipEffects.Count != 0) ? this.PrevTipEffects : this.StylePrevTipEffects;
			base.AttachPrevList();
		}
		protected override void AttachPostList()
		{
			// Same rule for post tip effects.
			this.ActivePostTipEffects = (this.PostTipEffects.Count != 0) ? this.PostTipEffects : this.StylePostTipEffects;
			base.AttachPostList();
		}
		/// <summary>
		/// The style preview list is replaced only when PrevAction is a TipAction; otherwise it
		/// keeps the list set by Parse or AttachStyle.
		/// </summary>
		protected override void AttachStylePrev()
		{
			TipAction action = _pathelement.PrevAction as TipAction;
			if (action != null)
			{
				this.StylePrevTipEffects = this.CreateEffectList(action.StyleTipEffects);
			}
			base.AttachStylePrev();
		}
		/// <summary>
		/// Mirror of AttachStylePrev, using PostAction and the style post list.
		/// </summary>
		protected override void AttachStylePost()
		{
			TipAction action = _pathelement.PostAction as TipAction;
			if (action != null)
			{
				this.StylePostTipEffects = this.CreateEffectList(action.StyleTipEffects);
			}
			base.AttachStylePost();
		}
		/// <summary>
		/// The path reports the incoming size unchanged; the overload that takes a canvas size
		/// ignores that size as well.
		/// </summary>
		public override System.Windows.Size CalcSize(System.Windows.Size sz)
		{
			return sz;
		}
		public override System.Windows.Size CalcSize(System.Windows.Size sz, System.Windows.Size canvassize)
		{
			return sz;
		}
		//*********************************************************************
		//*********************************************************************
		//*********************************************************************
		//*********************************************************************
		#region ** 追加プロパティ **
		//*********************************************************************
		//汎用リソースリスト
		public ObservableCollection<IBasicViewModel> StyleExtPathBrushes { get; private set; }
		/// <summary>
		/// The element's own extra brushes; StyleExtPathBrushes above holds the style's set, and
		/// AttachLists picks between them.
		/// </summary>
		public ObservableCollection<IBasicViewModel> ExtPathBrushes { get; private set; }
		//プレビューチップ効果のリスト
		public ObservableCollection<PencilViewModelBase> PrevTipEffects { get; private set; }
		/// <summary>
		/// Own and style lists are paired in the same way for prev, post and plain tip effects.
		/// </summary>
		public ObservableCollection<PencilViewModelBase> StylePrevTipEffects { get; private set; }
		//ポストチップ効果のリスト
		public ObservableCollection<PencilViewModelBase> PostTipEffects { get; private set; }
		public ObservableCollection<PencilViewModelBase> StylePostTipEffects { get; private set; }
		//チップ効果のリスト
		public ObservableCollection<PencilViewModelBase> StyleTipEffects { get; private set; }
		public ObservableCollection<PencilViewModelBase> TipEffects { get; private set; }

		public Hashtable VariableHash { get; private set; }
		#endregion

		#region ** 基幹プロパティ **
		/// <summary>
		/// Model name and control name differ here: DesignPath is shown by PathControl.
		/// </summary>
		public override string TargetModel { get { return "DesignPath"; } }
		public override string TargetControl { get { return "PathControl"; } }

		/// <summary>
		/// Path data is passed through to the model as a string with no converter attribute.
		/// </summary>
		public string Data
		{
			get { return this._pathelement.Data; }
			set 
			{
				this._pathelement.Data = value;
				this.RaisePropertyChanged("Data");
			}
		}
		[ConverterAttribute(typeof(DoubleConverter))]
		public double StrokeWidth
		{
			get { return this._pathelement.StrokeWidth; }
			set
			{
				this._pathelement.StrokeWidth = value;
				this.RaisePropertyChanged("StrokeWidth");
			}
		}
		/// <summary>
		/// Replacing the array raises a change notification; editing its elements in place does
		/// not, since only the setter calls RaisePropertyChanged.
		/// </summary>
		[ConverterAttribute(typeof(DoubleArrayConverter))]
		public double[] ExtStrokeWidth
		{
			get { return this._pathelement.ExtStrokeWidth; }
			set
			{
				this._pathelement.ExtStrokeWidth = value;
				this.RaisePropertyChanged("ExtStrokeWidth");
			}
		}
		/// <summary>
		/// Keeps the view model and the model in step: the model receives the new view model's
		/// AttachedModel as an IBasicModelElement, which is null if the cast fails, and a null view
		/// model clears the model's face brush.
		/// </summary>
		[ConverterAttribute(typeof(SolidBrushConverter))]
		public IBasicViewModel FaceBrush
		{
			get { return this._facebrush; }
			set
			{
				this._facebrush = value;
				if (this._facebrush != null)
				{
					this._pathelement.FaceBrush = this._facebrush.AttachedModel as IBasicModelElement;
				}
				else
				{
					this._pathelement.FaceBrush = null;
				}
				this.RaisePropertyChanged("FaceBrush");
			}
		}
		/// <summary>
		/// Same pairing as FaceBrush, applied to the model's PathBrush.
		/// </summary>
		[ConverterAttribute(typeof(SolidBrushConverter))]
		public IBasicViewModel PathBrush
		{
			get { return _pathbrush; }
			set
			{
				_pathbrush = value;
				if (this._pathbrush != null)
				{
					this._pathelement.PathBrush = this._pathbrush.AttachedModel as IBasicModelElement;
				}
				else
				{
					this._pathelement.PathBrush = null;
				}
				this.RaisePropertyChanged("PathBrush");
			}
		}
		/// <summary>
		/// The setter notifies only when the list reference changes, so AttachLists re-picking the
		/// same list raises nothing.
		/// </summary>
		public ObservableCollection<IBasicViewModel> ActiveExtPathBrushes 
		{
			get { return this._activeextpathbrush; }
			set
			{
				if (this._activeextpathbrush != value)
				{
					this._activeextpathbrush = value;
					this.RaisePropertyChanged("ActiveExtPathBrushes");
				}
			}
		}
		/// <summary>
		/// The start cap, end cap and dash cap all use the StrokeLineCap enum with an
		/// EnumConverter.
		/// </summary>
		[ConverterAttribute(typeof(EnumConverter<StrokeLineCap>))]
		public StrokeLineCap StrokeStartLineCap
		{
			get { return this._pathelement.StrokeStartLineCap;	}
			set
			{
				this._pathelement.StrokeStartLineCap = value;
				this.RaisePropertyChanged("StrokeStartLineCap");
			}
		}
		[ConverterAttribute(typeof(EnumConverter<StrokeLineCap>))]
		public StrokeLineCap StrokeEndLineCap
		{
			get { return this._pathelement.StrokeEndLineCap; }
			set
			{
				this._pathelement.StrokeEndLineCap = value;
				this.RaisePropertyChanged("StrokeEndLineCap");
			}
		}
		/// <summary>
		/// Like ExtStrokeWidth, only assigning a whole new array notifies the view.
		/// </summary>
		[ConverterAttribute(typeof(DoubleArrayConverter))]
		public double[] StrokeDashArray
		{
			get { return this._pathelement.StrokeDashArray; }
			set
			{
				this._pathelement.StrokeDashArray = value;
				this.RaisePropertyChanged("StrokeDashArray");
			}
		}
		[ConverterAttribute(typeof(EnumConverter<StrokeLineCap>))]
		public StrokeLineCap StrokeDashCap
		{
			get { return this._pathelement.StrokeDashCap; }
			set
			{
				this._pathelement.StrokeDashCap = value;
				this.RaisePropertyChanged("StrokeDashCap");
			}
		}
		[ConverterAttribute(typeof(DoubleConverter))]
		public double StrokeDashOffset
		{
			get { return this._pathelement.StrokeDashOffset; }
			set
			{
				this._pathelement.StrokeDashOffset = value;
				this.RaisePropertyChanged("StrokeDashOffset");
			}
		}
		[ConverterAttribute(typeof(EnumConverter<StrokeLineJoin>))]
		public StrokeLineJoin StrokeLineJoin
		{
			get { return this._pathelement.StrokeLineJoin; }
			set
			{
				this._pathelement.StrokeLineJoin = value;
				this.RaisePropertyChanged("StrokeLineJoin");
			}
		}
		[ConverterAttribute(typeof(DoubleConverter))]
		public double StrokeMiterLimit
		{
			get { return this._pathelement.StrokeMiterLimit; }
			set
			{
				this._pathelement.StrokeMiterLimit = value;
				this.RaisePropertyChanged("StrokeMiterLimit");
			}
		}
		/// <summary>
		/// Stroke type has no converter attribute, unlike most of the stroke settings.
		/// </summary>
		public PathStrokeType StrokeType
		{
			get { return this._pathelement.StrokeType; }
			set
			{
				this._pathelement.StrokeType = value;
				this.RaisePropertyChanged("StrokeType");
			}
		}
		/// <summary>
		/// Image sources are passed through as a string collection, tagged with
		/// StringCollectionConverter.
		/// </summary>
		[ConverterAttribute(typeof(StringCollectionConverter))]
		public ICollection<String> ImageSources
		{
			get { return this._pathelement.ImageSources; }
			set
			{
				this._pathelement.ImageSources = value;
				this.RaisePropertyChanged("ImageSources");
			}
		}
		[ConverterAttribute(typeof(DoubleConverter))]
		public double StrokeEndDashOffset
		{
			get { return this._pathelement.StrokeEndDashOffset; }
			set
			{
				this._pathelement.StrokeEndDashOffset = value;
				this.RaisePropertyChanged("StrokeEndDashOffset");
			}
		}
		[ConverterAttribute(typeof(DoubleConverter))]
		public double BeginPos
		{
			get { return this._pathelement.BeginPos; }
			set
			{
				this._pathelement.BeginPos = value;
				this.RaisePropertyChanged("BeginPos");
			}
		}
		[ConverterAttribute(typeof(DoubleConverter))]
		public double EndPos
		{
			get { return this._pathelement.EndPos; }
			set
			{
				this._pathelement.EndPos = value;
				this.RaisePropertyChanged("EndPos");
			}
		}
		public TextPickupType PickupType
		{
			get { return this._pathelement.PickupType; }
			set
			{
				this._pathelement.PickupType = value;
				this.RaisePropertyChanged("PickupType");
			}
		}
		public double OverWrapRate
		{
			get { return this._pathelement.OverWrapRate; }
			set
			{
				this._pathelement.OverWrapRate = value;
				this.RaisePropertyChanged("OverWrapRate");
			}
		}
		public double TipAnimePos
		{
			get { return this._pathelement.TipAnimePos; }
			set
			{
				this._pathelement.TipAnimePos = value;
				this.RaisePropertyChanged("TipAnimePos");
			}
		}
		/// <summary>
		/// Set by AttachLists to either TipEffects or StyleTipEffects.
		/// </summary>
		public ObservableCollection<PencilViewModelBase> ActiveTipEffects
		{
			get { return this._activetipeffects; }
			set
			{
				if (this._activetipeffects != value)
				{
					this._activetipeffects = value;
					this.RaisePropertyChanged("ActiveTipEffects");
				}
			}
		}
		/// <summary>
		/// Set by AttachPrevList to either PrevTipEffects or StylePrevTipEffects.
		/// </summary>
		public ObservableCollection<PencilViewModelBase> ActivePrevTipEffects
		{
			get { return this._activeprevtipeffects; }
			set
			{
				if (this._activeprevtipeffects != value)
				{
					this._activeprevtipeffects = value;
					this.RaisePropertyChanged("ActivePrevTipEffects");
				}
			}
		}
		/// <summary>
		/// Set by AttachPostList to either PostTipEffects or StylePostTipEffects.
		/// </summary>
		public ObservableCollection<PencilViewModelBase> ActivePostTipEffects
		{
			get { return this._activeposttipeffects; }
			set
			{
				if (this._activeposttipeffects != value)
				{
					this._activeposttipeffects = value;
					this.RaisePropertyChanged("ActivePostTipEffects");
				}
			}
		}
		public TextPickupType PrevType
		{
			get { return this._pathelement.PrevType;}
			set
			{
				this._pathelement.PrevType = value;
				this.RaisePropertyChanged("PrevType");
			}
		}		
		/// <summary>
		/// The model member is spelled PrevOverwrapRate, but the notification uses this property's
		/// name, PrevOverWrapRate, which is the name bindings must use.
		/// </summary>
		public double PrevOverWrapRate
		{
			get { return this._pathelement.PrevOverwrapRate; }
			set
			{
				this._pathelement.PrevOverwrapRate = value;
				this.RaisePropertyChanged("PrevOverWrapRate");
			}
		}
		public TextPickupType PostType
		{
			get { return this._pathelement.PostType; }
			set
			{
				this._pathelement.PostType = value;
				this.RaisePropertyChanged("PostType");
			}
		}
		/// <summary>
		/// Same spelling split as PrevOverWrapRate: the model's PostOverwrapRate is exposed as
		/// PostOverWrapRate.
		/// </summary>
		public double PostOverWrapRate
		{
			get { return this._pathelement.PostOverwrapRate; }
			set
			{
				this._pathelement.PostOverwrapRate = value;
				this.RaisePropertyChanged("PostOverWrapRate");
			}
		}

		/// <summary>
		/// This Stretch is the library's StretchMode, not the WPF Stretch enum, and uses
		/// StretchModeConverter.
		/// </summary>
		[ConverterAttribute(typeof(StretchModeConverter))]
		public StretchMode Stretch
		{
			get { return this._pathelement.Stretch; }
			set
			{
				this._pathelement.Stretch = value;
				this.RaisePropertyChanged("Stretch");
			}
		}
		#endregion
	}
	/// <summary>
	/// Arc form of the path: everything in PathViewModel applies, plus begin, end and peak read
	/// from the model as a DesignArc.
	/// </summary>
	class ArcViewModel : PathViewModel
	{
		private DesignArc _arcmodel;
		public ArcViewModel(ContextHandlerViewModel handler) : base(handler) { }
		/// <summary>
		/// The base runs first, building all path lists and storing the model as a DesignPath, so
		/// the element must pass both that cast and the DesignArc cast here.
		/// </summary>
		protected override void Parse(DesignBaseElement elm)
		{
			base.Parse(elm);
			_arcmodel = elm as DesignArc;
			if (_arcmodel == null)
				throw new PhotoMovieException(BasicErrorCode.CastFailed, "(DesignArc):" + elm.GetType().FullName, this.GetType());
		}
		/// <summary>
		/// As in the base path, the size is returned unchanged.
		/// </summary>
		public override System.Windows.Size CalcSize(System.Windows.Size sz)
		{
			return sz;
		}
		public override System.Windows.Size CalcSize(System.Windows.Size sz, System.Windows.Size canvassize)
		{
			return sz;
		}
		//*********************************************************************
		//*********************************************************************
		//*********************************************************************
		//*********************************************************************
		public override string TargetModel { get { return "DesignArc"; } }
		/// <summary>
		/// The model is shown by ArcPathControl instead of PathControl.
		/// </summary>
		public override string TargetControl { get { return "ArcPathControl"; } }
		/// <summary>
		/// Begin and End are WPF Points with PointConverter; Peak is a double.
		/// </summary>
		[ConverterAttribute(typeof(PointConverter))]
		public System.Windows.Point Begin
		{
			get { return _arcmodel.Begin; }
			set
			{
				_arcmodel.Begin = value;
				this.RaisePropertyChanged("Begin");
			}
		}
		[ConverterAttribute(typeof(PointConverter))]
		public System.Windows.Point End
		{
			get { return _arcmodel.End; }
			set
			{
				_arcmodel.End = value;
				this.RaisePropertyChanged("End");
			}
		}
		[ConverterAttribute(typeof(DoubleConverter))]
		public double Peak
		{
			get { return _arcmodel.Peak; }
			set
			{
				_arcmodel.Peak = value;
				this.RaisePropertyChanged("Peak");
			}
		}
	}
}
