/*
 * Binds photo-movie model elements to WPF: each view model wraps a model element and forwards its
 * properties, raising a change notification on each write. StageHandleViewModelBase keeps two sets
 * of pencil lists for each side: user lists, built from the stage handler's own Prev/Post lists,
 * and style lists, built from PrevAction/PostAction. For each kind, an Active list exposes the
 * user list when it has items and the style list when it is empty. RecalcLists writes the user
 * lists back into the model, and switching a style flushes them first. ImageViewModel forwards
 * DesignImage settings and holds source facts locally, and SolidBrushConverter turns a color
 * string into a brush view model.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.ComponentModel;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using DoubleConverter = Quarovan.WPFLib.Common.DoubleConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    // *****************************************************
    // StageHandleViewModelBase
    // *****************************************************

    public abstract class StageHandleViewModelBase : ElementViewModelBase
    {
        /// <summary>
        /// Set only in Parse. Every model-backed property, RecalcLists and the style methods
        /// dereference it, so all of them need Parse to have run first, or they throw
        /// NullReferenceException.
        /// </summary>
        private StageHandleElementBase _stagehandler;
        /// <summary>
        /// Backing fields for the six Active properties. Each holds a reference to either the
        /// matching user list or the matching style list, never a copy, as chosen by AttachPrevList
        /// or AttachPostList.
        /// </summary>
        private ObservableCollection<PencilViewModelBase> _activeprevanimations;
        private ObservableCollection<PencilViewModelBase> _activepreveffects;
        private ObservableCollection<PencilViewModelBase> _activeprevmatrixs;
        private ObservableCollection<PencilViewModelBase> _activepostanimations;
        private ObservableCollection<PencilViewModelBase> _activeposteffects;
        private ObservableCollection<PencilViewModelBase> _activepostmatrixs;

        // Constructor
        protected StageHandleViewModelBase( ContextHandlerViewModel handler ) : 
            base( handler )
        {
            // Empty lists keep the public user lists non-null before Parse. Parse replaces them
            // with new instances, and only those new instances get CollectionChanged handlers.
            this.PrevAnimations = new ObservableCollection<PencilViewModelBase>();
            this.PrevEffects = new ObservableCollection<PencilViewModelBase>();
            this.PrevMatrixs = new ObservableCollection<PencilViewModelBase>();

            this.PostAnimations = new ObservableCollection<PencilViewModelBase>();
            this.PostEffects = new ObservableCollection<PencilViewModelBase>();
            this.PostMatrixs = new ObservableCollection<PencilViewModelBase>();
        }

        // Model.PhotoMovie.Attach
        protected override void Parse( Model.PhotoMovie.DesignBaseElement elm )
        {
            // The base parse runs on the uncast element before the type check, so base-level state
            // is already set up if the cast then fails.
            base.Parse( elm );

            // "as" yields null on a type mismatch, so a wrong element type ends in the
            // PhotoMovieException below rather than an InvalidCastException.
            _stagehandler = elm as StageHandleElementBase;

            if( _stagehandler == null )
                throw new PhotoMovieException( BasicErrorCode.ConvertNotMatchType , "(StageHandleElementBase)" + elm.GetType().FullName , this.GetType() );

            // The user lists come from the stage handler's own lists. These are the lists
            // RecalcLists later clears and refills.
            this.PrevAnimations = CreateAnimationList( _stagehandler.PrevAnimations );
            this.PrevEffects = CreateEffectList( _stagehandler.PrevEffects );
            this.PrevMatrixs = CreateMatrixList( _stagehandler.PrevMatrixs );

            this.PostAnimations = CreateAnimationList( _stagehandler.PostAnimations );
            this.PostEffects = CreateEffectList( _stagehandler.PostEffects );
            this.PostMatrixs = CreateMatrixList( _stagehandler.PostMatrixs );

            // The style lists come from PrevAction/PostAction and act as fallbacks. They are never
            // written back by RecalcLists.
            this.StylePrevAnimations = CreateAnimationList( _stagehandler.PrevAction.StyleAnimations );
            this.StylePrevEffects = CreateEffectList( _stagehandler.PrevAction.StyleEffects );
            this.StylePrevMatrixs = CreateMatrixList( _stagehandler.PrevAction.StyleMatrixs );

            this.StylePostAnimations = CreateAnimationList( _stagehandler.PostAction.StyleAnimations );
            this.StylePostEffects = CreateEffectList( _stagehandler.PostAction.StyleEffects );
            this.StylePostMatrixs = CreateMatrixList( _stagehandler.PostAction.StyleMatrixs );

            // The handlers are hooked only after the lists are assigned. From then on, adding the
            // first item or removing the last one switches the active list. For example,
            // PrevEffects empty means ActivePrevEffects is StylePrevEffects; adding one effect
            // raises CollectionChanged, and ActivePrevEffects becomes PrevEffects.
            this.PrevAnimations.CollectionChanged += PrevUserListCollectionChanged;
            this.PrevEffects.CollectionChanged += PrevUserListCollectionChanged;
            this.PrevMatrixs.CollectionChanged += PrevUserListCollectionChanged;

            this.PostAnimations.CollectionChanged += PostUserListCollectionChanged;
            this.PostEffects.CollectionChanged += PostUserListCollectionChanged;
            this.PostMatrixs.CollectionChanged += PostUserListCollectionChanged;

            // Nothing raised CollectionChanged while the lists were built, so the initial choice
            // of active lists is made here explicitly.
            AttachPrevList();
            AttachPostList();
        }

        /// <summary>
        /// A change in any of the three prev lists re-evaluates all three. The Active setters skip
        /// lists whose reference did not change, so only a real switch notifies.
        /// </summary>
        private void PrevUserListCollectionChanged( object sender , System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
        {
            AttachPrevList();
        }

        private void PostUserListCollectionChanged( object sender , System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
        {
            AttachPostList();
        }

        /// <summary>
        /// Lookup order is the base first, then the three prev lists, then the three post lists,
        /// and the first non-null result wins. A name found early hides a duplicate later on, and
        /// the style lists are not searched at all.
        /// </summary>
        public override IBasicViewModel GetViewModel( String name )
        {
            IBasicViewModel p = base.GetViewModel( name );
            if( p != null )
                return p;

            p = GetViewModel( PrevAnimations , name );
            if( p != null )
                return p;

            p = GetViewModel( PrevEffects , name );
            if( p != null )
                return p;

            p = GetViewModel( PrevMatrixs , name );
            if( p != null )
                return p;

            p = GetViewModel( PostAnimations , name );
            if( p != null )
                return p;

            p = GetViewModel( PostEffects , name );
            if( p != null )
                return p;

            p = GetViewModel( PostMatrixs , name );
            if( p != null )
                return p;

            return null;
        }
        /// <summary>
        /// Uses the same search order and first-match rule as the single-argument overload, passing
        /// prop through to each lookup.
        /// </summary>
        public override IBasicViewModel GetViewModel( String name , String prop )
        {
            IBasicViewModel p = base.GetViewModel( name , prop );
            if( p != null )
                return p;

            p = GetViewModel( PrevAnimations , name , prop );
            if( p != null )
                return p;

            p = GetViewModel( PrevEffects , name , prop );
            if( p != null )
                return p;

            p = GetViewModel( PrevMatrixs , name , prop );
            if( p != null )
                return p;

            p = GetViewModel( PostAnimations , name , prop );
            if( p != null )
                return p;

            p = GetViewModel( PostEffects , name , prop );
            if( p != null )
                return p;

            p = GetViewModel( PostMatrixs , name , prop );
            if( p != null )
                return p;

            return null;
        }

        /// <summary>
        /// Mirrors the view-model user lists into the model. Each model list is cleared and then
        /// refilled in view-model order with every child's AttachedModel. Because the cast uses
        /// "as", a child whose model is not an IBasicModelElement adds null.
        /// </summary>
        public override void RecalcLists()
        {
            base.RecalcLists();
            
            // Clearing first makes the model list an exact copy, so items removed in the UI drop
            // out of the model and reordering carries over.
            this._stagehandler.PrevAnimations.Clear();
            foreach( var val in this.PrevAnimations )
            {
                // Each child syncs its own nested lists before its model is added, so the whole
                // tree is current once this returns.
                val.RecalcLists();
                Model.PhotoMovie.IBasicModelElement elm = val.AttachedModel as Model.PhotoMovie.IBasicModelElement;
                this._stagehandler.PrevAnimations.Add( elm );
            }
            this._stagehandler.PrevEffects.Clear();
            foreach( var val in this.PrevEffects )
            {
                val.RecalcLists();
                Model.PhotoMovie.IBasicModelElement elm = val.AttachedModel as Model.PhotoMovie.IBasicModelElement;
                this._stagehandler.PrevEffects.Add( elm );
            }
            this._stagehandler.PrevMatrixs.Clear();
            foreach( var val in this.PrevMatrixs )
            {
                val.RecalcLists();
                Model.PhotoMovie.IBasicModelElement elm = val.AttachedModel as Model.PhotoMovie.IBasicModelElement;
                this._stagehandler.PrevMatrixs.Add( elm );
            }
            this._stagehandler.PostAnimations.Clear();
            foreach( var val in this.PostAnimations )
            {
                val.RecalcLists();
                Model.PhotoMovie.IBasicModelElement elm = val.AttachedModel as Model.PhotoMovie.IBasicModelElement;
                this._stagehandler.PostAnimations.Add( elm );
            }
            this._stagehandler.PostEffects.Clear();
            foreach( var val in this.PostEffects )
            {
                val.RecalcLists();
                Model.PhotoMovie.IBasicModelElement elm = val.AttachedModel as Model.PhotoMovie.IBasicModelElement;
                this._stagehandler.PostEffects.Add( elm );
            }
            this._stagehandler.PostMatrixs.Clear();
            foreach( var val in this.PostMatrixs )
            {
                val.RecalcLists();
                Model.PhotoMovie.IBasicModelElement elm = val.AttachedModel as Model.PhotoMovie.IBasicModelElement;
                this._stagehandler.PostMatrixs.Add( elm );
            }
        }
        /// <summary>
        /// An empty user list means the style list is shown instead. If a user list has even one
        /// item, it fully replaces the style list for that kind.
        /// </summary>
        protected virtual void AttachPrevList()
        {
            this.ActivePrevAnimations = ( this.PrevAnimations.Count == 0 ) ? this.StylePrevAnimations : this.PrevAnimations;
            this.ActivePrevEffects = ( this.PrevEffects.Count == 0 ) ? this.StylePrevEffects : this.PrevEffects;
            this.ActivePrevMatrixs = ( this.PrevMatrixs.Count == 0 ) ? this.StylePrevMatrixs : this.PrevMatrixs;
        }
        protected virtual void AttachPostList()
        {
            this.ActivePostAnimations = ( this.PostAnimations.Count == 0 ) ? this.StylePostAnimations : this.PostAnimations;
            this.ActivePostEffects = ( this.PostEffects.Count == 0 ) ? this.StylePostEffects : this.PostEffects;
            this.ActivePostMatrixs = ( this.PostMatrixs.Count == 0 ) ? this.StylePostMatrixs : this.PostMatrixs;
        }
        /// <summary>
        /// Builds new style list instances, so when a user list is empty the active reference
        /// changes and its setter notifies.
        /// </summary>
        protected virtual void AttachStylePrev()
        {
            this.StylePrevAnimations = CreateAnimationList( _stagehandler.PrevAction.StyleAnimations );
            this.StylePrevEffects = CreateEffectList( _stagehandler.PrevAction.StyleEffects );
            this.StylePrevMatrixs = CreateMatrixList( _stagehandler.PrevAction.StyleMatrixs );

            // set active prev list
            AttachPrevList();

            // In WPF an empty property name signals that every property changed, so all bindings
            // on this view model refresh, not only the active lists.
            this.RaisePropertyChanged( String.Empty );
        }
        protected virtual void AttachStylePost()
        {
            this.StylePostAnimations = CreateAnimationList( _stagehandler.PostAction.StyleAnimations );
            this.StylePostEffects = CreateEffectList( _stagehandler.PostAction.StyleEffects );
            this.StylePostMatrixs = CreateMatrixList( _stagehandler.PostAction.StyleMatrixs );

            // set active post list
            AttachPostList();

            this.RaisePropertyChanged( String.Empty );
        }

        /// <summary>
        /// RecalcLists runs first so pending user-list edits reach the model before the style
        /// changes and the style lists are rebuilt from PrevAction.
        /// </summary>
        public void AttachPrevStyle( String name )
        {
            this.RecalcLists();

            // The name is stored before AttachStylePrev, which then reads the style lists from
            // PrevAction again. Reversing these two lines would rebuild from the old state.
            _stagehandler.PrevAction.PencilStyle = name;
            AttachStylePrev();
        }
        /// <summary>
        /// Post-side counterpart of AttachPrevStyle, with the same order: flush user lists, set the
        /// style name, then rebuild and re-pick the lists.
        /// </summary>
        public void AttachPostStyle( String name )
        {
            this.RecalcLists();

            _stagehandler.PostAction.PencilStyle = name;
            AttachStylePost();
        }
        /// <summary>
        /// Reads the style name straight from the model's PrevAction, so it reflects the last
        /// AttachPrevStyle call or whatever the parsed element held.
        /// </summary>
        public String GetPrevStyle()
        {
            return _stagehandler.PrevAction.PencilStyle;
        }
        public String GetPostStyle()
        {
            return _stagehandler.PostAction.PencilStyle;
        }

        /// <summary>
        /// The style lists are private and reach bindings only through the Active properties, and
        /// only while the matching user list is empty.
        /// </summary>
        private ObservableCollection<PencilViewModelBase> StylePrevAnimations { get; set; }
        private ObservableCollection<PencilViewModelBase> StylePrevEffects { get; set; }
        private ObservableCollection<PencilViewModelBase> StylePrevMatrixs { get; set; }
        private ObservableCollection<PencilViewModelBase> StylePostAnimations { get; set; }
        private ObservableCollection<PencilViewModelBase> StylePostEffects { get; set; }
        private ObservableCollection<PencilViewModelBase> StylePostMatrixs { get; set; }

        /// <summary>
        /// The private setter is used only in the constructor and Parse. Replacing these lists
        /// elsewhere would leave the new instances without CollectionChanged handlers.
        /// </summary>
        public ObservableCollection<PencilViewModelBase> PrevAnimations { get; private set; }
        public ObservableCollection<PencilViewModelBase> PrevEffects { get; private set; }
        public ObservableCollection<PencilViewModelBase> PrevMatrixs { get; private set; }

        public ObservableCollection<PencilViewModelBase> PostAnimations { get; private set; }
        public ObservableCollection<PencilViewModelBase> PostEffects { get; private set; }
        public ObservableCollection<PencilViewModelBase> PostMatrixs { get; private set; }

        /// <summary>
        /// A pass-through to the model. It notifies on every set, even when the value is unchanged.
        /// </summary>
        public bool IncludeAction
        {
            get
            {
                return _stagehandler.IncludeAction;
            }
            set
            {
                _stagehandler.IncludeAction = value;
                this.RaisePropertyChanged( "IncludeAction" );
            }
        }

        /// <summary>
        /// The Converter attribute names the converter type tied to this property. The value itself
        /// is stored on the stage handler.
        /// </summary>
        [Converter( typeof( TimeToParamConverter ) )]
        public AnimationTimeParameter PrevDuration
        {
            get
            {
                return _stagehandler.PrevDuration;
            }
            set
            {
                _stagehandler.PrevDuration = value;
                this.RaisePropertyChanged( "PrevDuration" );
            }
        }

        [Converter( typeof( TimeToParamConverter ) )]
        public AnimationTimeParameter PostDuration
        {
            get
            {
                return _stagehandler.PostDuration;
            }
            set
            {
                _stagehandler.PostDuration = value;
                this.RaisePropertyChanged( "PostDuration" );
            }
        }

        /// <summary>
        /// The setter compares references, so reassigning the same list does nothing, while a
        /// different instance with equal contents still notifies.
        /// </summary>
        public ObservableCollection<PencilViewModelBase> ActivePrevAnimations
        {
            get
            {
                return _activeprevanimations;
            }
            set
            {
                if( _activeprevanimations == value )
                    return;
                _activeprevanimations = value;
                this.RaisePropertyChanged( "ActivePrevAnimations" );
            }
        }
        public ObservableCollection<PencilViewModelBase> ActivePrevEffects
        {
            get
            {
                return _activepreveffects;
            }
            set
            {
                if( _activepreveffects == value )
                    return;
                _activepreveffects = value;
                this.RaisePropertyChanged( "ActivePrevEffects" );
            }
        }
        public ObservableCollection<PencilViewModelBase> ActivePrevMatrixs
        {
            get
            {
                return _activeprevmatrixs;
            }
            set
            {
                if( _activeprevmatrixs == value )
                    return;
                _activeprevmatrixs = value;
                this.RaisePropertyChanged( "ActivePrevMatrixs" );
            }
        }
        public ObservableCollection<PencilViewModelBase> ActivePostAnimations
        {
            get
            {
                return _activepostanimations;
            }
            set
            {
                if( _activepostanimations == value )
                    return;
                _activepostanimations = value;
                this.RaisePropertyChanged( "ActivePostAnimations" );
            }
        }
        public ObservableCollection<PencilViewModelBase> ActivePostEffects
        {
            get
            {
                return _activeposteffects;
            }
            set
            {
                if( _activeposteffects == value )
                    return;
                _activeposteffects = value;
                this.RaisePropertyChanged( "ActivePostEffects" );
            }
        }
        public ObservableCollection<PencilViewModelBase> ActivePostMatrixs
        {
            get
            {
                return _activepostmatrixs;
            }
            set
            {
                if( _activepostmatrixs == value )
                    return;
                _activepostmatrixs = value;
                this.RaisePropertyChanged( "ActivePostMatrixs" );
            }
        }

        /// <summary>
        /// The loop settings live on PrevAction and PostAction, not on the stage handler itself.
        /// Unlike the Active setters, these notify on every set.
        /// </summary>
        public AnimationLoopType PrevAnimationLoop
        {
            get
            {
                return _stagehandler.PrevAction.AnimationLoop;
            }
            set
            {
                _stagehandler.PrevAction.AnimationLoop = value;
                this.RaisePropertyChanged( "PrevAnimationLoop" );
            }
        }
        public int PrevAnimationLoopCount
        {
            get
            {
                return _stagehandler.PrevAction.AnimationLoopCount;
            }
            set
            {
                _stagehandler.PrevAction.AnimationLoopCount = value;
                this.RaisePropertyChanged( "PrevAnimationLoopCount" );
            }
        }
        public Int64 PrevAnimationLoopTime
        {
            get
            {
                return _stagehandler.PrevAction.AnimationLoopTime;
            }
            set
            {
                _stagehandler.PrevAction.AnimationLoopTime = value;
                this.RaisePropertyChanged( "PrevAnimationLoopTime" );
            }
        }

        public AnimationLoopType PostAnimationLoop
        {
            get
            {
                return _stagehandler.PostAction.AnimationLoop;
            }
            set
            {
                _stagehandler.PostAction.AnimationLoop = value;
                this.RaisePropertyChanged( "PostAnimationLoop" );
            }
        }
        public int PostAnimationLoopCount
        {
            get
            {
                return _stagehandler.PostAction.AnimationLoopCount;
            }
            set
            {
                _stagehandler.PostAction.AnimationLoopCount = value;
                this.RaisePropertyChanged( "PostAnimationLoopCount" );
            }
        }
        public Int64 PostAnimationLoopTime
        {
            get
            {
                return _stagehandler.PostAction.AnimationLoopTime;
            }
            set
            {
                _stagehandler.PostAction.AnimationLoopTime = value;
                this.RaisePropertyChanged( "PostAnimationLoopTime" );
            }
        }
    }

    // *****************************************************
    // ImageViewModel
    // *****************************************************
    public class ImageViewModel : ElementViewModelBase
    {
        /// <summary>
        /// Set in Parse. Every model-backed property below reads or writes it, so none may be used
        /// before Parse.
        /// </summary>
        private DesignImage _imageelement;
        /// <summary>
        /// These fields (source duration, size, frame rate, format, seeking flag, variable) live
        /// only in the view model and are never written to DesignImage. They keep whatever values
        /// are assigned from outside.
        /// </summary>
        private Int64 _sourceduration;
        private Int64 _calcduration;
        private double _sourcewidth;
        private double _sourceheight;
        private double _sourceframerate;
        private String _sourceformat;
        private bool _isseeking;
        private IBasicViewModel _imagevariable;

        // Constructor
        public ImageViewModel( ContextHandlerViewModel handler )
            : base( handler )
        {
            // The element stays null until Parse attaches a DesignImage.
            _imageelement = null;
            _sourceduration = 0;
        }

        // Model.PhotoMovie.Attach
        protected override void Parse( Model.PhotoMovie.DesignBaseElement elm )
        {
            // Checking null first gives a DataIsEmpty error instead of a NullReferenceException
            // from elm.GetType below.
            if( elm == null )
                throw new PhotoMovieException( BasicErrorCode.DataIsEmpty , "elm" , this.GetType() );

            _imageelement = elm as DesignImage;
            if( _imageelement == null )
                throw new PhotoMovieException( BasicErrorCode.ConvertNotMatchType , "(DesignImage):" + elm.GetType().FullName , this.GetType() );

            // Unlike the stage handler, the base parse runs only after the type check passes, and
            // it receives the already cast element.
            base.Parse( _imageelement );
        }

        /// <summary>
        /// Both overloads return the given size unchanged. The canvas size in the second overload
        /// is ignored.
        /// </summary>
        public override System.Windows.Size CalcSize( Size sz )
        {
            return sz;
        }
        public override Size CalcSize( Size sz , Size canvassize )
        {
            return sz;
        }

        // Image Properties
        public override String TargetModel
        {
            // TargetModel and TargetControl return fixed names, so they are the same for every
            // instance.
            get
            {
                return "DesignImage";
            }
        }
        public override String TargetControl
        {
            get
            {
                return "ImageControl";
            }
        }

        /// <summary>
        /// Writes go straight to the model element, and change notification follows on every set.
        /// </summary>
        public String Source
        {
            get
            {
                return _imageelement.Source;
            }
            set
            {
                _imageelement.Source = value;
                this.RaisePropertyChanged( "Source" );
            }
        }
        [Converter( typeof( TimeToLongConverter ) )]
        public Int64 BeginPosition
        {
            get
            {
                return _imageelement.BeginPosition;
            }
            set
            {
                _imageelement.BeginPosition = value;
                this.RaisePropertyChanged( "BeginPosition" );
            }
        }
        [Converter( typeof( DoubleConverter ) )]
        public double Pitch
        {
            get
            {
                return _imageelement.Pitch;
            }
            set
            {
                _imageelement.Pitch = value;
                this.RaisePropertyChanged( "Pitch" );
            }
        }
        /// <summary>
        /// SourceDuration and CalcDuration are local and unsaved. Both use the same time converter
        /// as BeginPosition but do not feed into the model's timing.
        /// </summary>
        [Converter( typeof( TimeToLongConverter ) )]
        public Int64 SourceDuration
        {
            get
            {
                return _sourceduration;
            }
            set
            {
                _sourceduration = value;
                this.RaisePropertyChanged( "SourceDuration" );
            }
        }
        [Converter( typeof( TimeToLongConverter ) )]
        public Int64 CalcDuration
        {
            get
            {
                return _calcduration;
            }
            set
            {
                _calcduration = value;
                this.RaisePropertyChanged( "CalcDuration" );
            }
        }
        [Converter( typeof( DoubleConverter ) )]
        public double SourceWidth
        {
            get
            {
                return _sourcewidth;
            }
            set
            {
                _sourcewidth = value;
                this.RaisePropertyChanged( "SourceWidth" );
            }
        }
        [Converter( typeof( DoubleConverter ) )]
        public double SourceHeight
        {
            get
            {
                return _sourceheight;
            }
            set
            {
                _sourceheight = value;
                this.RaisePropertyChanged( "SourceHeight" );
            }
        }
        [Converter( typeof( DoubleConverter ) )]
        public double SourceFramerate
        {
            get
            {
                return _sourceframerate;
            }
            set
            {
                _sourceframerate = value;
                this.RaisePropertyChanged( "SourceFramerate" );
            }
        }
        public String SourceFormat
        {
            get
            {
                return _sourceformat;
            }
            set
            {
                _sourceformat = value;
                this.RaisePropertyChanged( "SourceFormat" );
            }
        }
        /// <summary>
        /// This is the only setter in this class with an equality guard, so setting the same value
        /// raises no notification. The others notify on every write.
        /// </summary>
        [Converter( typeof( BoolConverter ) )]
        public bool IsSeeking
        {
            get
            {
                return _isseeking;
            }
            set
            {
                if( _isseeking == value )
                    return;
                _isseeking = value;
                this.RaisePropertyChanged( "IsSeeking" );
            }
        }

        /// <summary>
        /// Holds a view-model reference only. Nothing here reads it or stores it in DesignImage.
        /// </summary>
        public IBasicViewModel ImageVariable
        {
            get
            {
                return _imagevariable;
            }
            set
            {
                _imagevariable = value;
                this.RaisePropertyChanged( "ImageVariable" );
            }
        }

        /// <summary>
        /// Like the properties after it, Stretch is stored on DesignImage, with the attribute
        /// naming a converter for the enum.
        /// </summary>
        [ Converter( typeof( StretchModeConverter ) ) ]
        public StretchMode Stretch
        {
            get
            {
                return _imageelement.Stretch;
            }
            set
            {
                _imageelement.Stretch = value;
                this.RaisePropertyChanged( "Stretch" );
            }
        }

        [ Converter( typeof( BoolConverter ) )]
        public bool IsLoop
        {
            get
            {
                return _imageelement.IsLoop;
            }
            set
            {
                _imageelement.IsLoop = value;
                this.RaisePropertyChanged( "IsLoop" );
            }
        }

        [Converter( typeof( TimeToParamConverter ) )]
        public AnimationTimeParameter BeginTime
        {
            get
            {
                return _imageelement.BeginTime;
            }
            set
            {
                _imageelement.BeginTime = value;
                this.RaisePropertyChanged( "BeginTime" );
            }
        }

        [Converter( typeof( TimeToParamConverter ) )]
        public AnimationTimeParameter Duration
        {
            get
            {
                return _imageelement.Duration;
            }
            set
            {
                _imageelement.Duration = value;
                this.RaisePropertyChanged( "Duration" );
            }
        }

        [Converter(typeof(BoolConverter)) ]
        public bool ClipImage
        {
            get
            {
                return _imageelement.ClipImage;
            }
            set
            {
                _imageelement.ClipImage = value;
                this.RaisePropertyChanged( "ClipImage" );
            }
        }

        [Converter(typeof(BoolConverter)) ]
        public bool Alias
        {
            get
            {
                return _imageelement.Alias;
            }
            set
            {
                _imageelement.Alias = value;
                this.RaisePropertyChanged( "Alias" );
            }
        }
        [Converter( typeof( ObjectAlignHorzConverter ) ) ]
        public ObjectAlignHorz StretchHorzAlign
        {
            get
            {
                return _imageelement.StretchHorzAlign;
            }
            set
            {
                _imageelement.StretchHorzAlign = value;
                this.RaisePropertyChanged( "StretchHorzAlign" );
            }
        }
        [Converter( typeof( ObjectAlignVertConverter ) )]
        public ObjectAlignVert StretchVertAlign
        {
            get
            {
                return _imageelement.StretchVertAlign;
            }
            set
            {
                _imageelement.StretchVertAlign = value;
                this.RaisePropertyChanged( "StretchVertAlign" );
            }
        }

        [Converter( typeof( BoolConverter ) ) ]
        public bool AutoPitch
        {
            get
            {
                return _imageelement.AutoPitch;
            }
            set
            {
                _imageelement.AutoPitch = value;
                this.RaisePropertyChanged( "AutoPitch" );
            }
        }

        /// <summary>
        /// The generic EnumConverter is closed over ShaderBltMode, so one converter type serves
        /// this enum.
        /// </summary>
        [Converter( typeof( EnumConverter<ShaderBltMode> ) )]
        public ShaderBltMode BltMode
        {
            get
            {
                return _imageelement.BltMode;
            }
            set
            {
                _imageelement.BltMode = value;
                this.RaisePropertyChanged( "BltMode" );
            }
        }

        [Converter( typeof( DoubleConverter ) )]
        public double AlignPosition
        {
            get
            {
                return _imageelement.AlignPosition;
            }
            set
            {
                _imageelement.AlignPosition = value;
                this.RaisePropertyChanged( "AlignPosition" );
            }
        }

        /// <summary>
        /// Unlike most properties here, this one carries no Converter attribute. It is still
        /// forwarded to DesignImage with a notification on every set.
        /// </summary>
        public OutOfTimeOrder VisibleOutOfTime
        {
            get
            {
                return _imageelement.VisibleOutOfTime;
            }
            set
            {
                _imageelement.VisibleOutOfTime = value;
                this.RaisePropertyChanged( "VisibleOutOfTime" );
            }
        }
    }

    /// <summary>
    /// Maps a color string to a brush view model. ConvertBack ignores its input and always returns
    /// an empty string, so no brush is ever turned back into a color string.
    /// </summary>
    internal class SolidBrushConverter : IValueConverter
    {

        #region IValueConverter メンバ

        public object ConvertBack( object value , Type targetType , object parameter , System.Globalization.CultureInfo culture )
        {
            return String.Empty;
        }

        public object Convert( object value , Type targetType , object parameter , System.Globalization.CultureInfo culture )
        {
            // Any non-string value, null included, yields null without building a brush.
            var s = value as string;
            if( s == null )
                return null;

            var d = new Model.PhotoMovie.SolidColorBrush();
            // The view model is created with a null handler, so the returned brush is not tied to
            // any ContextHandlerViewModel.
            var p = new SolidColorBrushViewModel( null );

            // WPF's ColorConverter parses strings such as "#FF0000" or "Red". A string it cannot
            // parse throws, and nothing here catches it.
            var c = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString( s );

            // The WPF color is turned into the model's color by DesignConverter.ColorConvert
            // before the model brush is attached.
            d.Color = DesignConverter.ColorConvert( c );            
            // Attaching after the color is set means the view model wraps an already filled model
            // brush.
            p.Attach( d );
            
            return p;
        }

        #endregion
    }
}
