/// <summary>
/// Button action codes; an unset field holds do_nothing, value zero.
/// </summary>
public enum ButtonAction
{
	do_nothing,
	start_auto_play,
	start_read_to_me,
	start_read_myself,
	close_book,
	buy_full_version,
	show_customization_selector
}
