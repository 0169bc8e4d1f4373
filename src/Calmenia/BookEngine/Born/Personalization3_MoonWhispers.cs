/*
 * Runs the page that manages named "moon whisperer" voice sets: a page state decides which popups,
 * control buttons and the whisperers view are visible. Update applies opacities for the current
 * state each frame, OnGUI draws the name text field only while adding, and OnButtonUp performs the
 * state changes. Adding a name creates a directory under the view's audio folder and registers the
 * set; Done stores the selected set in PersonalizationData and returns to the cover scene. A name
 * entry is cleaned on each GUI pass and trimmed again when it is submitted.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Calmenia.BookEngine.Born
{
		public class Personalization3_MoonWhispers : MonoBehaviour, AUButtonListener
		{
			/// <summary>
			/// Adding stops once the view holds this many sets.
			/// </summary>
			int _max_whisperers_count = 10;
			
			enum page_state
			{
					page_state_no_whisperers,
					page_state_add_whisperer,
					page_state_delete_whisperer,
					page_state_show_whisperers,
					page_state_show_popup
			};
			
			/// <summary>
			/// Read by Update and OnGUI every frame; only the button handlers and Start change it.
			/// </summary>
			page_state _page_state;
			//	Whisperers View
			AULayer _whisperersViewLayer;
			WhisperersView _whisperersViewObject;
			
			AUSprite _delete_popup;
			AUSprite _enter_name_popup;
			AULayer _name_exist_popup;
			
			AUButton button_first_add;
			AUButton button_add;
			AUButton button_delete;
			AUButton button_done;
			
			AULayer _picture_layer;
			AULayer _audio_layer;
			
			//	text input vars
			Rect _enter_name_rect;
			
			/// <summary>
			/// Holds the text field contents between GUI passes; it is cleared when "Button Add"
			/// starts a new entry.
			/// </summary>
			string _new_whisperer_name;
			
			List<AUButton> _page_control_buttons;
			
			CoroutineManager _coroutine_manager;
			
			UnityEngine.GUISkin _customSkin;

			void Start()
			{
				_coroutine_manager = new CoroutineManager(this);
				// The GUI skin loads asynchronously, and its font size is set to a thirtieth of
				// the screen width once it arrives.
				AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "PersonalizationGUISkin2", 
					delegate(UnityEngine.Object val)
					{
						_customSkin = (GUISkin)val;
						_customSkin.textField.fontSize = Screen.width/30;
					});
			
				_whisperersViewObject = (WhisperersView)GameObject.Find ("Whisperers View").GetComponent (typeof(WhisperersView));
			
				button_first_add = GameObject.Find ("Button First Add").GetComponent<AUButton> ();
			
				button_add = GameObject.Find ("Button Add").GetComponent<AUButton> ();
				button_delete = GameObject.Find ("Button Delete").GetComponent<AUButton> ();
				button_done = GameObject.Find ("Button Done").GetComponent<AUButton> ();
			
				_page_control_buttons = new List<AUButton> ();
			
				_page_control_buttons.Add (button_add);
				_page_control_buttons.Add (button_delete);
				_page_control_buttons.Add (button_done);
			
				_enter_name_popup = GameObject.Find ("Popup Enter Name").GetComponent<AUSprite> ();
				_delete_popup = GameObject.Find ("Popup Delete").GetComponent<AUSprite> ();
				_whisperersViewLayer = GameObject.Find ("Whisperers View").GetComponent<AULayer> ();
			
				_name_exist_popup =  GameObject.Find ("Popup Rename").GetComponent<AULayer> ();
				
				//	Initiialize enter name rectangle
				Vector3 v3;
						
				// initializing rectangle	
				v3 = Camera.mainCamera.WorldToScreenPoint ( new Vector3(536f,370f,0));
				// Two fixed world points mark the corners of the name field and are converted to
				// screen pixels.
				Vector2 v2 = (Vector2)Camera.mainCamera.WorldToScreenPoint ( new Vector3(850f,425f,0));
	
				// initializing rectangle	
				_enter_name_rect.x  = v3.x;
				// Screen coordinates start at the bottom and GUI coordinates at the top, so the
				// upper corner's y is flipped to get the rect's top.
				_enter_name_rect.y  = Screen.height - v2.y;
				_enter_name_rect.width  = v2.x - v3.x;
				_enter_name_rect.height = v2.y - v3.y;
			
				_new_whisperer_name = string.Empty;
				
				// With no saved sets the page opens directly on the name-entry popup.
				if( _whisperersViewObject.isWhispererSetsEmpty() ) {
					
					_page_state = page_state.page_state_add_whisperer;
				}
				else {
					_page_state = page_state.page_state_show_whisperers;
				}
			}
			
			void Update()
			{
				// Each state sets only some layers; popups shown here are hidden by the button
				// handlers that leave that state.
				switch(_page_state) {
					case page_state.page_state_no_whisperers:
							button_first_add.GetComponent<AULayer>().opacity = 1;
							foreach(AUButton button in _page_control_buttons) {
								button.GetComponent<AULayer>().opacity = 0;
							}
							
							_whisperersViewLayer.opacity = 0;
					break;
					
					case page_state.page_state_add_whisperer:
							_enter_name_popup.GetComponent<AULayer>().opacity = 1;
							foreach(AUButton button in _page_control_buttons) {
								button.GetComponent<AULayer>().opacity = 0;
							}
							
							_whisperersViewLayer.opacity = 0;
					break;
					
					case page_state.page_state_show_whisperers:
							foreach(AUButton button in _page_control_buttons) {
								button.GetComponent<AULayer>().opacity = 1;
							}
							
							_whisperersViewLayer.opacity = 1;
					break;
					
					case page_state.page_state_delete_whisperer:
							_delete_popup.GetComponent<AULayer>().opacity = 1;
							foreach(AUButton button in _page_control_buttons) {
								button.GetComponent<AULayer>().opacity = 0;
							}
							
							_whisperersViewLayer.opacity = 0;
					break;
					
					case page_state.page_state_show_popup:
							// Show rename popup	
							_name_exist_popup.opacity = 1;
					
							// The rename popup replaces the entry popup, which the add state shows
							// again when "Button Close Popup 2" returns to it.
							_enter_name_popup.GetComponent<AULayer>().opacity = 0;
					break;
					
				}
			}
			
			void OnGUI()
			{
				// <--- it's import to initialize the skin
				GUI.skin = _customSkin;
			
				if(_page_state == page_state.page_state_add_whisperer) 
				{
					// name entry
					
					_new_whisperer_name = GUI.TextField(_enter_name_rect, _new_whisperer_name, 15);
					
					// Removing padding in front
					_new_whisperer_name = _new_whisperer_name.TrimStart (new char[] {});
					
					// Removing all characters other than letters and spaces
					_new_whisperer_name = Regex.Replace (_new_whisperer_name, "[^a-zA-Z ]", string.Empty);
								
					// Replacing leading and trailing spaces with a single space
					_new_whisperer_name = Regex.Replace (_new_whisperer_name, @"^\s+|\s+$", " ");					
				}
			}

			#region AUButtonListener implementation

			public void OnButtonDown(AUButton button)
			{
			}
			
			public void OnButtonUp(AUButton button)
			{
				switch(button.name) 
				{
					case "Button First Add":
						button.GetComponent<AULayer>().opacity = 0;
						Debug.Log ("Adding first whisperer");
						_page_state = page_state.page_state_add_whisperer;	
						break;
					
					case "Button Close Popup":
						_enter_name_popup.GetComponent<AULayer> ().opacity = 0;
				
						// Closing the entry popup with no sets leaves the page, because the list
						// view would be empty.
						if (_whisperersViewObject.whisperersCount () == 0) {
								BornScene.ChangeScene ("BrimeNiaPage00_Cover");
						} else {
								_page_state = page_state.page_state_show_whisperers;
						}
						break;
					
					case "Button Close Popup 2":
						_name_exist_popup.opacity = 0;
						_page_state = page_state.page_state_add_whisperer;
						break;
						
					case "Button Add Done" :
							// Trim entered name
							// Removing extra spacees and special character at beginning and end of string
							_new_whisperer_name = _new_whisperer_name.Trim ();
					
							// An empty name leaves the page in the add state with the popup still
							// open.
							if (_new_whisperer_name == string.Empty) {
									Debug.Log ("Empty whisperer name");
									return;
							}
				
							// An existing directory means the name is taken, and the rename popup
							// is shown instead.
							if (Directory.Exists (_whisperersViewObject.AudiosDirPath + "/" + _new_whisperer_name)) {
									Debug.Log ("Whisperer name exists .. Rename");
									_page_state = page_state.page_state_show_popup;
									return;
										
							} else {
							
									// Create directory
									Directory.CreateDirectory (_whisperersViewObject.AudiosDirPath + "/" + _new_whisperer_name);
					
									Debug.Log ("Creating new reader: " + _new_whisperer_name);
					
									_whisperersViewObject.AddWhispererSet (_new_whisperer_name);
	
				
									// Hide enter name popup
									_enter_name_popup.GetComponent<AULayer>().opacity = 0;
					
									// Show whisperers
									_page_state = page_state.page_state_show_whisperers;
							}
							break;
					
					case "Button Add":
							Debug.Log ("Adding new whisperer");
					
							// At 10 sets the button does nothing, and the page stays on the list.
							if (_whisperersViewObject.whisperersCount () >= _max_whisperers_count) 
							{
									Debug.Log ("Max whisperers count reached");	
							}
							else 
							{
									_new_whisperer_name = string.Empty;
									_page_state = page_state.page_state_add_whisperer;
							}
						break;
						
					case "Button Delete":						
							_page_state = page_state.page_state_delete_whisperer;
						break;
						
					case "Button Delete Yes":
							Debug.Log ("Deleting current reader");
						
							// Deletes the set that the view currently shows, by its name.
							_whisperersViewObject.DeleteWhispererSet(_whisperersViewObject.CurrentAudioLayer.Name);
						
							_delete_popup.GetComponent<AULayer>().opacity = 0;
					
							// display
							if (_whisperersViewObject.isWhispererSetsEmpty ()) {
				
									_page_state = page_state.page_state_add_whisperer;
							}
							else {
									_page_state = page_state.page_state_show_whisperers;
							}
						break;
						
					case "Button Delete No":
							_delete_popup.GetComponent<AULayer>().opacity = 0;
							_page_state = page_state.page_state_show_whisperers;
						break;
						
					case "Button Done":
						Debug.Log ("Done!");
						
						// Stores the name of the set currently shown in the view as the chosen
						// one.
						PersonalizationData.Instance.SaveCurrentMoonWhisperer(_whisperersViewObject.CurrentAudioLayer.Name);
						
						BornScene.ChangeScene ("BrimeNiaPage00_Cover");
						break;
				}
			}


		#endregion
	
		public List<AudioLayer> getWhisperers()
		{
				return _whisperersViewObject.GetWhisperers ();
		}
	}
}
