/*
 * Circle stretch transition with no parameters of its own: SetupShader only loads its embedded
 * pixel shader into EffectBody, TransitionBase then resolves BasicTech, both texture inputs and
 * g_progress, and the inherited Render and DataBinding do the rest.
 */
using System.Windows;

using System.Xml.Schema;
using System.Xml.Serialization;

using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
	public class CircleStretchTransition : TransitionBase
	{
		//-----------------------------------------
		// 些 娠殻猟周
		//-----------------------------------------

		public CircleStretchTransition()
		{
		}

		# region WPFLib3 側から呼ばれる

		// 軸粁竃Ｗ侭
		protected override void SetupShader()
		{
			// 軸粁竃Ｗ肇　弊墾乣豚床鯱二加

			//----------
			//
			// 弊墾乣豚床鯱
			//
			//----------

			AttachResource(
					"WPFLibCS.PixelShader.CircleStretchTransitionEffect.ps",
					EffectBody
				);

			base.SetupShader();
		}
		#endregion
	}
}
