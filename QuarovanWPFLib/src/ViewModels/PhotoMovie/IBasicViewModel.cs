/*
 * A view-model contract. It covers target names, attaching a model object, and child lookup by
 * name or by name and property. It also covers a PencilViewModelBase collection, a hash key,
 * cloning, and property get, set and type query by name. List recalculation, a parent link and
 * size calculation with or without a canvas size complete it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using System.Windows;
using System.Xml.XPath;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
	public interface IBasicViewModel
	{
		// バインディング関係
		string TargetControl { get; }
		string TargetModel { get; }
		string ObjectName { get; set; }
		bool Active { get; set; }

		// データの紐付け
		object AttachedModel { get; }
		void Attach(object elm);

		// キーフレーム管理関係
		IBasicViewModel GetViewModel(string name);
		IBasicViewModel GetViewModel(string name, string prop);
		ObservableCollection<PencilViewModelBase> ViewModels { get; }
		string HashKey { get; }
		PencilViewModelBase Clone();

		// 値のやり取り関係
		object GetActualValue(string propname);
		/// <summary>
		/// Properties are addressed by name string, and GetPropType returns their Type so callers
		/// can check values before SetPropValue.
		/// </summary>
		object GetPropValue(string propname);
		Type GetPropType(string propname);
		void SetPropValue(string propname, object value);

		void RecalcLists();

        // Attach時に相対値から実数値に変換するための仕組み
        IBasicViewModel Parent { get; set; }

		// LogicalやActual算出の為のダミーサイズ
		Size CalcSize(Size sz);
		Size CalcSize(Size sz, Size canvassize);
		Size MyLogicalSize { get; }
	}
}
