using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	/// <summary>
	/// Receives book-level events from buttons, alerts, scene changes and saved event indexes.
	/// </summary>
	public interface IEventManager
	{
		void OnAlertPopUpTriggered();
		/// <summary>
		/// Next and home clicks carry no argument, so implementers must track the current scene
		/// themselves.
		/// </summary>
		void OnNextButtonClicked();
		//used when triggering a scene change through the scene exchanger: the event manager notifies about the scene change so there can be further control over it
		//also used in autopilot when the scene should change: this to tell the autopilot to reset all the actions...
		void OnSceneWillChange(string newSceneName);
		//*NOT CURRENTLY USED* used when a scene stays the same but the sub-scenes inside inside should change
		void OnSubSceneChangeTriggered();
		//to load from player pref the event index corresponding to a certain event name
		void OnLoadingEventIndexFromPlayerPref(int eventNum, string eventName);
		
		//On the next book the home button is being clicked while inside an animation scene
		void OnHomeButtonClicked();
    }
}
