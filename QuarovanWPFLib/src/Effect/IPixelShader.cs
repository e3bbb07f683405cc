/*
 * A disposable pixel-shader contract. DoRender takes source and destination textures, a source
 * rectangle, a CD3DSquarePoly, sizes, a time and a flag allowing the source to be disposed, and
 * returns a DesignTexture. ExpandRect returns margins for a size, two doubles and a time.
 */
using System;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLib.Common;
using System.Xml.XPath;
using System.Windows;
using System.Collections.Generic;

namespace Quarovan.WPFLib.Effect
{
	public interface IPixelShader : IDisposable
	{
		void Initialize(object source);
		DesignTexture DoRender(
			DesignTexture src,
			DesignTexture dest,
			Rect rcSrc,
			CD3DSquarePoly poly,
			Size szInter,
			long currenttime,
			bool cansrcdispose,
			Size szDest);
		Thickness ExpandRect(
			Size szSrc,
			double sh,
			double sv,
			long time);
		Quarovan.WPFLib.Control.BasicChildControlBase Parent { get; set; }
        ShaderResult CalcShaderResult();
        void ResourceCheck(List<string> checklist);
        PlayStage MyStage { get; set; }
    }
}
