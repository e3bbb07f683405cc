/*
 * Models a scene with a begin time, duration, background colour, an optional transition, a
 * template name, a list of variable elements built from XML, and a transition pack. AddVariables
 * turns each element child of a node into a model element through ObjectCreator.
 * AddTransitionPattern parses a node straight into the existing pack. Both give new content the
 * current Handler before it parses. On output, the transition attribute is written only when it is
 * set, and the variables are wrapped in one Variables element only when there are any. Copy
 * carries the variable list over from another Scene.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	public class Scene : StageHandleElementBase
	{
        private IAttribute _begintime;
        private IAttribute _duration;
        private IAttribute _bgcolor;
        private IAttribute _transition;
        private IAttribute _attachtemplate;
        private TransitionPack _transitionpattern;

        public Scene()
        {
            _begintime = CreateObjectAttribute("BeginTime", new TimeToLongConverter(), typeof(long), 0L);
            _duration = CreateObjectAttribute("Duration", new TimeToLongConverter(), typeof(long), 0L);
            // The background colour starts with all four DesignColor components at 0.0.
            _bgcolor = CreateObjectAttribute("BgColor", new ColorParameterConverter(), typeof(DesignColor), new DesignColor { Alpha = 0.0, Red = 0.0, Green = 0.0, Blue = 0.0 });

            // Transition has no default object. OutputAttribute relies on this null to leave the
            // attribute out.
            _transition = CreateObjectBaseAttribute("Transition", null);
            _attachtemplate = CreateStringAttribute("AttachTemplate", "");

            Variables = new List<IBasicModelElement>();
            // Handler starts as null. Anything built by AddVariables or AddTransitionPattern
            // before Handler is assigned is therefore initialized with null.
            Handler = null;
            _transitionpattern = new TransitionPack();

            AnimationLoop = AnimationLoopType.None;
        }

        public void AddVariables(IXPathNavigable elm)
        {
            if (elm == null)
            {
                throw new PhotoMovieException(BasicErrorCode.Null, "elm", this.GetType());
            }
            XPathNavigator node = elm.CreateNavigator();
            // If the node has no children, Variables is left unchanged. Otherwise the do-while
            // visits the first child and then every following sibling.
            if (!node.MoveToFirstChild())
                return;
            do
            {
                // Only element nodes become variables; text, comments and other node kinds are
                // skipped. For example, the children <A/>, a comment and <B/> add two variables, A
                // then B, and they are appended after any that already exist.
                if (node.NodeType == XPathNodeType.Element)
                {
                    IBasicModelElement elm2 = ObjectCreator.CreateElement(node.LocalName);
                    // Initialize runs before Parse, so the element already holds Handler when it
                    // reads its node.
                    elm2.Initialize(Handler);
                    elm2.Parse(node);
                    Variables.Add(elm2);
                }
            }
            while (node.MoveToNext());
        }

        public void AddTransitionPattern(IXPathNavigable elm)
        {
            if (elm == null)
            {
                throw new PhotoMovieException(BasicErrorCode.Null, "elm", this.GetType());
            }
            XPathNavigator node = elm.CreateNavigator();
            // Unlike AddVariables, this parses the node itself rather than its children. It also
            // reuses the existing pack, so a second call parses into the same object again.
            _transitionpattern.Initialize(this.Handler);
            _transitionpattern.Parse(node);
        }

        protected override void OutputAttribute(IXPathNavigable dest, XmlDocument xmldoc)
        {
            base.OutputAttribute(dest, xmldoc);
            if (Transition != null)
                OutputObjectBaseAttribute(dest, xmldoc, _transition, Transition);
        }

        protected override void OutputElement(IXPathNavigable dest, XmlDocument xmldoc)
        {
            base.OutputElement(dest, xmldoc);
            XPathNavigator nav = dest.CreateNavigator();
            // An empty list writes no Variables element at all, not an empty wrapper.
            if (Variables.Count != 0)
            {
                XPathNavigator vars = xmldoc.CreateElement("Variables").CreateNavigator();
                foreach (IBasicModelElement ele in Variables)
                {
                    ele.Output(vars, xmldoc);
                }
                // The wrapper is attached to the destination only after every variable has written
                // itself into it.
                nav.AppendChild(vars);
            }
        }

        public override void Copy(IBasicModelElement source)
        {
            base.Copy(source);
            // When source is not a Scene, only the base part is copied and Variables keeps its
            // current contents.
            Scene src = source as Scene;
            if (src == null)
            {
                return;
            }
            CopyList(src.Variables, Variables);
        }

        /// <summary>
        /// One static name serves all Scene instances, and TargetViewModel reads it on every call.
        /// </summary>
        private static string _targetviewmodel = "SceneViewModel";

        public static string ViewModelCreate
        {
            get { return Scene._targetviewmodel; }
            set { Scene._targetviewmodel = value; }
        }

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }

        public ICollection<IBasicModelElement> Variables { get; private set; }

        public long BeginTime
        {
            get
            {
                return (long)_begintime.TargetObject;
            }
            set
            {
                _begintime.TargetObject = value;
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

        public DesignColor BgColor
        {
            get
            {
                return (DesignColor)_bgcolor.TargetObject;
            }
            set
            {
                _bgcolor.TargetObject = value;
            }
        }

        public string AttachTemplate
        {
            get
            {
                return _attachtemplate.TargetString;
            }
            set
            {
                _attachtemplate.TargetString = value;
            }
        }

        public TransitionElement Transition
        {
            get
            {
                return (TransitionElement)_transition.TargetObject;
            }
            set
            {
                _transition.TargetObject = value;
            }
        }

        public TransitionPack TransitionPattern
        {
            get
            {
                return _transitionpattern;
            }
            set
            {
                _transitionpattern = value;
            }
        }
 
	}
}
