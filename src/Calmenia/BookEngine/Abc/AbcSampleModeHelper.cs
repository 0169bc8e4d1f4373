using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	public class AbcSampleModeHelper
	{

		bool _initialied = false;
		/// <summary>
		/// Never returned as is; the first IsSampleMode call overwrites it.
		/// </summary>
		bool _sampleMode = true;
		int SAMPLE_LETTERS = 6;

		public AbcSampleModeHelper ()
		{
		}

		#region Instance creation - Singleton implementation

		static AbcSampleModeHelper _instance = null;

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <returns>The instance.</returns>
		public static AbcSampleModeHelper GetInstance ()
		{
			if (_instance == null) {
				_instance = new AbcSampleModeHelper ();
			}
	
			return _instance;
		}
		#endregion

		/// <summary>
		/// Reset this helper
		/// </summary>
		public static void Reset ()
		{
			_instance = null;
		}

		/// <summary>
		/// Check and return whether this app is in sampleMode or not
		/// </summary>
		/// <returns><c>true</c>, if sample mode was ised, <c>false</c> otherwise.</returns>
		public bool IsSampleMode ()
		{
			// The lookup runs once per instance; later changes to the args holder are ignored
			// until Reset drops this instance.
			if (!_initialied) {
				Debug.Log ("IsSampleMode() not initialized");
				GameObject aBEArgHolder = GameObject.Find ("AbcBookEngineArgsHolder");
				if (aBEArgHolder != null) {
					AbcBookEngineArgs argHolder = aBEArgHolder.GetComponent<AbcBookEngineArgs> ();
					if (argHolder != null) {
						_sampleMode = argHolder.SampleMode;
					} else {
						_sampleMode = false;
					}
				} else {
					// Without the holder object or its component, the app counts as the full
					// version.
					_sampleMode = false;
				}
				_initialied = true;
			}
			Debug.Log ("Sample Mode = " + _sampleMode);
			return _sampleMode;
		}

		/// <summary>
		/// Return number of letters available in sample mode
		/// </summary>
		/// <returns>The number of letters available in sample mode.</returns>
		public int SampleLetters ()
		{
			return SAMPLE_LETTERS;
		}

		/// <summary>
		/// Stays false until IsSampleMode has been called once.
		/// </summary>
		public bool IsInitialized ()
		{
			return _initialied;
		}
	}
}
