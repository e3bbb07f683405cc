/*
 * A single callback, OnVariableChanged, that receives plain EventArgs.
 */
using System;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
	public interface IVariableTip
	{
		void OnVariableChanged(EventArgs args);
	}
}
