/*
 * Binds a DesignText model element to the view layer. It exposes text, font and alignment values
 * as pass-through properties and builds child view models for the element's formatter, face and
 * path brushes, extra path brushes and face effects. Parse builds those children from the model,
 * and RecalcLists later writes the editable lists back into the model in view-model order.
 * AttachStyle rebuilds the brush children from the model's current brushes and then calls
 * AttachLists, which picks the active extra-path-brush list. Of the two lists, user and style, the
 * user list wins whenever it is non-empty. Four render offset and size values live only here and
 * are not stored in the model.
 */
using System;
using System.Xaml;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using DoubleConverter = Quarovan.WPFLib.Common.DoubleConverter;
using FontStyleConverter = Quarovan.WPFLib.Common.FontStyleConverter;
using FontWeightConverter = Quarovan.WPFLib.Common.FontWeightConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class TextViewModel : ElementViewModelBase
    {
        /// <summary>
        /// These child view models are built by Parse and AttachStyle from the model's brushes and
        /// formatter. Each setter of the matching property writes the child's attached model back
        /// into the DesignText.
        /// </summary>
        private IBasicViewModel _formatter;
        private IBasicViewModel _facebrush;
        private IBasicViewModel _pathbrush;
        /// <summary>
        /// Never built from the model here, so it is null until OuterPathBrush is assigned.
        /// </summary>
        private IBasicViewModel _outerpathbrush;

        /// <summary>
        /// Set only by Parse. The model-backed properties dereference it, so Parse must run before
        /// they are used.
        /// </summary>
        DesignText _textelement;

        /// <summary>
        /// Refers to the same collection instance as either StyleExtPathBrushes or ExtPathBrushes,
        /// not a copy. It is null until AttachLists first runs.
        /// </summary>
        private ObservableCollection<IBasicViewModel> _activeextpathbrush;

        private ObservableCollection<PencilViewModelBase> _faceeffects;

        /// <summary>
        /// Kept only in the view model. Nothing in this class derives them; they change only
        /// through their setters.
        /// </summary>
        private double _formatterrendertopoffset;
        private double _formatterrenderleftoffset;
        private double _formatterrenderwidth;
        private double _formatterrenderheight;


        /// <summary>
        /// Creates both brush collections empty so they are non-null before Parse. FaceEffects and
        /// ActiveExtPathBrushes stay null until Parse and AttachLists run.
        /// </summary>
        public TextViewModel(ContextHandlerViewModel handler) : base(handler)
        {
            _textelement = null;
            _formatter = null;

            _facebrush = null;
            _pathbrush = null;

            this.StyleExtPathBrushes = new ObservableCollection<IBasicViewModel>();

            this.ExtPathBrushes = new ObservableCollection<IBasicViewModel>();
        }

        /// <summary>
        /// The element is cast first so every later step can read it. The face and path brushes are
        /// optional and skipped when null, but the formatter is built unconditionally, so the
        /// model's TextFormatter must be non-null.
        /// </summary>
        protected override void Parse(DesignBaseElement elm)
        {
            base.Parse(elm);

            _textelement = elm as DesignText;
            if (_textelement == null) {
                throw new PhotoMovieException(BasicErrorCode.DowncastFailure, "(DesignText):" + elm.GetType().FullName, this.GetType());
            }

            if (_textelement.FaceBrush != null)
            {
                _facebrush = CreateViewModel(_textelement.FaceBrush.TargetViewModel);
                _facebrush.Attach(_textelement.FaceBrush);
            }
            if (_textelement.PathBrush != null)
            {
                _pathbrush = CreateViewModel(_textelement.PathBrush.TargetViewModel);
                _pathbrush.Attach(_textelement.PathBrush); 
            }

            _formatter = CreateViewModel(_textelement.TextFormatter.TargetViewModel);
            _formatter.Attach(_textelement.TextFormatter);

            // The user list is built into a fresh collection and swapped in at the end. The style
            // list below is cleared and refilled in place instead, so anything holding the
            // StyleExtPathBrushes instance keeps seeing it.
            ObservableCollection<IBasicViewModel> extpathbrush = new ObservableCollection<IBasicViewModel>();
            foreach (IBasicModelElement e in _textelement.ExtPathBrushes)
            {
                IBasicViewModel evm = this.CreateViewModel(e.TargetViewModel);
                evm.Attach(e);

                extpathbrush.Add(evm);
            }

            this.StyleExtPathBrushes.Clear();
            foreach (IBasicModelElement e in _textelement.StyleExtPathBrush)
            {
                IBasicViewModel evm = this.CreateViewModel(e.TargetViewModel);
                evm.Attach(e);

                this.StyleExtPathBrushes.Add(evm);
            }

            this.ExtPathBrushes = extpathbrush;
            // Only the collection assigned here is subscribed; the one made in the constructor
            // never is. Each Parse subscribes its own new collection.
            this.ExtPathBrushes.CollectionChanged += new NotifyCollectionChangedEventHandler(this.UserListCollectionChanged);

            this.FaceEffects = this.CreateEffectList(_textelement.FaceEffects);
        }

        /// <summary>
        /// Copies the view-model lists back into the model. Each model list is cleared and refilled
        /// in view-model order, after each child has run its own RecalcLists so nested lists are
        /// current first. For example, if brushes A, B are reordered to B, A, the model ends with
        /// B's model and then A's. The style list is not written back.
        /// </summary>
        public override void RecalcLists()
        {
            base.RecalcLists();

            _textelement.ExtPathBrushes.Clear();
            foreach (IBasicViewModel ex in this.ExtPathBrushes)
            {
                ex.RecalcLists();

                IBasicModelElement model = ex.AttachedModel as IBasicModelElement;
                _textelement.ExtPathBrushes.Add(model);
            }

            // Relies on Parse having filled FaceEffects; before that the collection is null.
            _textelement.FaceEffects.Clear();
            foreach (PencilViewModelBase pe in this.FaceEffects)
            {
                pe.RecalcLists();

                IBasicModelElement model = pe.AttachedModel as IBasicModelElement;
                _textelement.FaceEffects.Add(model);
            }

            // The formatter can be set to null through TextFormatter, hence the check.
            if (TextFormatter != null)
            {
                TextFormatter.RecalcLists();
            }
        }

        /// <summary>
        /// Rebuilds the face and path brush view models as new instances from the model's current
        /// slots. It assigns the fields directly rather than through the setters, so the model is
        /// not rewritten and no FaceBrush or PathBrush notification is raised here. The formatter
        /// and the user list are left as they are.
        /// </summary>
        protected override void AttachStyle()
        {
            _facebrush = null;
            _pathbrush = null;
            if (_textelement.FaceBrush != null)
            {
                _facebrush = this.CreateViewModel(_textelement.FaceBrush.TargetViewModel);
                _facebrush.Attach(_textelement.FaceBrush);
            }

            if (_textelement.PathBrush != null)
            {
                _pathbrush = this.CreateViewModel(_textelement.PathBrush.TargetViewModel);
                _pathbrush.Attach(_textelement.PathBrush);
            }

            this.StyleExtPathBrushes.Clear();
            foreach (IBasicModelElement e in _textelement.StyleExtPathBrush)
            {
                IBasicViewModel evm = this.CreateViewModel(e.TargetViewModel);
                evm.Attach(e);

                this.StyleExtPathBrushes.Add(evm);
            }

            // AttachLists runs before the base call, so the active list is already chosen when the
            // base class continues.
            this.AttachLists();
            base.AttachStyle();
        }

        protected override void AttachLists()
        {
            // Chooses by reference. For example, 0 user and 3 style brushes makes the 3 style
            // brushes active; 1 user brush makes that one active alone, with the style brushes
            // left out.
            ActiveExtPathBrushes = (ExtPathBrushes.Count == 0) ? this.StyleExtPathBrushes : this.ExtPathBrushes;

            base.AttachLists();
        }

        /// <summary>
        /// Returns sz unchanged; the overload below also ignores canvassize.
        /// </summary>
        public override Size CalcSize(Size sz)
        {
            return sz;
        }

        public override Size CalcSize (Size sz, Size canvassize)
        {
            return sz;
        }

        public override string TargetModel
        {
            get { return "DesignText"; }
        }

        public override string TargetControl
        {
            get { return "TextControl"; }
        }

        public ObservableCollection<IBasicViewModel> StyleExtPathBrushes
        {
            get;
            private set;
        }

        public ObservableCollection<IBasicViewModel> ExtPathBrushes
        {
            get;
            private set;
        }

        public string FontFamily
        {
            get { return _textelement.FontFamily; }
            set
            {
                _textelement.FontFamily = value;
                this.RaisePropertyChanged("FontFamily");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double FontSize
        {
            get { return _textelement.FontSize; }
            set
            {
                _textelement.FontSize = value;
                this.RaisePropertyChanged("FontSize");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double StrokeWidth
        {
            get { return _textelement.StrokeWidth; }
            set
            {
                _textelement.StrokeWidth = value;
                this.RaisePropertyChanged("StrokeWidth");
            }
        }

        [Converter(typeof(DoubleArrayConverter))]
        public Double[] ExtStrokeWidth
        {
            get { return _textelement.ExtStrokeWidth; }
            set
            {
                _textelement.ExtStrokeWidth = value;
                this.RaisePropertyChanged("ExtStrokeWidth");
            }
        }

        public string Text
        {
            get { return _textelement.Text; }
            set
            {
                _textelement.Text = value;
                this.RaisePropertyChanged("Text");
            }
        }

        /// <summary>
        /// Alias of TextAlignHorz that stores nothing itself. A set through it raises only the
        /// TextAlignHorz notification, never TextAlignment.
        /// </summary>
        [Converter(typeof(ObjectAlignHorzConverter))]
        public ObjectAlignHorz TextAlignment
        {
            get { return this.TextAlignHorz; }
            set { this.TextAlignHorz = value; }
        }

        [Converter(typeof(ObjectAlignHorzConverter))]
        public ObjectAlignHorz TextAlignHorz
        {
            get { return _textelement.TextAlignment; }
            set
            {
                _textelement.TextAlignment = value;
                this.RaisePropertyChanged("TextAlignHorz");
            }
        }


        /// <summary>
        /// Same alias arrangement for the vertical value: only TextAlignVert is notified.
        /// </summary>
        [Converter(typeof(ObjectAlignVertConverter))]
        public ObjectAlignVert TextVertAlignment
        {
            get { return this.TextAlignVert; }
            set { this.TextAlignVert = value; }
        }

        [Converter(typeof(ObjectAlignVertConverter))]
        public ObjectAlignVert TextAlignVert
        {
            get { return _textelement.TextVertAlignment; }
            set
            {
                _textelement.TextVertAlignment = value;
                this.RaisePropertyChanged("TextAlignVert");
            }
        }

        /// <summary>
        /// Keeps the view model and the model in step. The model receives the child's attached
        /// model as a TextFormatterElementBase, or null when the value is null or its model is of
        /// another type.
        /// </summary>
        public IBasicViewModel TextFormatter
        {
            get { return _formatter; }
            set
            {
                _formatter = value;

                if (_formatter != null)
                {
                    _textelement.TextFormatter = _formatter.AttachedModel as TextFormatterElementBase;
                }
                else
                {
                    _textelement.TextFormatter = null;
                }

                this.RaisePropertyChanged("TextFormatter");
            }
        }

        /// <summary>
        /// Same pattern as TextFormatter, but any IBasicModelElement is accepted as the model's
        /// face brush.
        /// </summary>
        public IBasicViewModel FaceBrush
        {
            get { return _facebrush; }
            set
            {
                _facebrush = value;

                if (_facebrush != null)
                {
                    _textelement.FaceBrush = _facebrush.AttachedModel as IBasicModelElement;
                }
                else
                {
                    _textelement.FaceBrush = null;
                }

                this.RaisePropertyChanged("FaceBrush");
            }
        }

        public IBasicViewModel PathBrush
        {
            get { return _pathbrush; }
            set
            {
                _pathbrush = value;

                if (_pathbrush != null)
                {
                    _textelement.PathBrush = _pathbrush.AttachedModel as IBasicModelElement;
                }
                else
                {
                    _textelement.PathBrush = null;
                }

                this.RaisePropertyChanged("PathBrush");
            }
        }

        /// <summary>
        /// The model has no slot of its own for the outer brush, so the setter writes the model's
        /// PathBrush, the same slot as PathBrush.
        /// </summary>
        public IBasicViewModel OuterPathBrush
        {
            get { return _outerpathbrush; }
            // Only _outerpathbrush changes, so PathBrush keeps returning its previous view model
            // even though the model slot now holds this brush's model.
            set
            {
                _outerpathbrush = value;

                if (_outerpathbrush != null)
                {
                    _textelement.PathBrush = _outerpathbrush.AttachedModel as IBasicModelElement;
                }
                else
                {
                    _textelement.PathBrush = null;
                }

                this.RaisePropertyChanged("OuterPathBrush");
            }
        }

        [Converter(typeof(TextBrusingTypeConverter))]
        public TextBrushingType BrushingType
        {
            get { return _textelement.BrushingType; }
            set
            {
                _textelement.BrushingType = value;
                this.RaisePropertyChanged("BrushingType");
            }
        }

        public ObservableCollection<IBasicViewModel> ActiveExtPathBrushes
        {
            get { return _activeextpathbrush; }
            // Compares by reference, so assigning the collection that is already active raises
            // nothing.
            set
            {
                if (_activeextpathbrush == value) { return; }

                _activeextpathbrush = value;
                this.RaisePropertyChanged("ActiveExtPathBrushes");
            }
        }

        [Converter(typeof(BoolConverter))]
        public bool EdgeFirst
        {
            get { return _textelement.EdgeFirst; }
            set
            {
                _textelement.EdgeFirst = value;
                this.RaisePropertyChanged("EdgeFirst");
            }
        }

        public ObservableCollection<PencilViewModelBase> FaceEffects
        {
            get { return _faceeffects; }
            // Private setter: only Parse replaces the list, so outside code edits its items
            // instead.
            private set
            {
                _faceeffects = value;
                this.RaisePropertyChanged("FaceEffects");
            }
        }

        [Converter(typeof(BoolConverter))]
        public bool IsBold
        {
            get { return _textelement.IsBold; }
            set
            {
                _textelement.IsBold = value;
                this.RaisePropertyChanged("IsBold");
            }
        }

        [Converter(typeof(BoolConverter))]
        public bool IsItalic
        {
            get { return _textelement.IsItalic; }
            set
            {
                _textelement.IsItalic = value;
                this.RaisePropertyChanged("IsItalic");
            }
        }

        [Converter(typeof(BoolConverter))]
        public bool IsSimple
        {
            get { return _textelement.IsSimple; }
            set
            {
                _textelement.IsSimple = value;
                this.RaisePropertyChanged("IsSimple");
            }
        }


        [Converter(typeof(DoubleConverter))]
        public double FormatterRenderTopOffset
        {
            get { return _formatterrendertopoffset; }
            // Each render setter returns early when the new double equals the stored one, so
            // repeated assignments of the same value raise no notifications.
            set
            {
                if (_formatterrendertopoffset == value) { return; }

                _formatterrendertopoffset = value;
                this.RaisePropertyChanged("FormatterRenderTopOffset");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double FormatterRenderLeftOffset
        {
            get { return _formatterrenderleftoffset; }
            set
            {
                if (_formatterrenderleftoffset == value) { return; }

                _formatterrenderleftoffset = value;
                this.RaisePropertyChanged("FormatterRenderLeftOffset");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double FormatterRenderWidth
        {
            get { return _formatterrenderwidth; }
            set
            {
                if (_formatterrenderwidth == value) { return; }

                _formatterrenderwidth = value;
                this.RaisePropertyChanged("FormatterRenderWidth");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double FormatterRenderHeight
        {
            get { return _formatterrenderheight; }
            set
            {
                if (_formatterrenderheight == value) { return; }

                _formatterrenderheight = value;
                this.RaisePropertyChanged("FormatterRenderHeight");
            }
        }

        [Converter(typeof(BoolConverter))]
        public bool Vertical
        {
            get { return _textelement.Vertical; }
            // Unlike the other model-backed setters here, this one compares first and raises
            // nothing when the value is unchanged.
            set
            {
                if (_textelement.Vertical == value) { return; }

                _textelement.Vertical = value;
                this.RaisePropertyChanged("Vertical");
            }
        }

        [Converter(typeof(BoolConverter))]
        public bool UseTag
        {
            get { return _textelement.UseTag; }
            set
            {
                _textelement.UseTag = value;
                this.RaisePropertyChanged("UseTag");
            }
        }

        [Converter(typeof(EnumConverter<TextFitType>))]
        public TextFitType FitType
        {
            get { return _textelement.FitType; }
            set
            {
                _textelement.FitType = value;
                this.RaisePropertyChanged("FitType");
            }
        }

        [Converter(typeof(FontWeightConverter))]
        public Nullable<FontWeight> FontWeight
        {
            get { return _textelement.FontWeight; }
            // Nullable: a null is passed through to the model as is, as it is for FontStyle below.
            set
            {
                _textelement.FontWeight = value;
                this.RaisePropertyChanged("FontWeight");
            }
        }

        [Converter(typeof(FontStyleConverter))]
        public Nullable<FontStyle> FontStyle
        {
            get { return _textelement.FontStyle; }
            set
            {
                _textelement.FontStyle = value;
                this.RaisePropertyChanged("FontStyle");
            }
        }
    }
}
