/// <summary>
/// Yes/no outcome; NO is zero, so an unset result reads NO.
/// </summary>
public enum YesNoConfirmationPopupConfirmationResult
{
	NO,
	YES
}
