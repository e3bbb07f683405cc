/*
 * Most-bright transition with no parameters of its own: SetupShader loads the embedded
 * MostBrightTransitionEffect shader into EffectBody and then TransitionBase resolves the shared
 * technique, texture inputs and progress, while drawing and binding are inherited unchanged.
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
	public class MostBrightTransition : TransitionBase
	{
		//-----------------------------------------
		// 些 娠殻猟周
		//-----------------------------------------

		public MostBrightTransition()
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
					"WPFLibCS.PixelShader.MostBrightTransitionEffect.ps",
					EffectBody
				);

			// 斤葎
			base.SetupShader();
		}

		#endregion
	}
}
