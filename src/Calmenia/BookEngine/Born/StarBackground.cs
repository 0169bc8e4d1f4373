/*
 * Fills a background layer with twinkling stars and fades the layer's opacity in or out. Awake
 * requests ten star prefabs from the resource asset bundle, and once all have arrived, InitStars
 * places 120 random instances on the layer. Update does nothing until the layer has at least that
 * many children; after that, each frame it advances the fade and twinkles one random child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	public class StarBackground : MonoBehaviour
	{
		//
		// Private constants
		private const Int32 _NUM_STARS = 120;
		private const Int32 _NUM_STAR_TYPES = 10;
		private const Single _DURATION = 1.0f;
		private const Int32 _WIDTH = 1366;
		private const Int32 _HEIGHT = 768;
		private const Single _DELAY = 0.0f;
		
		//
		// Private data
		private AULayer _background;
		private AUBasicAnim<Single> _fadeAnim = new AUBasicAnim<Single>();
		private CoroutineManager _coroutineManager;
		
		private List<UnityEngine.Object> _star_prefabs = new List<UnityEngine.Object>();
		
		//
		// MonoBehaviour Methods
		
		void Start () {
		}

		/// <summary>
		/// Init stars
		/// </summary>
		/// <returns>
		/// The stars.
		/// </returns>
		private IEnumerator InitStars() {
			yield return new WaitForSeconds(_DELAY);
			for(Int32 i = 0; i < _NUM_STARS; i++) {
				// Each star is a random pick among the loaded prefab types.
				GameObject star_prefab = (GameObject)Instantiate(_star_prefabs[UnityEngine.Random.Range(0, _star_prefabs.Count)]);
				AULayer star = star_prefab.GetComponent<AULayer>();				
				star.manualZ = true;
				// We need to make sure the stars are closer than the background so they are visible
				star.transform.position = new Vector3(UnityEngine.Random.Range(0, _WIDTH - 1), UnityEngine.Random.Range(0, _HEIGHT - 1), _background.transform.position.z - 0.3f);
				_background.AddChildAt(star, 0);
			}
		}
		
		void Update () {
			// Until all stars are added the fade animation is not advanced either, so a Fadein
			// called earlier only progresses after that.
			if (_background.childCount < _NUM_STARS)
				return;
			_fadeAnim.Update();
			
			// Integer Random.Range excludes its maximum, so this picks a child from 0 to 118.
			int index = UnityEngine.Random.Range(0, _NUM_STARS-1);
			AULayer star = _background.GetChild(index);
			if (star != null)
				star.GetComponent<TwinkleStar>().Twinkle();
		}
		
		private void Awake() {
			_coroutineManager = new CoroutineManager(this);
			_background = GetComponent<AULayer>();
			_fadeAnim.duration = _DURATION;
			_fadeAnim.AddTarget((val)=> {
				_background.opacity = val;
			});

			_star_prefabs.Clear();
			for (int i=1; i <= _NUM_STAR_TYPES; i++)
			{
				string star_prefab_name = "BrimeNiaStarBgStar" + i.ToString("00") + "Prefab";
				// Loads finish asynchronously and in any order, so the count check, not the loop
				// index, decides when every type is ready.
				AUAssetLoader.LoadResources(_coroutineManager, PageManager.Instance.ResourceAssetBundleURL, 1, star_prefab_name, (val) => {
					_star_prefabs.Add(val);
					if (_star_prefabs.Count == _NUM_STAR_TYPES)
					{
						StartCoroutine(InitStars());	// when all star prefabs are loaded, initialize stars
					}
				});
			}
			
		}
		
		public void Fadein() {
			// Calls made while a fade is running are ignored, so a fade-out requested during a
			// fade-in is dropped.
			if (_fadeAnim.isPlaying)
				return;
			_fadeAnim.fromValue = 0;
			_fadeAnim.toValue = 1;
			_fadeAnim.Play(true);
		}

		public void Fadeout() {
			if (_fadeAnim.isPlaying)
				return;
			_fadeAnim.fromValue = 1;
			_fadeAnim.toValue = 0;
			_fadeAnim.Play(true);
		}	
	}
}
