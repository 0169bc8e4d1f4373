using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// Runs the change from the outgoing page, kept alive through the level load, to the page that
	/// owns this transition: it lasts transitionSpeed seconds, then the outgoing page and its
	/// camera go and the page is told the transition ended. The moving picture of each style is
	/// the renderer's; this only times it.
	/// </summary>
	public class AUSceneTransition
	{
		public enum TransitionType
		{
			None,
			MoveLeft,
			MoveRight,
			MoveUp,
			MoveDown,
			BothMoveLeft,
			BothMoveRight,
			BothMoveUp,
			BothMoveDown,
			LeftOver,
			RightOver,
			UpOver,
			DownOver,
			ZoomInOut,
			RotoZoomCInCOut,
			RotoZoomCInCCOut,
			RotoZoomCCInCOut,
			RotoZoomCCInCCOut,
			JumpZoomLeft,
			JumpZoomRight,
			ShrinkGrow,
			Fade,
			TurnOffTiles,
			SplitCols,
			SplitRows,
			FadeOutTRTiles,
			FadeOutBLTiles,
			PageCurlForward,
			PageCurlBack,
			// The page sets no style of its own: the one ChangeScene is given is used, and none
			// changes the page at once.
			NoTransition = None
		}

		public static bool isPlayingTransition;

		public TransitionType transitionType = TransitionType.NoTransition;
		public float transitionSpeed = 0.8f;
		public bool keepAnimating = true;
		public AUScene Scene;

		private GameObject _previousScene;
		private GameObject _previousCamera;
		private AUBasicAnim<float> _anim = new AUBasicAnim<float>();

		/// <summary>
		/// The outgoing page as the screen shows it now.
		/// </summary>
		public Texture2D CreatePrevSceenShot(GameObject camera)
		{
			Texture2D shot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			shot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			shot.Apply();
			return shot;
		}

		/// <summary>
		/// Starts the transition; its end reaches the page through OnBasicAnimEnded, which calls
		/// StopTransition.
		/// </summary>
		public void ConfigTransition(GameObject previous_scene, GameObject previous_camera, Texture2D previous_screen_shot)
		{
			_previousScene = previous_scene;
			_previousCamera = previous_camera;
			_anim.duration = transitionSpeed;
			_anim.AddListener(Scene);
			_anim.Play(true);
		}

		public void Update()
		{
			_anim.Update();
		}

		public void StopTransition()
		{
			Object.Destroy(_previousScene);
			Object.Destroy(_previousCamera);
			isPlayingTransition = false;
			Scene.StopTransition();
		}
	}
}
