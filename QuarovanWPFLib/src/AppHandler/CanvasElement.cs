/*
 * Wraps a CanvasViewModel and mirrors its ChildElementItems as wrapper elements in Children, each
 * made by ChildElementBase.CreateElement and attached with this element's Context. AddChild and
 * the ClearChildren overloads change the wrapper list and the view-model list together, and
 * GetChildElement searches the resulting tree by name.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Microsoft.Practices.Prism.ViewModel;


namespace Quarovan.WPFLib.AppHandler
{
    public class CanvasElement : ChildElementBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CanvasElement()
            : base()
        {
            this.Children = new ObservableCollection<ChildElementBase>();
        }

        /// <summary>
        /// Factory probe used by ChildElementBase.CreateElement: gives a new, unattached
        /// CanvasElement for a CanvasViewModel and null for anything else.
        /// </summary>
        public static ChildElementBase IsCreate(IBasicViewModel target)
        {
            if (target is CanvasViewModel)
            {
                return new CanvasElement();
            }

            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CollectionHelper.Disposing(this.Children);
            }

            base.Dispose(disposing);
        }

        protected override void Attach(IBasicViewModel handler)
        {
            base.Attach(handler);
            this.CanvasHandler = handler as CanvasViewModel;

            // Relies on CanvasHandler from the line above, which is null when the handler is not a
            // CanvasViewModel.
            this.AttachChildren();
        }

        /// <summary>
        /// Disposes the wrappers and empties the view-model list, but Children keeps its entries;
        /// the bool overload also clears Children.
        /// </summary>
        public void ClearChildren()
        {
            CollectionHelper.Disposing(this.Children);

            this.CanvasHandler.ChildElementItems.Clear();
        }

        /// <summary>
        /// With dispose false the wrappers are removed without being disposed, so their holder
        /// stays responsible for them.
        /// </summary>
        public void ClearChildren(bool dispose)
        {
            if (dispose == true)
            {
                this.ClearChildren();
            }
            this.Children.Clear();
            this.CanvasHandler.ChildElementItems.Clear();
        }

        public void AddChild(ChildElementBase child)
        {
            this.CanvasHandler.ChildElementItems.Add(child.VmBase as IBasicViewModel);
            this.Children.Add(child);
        }

        private void AttachChildren()
        {
            // View models for which CreateElement returns null get no wrapper, so Children can
            // hold fewer entries than ChildElementItems.
            CollectionHelper.Disposing(this.Children);
            foreach (IBasicViewModel vm in this.CanvasHandler.ChildElementItems)
            {
                ChildElementBase child = ChildElementBase.CreateElement(vm);
                if (child != null )
                {
                    child.Attach(vm, this.Context);
                    this.Children.Add(child);
                }
            }
        }

        /// <summary>
        /// Depth-first, first match wins: with Children [A, B], where A holds a descendant named
        /// "n" and B is itself named "n", a search for "n" returns A's descendant.
        /// </summary>
        public override ChildElementBase GetChildElement(string name)
        {
            foreach (ChildElementBase child in this.Children)
            {
                if (child.Name == name)
                {
                    return child;
                }

                ChildElementBase childelm = child.GetChildElement(name);
                if (childelm != null)
                {
                    return childelm;
                }
            }

            return null;
        }

        /// <summary>
        /// ViewModel
        /// </summary>
        public CanvasViewModel CanvasHandler
        {
            get;
            private set;
        }

        /// <summary>
        /// 子要素一覧
        /// </summary>
        public ObservableCollection<ChildElementBase> Children
        {
            get;
            private set;
        }
    }
}
