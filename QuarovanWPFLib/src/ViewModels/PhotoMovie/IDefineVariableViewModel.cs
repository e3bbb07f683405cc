/*
 * A view model naming the view model it refers to and accepting change-event handlers.
 */
using System;
using System.Windows.Media.Animation;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public interface IDefineVariableViewModel
    {
		string RefferenceViewModel { get; }
		void AddChangeEvent(EventHandler handler);
    }
}
