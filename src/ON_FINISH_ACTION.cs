/// <summary>
/// Finish actions; NONE is zero, so unset fields hold NONE.
/// </summary>
public enum ON_FINISH_ACTION
{
	NONE,
	DISABLE_OBJECT,
	DESTROY_OBJECT,
	RESET_ANIMATION
}
