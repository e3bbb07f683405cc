/*
 * Copies a reference variable's Value property onto a named property of each target view model,
 * using reflection. The constructor caches the PropertyInfo objects and swallows any failure
 * during setup.
 */
using System;
using System.Reflection;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
	public class RefferenceTip : IVariableTip
	{
		private IBasicViewModel _refference;
		private IBasicViewModel[] _targets;
		private PropertyInfo _refpropinfo;
		private PropertyInfo[] _targetpropinfos;
		public RefferenceTip(IBasicViewModel refference, IBasicViewModel[] targets, string property)
		{
			try
			{
				_targets=targets;
				if(targets!=null)
				{
					Type targettype;
					int count=0;
					_targetpropinfos=new PropertyInfo[targets.Length];
					foreach(var viewmodel in targets)
					{
						targettype=viewmodel.GetType();
						_targetpropinfos[count++] = targettype.GetProperty(property);
					}
				}
				_refference=refference;
				var reftype=_refference.GetType();
				_refpropinfo=reftype.GetProperty("Value");
			}
			catch
			{
			}
		}
		public virtual void OnVariableChanged(EventArgs args)
		{
			// Does nothing if setup left either lookup missing. Targets that lack the property are
			// skipped one by one.
			if(_refpropinfo==null || _targetpropinfos==null)
			{
				return;
			}
			var val=_refpropinfo.GetValue(_refference, null);
			for(int i=0;i<_targets.Length;i++)
			{
				if(_targetpropinfos[i]!=null)
				{
					_targetpropinfos[i].SetValue(_targets[i], val, null);
				}
			}
		}
	}
}
