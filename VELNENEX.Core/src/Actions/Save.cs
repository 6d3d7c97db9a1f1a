using VELNENEX.Core.Utils;
using System;

namespace VELNENEX.Core.Actions
{
	/// <summary>
	/// Action to save dirty pages
	/// </summary>
	public class Save : Action
	{
		// GUID of the class
		public const string _ClassIDString = "E0320655-5EE9-4008-9ED5-A4DE40FB83A9";
		public static readonly ObjectID _ClassID = new ObjectID("E0320655-5EE9-4008-9ED5-A4DE40FB83A9");

		public Save(IComplexProperty parent) : base(parent) { }

		public override void _Initialize()
		{
			base._Initialize();
		}

		/// <summary>
		/// Writes out the main repository on each activation.
		/// </summary>
		public override void _Activate(IActionSource source)
		{
			_Repository.MainRepository.Save();
		}

	}
}
