/// <summary>
/// The states a climber reports through CurrentStatus, which Scene prints after each step.
/// </summary>
public enum Status {
	Walking,
	Climbing,
	Falling,
	Recovering,
	Topout
}
