/// <summary>
/// Full or sample revision marker; FULL_REVISION is zero and the default.
/// </summary>
public enum BookRevisionType
{
	FULL_REVISION,
	SAMPLE_REVISION
}
