/*
 * Wraps a design canvas model. Parse builds view models for its variables and child elements, then
 * rebuilds a name-keyed table of tips; each tip pushes a variable's value onto the elements it
 * targets. Variable view models are subscribed to OnChangeVariable, which looks up the tip by the
 * variable's name and forwards the change. Name lookups search the base element first, then the
 * children depth-first, and a semicolon-separated list resolves to one result per name. CalcSize
 * divides a size by this canvas's Width and Height and passes it up the Parent chain.
 */
using System.Collections.Generic;
using Quarovan.WPFLib.Common.PhotoMovie;
using System.Windows;
using System.Collections.ObjectModel;
using System;
using System.Collections;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using Group=Quarovan.WPFLib.Model.PhotoMovie.DesignCanvas;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// Groupが返してくれるangryUselessと日々格闘するViewModelクラス
    /// </summary>
    public class CanvasViewModel : ElementViewModelBase
    {
        #region データ

		private Group _canvaselement;
        private IList<IBasicViewModel> _variables;
		private ObservableCollection<IBasicViewModel> _childelement;
        #endregion

        #region コンストラクタ

        /// <summary>
        /// 特にやることはありません。Scene()以上！。
        /// </summary>
        /// <param name="handler">コンテキスト</param>
        public CanvasViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
			_canvaselement=null;
			_childelement=null;
			// Name-keyed tips, rebuilt by RecreateVariableHash at the end of Parse.
			VariableHash=new Hashtable(11);
			Variables=new List<IBasicViewModel>();
        }

        #endregion

        #region パブリックメソッド

		/// <summary>
		/// Order matters here. Variables and children are built before base.Parse and
		/// RecreateVariableHash run, because the tips resolve their targets through GetViewModels,
		/// which searches the children.
		/// </summary>
		protected override void Parse(Quarovan.WPFLib.Model.PhotoMovie.DesignBaseElement elm)
		{
			if(elm==null)
			{
				throw new PhotoMovieException(BasicErrorCode.ArgIsNull, "elm", GetType());
			}
			_canvaselement=elm as Group;
			if(_canvaselement==null)
			{
				throw new PhotoMovieException(BasicErrorCode.InvalidCast, "(DesignCanvas):" + elm.GetType().FullName, GetType());
			}
			//変数の解析
			foreach(WPFLib.Model.PhotoMovie.IBasicModelElement variable in _canvaselement.Variables)
			{
				// Each variable is attached, then must implement IDefineVariableViewModel,
				// otherwise an exception is thrown. Its change event is routed to
				// OnChangeVariable.
				IBasicViewModel vm=CreateViewModel(variable.TargetViewModel);
				vm.Attach(variable);
				IDefineVariableViewModel vdefmv=vm as IDefineVariableViewModel;
				if(!(vm is IDefineVariableViewModel))
				{
					throw new PhotoMovieException(BasicErrorCode.InvalidVMObject, "VariableViewModel:" + variable.TargetViewModel, GetType());
				}
				vdefmv.AddChangeEvent(OnChangeVariable);
				vm.Parent=this;
				Variables.Add(vm);
			}
			//子オブジェクトの解析
            ObservableCollection<IBasicViewModel> childs = new ObservableCollection<IBasicViewModel>();
            foreach (Quarovan.WPFLib.Model.PhotoMovie.IBasicModelElement child in _canvaselement.ChildElements)
            {
                IBasicViewModel el = CreateViewModel(child.TargetViewModel);
                el.Attach(child);
				el.Parent=this;
                childs.Add(el);
            }
			ChildElementItems=childs;
			base.Parse(_canvaselement);
			RecreateVariableHash();
		}

		protected override IBasicViewModel CreateViewModel(string viewmodelname)
		{
			return ObjectCreator.CreateViewModel(viewmodelname, Handler);
		}

		public override IBasicViewModel GetViewModel(string name)
		{
			IBasicViewModel ret=base.GetViewModel(name);
			if(ret!=null)
			{
				return ret;
			}
			// When the base lookup fails, falls back to the children in order; the first match
			// wins.
			foreach(IBasicViewModel viewmodel in ChildElementItems)
			{
				if(viewmodel!=null)
				{
					IBasicViewModel childret=viewmodel.GetViewModel(name);
					if(childret!=null)
					{
						return childret;
					}
				}
			}
			return null;
		}
		public override IBasicViewModel GetViewModel(string name, string prop)
		{
			IBasicViewModel ret=base.GetViewModel(name, prop);
			if(ret!=null)
			{
				return ret;
			}
			foreach(IBasicViewModel viewmodel in ChildElementItems)
			{
				if(viewmodel!=null)
				{
					IBasicViewModel childret=viewmodel.GetViewModel(name, prop);
					if(childret!=null)
					{
						return childret;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Splits on ';' and resolves each part separately, keeping positions. For example, "A;B"
		/// gives a two-element array, with null in any slot whose name is not found.
		/// </summary>
		public IBasicViewModel[] GetViewModels(string name)
		{
			string[] names=name.Split(new char[] { ';' });
			if(names.Length==0)
			{
				return null;
			}
			IBasicViewModel[] ret=new IBasicViewModel[names.Length];
			for(int i=0;i<names.Length;i++)
			{
				ret[i]=GetViewModel(names[i]);
			}
			return ret;
		}

		public IBasicViewModel[] GetViewModels(string name, string prop)
		{
			string[] names=name.Split(new char[] { ';' });
			if(names.Length==0)
			{
				return null;
			}
			IBasicViewModel[] ret=new IBasicViewModel[names.Length];
			for(int i=0;i<names.Length;i++)
			{
				ret[i]=GetViewModel(names[i], prop);
			}
			return ret;
		}

        /// <summary>
        /// Base lists are recalculated first. Then the model's children are cleared and refilled in
        /// ChildElementItems order, after each child refreshes its own lists.
        /// </summary>
        public override void RecalcLists()
        {
            base.RecalcLists();
            _canvaselement.ChildElements.Clear();
            foreach (IBasicViewModel model in ChildElementItems)
            {
                model.RecalcLists();
                Quarovan.WPFLib.Model.PhotoMovie.IBasicModelElement item = model.AttachedModel as Quarovan.WPFLib.Model.PhotoMovie.IBasicModelElement;
                _canvaselement.ChildElements.Add(item);
            }
        }
		/// <summary>
		/// Converts a size into this canvas's units and keeps climbing the Parent chain. For
		/// 200×100 on a 400×200 canvas the result is 0.5×0.5, before the parent applies its own
		/// division.
		/// </summary>
		public override System.Windows.Size CalcSize(System.Windows.Size sz)
		{
			sz.Width /= Width;
			sz.Height /= Height;
			if (Parent != null)
			{
				sz = Parent.CalcSize(sz);
			}
			return sz;
		}

		public override System.Windows.Size CalcSize(System.Windows.Size sz, System.Windows.Size canvassize)
		{
			sz.Width /= Width;
			sz.Height /= Height;
			if (Parent != null)
			{
				sz = Parent.CalcSize(sz, canvassize);
			}
			return sz;
		}

		/// <summary>
		/// Builds dotted access names for every variable on this canvas and in nested child scenes.
		/// A null or empty prefix starts the path with ObjectName, or a single space if the canvas
		/// is unnamed. A whitespace-only prefix gives ".Name"; any other prefix gives
		/// "prefix.Name". With prefix "Root", canvas "Scene1" and variable "Photo", the access name
		/// is "Root.Scene1.Photo".
		/// </summary>
		public void GetVariables(string prefix, ICollection<VariableCollectionTip> collection)
		{
			string current;
			//prefixの処理
			if(string.IsNullOrEmpty(prefix))
			{
				if(string.IsNullOrEmpty(ObjectName))
				{
					current=" ";
				}
				else
				{
					current=ObjectName;
				}
			}
			else if(string.IsNullOrWhiteSpace(prefix))
			{
				current="." + ObjectName;
			}
			else
			{
				current=prefix + "." + ObjectName;
			}
			//変数の追加
			foreach(IBasicViewModel variable in Variables)
			{
				VariableCollectionTip item=new VariableCollectionTip();
				item.AccessName=current + "." + variable.ObjectName;
				item.VariableBody=variable;
				collection.Add(item);
			}
			//次の入れ子に
			foreach(var child in ChildElementItems)
			{
				var childscene=child as ChildSceneViewModel;
				if(childscene!=null)
				{
					childscene.GetVariables(current, collection);
				}
			}
		}

		/// <summary>
		/// Reference variables get a RefferenceTip bound to the view models named in their Target;
		/// all other variables get an ImageVariableTip. Hashtable.Add throws if two variables share
		/// a name.
		/// </summary>
		public void RecreateVariableHash()
		{
			VariableHash.Clear();
			foreach(var variable in Variables)
			{
				IVariableTip tip;
				if(variable is RefferenceViewModelBase)
				{
					RefferenceViewModelBase refviewmodel=variable as RefferenceViewModelBase;
					var targets=GetViewModels(refviewmodel.Target);
					tip=new RefferenceTip(variable, targets, refviewmodel.Property);
					VariableHash.Add(variable.ObjectName, tip);
				}
				else
				{
					tip=new ImageVariableTip(this, variable);
					VariableHash.Add(variable.ObjectName, tip);
				}
				// Applies the current value once, so the targets are in sync right after the
				// rebuild.
				tip.OnVariableChanged(null);
			}
		}
		#endregion

		#region プライベートメソッド

		/// <summary>
		/// Called by a variable's change event. A sender that is not an IBasicViewModel throws, and
		/// a name missing from the table is ignored.
		/// </summary>
		private void OnChangeVariable(Object sender, EventArgs args)
		{
			IBasicViewModel vm=sender as IBasicViewModel;
			if(vm==null)
			{
				throw new PhotoMovieException(BasicErrorCode.InvalidCast, "VariableViewModel:" + sender.GetType().FullName, GetType());
			}
			IVariableTip tip=VariableHash[vm.ObjectName] as IVariableTip;
			if(tip==null)
			{
				return;
			}
			tip.OnVariableChanged(args);
		}
		#endregion

        #region プロパティ

		public Hashtable VariableHash { get; private set; }

		public override string TargetModel
		{
			get { return "DesignCanvas"; }
		}

		public override string TargetControl
		{
			get { return "CanvasControl"; }
		}

        public IList<IBasicViewModel> Variables
        {
            get { return _variables; }
            private set
            {
                _variables=value;
                RaisePropertyChanged("Variables");
            }
        }

		public System.Collections.ObjectModel.ObservableCollection<IBasicViewModel> ChildElementItems
		{
			get { return _childelement; }
			private set {
				// Receives both the old and the new collection, so it must run before the field is
				// replaced.
				ResetHanlderForParentMaint(_childelement, value);
				_childelement=value;
				RaisePropertyChanged("ChildElementItems");
			}
		}

		[Converter(typeof(ColorParameterConverter))]
		public DesignColor BgColor
		{
			get { return _canvaselement.BgColor; }
			set { _canvaselement.BgColor=value; RaisePropertyChanged("BgColor"); }
		}
		#endregion
	}
}
