/*
 * A sprite that wobbles sideways with a decaying sine wave while the mouse button is held over it.
 * It also plays a guitar clip chosen by the last character of its object name. Update polls the
 * mouse each frame and does nothing when there is no "Scene" object or page 4 has disabled all
 * objects. It also does nothing while the pointer is over the next/previous page dummy layers, so
 * page-turn presses don't trigger it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using ICSharpCode.SharpZipLib.Zip;
using ex2D.Detail;

namespace Calmenia.BookEngine.TeddyNight
{
	public class DalviZaTeddyNightOscillatingSprite : MonoBehaviour {
		
		
		private string m_audio_file_prefix = "Tdy_Nit_Sp1213_Guitar0";
		private string m_wall_line_name_prefix = "pg4_wall_line_";
		
		private bool 				m_can_play_audio = true;

		private Vector2 			m_oscillationDir;
		private Vector2 			m_maxDisplacement;
		private float				m_animDuration;
		private float				m_startTime;
		private bool 				m_isAnimating;
		private Vector3				m_origPosition;
		private AudioSource			m_audioSource;
		private AULayer 			_nextLayer;
		private AULayer 			_prevLayer;
		
		// Use this for initialization
		void Start () {
			// Only the x axis oscillates, with amplitude 10, and each run lasts 2 seconds.
			m_oscillationDir = new Vector2(1.0f, 0.0f);
			m_maxDisplacement = new Vector2(10.0f, 0.0f);
			m_animDuration = 2.0f;
			m_isAnimating = false;
			m_origPosition = transform.localPosition;
			
			m_audioSource = GameObject.Find("wall_line_audio_source").GetComponent<AudioSource>();
			
			_nextLayer = GameObject.Find("_nextLayerDummy").GetComponent<AULayer>();
			_prevLayer = GameObject.Find("_prevLayerDummy").GetComponent<AULayer>();
		}
		
		// Update is called once per frame
		void Update () {
			var scene = GameObject.Find("Scene");
			
			if (scene == null)
			{
				return;
			}
			
			if (DalviZaTeddyNightPage4._disableAllObjects)
			{
				return;
			}
			
			var pos = scene.GetComponent<AULayer>().ScreenToLocal(Input.mousePosition);
			
			if (_nextLayer.ContainsPoint(pos) || _prevLayer.ContainsPoint(pos))
			{
				return;
			}
			
			// Holding the button over the sprite restarts the wobble only after the current run
			// ends, because runAnimation ignores calls while animating.
			if(Input.GetMouseButton(0) && gameObject.GetComponent<AULayer>().ContainsPoint(pos))
			{
				runAnimation(gameObject.GetComponent<AULayer>());
			}
			
			if (m_isAnimating)
			{
				float nowTime = Time.time;
				float currentDur = nowTime - m_startTime;
				
				// After 2 s the sprite snaps back to its rest position.
				if (currentDur > m_animDuration)
				{
					m_isAnimating = false;
					transform.localPosition = m_origPosition;
				}
				else
				{
					Vector2 oscillation;
					oscillation = new Vector2();
					if (m_oscillationDir.x > 0)
					{
						// Offset = e^-t * sin(2πt) * 10: one cycle per second, fading; at t = 0.25
						// it is about 7.8.
						oscillation.x = Mathf.Exp(-1 * currentDur) * Mathf.Sin(2 * Mathf.PI * currentDur) * m_maxDisplacement.x;
					}
					if (m_oscillationDir.y > 0)
					{
						oscillation.y = Mathf.Exp(-1 * currentDur) * Mathf.Sin(2 * Mathf.PI * currentDur) * m_maxDisplacement.y;
					}
					transform.localPosition = new Vector3(m_origPosition.x + oscillation.x, m_origPosition.y + oscillation.y, m_origPosition.z);
				}
			}
		}
		
		public void runAnimation(AULayer layer)
		{
			if (! m_isAnimating)
			{
				m_isAnimating = true;
				m_startTime = Time.time;
				
				if (m_can_play_audio)
				{
					playAudioForLayer(layer);
				}
			}
		}
		
		/// <summary>
		/// Moves the rest point, so later wobbles centre on the new position.
		/// </summary>
		public void setCurrPosition(Vector3 pos)
		{
			m_origPosition = pos;
			transform.localPosition = pos;
		}
		
		public void stopOscillation()
		{
			m_isAnimating = false;
		}
		
		private IEnumerator resetCanPlayAudio()
        {
            // Audio is blocked for 0.1 s after each clip starts.
            yield return new WaitForSeconds(0.1f);

            m_can_play_audio = true;
        }
		
		private void playAudioForLayer(AULayer layer)
		{
			if (layer.gameObject.name.Contains(m_wall_line_name_prefix))
			{
				m_can_play_audio = false;
				
				StartCoroutine(resetCanPlayAudio());
				
				// The last character picks the clip; e.g. a name ending "3" gives prefix + "3",
				// while a non-digit gives -1 and so "-1".
				char type_number = layer.gameObject.name[layer.gameObject.name.Length-1];
				int type_number_integer_value = (int)(char.GetNumericValue(type_number));
				string sound_file_name = m_audio_file_prefix + type_number_integer_value.ToString();
				
				AUAssetLoader.LoadResources (new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, sound_file_name, (Object val) => {
					
					m_audioSource.clip = val as AudioClip;
					m_audioSource.Play();
				});
			}
		}
	}
}
