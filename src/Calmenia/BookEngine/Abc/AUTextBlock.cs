/*
 * Lays out a block of text as one object per word, plays a voiceover clip while highlighting each
 * word in step with timing data, and plays a single word's own clip when that word is tapped.
 * Config must run first: it creates the replay button, parses the sync data into chunks, loads the
 * voiceover and calls Layout, and only then does Update act, since it checks _configured. Update
 * steps through the chunks by time elapsed since Play started the audio and calls Stop after the
 * last one. Touch callbacks from every word layer and from the replay button start word playback
 * or a full replay, or show the replay button after a one-second hold. All of these read and write
 * the shared _state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	[RequireComponent(typeof(AULayer))]
	[AddComponentMenu("Calmenia/AU TextBlock")]
	public class AUTextBlock : MonoBehaviour, AUTouchListener
	{
		/// <summary>
		/// One line of sync data; t_begin and t_end are seconds from the moment Play started the
		/// voiceover, because Update compares them with Time.time minus _voStartTime.
		/// </summary>
		public struct textChunk
		{
			public int index;
			public string word;
			public float t_begin;
			public float t_end;
		};
		
		/// <summary>
		/// statePlayingText covers the full voiceover with highlighting, statePlayingWord covers
		/// one tapped word's clip, and Update moves both back to stateIdle.
		/// </summary>
		public enum states
		{
			stateIdle,
			statePaused,
			statePlayingText,
			statePlayingWord
		};
		
		/// <summary>
		/// Update does nothing until Config has finished, so touches or frames before configuration
		/// have no effect.
		/// </summary>
		private bool _configured = false;

		// === Text Block Stuff === //
		private Vector3 _textBlockAnchorPosition;
		private string _textBlockText;
		private string _textAudioFilename;
		private string _wordAudioFilenamePrefix;
		private string _prefabTextObj;
		/// <summary>
		/// Length in seconds of the loaded voiceover; Play schedules the pan coroutines 16 seconds
		/// before this end.
		/// </summary>
		public float _voAudioLength;
		private AudioClip _voAudio;
		/// <summary>
		/// Extent of the laid-out block measured from the anchor; Layout leaves the Y value
		/// negative because lines grow downward.
		/// </summary>
		private float _textBlockLowerRightX = 0;
		private float _textBlockLowerRightY = 0;
		public bool panned = false;
		/// <summary>
		/// The sign picks the pan direction and zero means no pan; panned keeps the pan from being
		/// scheduled more than once.
		/// </summary>
		public int panning = 0;
		
		// === Replay Button Stuff === //
		private int _hilightedChunkIdx;
		private float _replayButtonFadeDuration;
		private float _replayButtonWaitTime;
		private	List< GameObject > _textBlockWord;
		private GameObject _textBlockRepeatButton;
		/// <summary>
		/// Time.time when the voiceover audio began, the zero point for every chunk's t_begin and
		/// t_end.
		/// </summary>
		private float _voStartTime;
		/// <summary>
		/// Time of the last Stop; OnLayerTouchBegan ignores touches within one second after it.
		/// </summary>
		private float _timeMarker;
		
		// === touch handling logic === //
		private bool _touching = false;
		/// <summary>
		/// Uses realtimeSinceStartup, so the hold and tap durations are measured independently of
		/// Time.time.
		/// </summary>
		private float _touchBeginTime;
        
		// === Word Audio = //
		private exSpriteFont _currentWord;

		// Vo Audio
		private exBitmapFont _currentFont;
		
		private AudioSource _audioSource;
		
		private AUTextBlockListener _listener = null;
		
		/// <summary>
		/// The getter negates Y, so a stored lower-right Y of -80 reads as a height of 80; the
		/// setter writes both components unchanged.
		/// </summary>
		public Vector3 textBlockSize
		{
			get
			{
				return new Vector3(_textBlockLowerRightX, -_textBlockLowerRightY, 0);
			}
			
			set
			{
				_textBlockLowerRightX = value[0];
				_textBlockLowerRightY = value[1];
			}
		}
		
		public AUTextBlockListener listener
		{
			get
			{
				return _listener;
			}
			
			set
			{
				_listener = value;
			}
		}
		
		public float opacity
		{
			get
			{
				return GetComponent<AULayer>().opacity;
			}
			
			set
			{
				GetComponent<AULayer>().opacity = value;
			}
		}
		
		private List <textChunk> _textChunks;
		public states _state = states.stateIdle;

		/// <summary>
		/// The order matters: the replay button must exist before HideReplayButton and before
		/// Layout positions it, and Layout needs _textBlockText and _prefabTextObj already stored.
		/// </summary>
		public	void Config(Vector3 textBlockAnchorPosition, string textBlockText,
							string syncData,
							string textAudioFilename, string wordAudioFilenamePrefix,
							string prefabTextObj, 
							string prefabButtonObj)
		{	
			// configure
			_textBlockAnchorPosition = textBlockAnchorPosition;
			_textBlockText = textBlockText;
			_textAudioFilename = textAudioFilename;
			_wordAudioFilenamePrefix = wordAudioFilenamePrefix;
			_prefabTextObj = prefabTextObj;
			
			// Create Replay Button
			GameObject prefabReplayButton = (GameObject)Resources.Load(prefabButtonObj);
		 	_textBlockRepeatButton = (GameObject)Instantiate(prefabReplayButton);
			AULayer layer = _textBlockRepeatButton.GetComponent<AULayer>();
            layer.parent = GetComponent<AULayer>();
			// Registering this object as the button's listener routes its taps to
			// OnLayerTouchEnded, where the AUButton branch replays the text.
			layer.AddListener(this);
			layer.transform.name = "__replay_button";

			HideReplayButton();
			_touching = false;

			// Create Text Chunks
			_textChunks = new List<textChunk>();
			
			_state = states.stateIdle;

			_audioSource = GetComponent <AudioSource>();

			// Each line must read "word begin end", separated by spaces. A blank line or a line
			// with fewer than three fields throws, and float.Parse uses the invariant culture.
			string [] syncDataEntries = syncData.Split('\n');
			for (int d = 0; d < syncDataEntries.Length; d++)
			{
				string [] tempStrings = syncDataEntries[d].Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
				textChunk tempTextChunk = new textChunk();
				// The chunk index is the line number, and Update uses the same index into
				// _textBlockWord, so the n-th chunk pairs with the n-th object Layout creates,
				// dash objects included.
				tempTextChunk.index = d;
				tempTextChunk.word = tempStrings[0];
				tempTextChunk.t_begin = float.Parse(tempStrings[1], CultureInfo.InvariantCulture);
				tempTextChunk.t_end = float.Parse(tempStrings[2], CultureInfo.InvariantCulture);

				_textChunks.Add(tempTextChunk);
			}
			

			_voAudio = (AudioClip)Resources.Load(_textAudioFilename);
			_voAudioLength = _voAudio.length;
			
			Layout();
			
			_configured = true;
		}

		public void ShowReplayButton()
		{
			_textBlockRepeatButton.GetComponent<AULayer>().opacity = 1.0f;
			
		}
		
		public void HideReplayButton()
		{
			_textBlockRepeatButton.GetComponent<AULayer>().opacity = 0.0f;
		}
		
		public float GetOpacity()
		{
			return GetComponent<AULayer>().opacity;
		}
		
		public void SetOpacity(float val)
		{
			GetComponent<AULayer>().opacity = val;
		}
		
		public void Refresh()
		{
		}
	
		public	void SetReplayButton()
		{
		}
		
		/// <summary>
		/// Each word is placed at the anchor plus the accumulated width, where the previous word's
		/// bounds width is added before placing, so the first word sits at x 0; with widths 40 and
		/// 30 the second word goes to x 40 and the line measures 70.
		/// </summary>
		public	void Layout()
		{
			/* Create a Word Layer/Obj for each word in _textBlockText parameter */
			_textBlockWord = new List<GameObject>();

			// create some temp variables
			int wordCount = 0;
			// The first line starts 15 units below the anchor.
			float lineHeight = -15f;

			// Load the regular font
			_currentFont = (exBitmapFont)Resources.Load("Fonts/FuturaLTLight_17_regular");

			// Split the text block up into sentences
			string[] text_lines = _textBlockText.Split('\n');
			for (int i = 0; i < text_lines.Length; i++) 
			{
				string line = text_lines[i];
				// Get the width of this line of text
				float line_width = 0f;

				// Get the height of the previous sentence
				Vector3 sentence_size = new  Vector3(0,0,0);

				// Split the sentence up into words
				string[] words = line.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
				foreach (string word in words) 
				{
					// A hyphenated word becomes one object per part plus a "-" object placed 4
					// units left of that part's right edge; the dash does not update
					// sentence_size, so in "well-known" the part "known" starts right after
					// "well". A word whose split yields only one part, such as "word-", stays a
					// single object with its dash.
					if (word.Contains("-"))
					{
						string[] words_with_dashes = word.Split(new char[] {'-'}, StringSplitOptions.RemoveEmptyEntries);
						if (words_with_dashes.Length > 1)
						{
							for (int j = 0; j < words_with_dashes.Length; j++)
							{
								string dashWord = words_with_dashes[j];
								wordCount++;

								GameObject wordObj = CreateWord(dashWord);

								line_width += sentence_size.x;
								wordObj.transform.position = _textBlockAnchorPosition + new Vector3(line_width, lineHeight, wordObj.transform.position.z);
								wordObj.name = wordCount + "__" + dashWord;
								sentence_size = wordObj.renderer.bounds.size;
								_textBlockWord.Add(wordObj);

								if (j < words_with_dashes.Length - 1)
								{
									wordCount++;
									GameObject dashObj = CreateWord("-");
									dashObj.transform.position = _textBlockAnchorPosition + new Vector3(line_width + sentence_size.x - 4, lineHeight, wordObj.transform.position.z); 
									dashObj.name = wordCount + "__-";
									_textBlockWord.Add(dashObj);
								}
							}
						}
						else
						{
							wordCount++;
							GameObject wordObj = CreateWord(word);

							line_width += sentence_size.x;
							wordObj.transform.position = _textBlockAnchorPosition + new Vector3(line_width, lineHeight, wordObj.transform.position.z);
							wordObj.name = wordCount + "__" + word;
							sentence_size = wordObj.renderer.bounds.size;
							_textBlockWord.Add(wordObj);
						}
					}
					else
					{
						wordCount++;
						GameObject wordObj = CreateWord(word);

						line_width += sentence_size.x;
						wordObj.transform.position = _textBlockAnchorPosition + new Vector3(line_width, lineHeight, wordObj.transform.position.z);
						wordObj.name = wordCount + "__" + word;
						sentence_size = wordObj.renderer.bounds.size;
						_textBlockWord.Add(wordObj);
					}

				}

				// An empty line adds an extra 32-unit gap; its sentence_size is still zero, so the
				// height step below adds nothing.
				if (line == string.Empty)
				{
					lineHeight -= 32;
				}

				// Moves down by the height of the line's last word, except after the final line,
				// so the block's bottom is the last line's baseline.
				if (i != text_lines.Length - 1)
				{
					lineHeight -= sentence_size.y;
				}

				// Calculate the width of the text block
				float newWidth = line_width + sentence_size.x;
				if (_textBlockLowerRightX < newWidth)
					_textBlockLowerRightX = line_width + sentence_size.x;
			}

			// The bottom edge is the final line position, which textBlockSize later reports as a
			// positive height.
			_textBlockLowerRightY = lineHeight;
			
			// Places the replay button 25 units left of and 20 units below the block's lower-right
			// corner.
			_textBlockRepeatButton.transform.position = _textBlockAnchorPosition + 
				new Vector3(_textBlockLowerRightX - 25, _textBlockLowerRightY -20, _textBlockRepeatButton.transform.position.z);
		}
		
		/// <summary>
		/// A leading tag switches _currentFont and is stripped; since the font is a field, the
		/// choice carries over to the following words until another tag, and Layout resets it to
		/// regular before the first word.
		/// </summary>
		private GameObject CreateWord(string word)
		{
			GameObject prefabTextObj = (GameObject)Resources.Load(_prefabTextObj);

			GameObject obj = (GameObject)Instantiate(prefabTextObj);
            AULayer layer = obj.GetComponent<AULayer>();
            layer.parent = GetComponent<AULayer>();
			layer.AddListener(this);

			if (word.StartsWith("<r>"))
			{
				_currentFont = (exBitmapFont)Resources.Load("Fonts/FuturaLTLight_17_regular");
				word = word.Substring(3, word.Length - 3);
			}
			else if (word.StartsWith("<i>"))
			{
				_currentFont = (exBitmapFont)Resources.Load("Fonts/FuturaLTLight_17_italics");
				word = word.Substring(3, word.Length - 3);
			}
			else if (word.StartsWith("<b>"))
			{
				_currentFont = (exBitmapFont)Resources.Load("Fonts/FuturaLTMedium_17_regular");
				word = word.Substring(3, word.Length - 3);
			}
			else if (word.StartsWith("<l>"))
			{
				_currentFont = (exBitmapFont)Resources.Load("Fonts/FuturaLTMedium_20_regular");
				word = word.Substring(3, word.Length - 3);
			}

			obj.GetComponent<exSpriteFont>().fontInfo = _currentFont;
			// The trailing space is part of the text, so each word's bounds include the gap before
			// the next word.
			obj.GetComponent<exSpriteFont>().text = word + " ";

			// check for the character's name in the string and replace it with the player's name
			if (PlayerPrefs.GetInt("PersonalizationEnabled") == 1 && PlayerPrefs.HasKey("Name"))
			{
				int nameIndex = word.IndexOf("Chrissie");
				
				if (nameIndex != -1)
				{
					obj.GetComponent<exSpriteFont>().text = word.Substring(0, nameIndex) + PlayerPrefs.GetString("Name") + word.Substring(nameIndex + 8, word.Length - nameIndex - 8) + " ";
				}
			}

			obj.GetComponent<exSpriteFont>().Commit();	
	
			return obj;
		}

		public IEnumerator PanRight(float delay)
		{
			yield return new WaitForSeconds(delay);
			if (_state == states.statePlayingText)
			{

			}
		}

		public IEnumerator PanLeft(float delay)
		{
			yield return new WaitForSeconds(delay);
			if (_state == states.statePlayingText)
			{

			}
		}

		// Playback Control
		public	void Play()
		{
			// clean up highlighting from a word
			if (_currentWord != null)
			{
				lolightWord(_currentWord);
				_currentWord = null;
			}

			// A call made while the text is already playing changes nothing, so repeated taps do
			// not restart the voiceover.
			if (_state != states.statePlayingText)
			{
				_state = states.statePlayingText;
				HideReplayButton();

				_hilightedChunkIdx = 0;

				// The clip is reassigned because word taps replace the source's clip with a word
				// clip.
				if (_audioSource.clip != _voAudio)
				{
					_audioSource.clip = _voAudio;
				}

				// determine if we need to pan
				if (panned == false && panning != 0)
				{
					if (panning > 0)
					{
						StartCoroutine(PanRight(_voAudioLength - 16f));
					}
					else if (panning < 0)
					{
						StartCoroutine(PanLeft(_voAudioLength - 16f));
					}

					panned = true;
				}
				// _voStartTime is set only here, so chunk timing counts from the moment the audio
				// actually starts.
				if (!_audioSource.isPlaying)
				{
					_audioSource.Play();
					_voStartTime = Time.time;
					_state = states.statePlayingText;
				}

				if (_listener != null)
				{
					_listener.voiceoverStarted();
				}
			}
		}

		/// <summary>
		/// AudioSource.Stop rewinds the clip, and Play resets the chunk index, so a later Play
		/// starts the voiceover from the beginning.
		/// </summary>
		public	void Pause()
		{
			_audioSource.Stop();
			_state = states.statePaused;
		}
		
		/// <summary>
		/// With stopAudio false the audio keeps running and the listener is not told; the
		/// highlights are cleared and the touch cooldown restarts in both cases.
		/// </summary>
		public	void Stop(bool stopAudio = true)
		{
			if (stopAudio)
			{
				_audioSource.Stop();

				if (_listener != null)
				{
					_listener.voiceoverStopped();
				}
			}

			for (int i = 0; i < _textChunks.Count; i++)
			{
			    lolightWord(_textBlockWord[i].GetComponent<exSpriteFont>());
			}

			_hilightedChunkIdx = 0;
			_timeMarker = Time.time;
			_state = states.stateIdle;
        }
		
		/// <summary>
		/// Hides the replay button as a side effect whenever it reports the block idle.
		/// </summary>
		public bool IsFinished()
		{
			if (_state == states.stateIdle)
			{
				HideReplayButton();
				return true;				
			}

			return false;
		}
	
		private void lolightWord(exSpriteFont word)
		{
			word.topColor = Color.black;
			word.botColor = Color.black;
		}

		private void hilightWord(exSpriteFont word)
		{
			word.topColor = Color.red;
			word.botColor = Color.red;
		}
	
	    void Start() 
		{
			
		}
		
		void OnDisable()
		{
			// Sets enabled back to true immediately when the component is disabled.
			enabled = true;
		}
		
		void Update() 
		{
			if (_configured)
			{
				if (_state == states.statePlayingText)
				{
					float effectiveTime = Time.time - _voStartTime;
					
					// At most one chunk advances per frame: with t_begin 1.2 and t_end 1.6 the
					// word is red at 1.3, and at 1.7 it turns black and the next chunk is tested
					// on the next frame.
					textChunk chunk = _textChunks[_hilightedChunkIdx];
					if (effectiveTime >= chunk.t_begin && effectiveTime < chunk.t_end)
                    {
                        // chunk playing, highlight
                        hilightWord(_textBlockWord[_hilightedChunkIdx].GetComponent<exSpriteFont>());
                    }
                    else if (effectiveTime > chunk.t_end || (effectiveTime == 0 && _hilightedChunkIdx != 0)) // (_hilightedChunkIdx != 0) to force evaluation after first chunk is played out
                    {   
                        // chunk is done - unhighlight it
                        lolightWord(_textBlockWord[_hilightedChunkIdx].GetComponent<exSpriteFont>());
						_hilightedChunkIdx++;
                   	}

					// watch for end of audio
					if (_hilightedChunkIdx >= _textChunks.Count)
					{
						Stop();
						
						if (_listener != null)
						{
							_listener.voiceoverStopped();					
						}
					}
				}

				// A tapped word's playback ends when its clip stops, which returns the block to
				// idle.
				if (_state == states.statePlayingWord && !_audioSource.isPlaying)
				{
					lolightWord(_currentWord);
					_state = states.stateIdle;
				}
				
				// show replay button when touch is detected
				if (_state == states.stateIdle && _touching)
				{
					// A touch held for at least one second while idle reveals the replay button
					// and ends the touch, so the release no longer counts as a tap.
					float timeElapsed = Time.realtimeSinceStartup - _touchBeginTime;
					if (timeElapsed >= 1.0f)
					{
						_touching = false;
						ShowReplayButton();
					}
				}
			}
		}

        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) 
		{
			if (_state == states.stateIdle && (Time.time - _timeMarker) > 1f)
			{
				_touching = true;
				_touchBeginTime = Time.realtimeSinceStartup;
			}
			
            return false;
        }
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            return false;
        }

        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) 
		{

			if (_touching)
			{
				_touching = false;
				
				// replay full text snipit
				float timeElapsed = Time.realtimeSinceStartup - _touchBeginTime;
				// Only a tap shorter than one second on an idle, fully opaque block plays
				// anything.
				if ((timeElapsed < 1.0f) && (_state == states.stateIdle) && opacity == 1f)
				{
                    _currentWord = layer.GetComponent<exSpriteFont>();
                    AUButton button = layer.GetComponent<AUButton>();

					if (_currentWord != null)
					{
                        // The word text becomes a resource name: a curly apostrophe turns
                        // straight, the text is lowercased, and everything except letters, digits
                        // and apostrophes is removed, so "Don’t " becomes "don't"; the next step
                        // also strips leading apostrophes, so "'tis" becomes "tis".
                        string word = _currentWord.text.Replace("’", "'");
                        word = Regex.Replace(word.ToLower(), "[^A-Za-z0-9']", string.Empty);
                        word = Regex.Replace(word, "^[^a-zA-Z0-9]+", string.Empty);
						
						string soundDir = "Audio/Words/" + _wordAudioFilenamePrefix + word;
						AudioClip audio = (AudioClip)Resources.Load(soundDir);
						// If no clip exists under that name, the tap does nothing and the state
						// stays idle.
						if (audio != null)
						{
							_state = states.statePlayingWord;
							HideReplayButton();
							hilightWord(_currentWord);
		
							_audioSource.clip = audio;
							_audioSource.Play();
						}
					}
                    else if (button != null)
                    {
                        HideReplayButton();
                        Play();
                    }
				}
			}		

            return false;
        }

        /// <summary>
        /// A cancelled touch is handled like a release, so a short cancelled tap can still trigger
        /// playback.
        /// </summary>
        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
            OnLayerTouchEnded(layer, evt);
        }
    }
}
