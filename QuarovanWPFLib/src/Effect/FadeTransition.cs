/*
 * Fade transition that can optionally draw through a mask texture. SetupShader adds lookups for
 * g_masktexture and g_biasvalue to the base ones. When MaskFileName is null or empty, Render uses
 * the plain base pass. Otherwise it binds both inputs, the mask, BiasValue and Progress itself and
 * picks pass 1 or 2 according to MaskRev.
 */
using System;

using System.Windows;

using System.Xml.Schema;
using System.Xml.Serialization;

using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
	public class FadeTransition : TransitionBase
	{
		//----------------------	
		// 句更 _masktexture
		//----------------------

		CD3D10EffectResourceVar _masktexture;

		//----------------------	
		// 句更 _biasvalue
		//----------------------

		CD3D10EffectScalarVar _biasvalue;

		public FadeTransition()
		{
		}

		#region WPFLib3 側から呼ばれる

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
					"WPFLibCS.PixelShader.FadeTransitionEffect.ps",
					EffectBody
				);

			// 句更 _masktexture　二岷漆
			_masktexture = EffectBody.GetResourceVar("g_masktexture");
			_biasvalue = EffectBody.GetScalarValueVar("g_biasvalue");

			// 斤葎
			base.SetupShader();
		}

		#endregion

		# region 亟資源Ｗ
		// 茅幹弊墾
		protected override void Render(
				DesignTexture old,
				DesignTexture implict,
				DesignTexture dest,
				CD3DSquarePoly poly,
				bool alphablend
			)
		{
			if (String.IsNullOrEmpty(MaskFileName))
			{
				// 資源Ｗ
				base.Render(old, implict, dest, poly, alphablend);
			}
			else
			{
				// 柴Ｗ弖器
				Rect rcTrans = new Rect(0, 0, 1, 1);

				// The finally block clears the mask binding even if drawing throws. OldTexture and
				// ImplictTexture are left to the two-input DoRender, which clears them in its own
				// finally block.
				try
				{
					// 秀崔議譜強李譜崔
					OldTexture.Set(old);
					ImplictTexture.Set(implict);
					_masktexture.Set(MaskPatternTexture);

					// 苧昆導塀
					_biasvalue.Set(BiasValue);
					ShaderProgress.Set(Progress);

					// 茅幹
					if (MaskRev)
					{
						// MaskRev selects pass 2 and the normal mask uses pass 1. In this class
						// pass 0 is used only by the unmasked branch, through base.Render.
						CD3D10Wrapper.DoHLSLRender(
								Technique,
								2,
								dest,
								rcTrans,
								poly,
								alphablend
							);
					}
					else
					{
						CD3D10Wrapper.DoHLSLRender(
								Technique,
								1,
								dest,
								rcTrans,
								poly,
								alphablend
							);
					}
				}
				finally
				{
					_masktexture.Set(null);
				}
			}
		}
#endregion
	}
}
