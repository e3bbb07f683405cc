/*
 * Binds an image variable to the ImageViewModel elements that its Target names on the owning
 * canvas. Variables other than an ImageVariableViewModel are ignored.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
	public class ImageVariableTip : IVariableTip
	{
		public ImageVariableTip(CanvasViewModel canvas, IBasicViewModel vm)
		{
			VariableBody=vm;
			Canvas=canvas;
		}
		public virtual void OnVariableChanged(EventArgs args)
		{
			StringEventArgs sargs=args as StringEventArgs;
			var variable=VariableBody as ImageVariableViewModel;
			if(variable==null)
			{
				return;
			}
			ImageViewModel image;
			// Images named in a StringEventArgs' Value are unbound first, and only then are the
			// current Target's images bound.
			if(sargs!=null)
			{
				foreach(var viewmodel in Canvas.GetViewModels(sargs.Value))
				{
					image=viewmodel as ImageViewModel;
					if(image!=null)
					{
						image.ImageVariable=null;
					}
				}
			}
			foreach(var viewmodel in Canvas.GetViewModels(variable.Target))
			{
				image=viewmodel as ImageViewModel;
				if(image!=null)
				{
					image.ImageVariable=variable;
				}
			}
		}
		public IBasicViewModel VariableBody { get; private set; }
		public CanvasViewModel Canvas { get; private set; }
	}
}
