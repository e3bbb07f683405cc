/*
 * Refers to another resource by its Target string and resolves it through GetResource the first
 * time TargetResource is read.
 */
namespace Quarovan.WPFLib.Model.PhotoMovie
{
	public class OuterResource : DesignBaseElement
	{
		public OuterResource() : base()
		{
			_targetresource = null;
			_target = CreateStringAttribute("Target", "");
		}

		/// <summary>
		/// The result is cached: changing Target afterwards keeps the old resource, while a null
		/// lookup is retried on the next read.
		/// </summary>
		public Resource TargetResource
		{
			get {
				if (_targetresource == null) {
					_targetresource = GetResource(Target);
				}
				return _targetresource;
			}
		}

		public string Target
		{
			get { return _target.TargetString; }
			set { _target.TargetString = value; }
		}

		public static string ViewModelCreate
		{
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel
		{
			get { return _targetviewmodel; }
		}

		private Resource _targetresource;
		private IAttribute _target;

		private static string _targetviewmodel = "OuterResourceViewModel";
	}
}
