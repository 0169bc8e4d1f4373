using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

/*
 * Testing and proof of concept code for loading in external sources like personalized name files and user images.  
 */
namespace Calmenia.BookEngine.Born
{
	public class PersonalizationTest : MonoBehaviour, AUButtonListener {
		
		/// <summary>
		/// The page index picks the per-page reader and whisperer audio. It is read only in Start,
		/// so those paths stay fixed for page 1.
		/// </summary>
		private int _current_page_index = 1;
		
		private String _current_custom_reader_audio = "null";
		private String _current_moon_whisperer_audio = "null";
		

		private PersonalizationData _book_personalization_data;
		private String _child_name;
		private String _name_audio_file;
		private String _user_image_file;
		private AUSprite _user_image_sprite;
		
		// Use this for initialization
		void Start () {
			
			_book_personalization_data = new PersonalizationData();
			_child_name = _book_personalization_data.ChildName;
			_name_audio_file = _book_personalization_data.NameAudioFilepath;
			
			
			_current_custom_reader_audio = _book_personalization_data.GetCustomReaderAudio(_current_page_index);
			_current_moon_whisperer_audio = _book_personalization_data.GetMoonWhispererAudio(_current_page_index);
			
			_user_image_file = _book_personalization_data.UserImageFilepath;
			
			
			Debug.Log("Child name: " + _child_name);
			Debug.Log("Audio file: " + _name_audio_file);
			Debug.Log("Custom Reader Audio file: " + _current_custom_reader_audio);
			Debug.Log("Moon Whisperer Audio file: " + _current_moon_whisperer_audio);
			
			
			Debug.Log("User Image: " + _user_image_file);
			
			
			// The name audio is preloaded only when its file exists. The image below is checked
			// only for null, so a missing image file shows up as a WWW error log instead.
			if (System.IO.File.Exists(_name_audio_file))
			{	
				String audio_url = "file://" + _name_audio_file;
				StartCoroutine(loadAudioClip(audio_url));
			}
			// A scene object named exactly "User Image Sprite" must exist, or this line fails with
			// a null reference.
			_user_image_sprite = GameObject.Find("User Image Sprite").GetComponent<AUSprite>();
			if (_user_image_file != null)
			{
				String image_url = "file://" + _user_image_file;
				StartCoroutine(loadImageToSprite(image_url, _user_image_sprite));
			}
		}
		
		// Update is called once per frame
		void Update () {
		
			
		}
		
		
		public void OnButtonDown(AUButton button) 
		{
			String audio_file = null;
			switch(button.name)
			{
				case "Play Button":
					audio_file = "file://" + _name_audio_file;
					break;
				case "Custom Reader":
					audio_file = "file://" + _current_custom_reader_audio;
					break;
				case "Moon Whisperer":
					audio_file = "file://" + _current_moon_whisperer_audio;
					break;
				default:
					break;
			}

			
			// Unrecognised button names leave audio_file null, so they replay the current clip
			// without loading anything.
			if (audio_file != null)
				StartCoroutine(loadAndPlayAudioClip(audio_file));
			else
				this.audio.Play();
		}
		
		private IEnumerator loadAndPlayAudioClip(string path)
		{
			// Waiting on the nested coroutine makes Play start only after the clip is assigned. If
			// the load fails, the previous clip plays.
			yield return StartCoroutine(loadAudioClip(path));
			this.audio.Play();
		}
		
		// Callbacks for AUButtons to implement AUButtonListener
		public void OnButtonUp(AUButton button)	{ }
		
		public IEnumerator loadAudioClip(string path)
		{
			WWW w = new WWW(path);
			yield return w;
			if(w.error == null){
				Debug.Log("Loading audio clip succesful for: " + path);
				this.audio.clip = w.GetAudioClip(false);
			}else{
				Debug.Log("Error: " + w.error);
			}
		}
		
		public IEnumerator loadImageToSprite(string path, AUSprite sprite)
		{
			WWW w = new WWW(path);
			yield return w;
			if(w.error == null){
				Debug.Log("Loading image succesful for: " + path);
				// The sprite's old texture is destroyed before it is replaced, so repeated loads
				// do not pile up textures.
				if (sprite.texture != null)
					Destroy (sprite.texture);
				sprite.texture = w.texture;
			}else{
				Debug.Log("Error: " + w.error);
			}
		}
	}
	
}
