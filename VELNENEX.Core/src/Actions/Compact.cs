/*
 * Action that, when activated, writes a start message to the console and asks the main repository
 * to compact itself, passing false to Compact.
 */
using System;
using VELNENEX.Core.Utils;

namespace VELNENEX.Core.Actions
{
	/// <summary>
	/// Action to compact the database
	/// </summary>
	public class Compact : Action
	{
		// GUID of the class
		public const string _ClassIDString = "4D638D1E-D8B8-4027-8736-05DF85B3ADFA";
		public static readonly ObjectID _ClassID= new ObjectID("4D638D1E-D8B8-4027-8736-05DF85B3ADFA");

		public Compact(IComplexProperty parent) : base(parent) {}

		public override void _Initialize()
		{
			base._Initialize();
		}

		public override void _Activate(IActionSource source)
		{
			Console.WriteLine("INFO: " + " (Actions.Compact) Start...");

			_Repository.MainRepository.Compact(false);
		}
	}
}
