using UnityEngine;

///
///		Background class. Keeps a single personalization background alive across scenes.
///

namespace Calmenia.BookEngine.Born
{
		/// <summary>
		/// Scene-surviving singleton: the first instance is kept and later copies destroy
		/// themselves on Awake.
		/// </summary>
		public class PersonalizationBg : MonoBehaviour
		{
			static PersonalizationBg _instance = null;

			// Use this for initialization
			void Start()
			{
			}
	
		// Update is called once per frame
			void Update()
			{

			}
	
			void Awake()
			{
				// A copy loaded with a new scene removes its whole GameObject and returns before
				// DontDestroyOnLoad.
				if (_instance != null && _instance != this) {
						Destroy (this.gameObject);
						return;
				} else {
						_instance = this;
				}
				DontDestroyOnLoad (this.gameObject);
			}
	
			public static PersonalizationBg GetInstance()
			{
				return _instance;
			}
		}
}
