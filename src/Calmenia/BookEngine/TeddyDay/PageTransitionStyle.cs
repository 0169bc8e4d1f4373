/*
 * Turns a snake_case transition name from book data into an AUSceneTransition.TransitionType and
 * stores it in the public field val. The constructor runs a chain of exact, case-sensitive string
 * comparisons, and the first literal that matches sets val. A string that matches none of them,
 * including null or a name with extra spaces or capitals, leaves val at the enum's zero default.
 * An unknown name is therefore not reported, and it is not the same as an explicit "none".
 */
namespace Calmenia.BookEngine.TeddyDay
{
	public class PageTransitionStyle
	{	
		/// <summary>
		/// Assigned at most once, by the constructor; callers read it afterwards to choose the
		/// scene transition.
		/// </summary>
		public AUSceneTransition.TransitionType val;
		public PageTransitionStyle(string page_transition_style_string) {
			// Each test uses string ==, so "move_left" matches but "Move_Left" or " move_left"
			// does not; nothing trims or lowercases the input first.
			if( page_transition_style_string == "move_left") {
				val = AUSceneTransition.TransitionType.MoveLeft;
			}
			else if( page_transition_style_string == "move_right") {
				val = AUSceneTransition.TransitionType.MoveRight;
			}
			else if( page_transition_style_string == "move_up") {
				val = AUSceneTransition.TransitionType.MoveUp;
			}
			else if( page_transition_style_string == "move_down") {
				val = AUSceneTransition.TransitionType.MoveDown;
			}
			else if( page_transition_style_string == "both_move_left") {
				val = AUSceneTransition.TransitionType.BothMoveLeft;
			}
			else if( page_transition_style_string == "both_move_right") {
				val = AUSceneTransition.TransitionType.BothMoveRight;
			}
			else if( page_transition_style_string == "both_move_up") {
				val = AUSceneTransition.TransitionType.BothMoveUp;
			}
			else if( page_transition_style_string == "both_move_down") {
				val = AUSceneTransition.TransitionType.BothMoveDown;
			}
			else if( page_transition_style_string == "left_over") {
				val = AUSceneTransition.TransitionType.LeftOver;
			}
			else if( page_transition_style_string == "right_over") {
				val = AUSceneTransition.TransitionType.RightOver;
			}
			else if( page_transition_style_string == "up_over") {
				val = AUSceneTransition.TransitionType.UpOver;
			}
			else if( page_transition_style_string == "down_over") {
				val = AUSceneTransition.TransitionType.DownOver;
			}
			else if( page_transition_style_string == "zoom_in_out") {
				val = AUSceneTransition.TransitionType.ZoomInOut;
			}
			else if( page_transition_style_string == "rotate_zoom_clockwise_in_clockwise_out") {
				val = AUSceneTransition.TransitionType.RotoZoomCInCOut;
			}
			else if( page_transition_style_string == "rotate_zoom_clockwise_in_counter_clockwise_out") {
				val = AUSceneTransition.TransitionType.RotoZoomCInCCOut;
			}
			else if( page_transition_style_string == "rotate_zoom_counter_clockwise_in_clockwise_out") {
				val = AUSceneTransition.TransitionType.RotoZoomCCInCOut;
			}
			else if( page_transition_style_string == "rotate_zoom_counter_clockwise_in_counter_clockwise_out") {
				val = AUSceneTransition.TransitionType.RotoZoomCCInCCOut;
			}
			else if( page_transition_style_string == "jump_zoom_left") {
				val = AUSceneTransition.TransitionType.JumpZoomLeft;
			}
			else if( page_transition_style_string == "jump_zoom_right") {
				val = AUSceneTransition.TransitionType.JumpZoomRight;
			}
			else if( page_transition_style_string == "shrink_grow") {
				val = AUSceneTransition.TransitionType.ShrinkGrow;
			}
			else if( page_transition_style_string == "fade") {
				val = AUSceneTransition.TransitionType.Fade;
			}
			else if( page_transition_style_string == "turn_off_tiles") {
				val = AUSceneTransition.TransitionType.TurnOffTiles;
			}
			else if( page_transition_style_string == "split_cols") {
				val = AUSceneTransition.TransitionType.SplitCols;
			}
			else if( page_transition_style_string == "split_rows") {
				val = AUSceneTransition.TransitionType.SplitRows;
			}
			else if( page_transition_style_string == "fade_out_top_right_tiles") {
				val = AUSceneTransition.TransitionType.FadeOutTRTiles;
			}
			else if( page_transition_style_string == "fade_out_bottom_left_tiles") {
				val = AUSceneTransition.TransitionType.FadeOutBLTiles;
			}
			else if( page_transition_style_string == "page_curl_forward") {
				val = AUSceneTransition.TransitionType.PageCurlForward;
			}
			else if( page_transition_style_string == "page_curl_back") {
				val = AUSceneTransition.TransitionType.PageCurlBack;
			}
			else if( page_transition_style_string == "none") {
				val = AUSceneTransition.TransitionType.None;
			}
		}
	}
}
