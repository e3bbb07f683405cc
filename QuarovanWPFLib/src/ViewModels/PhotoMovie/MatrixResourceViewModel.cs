/*
 * Builds the child view models for a MatrixResource element. Parse checks the element and reads
 * the "Matrixs" attribute of its target resource. For each MatrixElement listed there, it creates
 * a view model from the element's TargetViewModel name, attaches the element to it and appends it
 * to the collection exposed through ViewModels.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class MatrixResourceViewModel : ResourceViewModelBase
    {
        MatrixResource _resource;

        /// <summary>
        /// Created in the constructor, so ViewModels never returns null. Entries keep the order of
        /// the attribute's list, and each Parse call appends without clearing.
        /// </summary>
        ObservableCollection<PencilViewModelBase> _viewmodels;

        public MatrixResourceViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
            _viewmodels = new ObservableCollection<PencilViewModelBase>();
        }

        protected override void Parse(IBasicModelElement elm)
        {
            if (elm == null)
            {
                throw new PhotoMovieException(BasicErrorCode.NullObjectFail, "elm", this.GetType());
            }

            _resource = elm as MatrixResource;
            if (_resource == null)
            {
                throw new PhotoMovieException(BasicErrorCode.CastFail, "(MatrixResource):" + elm.GetType().FullName, this.GetType());
            }

            Resource res = _resource.TargetResource;
            if (res == null)
            {
                throw new PhotoMovieException(BasicErrorCode.NullObjectFail, "_resource::TargetResource", this.GetType());
            }
            // A missing attribute is not an error: Parse returns and the collection stays as it
            // was.
            ResourceAttribute futurechange = res.GetAttribute("Matrixs");
            if (futurechange == null)
            {
                return;
            }
            foreach (IBasicModelElement chgresctx in futurechange.List)
            {
                // Entries that are not a MatrixElement are skipped without error.
                MatrixElement e = chgresctx as MatrixElement;
                if (e != null)
                {
                    object created = CreateViewModel(e.TargetViewModel);
                    ResourceViewModelBase rvmb = created as ResourceViewModelBase;
                    if (rvmb != null)
                    {
                        rvmb.Attach(e);
                        _viewmodels.Add(rvmb);
                    }
                    else
                    {
                        // A failure here leaves the view models already created for earlier
                        // entries in the collection. The message shows "null" when nothing was
                        // created.
                        throw new PhotoMovieException(BasicErrorCode.CastFail, "(ResourceViewModelBase):" + (created == null ? "null" : created.GetType().FullName), this.GetType());
                    }
                }
            }
        }

        public override ObservableCollection<PencilViewModelBase> ViewModels
        {
            get
            {
                return _viewmodels;
            }
        }

        public override string TargetModel
        {
            get { return "MatrixResource"; }
        }

        public override string TargetControl
        {
            get { return ""; }
        }

    }
}
