/*
 * A letter tile that runs two eased animations of ANIM_DURATION seconds, one on its layer's center
 * and one on its uniform scale, each starting from the layer's current value. Both are stepped in
 * Update and both report their end to OnBasicAnimEnded, which tells the tile's listeners only when
 * neither is still playing.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// A letter tile of the scroll bar that slides its center and scales itself, telling its
	/// listeners once both have ended.
	/// </summary>
	public class AbcAlphabetButton : AUListenableMonoBehaviour<AbcAlphabetButtonListener>, AUBasicAnimListener
	{
		private const float ANIM_DURATION = 0.4f;

		private AUBasicAnim<Vector2> _moveAnim = new AUBasicAnim<Vector2>();
		private AUBasicAnim<float> _scaleAnim = new AUBasicAnim<float>();

		public void MoveTo(Vector2 center)
		{
			_moveAnim.fromValue = GetComponent<AULayer>().center;
			_moveAnim.toValue = center;
			_moveAnim.Play(true);
		}

		public void ScaleTo(float scale)
		{
			_scaleAnim.fromValue = GetComponent<AULayer>().scale.x;
			_scaleAnim.toValue = scale;
			_scaleAnim.Play(true);
		}

		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			// When a move and a scale run together, the first to end returns here and the
			// listeners hear once, from the second.
			if (_moveAnim.isPlaying || _scaleAnim.isPlaying) return;
			foreach (AbcAlphabetButtonListener listener in listeners) listener.OnAnimEnded(this);
		}

		void Awake()
		{
			_moveAnim.AddTarget((Vector2 val) => { GetComponent<AULayer>().center = val; });
			// Only scale.x is read as the start, and the same value goes to both axes, so a
			// non-uniform scale becomes uniform.
			_scaleAnim.AddTarget((float val) => { GetComponent<AULayer>().scale = new Vector2(val, val); });
			foreach (AUBasicAnim anim in new AUBasicAnim[] { _moveAnim, _scaleAnim }) {
				anim.duration = ANIM_DURATION;
				anim.easingFunc = AUBasicAnim.EaseInOut;
				anim.AddListener(this);
			}
		}

		void Update()
		{
			_moveAnim.Update();
			_scaleAnim.Update();
		}
	}
}
