/*
 * Holds a named reader's recording flag, current page index and a map from page name to audio file
 * name.
 */
namespace Calmenia.BookEngine.Born {
	using System.Collections.Generic;
	using UnityEngine;
	
	public class CustomReader {
		private string _name = string.Empty;
		private int _current_page_index;

		private bool _is_any_recording;
		private Dictionary<string, string> _page_audio_map;
		private Dictionary<string, AudioClip> _page_audioclip_map;
		
		public CustomReader(int num_pages, string name) {
			_name = name ;
			// -1 marks that no page has been set yet.
			_current_page_index = -1 ;
			_page_audio_map = new Dictionary<string, string>();
			_is_any_recording = false;
		}
		
		public string ReaderName {
			get { return _name; }
			set { _name = value; }
		}
		
		public bool IsRecording {
			get { return _is_any_recording; }
			set { _is_any_recording = value; }
		}
		
		public int CurrentPageIndex {
			get { return _current_page_index; }
			set { _current_page_index = value; }
		}
		
		~CustomReader() {
			_page_audio_map.Clear();
			_page_audio_map = null;
		}
		
		/// <summary>
		/// This adds a new entry or overwrites the existing one, so setting the same page twice
		/// keeps only the last file.
		/// </summary>
		public void setPageAudio(string page_name, string audio_file) {
			if (_page_audio_map.ContainsKey(page_name)) {
				_page_audio_map[page_name] = audio_file;
			} else {
				_page_audio_map.Add(page_name, audio_file);
			}
		}
		
		/// <summary>
		/// When the page has no entry, this logs a message and returns null, so callers must handle
		/// null.
		/// </summary>
		public string getPageAudio(string page_name) {
			if (_page_audio_map.ContainsKey(page_name)) {
				return _page_audio_map[page_name];
			}
			
			Debug.Log("Not found audio for the page: " + page_name);
			return null;
		}
	}
}
