/// <summary>
/// Value progression curve type.
/// </summary>
public enum ValueProgression
{
	/// <summary>
	/// Constant across specified periods.
	/// </summary>
	Constant,

	/// <summary>
	/// Linear, random.
	/// </summary>
	Random,

	/// <summary>
	/// Eased in and out cubic motion.
	/// </summary>
	Eased
}
