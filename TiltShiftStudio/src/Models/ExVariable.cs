/*
 * Three model types, each extending a library base class with an EndPosition value of type long.
 * The value is created by CreateObjectAttribute with a TimeToLongConverter and a default of 0L.
 * The EndPosition property reads and writes the attribute's TargetObject, so the value lives in
 * the attribute rather than in a field. TargetViewModel gives the name of the view model type
 * paired with each model.
 */
using System;

using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Common;

namespace TiltShiftStudio.Models
{
	public class ImageVariableExt : ImageVariable
	{
		IAttribute _endposition;

		public ImageVariableExt()
		   :
		   base()
		{
			// This is created in the constructor, after the base constructor has run, so the
			// attribute exists before any EndPosition access; the getter's cast relies on it
			// holding a long.
			_endposition = CreateObjectAttribute("EndPosition", new TimeToLongConverter(),
												typeof(long),	0L);
		}

		public long EndPosition
		{
			get { return (long)_endposition.TargetObject; }
			set { _endposition.TargetObject = value; }
		}

		public override String TargetViewModel
		{
			get { return "ImageVariableExtViewModel"; }
		}
	}

	public class SceneImageVariableExt : SceneImageVariable
	{
		IAttribute _endposition;

		public SceneImageVariableExt()
		   :
		   base()
		{
			_endposition = CreateObjectAttribute("EndPosition", new TimeToLongConverter(),
												typeof(long),	0L);
		}

		public long EndPosition
		{
			get { return (long)_endposition.TargetObject; }
			set { _endposition.TargetObject = value; }
		}

		public override String TargetViewModel
		{
			get { return "SceneImageVariableExtViewModel"; }
		}
	}

	public class AudioExt : Audio
	{
		IAttribute	_endposition;

		public AudioExt()
			:
			base()
		{
			_endposition = CreateObjectAttribute("EndPosition",  new TimeToLongConverter(), 
					                            typeof(long),	 0L );
		}

		public long EndPosition
		{
			get { return (long)_endposition.TargetObject; }
			set { _endposition.TargetObject = value; }
		}

		public override String TargetViewModel
		{
			get { return "AudioExtViewModel"; }
		}

	}


}
