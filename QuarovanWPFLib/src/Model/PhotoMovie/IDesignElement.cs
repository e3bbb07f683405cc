using System.Collections.Generic;
using System.Windows;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	#region IDesignElement
	/// <summary>
	/// Extends IBasicModelElement with child elements, effect and matrix collections in style and
	/// plain forms, attribute lookup by name, a width/height check, ordering and geometry.
	/// </summary>
	public interface IDesignElement : IBasicModelElement
	{
		ICollection<IBasicModelElement> ChildElements { get; }
		ICollection<IBasicModelElement> StyleEffects { get; }
		ICollection<IBasicModelElement> Effects { get; }
		ICollection<IBasicModelElement> StyleMatrixs { get; }
		ICollection<IBasicModelElement> Matrixs { get; }

		IAttribute PickAttribute(string name);
		IAttribute GetAttribute(string name, string def);
		void CheckWidthHeight();

		double Order { get; set; }
		Rect Rect { get; }
		Point Pos { get; set; }
		Size Size { get; set; }
	}
	#endregion
}
