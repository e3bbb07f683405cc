using System;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLib.Common;
using System.Xml.XPath;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// A disposable transition contract. DoRender draws from an old texture and a second texture
	/// into a destination through a polygon at a time, with an alpha-blend flag.
	/// </summary>
	public interface ITransition : IDisposable
	{
		void Initialize(object source);
		void DoRender(
			DesignTexture old,
			DesignTexture implict,
			DesignTexture dest,
			CD3DSquarePoly poly,
			long currenttime,
			bool alphablend);
		BasicChildControlBase Parent { get; set; }
        bool IsTransition{get;set;}
        PlayStage MyStage { get; set; }
    }
}
