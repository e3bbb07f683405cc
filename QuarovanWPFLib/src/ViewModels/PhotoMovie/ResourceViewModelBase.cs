/*
 * Base for the resource view models such as the brushes. Attach validates the element and calls
 * the virtual Parse, which stores the model and builds one animation view model per model
 * animation. Derived classes override Parse, call the base first and then cast to their typed
 * model. Cloning, XML output, name lookup and RecalcLists all work through the stored model, and
 * both CalcSize overloads and MyLogicalSize always report a fixed 1×1 size.
 */
using System.Windows;
using System.Collections.ObjectModel;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;
using System.Xml;
using System.Xml.XPath;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
	/// <summary>
	/// 汎用リソース基底クラス
	/// </summary>
	public abstract class ResourceViewModelBase : PencilViewModelBase, IBasicViewModel
	{
		/// <summary>
		/// Assigned only in Parse; cloning, output, RecalcLists, ObjectName and Active all
		/// dereference it.
		/// </summary>
		private IBasicModelElement _baseelement;
		private ObservableCollection<PencilViewModelBase> _animations;
		/// <summary>
		/// One static 1×1 size shared by every instance, returned whatever sizes are passed in.
		/// </summary>
		private static System.Windows.Size _normsize = new System.Windows.Size(1.0f, 1.0f);

		public abstract string TargetModel { get; }
		public abstract string TargetControl { get; }

		/// <summary>
		/// Starts with an empty animation list so Animations is never null before Parse.
		/// </summary>
		protected ResourceViewModelBase(ContextHandlerViewModel handler)
		{
			_animations = new ObservableCollection<PencilViewModelBase>();
			Handler = handler;
		}

		/// <summary>
		/// Null input throws ParameterIsNothing and a non-IBasicModelElement throws CastFailed;
		/// otherwise the virtual Parse runs, so the derived override is the one invoked.
		/// </summary>
		public void Attach(object elm)
		{
			if (elm == null)
				throw new PhotoMovieException(BasicErrorCode.ParameterIsNothing, "elm", this.GetType());
			IBasicModelElement mdl = elm as IBasicModelElement;
			if (mdl == null)
				throw new PhotoMovieException(BasicErrorCode.CastFailed, "(IResourceElement):" + elm.GetType().FullName, this.GetType());
			Parse(mdl);
		}
		protected virtual void Parse(IBasicModelElement elm)
		{
			if (elm == null)
				throw new PhotoMovieException(BasicErrorCode.ParameterIsNothing, "elm", this.GetType());
			_baseelement = elm;
			// Animations are built in a local list and assigned once at the end, giving a single
			// notification. If any animation fails, the throw happens before that assignment, so
			// Animations keeps its old list while _baseelement already holds the new element.
			ObservableCollection<PencilViewModelBase> anim = new ObservableCollection<PencilViewModelBase>();
			foreach (IBasicModelElement x in elm.Animations)
			{
				AnimationViewModelBase obj = CreateViewModel(x.TargetViewModel) as AnimationViewModelBase;
                if (obj != null)
                {
                    obj.Attach(x);
                    anim.Add(obj);
                }
                else
                {
                    // Any model animation whose view model is not an AnimationViewModelBase aborts
                    // the whole parse.
                    throw new PhotoMovieException(BasicErrorCode.InvalidType, "(AnimationViewModelBase):" + x.TargetViewModel, this.GetType());
                }
			}
			this.Animations = anim;
		}
		/// <summary>
		/// Clones the model, builds a fresh view model from the clone's TargetViewModel using the
		/// same Handler, and attaches the clone to it; the result is null if that view model is not
		/// a PencilViewModelBase.
		/// </summary>
		protected override PencilViewModelBase CloneBody()
		{
			IBasicModelElement elm = _baseelement.Clone();
			IBasicViewModel vm = ObjectCreator.CreateViewModel(elm.TargetViewModel, this.Handler);
			vm.Attach(elm);
			return vm as PencilViewModelBase;
		}

		protected IBasicViewModel CreateViewModel(string viewmodelname)
		{
			return ObjectCreator.CreateViewModel(viewmodelname, this.Handler);
		}

		/// <summary>
		/// XML output is delegated entirely to the model.
		/// </summary>
		protected override void OutputBody(IXPathNavigable dest, XmlDocument xmldoc)
		{
			this._baseelement.Output(dest, xmldoc);
		}
        /// <summary>
        /// viewmodelの交通整理と共にモデルの交通整理も行う
        /// </summary>
        public override void RecalcLists()
        {
            // Rebuilds the model's animation list in the view-model order, syncing each child
            // first, so the model matches what the view shows.
            this._baseelement.Animations.Clear();
            foreach (PencilViewModelBase vm in this.Animations)
            {
                vm.RecalcLists();
                IBasicModelElement m = vm.AttachedModel as IBasicModelElement;
                this._baseelement.Animations.Add(m);
            }
        }
        /// <summary>
        /// 特定の名前のViewModelを検索する
        /// </summary>
        public virtual IBasicViewModel GetViewModel(string name)
        {
            // Depth-first search: this object first, then each animation in order, recursing into
            // any that are IBasicViewModel. The first match wins, so with two animations both
            // named "x" the earlier one is returned; the result is null if nothing matches.
            if (this.ObjectName == name)
                return this;
            foreach (PencilViewModelBase vm in this.Animations)
            {
                IBasicViewModel rvm = vm as IBasicViewModel;
                if (rvm != null)
                {
                    IBasicViewModel r = rvm.GetViewModel(name);
                    if (r != null)
                    {
                        return r;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 特定の名前、特定のプロパティを持ったViewModelを検索する
        /// </summary>
        public virtual IBasicViewModel GetViewModel(string name, string prop)
        {
            // Same search, but a node matches only if its name is equal and ViewModelHelper finds
            // a type for the given property on it.
            if (this.ObjectName == name && ViewModelHelper.GetPropType(this, prop) != null)
                return this;
            foreach (PencilViewModelBase vm in this.Animations)
            {
                IBasicViewModel rvm = vm as IBasicViewModel;
                if (rvm != null)
                {
                    IBasicViewModel r = rvm.GetViewModel(name, prop);
                    if (r != null)
                    {
                        return r;
                    }
                }
            }
            return null;
        }
        #region ** プロパティ **
		public IBasicViewModel Parent { get; set; }
		/// <summary>
		/// Both overloads ignore their arguments and return the shared 1×1 size.
		/// </summary>
		public System.Windows.Size CalcSize(System.Windows.Size sz)
		{
			return _normsize;
		}
        public System.Windows.Size CalcSize(System.Windows.Size sz, System.Windows.Size canvassize)
        {
            return _normsize;
        }
		//汎用座標系の最終的なサイズをビュー側に通知する
		//ビューは前もって通知を利用してビュー側で描画サイズ指定する。
        public System.Windows.Size MyLogicalSize 
        {
            get { return _normsize; }
        }
		//全体のハンドラを纏めて保持するもの
		protected ContextHandlerViewModel Handler { get; set; }
		//ビュー側から問い合わせられているかぎり、存在するものの実体
		public override object AttachedModel { get { return _baseelement; } }
		//アニメリスト
		public ObservableCollection<PencilViewModelBase> Animations
		{ 
			get { return _animations; }
			private set 
			{ 
				_animations = value;
				RaisePropertyChanged("Animations");
			}
		}		
		public string ObjectName
		{
			get { return _baseelement.Name; }
			set { _baseelement.Name = value; }
		}
		[ConverterAttribute(typeof(BoolConverter))]
		//稼動中フラグ
		public bool Active
		{
			// Reads and writes the model's Active flag and notifies the view on every set.
			get { return _baseelement.Active; }
			set
			{
				_baseelement.Active = value;
				RaisePropertyChanged("Active");
			}
		}
		#endregion
	}
}
