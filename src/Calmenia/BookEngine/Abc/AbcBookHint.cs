using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// A hint picture on the book that fades in when turned on and out when turned off.
	/// </summary>
	public class AbcBookHint : MonoBehaviour
	{
		private const float FADE_DURATION = 0.5f;

		private AUBasicAnim<float> _fadeAnim = new AUBasicAnim<float>();

		public void TurnOn()
		{
			FadeTo(1f);
		}

		public void TurnOff()
		{
			FadeTo(0f);
		}

		private void FadeTo(float opacity)
		{
			_fadeAnim.fromValue = GetComponent<AULayer>().opacity;
			_fadeAnim.toValue = opacity;
			_fadeAnim.Play(true);
		}

		void Awake()
		{
			_fadeAnim.AddTarget((float val) => { GetComponent<AULayer>().opacity = val; });
			_fadeAnim.duration = FADE_DURATION;
		}

		void Update()
		{
			_fadeAnim.Update();
		}
	}
}
