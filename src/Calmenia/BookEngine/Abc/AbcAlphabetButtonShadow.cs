/*
 * The shadow under an enlarged letter tile, moved and faded by two eased animations of
 * ANIM_DURATION seconds that start from the layer's current center or opacity and are stepped in
 * Update. No listener is added, so nothing hears when they end.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// The shadow under an enlarged letter tile: slides with the tile and fades in or out.
	/// </summary>
	public class AbcAlphabetButtonShadow : MonoBehaviour
	{
		private const float ANIM_DURATION = 0.4f;

		private AUBasicAnim<Vector2> _moveAnim = new AUBasicAnim<Vector2>();
		private AUBasicAnim<float> _fadeAnim = new AUBasicAnim<float>();

		public void MoveTo(Vector2 center)
		{
			_moveAnim.fromValue = GetComponent<AULayer>().center;
			_moveAnim.toValue = center;
			_moveAnim.Play(true);
		}

		public void FadeIn()
		{
			FadeTo(1f);
		}

		public void FadeOut()
		{
			FadeTo(0f);
		}

		private void FadeTo(float opacity)
		{
			// Starting from the current opacity lets a fade begun partway through another go on
			// from where it is.
			_fadeAnim.fromValue = GetComponent<AULayer>().opacity;
			_fadeAnim.toValue = opacity;
			_fadeAnim.Play(true);
		}

		void Awake()
		{
			_moveAnim.AddTarget((Vector2 val) => { GetComponent<AULayer>().center = val; });
			_fadeAnim.AddTarget((float val) => { GetComponent<AULayer>().opacity = val; });
			_moveAnim.duration = _fadeAnim.duration = ANIM_DURATION;
			_moveAnim.easingFunc = _fadeAnim.easingFunc = AUBasicAnim.EaseInOut;
		}

		void Update()
		{
			_moveAnim.Update();
			_fadeAnim.Update();
		}
	}
}
