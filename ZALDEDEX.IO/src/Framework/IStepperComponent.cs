namespace ZALDEDEX.IO {
	/// <summary>
	/// A component that moves through a number of positions (e.g. a filter wheel).
	/// </summary>
	public interface IStepperComponent {
		int StepperCount { get; set; }
		int StepperPosition { get; set; }
	}
}
