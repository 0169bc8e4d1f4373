/*
 * Lays out a block of text as one TextMesh object per token and highlights those tokens in time
 * with a voice-over clip. Config records the text and timing pairs and starts asynchronous loads
 * of two shared prefabs and the block's own audio; whichever load finishes last runs Layout, marks
 * the block configured and tells the listener. Play, Pause and Stop drive a small state machine
 * that Update reads each frame, comparing elapsed audio time with each chunk's window to turn the
 * matching word red and restore it afterwards. Touches on word objects stop playback and are
 * forwarded to the listener, while a touch on the shared repeat button restarts the voice-over.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Calmenia.BookEngine.ChalkBox
{
	[AddComponentMenu("Calmenia/AU TextBlock")]
	/// Widget for AU Layer
    [RequireComponent(typeof(AULayer))]
    public class AUTextBlock : MonoBehaviour, AUTouchListener
    {
        /// <summary>
        /// States for TextBlock
        /// </summary>
        public enum states { stateIdle, statePaused, statePlayingText, statePlayingWord };
        
        #region Private Fields
        /// <summary>
        /// Set once ResourceLoaded has laid out the words; Update does nothing until then.
        /// </summary>
        bool _configured = false;
        Vector3 _textBlockAnchorPosition;
        string _textBlockText;
        string _textAudioFilename;
        string _wordAudioFilenamePrefix;
        /// <summary>
        /// Length in seconds of the loaded voice-over clip; stays 0 until the clip arrives.
        /// </summary>
        public float _voAudioLength = 0.0f;
        AudioClip _voAudio;
        /// <summary>
        /// Widest right edge reached by any line in Layout; Layout only raises it and does not
        /// reset it.
        /// </summary>
        float _textBlockLowerRightX;
        /// <summary>
        /// Final y offset after the last line; zero or negative, since Layout moves y downward line
        /// by line.
        /// </summary>
        float _textBlockLowerRightY;
        public bool panned;
        public int panning;
        /// <summary>
        /// Index into _textChunks of the chunk Update is currently timing.
        /// </summary>
        int _hilightedChunkIdx = 0;
        /// <summary>
        /// Index into _textBlockWord of the entry for the current chunk; it runs ahead of the chunk
        /// index because space and punctuation entries are skipped.
        /// </summary>
        int _highlightedWordIdx = 0;
        /// <summary>
        /// True once the skip over filler entries has been done for the current chunk, so Update
        /// does not repeat it every frame.
        /// </summary>
        bool _isNextWordFound;

        float _replayButtonFadeDuration;
        float _replayButtonWaitTime;

        /// <summary>
        /// Every token object created by Layout, in text order, including space, punctuation and
        /// hyphen entries.
        /// </summary>
        List<GameObject> _textBlockWord;

        /// Prefab for drawing text
        static private string _textBlockWordPrefabName = "Prefabs/au_TextBlockWord_Prefab";
        /// <summary>
        /// Shared by all text blocks; the flag below keeps a second block from requesting the same
        /// load while the first is in flight.
        /// </summary>
        static private  GameObject _textBlockWordPrefab = null;
        static private bool _textBlockWordPrefabLoadRequested = false;

        /// Button Prefab for drawing repeat button
        static private string _textBlockRepeatButtonPrefabName = "Prefabs/au_TextBlockRepeatButton_Prefab";
        static private GameObject _textBlockRepeatButtonPrefab;
        /// <summary>
        /// Single repeat button shared by every text block; ConfigRepeatButton moves it under
        /// whichever block called last.
        /// </summary>
        static private GameObject _textBlockRepeatButtonInstant= null;
        static private bool _textBlockRepeatButtonLoadRequested = false;

        /// Text blocks configured before both shared prefabs have loaded
        static private List<AUTextBlock> _blocksWaitingForPrefabs = new List<AUTextBlock>();
        #endregion

        #region Variables for Sync control
        /// <summary>
        /// Time.time at which the voice-over counts as having started; Update subtracts it to get
        /// the playback position.
        /// </summary>
        float _voStartTime = 0.0f;
        /// <summary>
        /// Time.time of the last Stop; OnLayerTouchBegan ignores touches within one second after
        /// it.
        /// </summary>
        float _timeMarker = 0.0f;
        /// <summary>
        /// Set by a touch that began while idle; Update clears it one real-time second later.
        /// </summary>
        bool _touching = false;
        float _touchBeginTime;
        /// <summary>
        /// True only when Pause interrupted the voice-over, so Play knows to resume rather than
        /// restart.
        /// </summary>
        bool _pausedDuringText = false;
        #endregion Variables for Sync control

        #region Private Fields
        GameObject _currentWord;
        AudioSource _audioSource;
        AUTextBlockListener _listener;

        public states _state = states.stateIdle;
        /// <summary>
        /// Set before a repeat-button restart so the Stop it triggers clears the flag instead of
        /// reporting voiceoverStopped.
        /// </summary>
        bool _isReplayed = false;

        /// <summary>
        /// Sturucture for text highlighting sync
        /// Maintains a list of words (TextMesh)  which are to be highlighted,
        /// each with starting, ending time points
        /// </summary>
        public struct textChunk 
        {
            /// <summary>
            /// Config fills this with the syncData offset of the pair's first value, so successive
            /// chunks get 0, 2, 4 and so on.
            /// </summary>
            public  int index; // Total index of Text Block Words
            /// Word to be highlighted
            public string word;
            /// Starting point of height light (in sec)
	        public float    t_begin;
            /// End point of heigh light
	        public float    t_end;

            /// Color to highlight the text
            public Color    color;
        };
        #endregion Private Field

        /// <summary>
        /// List of Text chunks
        /// </summary>
        /// 
        List<textChunk> _textChunks;
        /// <summary>
        /// Number of _textBlockWord entries each line produced, in line order; SetTextAlignMent
        /// walks the entries with it. An empty line records 0.
        /// </summary>
        List<int> _lineBreaks = new List<int>();
        #region Public Methods
        /// <summary>
        /// Size of Text Block
        /// Calculated while displaying text
        /// </summary>
        /// <value>Vector3(X,Y,Z)</value>
        public Vector3 textBlockSize
        {
            get 
            {
                // Returns the lower-right Y negated so the height comes out positive; the setter
                // stores value[1] as given, so setting (200, 80) reads back as (200, -80).
                return new Vector3(_textBlockLowerRightX, -_textBlockLowerRightY, 0);
            }
            set 
            {
                _textBlockLowerRightX = value[0];
                _textBlockLowerRightY = value[1];
            }
        }

        /// <summary>
        /// Opacity of Widget
        /// </summary>
        /// <value>Value between 0.0 -1.0</value>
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

        /// <summary>
        /// Provides callback to TextBlock user implemented in AUTextBlockListener
        /// </summary>
        /// <param name="l">instance of AUTextBlockListener </param>
        public void SetListener(AUTextBlockListener l)
        {
            _listener = l;
        }
        #endregion Public Methods

        /// <summary>
        /// Configuration Method of AUTextBlock
        /// </summary>
        /// <param name="textBlockAnchorPosition">Left, Top corner of the Text Block, range from 0 to 1024</param>
        /// <param name="textBlock">String contains text to be displayed</param>
        /// <param name="syncData">Timestamps of time points for highlighting the text</param>
        /// <param name="textAudioFilename">Sound Clip file for Voice Over</param>
        /// <param name="wordAudioFileNamePrefix">Prefix for Sound Files of each word</param>
        /// <param name="prefabTextObj">Prefab of widget to display Text</param>
        /// <param name="prefabButtonObj">Prefab of widget to display Repeat Button</param>
        public void Config(Vector3 textBlockAnchorPosition, string textBlockText, float[] syncData, string textAudioFilename, string wordAudioFilenamePrefix, string prefabTextObj, string prefabButtonObj)
        {
            _textBlockAnchorPosition = textBlockAnchorPosition;
            _textBlockText = textBlockText;
            _textAudioFilename = textAudioFilename;
            _wordAudioFilenamePrefix = wordAudioFilenamePrefix;

            // The prefab fields and load flags are static and shared by every text block; only the
            // first block asks for a load, and every block waiting in _blocksWaitingForPrefabs is
            // passed to ResourceLoaded once the prefabs arrive.
            if ((_textBlockWordPrefab == null || _textBlockRepeatButtonPrefab == null) && !_blocksWaitingForPrefabs.Contains(this))
            {
                _blocksWaitingForPrefabs.Add(this);
            }
            if (_textBlockRepeatButtonLoadRequested == false)
            {
                if (_textBlockRepeatButtonPrefab == null)
                {
                    _textBlockRepeatButtonLoadRequested = true;
                    // The load runs as a coroutine on this block; the callback stores the shared
                    // prefab and then lets PrefabLoaded release the waiting blocks if the word
                    // prefab is present too.
                    AUAssetLoader.LoadResources(new CoroutineManager(this),
                        PageManager.Instance.ResourceAssetBundleURL,
                        1,
                        _textBlockRepeatButtonPrefabName,
                        delegate(UnityEngine.Object val)
                        {
                            _textBlockRepeatButtonPrefab = (GameObject)val;
                            if (_textBlockRepeatButtonPrefab == null)
                            {
                                Debug.LogError("Could not load _textBlockRepeatButtonPrefab");
                            }
                            PrefabLoaded(val);
                        });
                }
            }
            // Resets playback state so a reconfigured block starts idle with a fresh chunk list.
            _touching = false;        
            _textChunks = new List<textChunk>();
            _state = states.stateIdle;
            _audioSource = GetComponent<AudioSource>();

            // Load VO times
            for (int i = 0; i < syncData.Length; i += 2)
            {
                // syncData is read as (begin, end) pairs in seconds, one pair per highlighted
                // word; an odd length throws at syncData[i + 1] on the last pass. For example
                // {0.0, 0.4, 0.5, 1.1} yields two chunks, 0 to 0.4 and 0.5 to 1.1.
                textChunk chunk = new textChunk();
                chunk.index = i;
                chunk.word = null;
                chunk.t_begin = syncData[i + 0];
                chunk.t_end   = syncData[i + 1];
                // Black is the color lolightWord restores a word to unless ColorWordAtIndex stores
                // another one.
                chunk.color = Color.black;
                _textChunks.Add(chunk);
			}
			            			
			// Load text block word prefab
			if (_textBlockWordPrefabLoadRequested == false && _textBlockWordPrefab == null)
            {
                // Requested at most once per run; later blocks rely on the waiting list instead.
                _textBlockWordPrefabLoadRequested = true;
                AUAssetLoader.LoadResources(new CoroutineManager(this),
                        PageManager.Instance.ResourceAssetBundleURL,
                        1,
                        _textBlockWordPrefabName,
                        delegate(UnityEngine.Object val)
                        {
                            _textBlockWordPrefab = (GameObject)val;
                            if (_textBlockWordPrefab == null)
                            {
                                Debug.LogError("Could not instantiate _textBlockWordPrefab.");
                            }
                            PrefabLoaded(val);
                        });
            }

			// load VOAudio
            AUAssetLoader.LoadResources(new CoroutineManager(this),
                   PageManager.Instance.ResourceAssetBundleURL,
                   1,
                   _textAudioFilename,
                    delegate(UnityEngine.Object val)
                    {
                        // Each block loads its own voice-over clip every time Config runs. Either
                        // this callback or PrefabLoaded, whichever comes second, gets past the
                        // readiness test in ResourceLoaded and performs the layout.
                        _voAudio = (AudioClip)val;
                        _voAudioLength = _voAudio.length;
                        ResourceLoaded(val);
                    });     
        }
        
        /// <summary>
        /// Runs after either shared prefab load completes and does nothing until both are present.
        /// It copies and clears the waiting list before calling ResourceLoaded, so each waiting
        /// block is handled once, and a block destroyed meanwhile fails the null test and is
        /// skipped.
        /// </summary>
        private static void PrefabLoaded(UnityEngine.Object val)
        {
            if (_textBlockWordPrefab == null || _textBlockRepeatButtonPrefab == null)
            {
                return;
            }
            List<AUTextBlock> waiting = new List<AUTextBlock>(_blocksWaitingForPrefabs);
            _blocksWaitingForPrefabs.Clear();
            foreach (AUTextBlock block in waiting)
            {
                if (block != null)
                {
                    block.ResourceLoaded(val);
                }
            }
        }

        /// <summary>
        /// Called from the voice-over callback and from PrefabLoaded; it ignores its argument and
        /// proceeds only when the word prefab, the repeat-button prefab and this block's clip are
        /// all set. A block that gets past the test lays out its words, becomes configured and
        /// reports OnConfigDone.
        /// </summary>
        private void ResourceLoaded(UnityEngine.Object obj)
        {                
			if (_textBlockWordPrefab == null || _voAudio == null || _textBlockRepeatButtonPrefab == null)
            {				
                return;
			}
			
			// resource must be loaded
			Layout();

			_configured = true;

			// notify listener
			if (_listener != null)
			{
				_listener.OnConfigDone();
			}
			else
			{
				Debug.LogError("_listener not set for textblock" + this);
			}        
		}
		//-------------------
		/// <summary>
		/// Provide position, where the button is to be placed
		/// </summary>
		/// <param name="buttonPosition">Position of Repeat Button</param>
		public void ConfigRepeatButton(Vector2 buttonPosition)
        {
			// The button object is static, so only the first call from any block instantiates it;
			// later calls reuse it.
			if (_textBlockRepeatButtonInstant == null)
			{
				if (_textBlockRepeatButtonPrefab == null)
				{
					Debug.LogError("Prefab is not loaded");
				}
				
                _textBlockRepeatButtonInstant = (GameObject)Instantiate(_textBlockRepeatButtonPrefab);
                if (_textBlockRepeatButtonInstant == null)
                {
                    Debug.LogError("Could not create the repeat button instant");

                }
		}        
            // Each call re-parents the button to this block's layer and replaces its listeners
            // with this block, so touches on it reach OnLayerTouchEnded here.
            AULayer buttonLayer = _textBlockRepeatButtonInstant.GetComponent<AULayer>();			
			buttonLayer.anchor = AULayer.Anchor.TopLeft;
			buttonLayer.parent = GetComponent<AULayer>();
			buttonLayer.ClearListener();
			buttonLayer.AddListener(this);
            buttonLayer.transform.name = "__replay_button";			
            // Y is given from the top and converted as 768 minus y; for example (100, 700) places
            // the button at local (100, 68, -1).
            _textBlockRepeatButtonInstant.transform.localPosition = new Vector3(buttonPosition.x,768- buttonPosition.y, -1);            
		}        

        /// <summary>
        /// Color a text word at certain position
        /// </summary>
        /// <param name="color">Color to highlight</param>
        /// <param name="index">Position index</param>
        public void ColorWordAtIndex(Color color, int index)
        {
            // Stores the color in the chunk so lolightWord restores this color instead of black
            // when the highlight ends.
            textChunk chunk = _textChunks[index];
            chunk.color = color;
            // Replacing old chunk
            _textChunks[index] = chunk;

            // Maps the chunk index to an entry in _textBlockWord by skipping entries with no ASCII
            // letter or digit, such as spaces and punctuation. With entries The, space, cat and
            // index 1: the first pass steps past The to 1, the second skips the space to 2 and
            // steps past cat to 3, and the decrement lands on 2, cat.
            int wordIndex = 0;
            for (int i = 0; i <= index; i++) {
                /* This is a workaround to handle ' ' which is not part of
                 * the String display object.
                 */
                while (Regex.Replace(_textBlockWord[wordIndex].GetComponent<TextMesh>().text, "[^a-zA-Z0-9]", string.Empty) == string.Empty)
                {
                    wordIndex++;
                }
                wordIndex++;
            }
            if (wordIndex != 0) wordIndex--;
            
            GameObject word = _textBlockWord[wordIndex];
            word.renderer.material.color = color;
            word.GetComponent<TextMesh>().fontStyle = FontStyle.Bold;
            // Each call multiplies the size by 1.1 and truncates, so a 30-point word becomes 33
            // and a second call on it gives 36.
            word.GetComponent<TextMesh>().fontSize = (int)(1.1f * word.GetComponent<TextMesh>().fontSize);
        }

        /// <summary>
        /// Get currect Opacity of widget
        /// </summary>
        /// <returns>opacity value in range (0,1)</returns>
        public float GetOpacity()
        {
            return GetComponent<AULayer>().opacity;
        }

        /// <summary>
        /// Set opacity of Widget
        /// </summary>
        /// <param name="val">opacity value (0,1)</param>
        public void SetOpacity(float val)
        {
            GetComponent<AULayer>().opacity = val;
        }
    
		/// <summary>
		/// Placeholder method
		/// </summary>
		public void Refresh()
        {                        
            
        }

        public void SetReplayButton()
        {

        }

        /// <summary>
        /// Creates one word object per token of each line, placed left to right from the anchor,
        /// and records in _lineBreaks how many objects each line produced. Needs the word prefab,
        /// which ResourceLoaded ensures. Each object is named with a running count and its text,
        /// which keeps names unique within one layout for lolightWord's name match.
        /// </summary>
        public void Layout()
        {
            _textBlockWord = new List<GameObject>();
                                               
            // Words	
            int wordCount = 0;
            int lineBreakCount = 0;             
            float y = 0.0f;
            string[] lines = _textBlockText.Split('\n');           
            // A temporary hyphen object whose width stands in for one character when a token, such
            // as a run of spaces, renders with zero width; it is destroyed at the end.
            GameObject spaceObject = CreateWord("-");
            _lineBreaks.Clear();
            for(int l = 0; l < lines.Length; l++)
            {
                string line = lines[l];
                float x = 0.0f;
                // objSize holds the previous entry's size; each new entry is placed at x plus that
                // width, so entries abut.
                Vector3 objSize = new Vector3(0.0f, 0.0f, 0.0f);
                string[] words = GetWordsFromALine(line);
                foreach (string word in words)
                {
                    // Tokens come from GetWordsFromALine, where word runs stop at a hyphen, so
                    // well-known arrives as well, -, known. A lone - splits into no pieces and
                    // takes the single-entry branch; only a punctuation run such as ,-. splits
                    // into more than one piece.
                    if (word.Contains("-"))
                    {
                        string[] seperatedWords= word.Split(new char[] { '-' }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (seperatedWords.Length > 1) {
                            for (int j = 0; j < seperatedWords.Length; j++)
                            {
                                string insideuWord = seperatedWords[j];
                                wordCount++;

                                GameObject obj = CreateWord(insideuWord);
                                x += objSize.x;

                                obj.transform.position = _textBlockAnchorPosition + new Vector3(x, y, obj.transform.position.z);
                                obj.transform.name = wordCount + "__" + insideuWord;

                                objSize = obj.renderer.bounds.size;
                                _textBlockWord.Add(obj);

                                // Hyphens go between pieces at the piece's right edge minus 4 and
                                // do not advance x or change objSize.
                                if (j < seperatedWords.Length - 1)
                                {
                                    wordCount++;
                                    GameObject hyphen = CreateWord("-");
                                    hyphen.transform.position = _textBlockAnchorPosition + new Vector3(x + objSize.x - 4.0f, y, obj.transform.position.z);
                                    hyphen.transform.name = wordCount + "__" + "-";
                                    _textBlockWord.Add(hyphen);
                                }
                            }
                        }
                        else
                        {
                            wordCount++;

                            GameObject obj = CreateWord(word);
                            x += objSize.x;

                            obj.transform.position = _textBlockAnchorPosition + new Vector3(x, y, obj.transform.position.z);
                            obj.transform.name = wordCount + "__" + word;

                            objSize = obj.renderer.bounds.size;
                            _textBlockWord.Add(obj);
                        }
                    }
                    else
                    {
                        wordCount++;

                        GameObject obj = CreateWord(word);
                        x += objSize.x;

                        obj.transform.position = _textBlockAnchorPosition + new Vector3(x, y, obj.transform.position.z);
                        obj.transform.name = wordCount + "__" + word;

                        // Spaces give a zero-width bound, so their size is the character count
                        // times the hyphen's size: two spaces take twice the hyphen's width. The
                        // whole vector is scaled, so the height is multiplied as well.
                        if (obj.renderer.bounds.size.x > 0.0f)
                        {
                            objSize = obj.renderer.bounds.size;
                        }
                        else
                        {
                            objSize = obj.GetComponent<TextMesh>().text.Length * spaceObject.renderer.bounds.size;
                        }
                        _textBlockWord.Add(obj);
                    }                 
                }

                // Records how many entries this line added; for Hi there that is three: Hi, the
                // space and there.
                _lineBreaks.Add(wordCount - lineBreakCount);
                lineBreakCount = wordCount;

                // An empty line adds an extra 32-unit drop. The test below holds for every line in
                // the loop, so each line also drops by an eighth of its last entry's height, which
                // is 0 for an empty line.
                if (line == System.String.Empty)
                    y -= 32.0f;
                if(l != lines.Length)
                    y -= (objSize.y / 8);

                // Tracks the widest line's right edge, measured from the line's last entry.
                float xRight = x + objSize.x;
                if (_textBlockLowerRightX < xRight)
                    _textBlockLowerRightX = x + objSize.x;
            }
            // y is now zero or negative; textBlockSize negates it to report a positive height.
            _textBlockLowerRightY = y;
            Destroy(spaceObject);
        }

        /// <summary>
        /// Splits a line into consecutive runs of three kinds: punctuation and other symbols,
        /// spaces, and words made of letters, digits and straight or curly apostrophes. Every
        /// character lands in exactly one run, so joining the result gives the line back. For
        /// example don't stop. yields don't, a space, stop and the final period.
        /// </summary>
        private string[] GetWordsFromALine(string line)
        {
            List<string> wordList = new List<string>();
            int start = 0;
            int end = 0;
            int i = 0;
            while (i < line.Length)
            {
                if (!System.Char.IsLetterOrDigit(line[i]) &&  line[i] != '\u2019' && line[i] != '\'' && line[i] != ' ')
                {
                    start = i;
                    while (i < line.Length && (!System.Char.IsLetterOrDigit(line[i]) && line[i] != '\u2019' && line[i] != '\'' && line[i] != ' '))
                    {
                        ++i;
                    }
                    end = i;

                    wordList.Add(line.Substring(start, end-start));
                }
                else if (line[i] == ' ')
                {
                    start = i;

                    while (i < line.Length && line[i] == ' ')
                    {
                        ++i;
                    }

                    end = i;

                    wordList.Add(line.Substring(start, end - start));
                }
                else
                {
                    start = i;
                    while (i < line.Length && (System.Char.IsLetterOrDigit(line[i]) || line[i] == '\u2019' || line[i] == '\''))
                    {
                        ++i;
                    }

                    end = i;
                    wordList.Add(line.Substring(start, end-start));

                    // A word followed by a dot and a letter or digit absorbs that dot and the next
                    // alphanumeric run, once: 3.14 stays one token, 1.2.3 becomes 1.2, . and 3,
                    // and e.g. becomes e.g and a period.
                    if (i < line.Length && line[i] == '.' && i + 1 < line.Length && System.Char.IsLetterOrDigit(line[i + 1]))
                    {
                        start = i;
                        ++i;
                        while (i < line.Length && System.Char.IsLetterOrDigit(line[i]))
                        {
                            ++i;
                        }
                        end = i;

                        wordList[wordList.Count - 1] = wordList[wordList.Count - 1] + line.Substring(start, end - start);
                    }
                }
            }

            
            // Copies the list into an array in the same order.
            int length = wordList.Count;
            string[] words = new string[length];
            length = 0;
            foreach(string word in wordList)
            {
                words[length] = wordList[length];
                length++;
            }

            return words;
        }

        /// <summary>
        /// Must run after Layout, since it reads _lineBreaks and the entries. Center shifts each
        /// line by half its shortfall from the widest line and right by the whole shortfall; any
        /// other string leaves positions alone. With a widest line of 400 and a line of 300, center
        /// moves that line by 50 and right by 100. Shifts add to current positions, so a second
        /// call adds them again.
        /// </summary>
        public void SetTextAlignMent(string alignment)
        {
            int currentWordIdx = 0;
            float maxLineLength = 0;
            for (int i = 0; i < _lineBreaks.Count; ++i)
            {
                // The line width runs from the left edge of its first entry to the right edge of
                // its last. Lines with no entries are skipped.
                if (_lineBreaks[i] == 0) continue;
                float lineLength = _textBlockWord[currentWordIdx + _lineBreaks[i] - 1].transform.localPosition.x + _textBlockWord[currentWordIdx + _lineBreaks[i] - 1].renderer.bounds.size.x - _textBlockWord[currentWordIdx].transform.localPosition.x;
                if (lineLength > maxLineLength)
                {
                    maxLineLength = lineLength;
                }
                currentWordIdx += _lineBreaks[i];
            }

            currentWordIdx = 0;
            if (alignment == "center")
            {
                for (int i = 0; i < _lineBreaks.Count; ++i)
                {
                    if (_lineBreaks[i] == 0) continue;
                    float lineLength = _textBlockWord[currentWordIdx + _lineBreaks[i] - 1].transform.localPosition.x + _textBlockWord[currentWordIdx + _lineBreaks[i] - 1].renderer.bounds.size.x - _textBlockWord[currentWordIdx].transform.localPosition.x;
                    for (int j = currentWordIdx; j < currentWordIdx + _lineBreaks[i]; ++j)
                    {
                        _textBlockWord[j].transform.localPosition = new Vector3(_textBlockWord[j].transform.localPosition.x + (maxLineLength - lineLength)/2, _textBlockWord[j].transform.localPosition.y, _textBlockWord[j].transform.localPosition.z); 
                    }

                    currentWordIdx += _lineBreaks[i];
                }
            }
            else if (alignment == "right")
            {
                for (int i = 0; i < _lineBreaks.Count; ++i)
                {
                    if (_lineBreaks[i] == 0) continue;
                    float lineLength = _textBlockWord[currentWordIdx + _lineBreaks[i] - 1].transform.localPosition.x + _textBlockWord[currentWordIdx + _lineBreaks[i] - 1].renderer.bounds.size.x - _textBlockWord[currentWordIdx].transform.localPosition.x;
                    for (int j = currentWordIdx; j < currentWordIdx + _lineBreaks[i]; ++j)
                    {
                        _textBlockWord[j].transform.localPosition = new Vector3(_textBlockWord[j].transform.localPosition.x + (maxLineLength - lineLength), _textBlockWord[j].transform.localPosition.y, _textBlockWord[j].transform.localPosition.z);
                    }

                    currentWordIdx += _lineBreaks[i];
                }
            }          
        }

        /// <summary>
        /// Instantiates the shared word prefab, attaches it top-left to this block's layer with
        /// this block as touch listener, and sets its text. Returns null when the prefab is not
        /// loaded yet.
        /// </summary>
        private GameObject CreateWord(string word)
        {
            if (_textBlockWordPrefab == null)
            {
                Debug.Log("Want to instantiate word, but prefab is null : " + _textBlockWordPrefab);
                return null;
            }

            GameObject obj = (GameObject)Instantiate(_textBlockWordPrefab);

            if (obj == null)
            {
                Debug.LogError("Instantiating _textBlockWordPrefabFailed = " + obj);
                return null;
            }
            
			AULayer objLayer = obj.GetComponent<AULayer>();
            objLayer.anchor = AULayer.Anchor.TopLeft;
            objLayer.parent = GetComponent<AULayer>();
			objLayer.AddListener(this);
            obj.GetComponent<TextMesh>().text = word;

            return obj;
        }

        /// <summary>
        /// Play Audio and start highlighting words
        /// </summary>
        public void Play()
        {
            // Whatever word a previous word sound left highlighted gets its chunk color back
            // first.
            if (_currentWord != null)
            {
                lolightWord(_currentWord);
                _currentWord = null;
            }

            // Resume path, reached only after a Pause taken during text playback. The clip time is
            // read before Play and written back after it, and the start time is backdated so
            // Update's elapsed time continues: paused at 3.2 s and resumed at Time.time 50 gives a
            // start time of 46.8.
            if (_state == states.statePaused && _pausedDuringText)
            {
                _pausedDuringText = false;
                _state = states.statePlayingText;
                float resumeTime = _audioSource.time;
                _audioSource.Play();
                _audioSource.time = resumeTime;
                _voStartTime = Time.time - resumeTime;
                return;
            }

            // Fresh start: chunk and word indices go back to the first word. A Pause taken while
            // idle also ends up here, so playback starts from the beginning. _voStartTime is only
            // reset when the audio source was not already playing.
            if (_state != states.statePlayingText)
            {
                _state = states.statePlayingText;
                _hilightedChunkIdx = 0;
                _highlightedWordIdx = 0;
                _isNextWordFound = false;
                if (_audioSource.clip != _voAudio) _audioSource.clip = _voAudio;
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
        /// Pause TextBlock
        /// </summary>
        public void Pause()
        {
            // Only text playback pauses the audio; from any other state the block still becomes
            // paused without touching the audio source.
            if (_state == states.statePlayingText)
            {
                _audioSource.Pause();
                _pausedDuringText = true;
            }
            _state = states.statePaused;
        }

        /// <summary>
        /// Stop Voice Over and Highlighting Text
        /// </summary>
        /// <param name="stopAudio">whether need to stop audio file</param>
        public void Stop(bool stopAudio)
        {
            // Clears the resume flag so the next Play restarts from the beginning.
            _pausedDuringText = false;
            if (stopAudio)
            {
                _audioSource.Stop();

				// A replay suppresses the voiceoverStopped callback once; the else branch also
				// runs when there is no listener and just clears the replay flag.
				if (_listener != null && _isReplayed == false)
				{
				    _listener.voiceoverStopped();
				}
				else
				{
                    _isReplayed = false;
				}
            }
            // Restores every entry, filler included, to its chunk color.
            for (int i = 0; i < _textBlockWord.Count; i++)
            {
                lolightWord(_textBlockWord[i]);
            }
            _hilightedChunkIdx = 0;
            _highlightedWordIdx = 0;
            _isNextWordFound = false;
            // Stamps the stop time that OnLayerTouchBegan uses to ignore touches for one second.
            _timeMarker = Time.time;           
            _state = states.stateIdle;

        }

        /// <summary>
        /// Returns if text is finished
        /// </summary>
        /// <returns>true if voice over complete and highlighting of text finished</returns>
        public bool IsFinished()
        {
            // Paused and playing states both count as unfinished.
            if (_state == states.stateIdle)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reset color of one word to original color
        /// </summary>
        /// <param name="word">The word whose color need to be set</param>
        private void lolightWord(GameObject word)
        {
            // Finds the word's chunk by counting entries with ASCII letters or digits before it,
            // matching by object name. For entries 1__The, 2__ and 3__cat, looking up 3__cat
            // counts The, skips the space and stops with index 1. A filler entry is skipped before
            // the name test and so never matches; the count then runs to the total number of
            // words.
            int index = 0;
            for (int i = 0; i < _textBlockWord.Count; i++)
            {
                /* This is a workaround to handle ' ' which is not part of
                 * the String display object.
                 */
                if (Regex.Replace(_textBlockWord[i].GetComponent<TextMesh>().text, "[^a-zA-Z0-9]", string.Empty) == string.Empty)
                {
                    continue;
                }
                if (_textBlockWord[i].name == word.name)
                    break;
                index++;
            }

            // No color change when there is no chunk at that index.
            if (index < _textChunks.Count)
            {
                word.renderer.material.color = _textChunks[index].color;
            }
        }

        /// <summary>
        /// Highlight one particular word - mark RED
        /// </summary>
        /// <param name="word">the word to highlight</param>
        private void hilightWord(GameObject word)
        {
            // Only the material color changes; lolightWord later replaces it with the chunk color.
            word.renderer.material.color = Color.red;
        }

        // Use this for initialization
        void Start()
        {
        }

		void OnDisable()
		{
			// Sets enabled back to true whenever the component is disabled.
			enabled = true;
		}

        // Update is called once per frame
        void Update()
        {
            if (_configured)
            {
                if (_state == states.statePlayingText)
                {
                    // Elapsed time since the voice-over started is compared with the current
                    // chunk's window; at least one chunk is needed. Before t_begin nothing
                    // happens; inside the window the filler entries ahead are skipped once and the
                    // word turns red; past t_end the word gets its color back and both indices
                    // advance by one. With chunks 0 to 0.5 and 0.6 to 1.0, at 0.3 s the first word
                    // is red, at 0.55 s it is restored, and at 0.7 s the space is skipped and the
                    // second word turns red.
                    textChunk chunk = _textChunks[_hilightedChunkIdx];
                    float time = Time.time - _voStartTime;
                    if (time >= chunk.t_begin && time < chunk.t_end)
                    {
                        while (!_isNextWordFound && Regex.Replace(_textBlockWord[_highlightedWordIdx].GetComponent<TextMesh>().text, "[^a-zA-Z0-9]", string.Empty) == string.Empty)
                        {
                            _highlightedWordIdx++;
                        }
                        _isNextWordFound = true;
                        hilightWord(_textBlockWord[_highlightedWordIdx]);
                    }

                    else if (time > chunk.t_end || (time == 0 && _hilightedChunkIdx != 0))
                    {
                        // Elapsed time of exactly 0 on any chunk after the first also takes this
                        // branch and advances.
                        lolightWord(_textBlockWord[_highlightedWordIdx]);
                        _hilightedChunkIdx++;
                        _highlightedWordIdx++;
                        _isNextWordFound = false;
                    }

                    // check if at the end of the playing text
                    if (_hilightedChunkIdx >= _textChunks.Count)
                    {
                        // All chunks consumed: Stop restores every color, returns to idle and
                        // reports voiceoverStopped unless a replay is pending.
                        Stop(true);
                    }
                }

                if (_state == states.statePlayingWord)
                {
                    // end word sound
                    if (_audioSource.isPlaying == false)
                    {
                        // A word sound counts as finished once the audio source stops playing; the
                        // word then gets its chunk color back.
                        lolightWord(_currentWord);
                        _state = states.stateIdle;
                    }
                }

                // ignore touch after voiceover is over
                if (_state == states.stateIdle && _touching == true)
                {
                    // Clears the touch flag one real-time second after a touch that began while
                    // idle.
                    float delta = Time.realtimeSinceStartup - _touchBeginTime;
                    if (delta >= 1.0f)
                    {
                        _touching = false;
                    }
                }
            }
        }

        //=====================================
        //AUTouchListener
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            // Only touches that begin while idle and more than one second after the last Stop are
            // recorded; returns false in every case.
            if (_state == states.stateIdle && Time.time - _timeMarker > 1.0f)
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
			// Here the repeat button is the layer carrying an enabled AUButton. A replay marks
			// _isReplayed so the Stop it runs skips voiceoverStopped, then Play starts from the
			// first word because Stop left the block idle.
			AUButton btn = layer.GetComponent<AUButton>();
			if (btn != null && btn.enabled)
            {               
                _isReplayed = true;                
                Stop(true);
                Play();				
            }
			else
			{
                // Any other touch, such as on a word entry, stops text playback and forwards the
                // touched layer's parent to the listener.
                if (_state == states.statePlayingText)
                {
                    Stop(true);
                }  
                if(_listener != null)
                    _listener.notifyListenerTouchEnded(layer.parent);
			}
            return false;
        }

        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
            // A cancel is handled exactly like an end, including replays and listener
            // notification.
            OnLayerTouchEnded(layer, evt);
        }
        //=====================================
    }
}
