/*
 * Shared machinery for the shader-driven transitions: each instance owns one CD3D10Effect, keeps
 * BeginTime, Duration and Progress as dependency properties, and draws by binding two input
 * textures and a progress scalar, then running pass 0 of BasicTech. Subclasses load their shader
 * into EffectBody and then call this SetupShader, which resolves the common technique and
 * variables and throws if any is absent. The two-input DoRender derives Progress from the time and
 * calls the five-argument Render, which subclasses override to push extra parameters first. The
 * single-source DoRender uses the four-argument Render. Both DoRender paths unbind the texture
 * inputs afterwards.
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
	/// <summary>
	/// 異Ｖ悉亥
	/// </summary>

	public abstract class TransitionBase : EffectBase, ITransition
	{
		//-----------------------------------------
		// 些 娠殻猟周
		//-----------------------------------------

		//----------------------
		// 援兵継観 Progress
		//----------------------

		/// <summary>
		/// DependencyProperty as the backing store for Progress.
		/// </summary>
		public static readonly DependencyProperty ProgressProperty =
				DependencyProperty.Register("Progress", typeof(double), typeof(TransitionBase),
				new PropertyMetadata(0.0));



		/// <summary>
		/// StaticResourceString.TransitionBase_ProgressD
		/// </summary>
		public double Progress
		{
			// The getter goes through GetAnimateValue while the setter uses plain SetValue. The
			// clamp in the two-input DoRender and both Render overloads read Progress through this
			// getter.
			get { return (double)GetAnimateValue(ProgressProperty); }
			set { SetValue(ProgressProperty, value); }
		}

		//----------------------
		// 援兵継観 BeginTime
		//----------------------

		/// <summary>
		/// DependencyProperty as the backing store for BeginTime.
		/// </summary>
		public static readonly DependencyProperty BeginTimeProperty =
				DependencyProperty.Register("BeginTime", typeof(long), typeof(TransitionBase),
				new PropertyMetadata((long)0));

		/// <summary>
		/// StaticResourceString.TransitionBase_BeginTimeD
		/// </summary>
		public long BeginTime
		{
			get { return (long)GetValue(BeginTimeProperty); }
			set { SetValue(BeginTimeProperty, value); }
		}

		//----------------------
		// 援兵継観 Duration
		//----------------------

		/// <summary>
		/// DependencyProperty as the backing store for Duration.
		/// </summary>
		public static readonly DependencyProperty DurationProperty =
				DependencyProperty.Register("Duration", typeof(long), typeof(TransitionBase),
				new PropertyMetadata((long)0));

		public override long Duration
		{
			get
			{
				// In transition mode the local Duration is used. Otherwise the parent's is
				// reported, which requires Parent to be set whenever IsTransition is false.
				if (IsTransition)
				{
					return (long)GetValue(DurationProperty);
				}
				else
				{
					return Parent.Duration;
				}
			}
			set { SetValue(DurationProperty, value); }
		}

		//	適了凪麿
		public long EndTime
		{
			// Example: BeginTime 1000 and Duration 500 give an EndTime of 1500. With IsTransition
			// false, the parent's duration is added instead.
			get { return BeginTime + Duration; }
		}

		//	庁艇凪麿
		public override long AnimationDuration
		{
			get
			{
				if (IsTransition)
				{
					return Duration;
				}
				else
				{
					return base.AnimationDuration;
				}
			}
		}

		//	互並
		private bool _istransition;
		public bool IsTransition
		{
			get { return _istransition; }
			set { _istransition = value; }
		}

		//-----------------------------------------
		// DependencyProperty 直心
		//-----------------------------------------

		//----------------------	
		// 句更 EffectBody
		//----------------------

		protected CD3D10Effect EffectBody
		{
			// Created in the constructor, loaded by a subclass's AttachResource call, and disposed
			// and set to null in Dispose; every shader handle in this hierarchy is looked up from
			// it.
			get;
			set;
		}

		//----------------------	
		// 句更 Technique
		//----------------------

		protected CD3D10EffectTechnique Technique
		{
			get;
			set;
		}

		//----------------------	
		// 句更 OldTexture
		//----------------------

		protected CD3D10EffectResourceVar OldTexture
		{
			get;
			set;
		}

		//----------------------	
		// 句更 ImplictTexture
		//----------------------

		protected CD3D10EffectResourceVar ImplictTexture
		{
			get;
			set;
		}

		//----------------------	
		// 句更 ShaderProgress
		//----------------------

		protected CD3D10EffectScalarVar ShaderProgress
		{
			get;
			set;
		}

		// 簡しい
		protected TransitionBase()
		{
			// 怖粗竃ネ細方
			EffectBody = new CD3D10Effect();

			_istransition = false;
		}

		// 庁解
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(EffectBody != null)
				{
					EffectBody.Dispose();
					EffectBody = null;
				}
			}
			base.Dispose(disposing);
		}


		# region WPFLib3 側から参照

		// 軸粁竃Ｗ侭
		protected override void SetupShader()
		{
			// 軸粁竃Ｗ肇　弊墾乣豚床鯱二加

			//----------
			//
			// 弊墾乣豚床鯱
			//
			//----------

			// 弊墾乣豚床鯱　BasicTech　二嗤定
			Technique = EffectBody.GetTechnique("BasicTech");
			// Every shader used here must expose a technique named BasicTech. Without it, setup
			// aborts with a PhotoMovieException carrying that name.
			if (Technique == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/BasicTech", GetType());

			//----------
			//
			// S0 G竃床術嗤定
			//
			//----------

			// 句更 OldTexture　二岷漆
			OldTexture = EffectBody.GetResourceVar("g_oldinput");
			// The old and implicit inputs and g_progress are required for every transition, and
			// each failed lookup throws with its own variable name.
			if (OldTexture == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/g_oldinput", GetType());

			// 句更 ImplictTexture　二岷漆
			ImplictTexture = EffectBody.GetResourceVar("g_implictinput");
			if (ImplictTexture == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/g_implictinput", GetType());

			// 句更 ShaderProgress　二岷漆
			ShaderProgress = EffectBody.GetScalarValueVar("g_progress");
			if (ShaderProgress == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/g_progress", GetType());

			// 斤葎
			base.SetupShader();
		}

		// 茅幹参炎判距
		public override DesignTexture DoRender(
				DesignTexture src,
				DesignTexture dest,
				Rect rcSrc,
				CD3DSquarePoly poly,
				Size szInter,
				long currenttime,
				bool cansrcdispose,
				Size szDest
			)
		{
			//------------------------
			//
			// 秤楕嶷算徭豚床鯱
			//
			//------------------------

			// 嶷算徭豚床鯱頁喘湖
			if (Active == false)
			{
				return dest;
			}

			//------------------------
			//
			// 秤楕弊墾
			//
			//------------------------

			// 厚仟継歎
			if (dest == null)
			{
				dest = new DesignTexture();
				// Sizes are truncated to int, so a szDest width of 640.7 yields a texture 640
				// pixels wide.
				dest.CreateFloatingTexture(D3DTextureType.DTT_NULL, (int)szDest.Width, (int)szDest.Height);
			}

			//------------------------
			//
			// 秤楕弦資府
			//
			//------------------------

			try
			{
				// CurrentTime is the absolute time here, not offset by BeginTime as in the
				// two-input overload, and the source goes through the four-argument Render with
				// RenderAlpha as the blend flag.
				CurrentTime = currenttime;
				Render(src, dest, poly, RenderAlpha);
			}
			finally
			{
				// 句更云強
				OldTexture.Set(null);
				ImplictTexture.Set(null);
			}

			return dest;
		}

		// 杏孤耽侃晦
		public void DoRender(
				DesignTexture old,
				DesignTexture implict,
				DesignTexture dest,
				CD3DSquarePoly poly,
				long currenttime,
				bool alphablend
			)
		{
			// The finally block also runs on the inactive early return, so OldTexture and
			// ImplictTexture must already have been resolved by SetupShader even when nothing is
			// drawn.
			try
			{
				//------------------------
				//
				// 秤楕嶷算徭豚床鯱
				//
				//------------------------

				// 嶷算徭豚床鯱頁喘湖
				if (Active == false)
				{
					return;
				}

				//------------------------
				//
				// S0 G竃床天塀恷嗤
				//
				//------------------------

				// 億和音議 窃住	
				CurrentTime = currenttime - BeginTime;
				// Progress is elapsed time divided by Duration. With BeginTime 1000, Duration 500
				// and currenttime 1250, CurrentTime is 250 and Progress is 0.5. At currenttime 900
				// it is -0.2 and is clamped to 0. Both operands are doubles, so a Duration of 0
				// raises no divide-by-zero exception.
				Progress = (double)CurrentTime / (double)Duration;
				if (Progress < 0)
				{
					Progress = 0;
				}
				if (Progress > 1)
				{
					Progress = 1;
				}

				//------------------------
				//
				// S1  寄狛噐圭飛頁範柴Ｗ
				//
				//------------------------

				// 秤楕峺寞
				Render(old, implict, dest, poly, alphablend);

			}
			finally
			{
				// 句更云強
				OldTexture.Set(null);
				ImplictTexture.Set(null);
			}
		}
		#endregion


		//-----------------------------------------
		// 亟資源Ｗ
		//-----------------------------------------

		// 茅幹弊墾
		protected virtual void Render(
				DesignTexture old,
				DesignTexture implict,
				DesignTexture dest,
				CD3DSquarePoly poly,
				bool alphablend
			)
		{
			// 柴Ｗ弖器
			Rect rcTrans = new Rect(0, 0, 1, 1);

			// 秀崔議譜強李譜崔
			OldTexture.Set(old);
			// Overrides push their own shader variables before calling this, so the single pass-0
			// draw below sees both the common inputs and the subclass values.
			ImplictTexture.Set(implict);

			// 苧昆導塀
			ShaderProgress.Set(Progress);

			// 茅幹
			CD3D10Wrapper.DoHLSLRender(
					Technique,
					(uint)0,
					dest,
					rcTrans,
					poly,
					alphablend
				);
		}

		// 茅幹弊墾
		protected virtual void Render(
				DesignTexture target,						// 秀崔弊墾
				DesignTexture dest,
				CD3DSquarePoly poly,
				bool alphablend
			)
		{
			// 苧昆導塀
			double progress = Progress;
			// Unlike the two-input path, progress is clamped to 0..2 in a local copy, and Progress
			// itself is left unchanged.
			if (progress < 0)
				progress = 0;
			if (progress > 2)
				progress = 2;
			// Above 1, the target is bound as the old input and NullTexture as the implicit one,
			// and progress is rebased, so 1.25 becomes 0.25. At exactly 1 or below, for example
			// 0.6, the target is the implicit input and NullTexture is the old one.
			if (progress > 1)
			{
				// 利尼貧卦
				progress -= 1;

				OldTexture.Set(target);
				ImplictTexture.Set(EffectBase.NullTexture);
			}
			else
			{
				// 拙和貧卦
				OldTexture.Set(EffectBase.NullTexture);
				ImplictTexture.Set(target);
			}

			// 柴Ｗ弖器
			Rect rcTrans = new Rect(0, 0, 1, 1);
			ShaderProgress.Set(progress);

			// 茅幹
			CD3D10Wrapper.DoHLSLRender(
					Technique,
					(uint)0,
					dest,
					rcTrans,
					poly,
					alphablend
				);
		}

		// 俊窃涙峙
		protected override void DataBinding(object source)
		{
			//	俊窃序參涙
			BasicChildControlBase.DoBind(this, BeginTimeProperty, source);
			BasicChildControlBase.DoBind(this, DurationProperty, source);

			base.DataBinding(source);
		}

		
	}
}
