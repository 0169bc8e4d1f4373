/*
 * Tests a particle and fade effect. A touch starts the particle system, and once it has run past 3
 * seconds a 5-second ease-in fade raises the opacity of "Mask Layer" from 0 to 1. When the fade
 * ends, the particles are stopped and cleared. The fade animation advances only through this
 * script's Update.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class TestScene : MonoBehaviour, AUBasicAnimListener, AUTouchListener
	{
		ParticleSystem _particleSystem;
		
		float _fadeTriggerTime = 3f;
		
		AUBasicAnim<float> _fadeAnim = new AUBasicAnim<float>();
		// Use this for initialization
		void Start ()
		{
			_fadeAnim.easingFunc = AUBasicAnim.EaseIn;
			_fadeAnim.AddTarget(delegate(float val) {
				GameObject.Find("Mask Layer").GetComponent<AULayer>().opacity = val;
			});
			
			_fadeAnim.AddListener(this);
			_fadeAnim.fromValue = 0f;
			_fadeAnim.toValue = 1f;
			_fadeAnim.duration = 5f;
			
			_particleSystem = GameObject.Find("Particle System").GetComponent<ParticleSystem>();
		}
		
		// Update is called once per frame
		void Update ()
		{
			// The animation is advanced manually, once per frame, only while it plays.
			if (_fadeAnim.isPlaying)
				_fadeAnim.Update();
			
			// The isPlaying check on the fade keeps it from restarting every frame; stopping the
			// particles at its end makes the condition false.
			if (_particleSystem.isPlaying && !_fadeAnim.isPlaying && _particleSystem.time > _fadeTriggerTime)
			{
				Debug.Log("play fade animation");
				_fadeAnim.Play(true);				
			}
		}
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			Debug.Log ("Touch began");
			_particleSystem.Play();
			return true;
		}
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return true;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			Debug.Log ("Touch Ended");
			return true;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
		}
		
		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			Debug.Log("stopping particle system");
			_particleSystem.Stop();
			_particleSystem.Clear();
		}
	}
}
