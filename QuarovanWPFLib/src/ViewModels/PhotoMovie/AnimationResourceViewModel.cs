/*
 * Builds the view model for an animation resource element, whose child animations come from the
 * target resource's "Animations" attribute. Parse checks the element, creates a view model through
 * ObjectCreator for each animation model element in that list, attaches each one and collects it
 * in ViewModels.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Microsoft.Practices.Prism.ViewModel;
using PhotoMovieErrorCode = Quarovan.WPFLib.Common.PhotoMovie.ErrorCode;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class AnimationResourceViewModel : AnimationViewModelBase
    {
        public AnimationResourceViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
            _viewmodels = new ObservableCollection<PencilViewModelBase>();
        }

        AnimationResource _resource;

        private ObservableCollection<PencilViewModelBase> _viewmodels;

        /// <summary>
        /// Base parsing runs first, so the easing function is set up before the type check. A
        /// missing target resource throws, while a missing Animations attribute just leaves no
        /// children. Attaching again appends to the existing children rather than replacing them.
        /// </summary>
        protected override void Parse(AnimationElementBase elm)
        {
            base.Parse(elm);
            _resource = elm as AnimationResource;
            if (_resource == null)
            {
                throw new PhotoMovieException(BasicErrorCode.IllegalParameterType, "(AnimationResource):" + elm.GetType().FullName, this.GetType());
            }

            Resource resource = _resource.TargetResource;
            if (resource == null)
            {
                throw new PhotoMovieException(PhotoMovieErrorCode.NoResourceForAnimationElement, elm.TargetName, this.GetType());
            }

            ResourceAttribute anis = resource.GetAttribute("Animations");
            if (anis == null)
            {
                return;
            }
            // Entries that are not AnimationElementBase are skipped without error. If an entry's
            // TargetViewModel creates anything other than an AnimationViewModelBase,
            // IllegalObjectType is thrown with the actual type name, or "null".
            foreach (IBasicModelElement aniset in anis.List)
            {
                AnimationElementBase aniset2 = aniset as AnimationElementBase;
                if (aniset2 != null)
                {
                    IBasicViewModel created = CreateViewModel(aniset2.TargetViewModel);
                    AnimationViewModelBase target = created as AnimationViewModelBase;
                    if (target != null)
                    {
                        target.Attach(aniset2);
                        _viewmodels.Add(target);
                    }
                    else
                    {
                        throw new PhotoMovieException(BasicErrorCode.IllegalObjectType, "(AnimationViewModelBase):" + (created == null ? "null" : created.GetType().FullName), this.GetType());
                    }
                }
            }
        }
        
        /// <summary>
        /// Each child view model receives this view model's Handler.
        /// </summary>
        protected IBasicViewModel CreateViewModel(string viewmodelname)
        {
            return ObjectCreator.CreateViewModel(viewmodelname, this.Handler);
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
            get
            {
                return "AnimationResource";
            }
        }

        public override string TargetControl
        {
            get
            {
                return "";
            }
        }
    }
}
