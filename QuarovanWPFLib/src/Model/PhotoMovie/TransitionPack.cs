/*
 * Groups a transition with its duration, two flags and four element lists: effects and matrices,
 * each in a Prev and a Post list. The four Add methods hand a node to one helper per kind,
 * InnerAddEffect for effects and InnerAddElement for matrices, together with the matching list as
 * the target. All four lists are created in the constructor and have private setters, so callers
 * can add to the lists but cannot replace them.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	public class TransitionPack : DesignBaseElement
	{
        private IAttribute _transition;
        private IAttribute _duration;
        private IAttribute _prevfront;
        private IAttribute _alias;
        
        public TransitionPack()
        {
            // Transition starts as null, Duration at 0 through TimeToLongConverter, PrevFront at
            // true and Alias at false.
            _transition = CreateObjectBaseAttribute("Transition", null);
            _duration = CreateObjectAttribute("Duration", new TimeToLongConverter(), typeof(long), 0L);
            _prevfront = CreateObjectAttribute("PrevFront", new BoolConverter(),typeof(bool),true);
            _alias = CreateObjectAttribute("Alias", new BoolConverter(),typeof(bool), false);

            // The lists exist from construction onward, so the Add methods can pass them straight
            // to the helpers.
            PrevEffects = new List<IBasicModelElement>();
            PrevMatrixs = new List<IBasicModelElement>();
            PostEffects = new List<IBasicModelElement>();
            PostMatrixs = new List<IBasicModelElement>();
        }

        public void AddPrevEffects(IXPathNavigable elm)
        {
            InnerAddEffect(elm, PrevEffects);
        }

        public void AddPostEffects(IXPathNavigable elm)
        {
            InnerAddEffect(elm, PostEffects);
        }

        /// <summary>
        /// The matrix lists go through InnerAddElement, not the effect helper used by
        /// AddPrevEffects and AddPostEffects.
        /// </summary>
        public void AddPrevMatrixs(IXPathNavigable elm)
        {
            InnerAddElement(elm, PrevMatrixs);
        }

        public void AddPostMatrixs(IXPathNavigable elm)
        {
            InnerAddElement(elm, PostMatrixs);
        }

        /// <summary>
        /// This static name is shared by every TransitionPack, so ViewModelCreate changes
        /// TargetViewModel for all of them.
        /// </summary>
        private static string _targetviewmodel = "TransitionPackViewModel";
        public static string ViewModelCreate
        {
            get { return TransitionPack._targetviewmodel; }
            set { TransitionPack._targetviewmodel = value; }
        }

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }

        public ICollection<IBasicModelElement> PrevEffects { get; private set; }
        public ICollection<IBasicModelElement> PrevMatrixs { get; private set; }
        public ICollection<IBasicModelElement> PostEffects { get; private set; }
        public ICollection<IBasicModelElement> PostMatrixs { get; private set; }

        public TransitionElement Transition
        {
            get
            {
                // If the attribute holds null, this returns null, because a reference cast of null
                // succeeds.
                return (TransitionElement)_transition.TargetObject;
            }
            set
            {
                _transition.TargetObject = value;
            }
        }

        public long Duration
        {
            get
            {
                return (long)_duration.TargetObject;
            }
            set
            {
                _duration.TargetObject = value;
            }
        }

        public bool PrevFront
        {
            get
            {
                return (bool)_prevfront.TargetObject;
            }
            set
            {
                _prevfront.TargetObject = value;
            }
        }

        public bool Alias
        {
            get
            {
                return (bool)_alias.TargetObject;
            }
            set
            {
                _alias.TargetObject = value;
            }
        }
	}
}
