/*
 * Builds a book page's text as one TextMesh object per word, word group or punctuation run, and
 * plays it back either with timed highlighting or word by word on taps. currPageLoadStringAudio
 * (through createText) or createCustomText is called once per text block, in block order. Block 0
 * destroys the previous page's objects, and later calls append to textObjList, text_color_list,
 * is_text_custom and the token audio paths, all in one shared order. loadAllAudio fills audioList
 * and is_audio_custom per phase and block. autoReadBook steps a TimeCounter state machine only
 * after both text and audio are loaded, and screenPosition handles taps.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Sound is played through the AudioSource on this script's own GameObject (base.audio and
/// gameObject.audio), so that component must sit alongside the script.
/// </summary>
public class textScript : MonoBehaviour {
	public GameObject PageFlipScriptGameCode;
	/// <summary>
	/// Source of the book configuration, the current page and phase indices, readMyself,
	/// customization_mode and the text and audio customization modes read throughout.
	/// </summary>
	public PageFlipScript PageFlpScrptObject;
	public TouchMovement touchMovementObject;
	/// <summary>
	/// textPrefab is instantiated once per token and once for each layout-measuring object.
	/// textBlockPrefab is instantiated once per text block, as the parent of that block's token
	/// objects.
	/// </summary>
	public GameObject textPrefab;
	public GameObject textBlockPrefab;
	public GameObject strokeText;
	/// <summary>
	/// Centre used by rotateTextBlock. createText sets it only for the anchor points object(0%, 0%)
	/// and object(50%, 50%); for other anchors it keeps the value from an earlier block.
	/// </summary>
	private Vector2 tb_pivot;
	
	public string[] str;
	public AudioClip currPageAutoReadSound;
	public string[] currPage_textline_words_group;
	/// <summary>
	/// Audio path for each token, in textObjList order, filled by currPageLoadStringAudio.
	/// highlightWord indexes it with the textObjList index and treats null as a token without
	/// sound.
	/// </summary>
	public string[] currPage_textline_words_group_audiopath;
	private GameObject tempGO;
	/// <summary>
	/// A time in Time.time seconds. It serves as a deadline for displayText and moveTime, and as
	/// the audio start time that karaoke offsets are added to in startTime and endTime.
	/// </summary>
	private float currtime;
	/// <summary>
	/// Number of objects activated by displayText; screenPosition keeps calling displayText while
	/// this is below textObjList.Count.
	/// </summary>
	private int count;
	private Vector3 textLinePosition = new Vector3();
	public bool textReadingCompleted = false;
	private bool isTextLoaded;
	/// <summary>
	/// Token count per text line of the block last passed to getTextLineToStringArray; createText
	/// uses it to wrap and align lines.
	/// </summary>
	public int[] lineBreak;
	/// <summary>
	/// Index of the block autoReadBook is reading within the current phase. It also indexes
	/// is_text_custom and the inner list of is_audio_custom.
	/// </summary>
	private int currentTextblockIndex = 0;
	/// <summary>
	/// textObjList index of the first object of the block being built. After each block it is set
	/// to textObjList.Count, so the next block starts after it.
	/// </summary>
	private int currentWordPositioned=0;
	
	public string text_fontname;
	public Size text_fontsize;
	public ColorRGB text_fontcolor;
	public float text_interline_space_multiplier;
    public float text_interword_space_multiplier;
	public ColorRGB high_fontcolor;
	public ColorRGB karaoke_fontcolor;
	/// <summary>
	/// One fill colour per block, in creation order. Colour-restoring code indexes it with the
	/// digit at the end of a word object's name and falls back to text_fontcolor when that index is
	/// past the end.
	/// </summary>
	public List<ColorRGB> text_color_list = new List<ColorRGB>();
	private float scalefactor = 1f;
	public List<GameObject> textObjList = new List<GameObject> ();
	public List<GameObject> textBlkList = new List<GameObject> ();
	/// <summary>
	/// Loaded clips indexed as [phase][text block]; an entry is null when a block has no audio.
	/// </summary>
	public List<List<AudioClip>> audioList = new List<List<AudioClip>> ();

	/// <summary>
	/// case_1 means taps are handled normally. case_2 means a tapped word's sound was started and
	/// screenPosition waits in delayFunct for it to end. case_3 and case_4 do nothing in
	/// screenPosition.
	/// </summary>
	public enum Priority
	{
		case_1,
		case_2,
		case_3,
		case_4 };
	private Priority priority;
	/// <summary>
	/// States of autoReadBook. startAutoRead sets a delay, initialTime shows the text and audioPlay
	/// starts the clip. startTime and endTime then alternate to highlight and clear one word per
	/// pair of karaoke timings, and moveTime marks the phase finished after a pause.
	/// </summary>
	enum TimeCounter
	{
		startAutoRead,
		initialTime,
		audioPlay,
		startTime,
		endTime,
		moveTime
	};
	/// <summary>
	/// textCount is the textObjList index of the word being highlighted. It is not reset between
	/// blocks, since all blocks share one list. soundClipTimer indexes text_karaoke_timings and is
	/// reset for each block.
	/// </summary>
	private int textCount = 0;
	private int soundClipTimer = 0;
	private int groupIndex = 0;
	/// <summary>
	/// Length in seconds of the block's reading: the clip length for custom audio, otherwise the
	/// last karaoke timing.
	/// </summary>
	private float audioLength = 0;
	private bool isWordsGrouped = false;
	private TimeCounter timeCounterCase = TimeCounter.startAutoRead;
	/// <summary>
	/// Set only when loadAllAudio has finished every phase; autoReadBook returns early until then.
	/// </summary>
	private bool m_audio_loaded;
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	Start
	* function parameter:  	:	null
	* description 		:	Initialize the script text script variable for the specifying variables.
	*
	----------------------------------------------------------------*/
	
	void Start ()
	{
		// Both fields must already reference objects in the Inspector. GetComponent is called on
		// them, so an unassigned field throws here.
		PageFlpScrptObject = PageFlpScrptObject.GetComponent<PageFlipScript>();
		touchMovementObject= touchMovementObject.GetComponent<TouchMovement>();
	}
	
	
	
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 rotateTextBlock
	* function parameter:   float rot, GameObject g
	* description 		:	Rotate the text block with given angle of rotation specified in parameter.
	*
	----------------------------------------------------------------*/
	public void rotateTextBlock (float rot, GameObject g)
	{
		// Children are first shifted by -tb_pivot, then the parent is rotated and moved to
		// tb_pivot. With the parent starting at the origin unrotated, the words therefore turn
		// around tb_pivot. Example: with pivot (100, 50), a word at (120, 50) and rot = π/2, the
		// word goes to (20, 50), rotates to (-50, 20) and ends at (50, 70).
		foreach (Transform gtemp in g.transform) {
			gtemp.position = new Vector3 (gtemp.position.x - tb_pivot.x, gtemp.position.y - tb_pivot.y, gtemp.position.z);		
		};			
		// rot is in radians and is turned into degrees for a rotation about the z axis.
		g.transform.rotation = Quaternion.Euler (0, 0, rot * Mathf.Rad2Deg);
		g.transform.position = new Vector3 (tb_pivot.x, tb_pivot.y, g.transform.position.z);
	}
	
	
	
	
	
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 getTextLineToStringArray
	* function parameter: 	TextBlock textblock
	* description 		:	Extract the text content from text block and representing it into string array.
	*
	----------------------------------------------------------------*/
	public string[] getTextLineToStringArray (TextBlock textblock)
	{
		// Splits every text line into tokens and concatenates them over all lines. A token is a
		// run of punctuation or symbols, a run of spaces, or a word of letters, digits and
		// straight or U+2019 apostrophes. For example "Hi, Tom's dog." gives "Hi", ",", " ",
		// "Tom's", " ", "dog", ".". As a side effect lineBreak is rebuilt with each line's token
		// count, which createText relies on.
		string[] str_arr = new string[0];
		lineBreak = new int[textblock.text_lines.Count];
		int cnt_linebreak = 0;
		// nctr counts lettered entries across all lines of the block and indexes text_word_groups,
		// so group sizes run over the whole block rather than restarting per line.
		int nctr = 0;
		foreach (string strTemp in textblock.text_lines) {
			List<string> temp_list = new List<string> ();
			int index_char = 0;
			int word_length = 0;
			int main_index = 0;
			while (main_index < strTemp.Length) {
				// Punctuation or symbol run: it stops at the first letter, digit, apostrophe or
				// space.
				if (!Char.IsLetterOrDigit (strTemp [main_index]) && strTemp [main_index] != '\u2019' && strTemp [main_index] != '\'' && strTemp [main_index] != ' ') {
					index_char = main_index;					
					while (main_index < strTemp.Length && !Char.IsLetterOrDigit (strTemp [main_index]) && strTemp [main_index] != '\u2019' && strTemp [main_index] != '\'' && strTemp [main_index] != ' ') {
						main_index++;
					}
					word_length = main_index;
					temp_list.Add (strTemp.Substring (index_char, word_length - index_char));
				} else if (strTemp [main_index] == ' ') {
					index_char = main_index;
					while (main_index < strTemp.Length && strTemp [main_index] == ' ') {
						main_index++;
					}
					word_length = main_index;
					temp_list.Add (strTemp.Substring (index_char, word_length - index_char));
				} else {
					index_char = main_index;
					while (main_index < strTemp.Length && (Char.IsLetterOrDigit (strTemp [main_index]) || strTemp [main_index] == '\u2019' || strTemp [main_index] == '\'')) {
						main_index++;
					}
					word_length = main_index;
					temp_list.Add (strTemp.Substring (index_char, word_length - index_char));
					// A dot between two word characters is kept inside the word, so "3.5" is one
					// token. "1.2.3" gives "1.2", "." and "3", because only one dot is joined per
					// word.
					if (main_index < strTemp.Length && strTemp [main_index] == '.' && main_index + 1 < strTemp.Length && Char.IsLetterOrDigit (strTemp [main_index + 1]))
					{
						index_char = main_index;
						main_index = main_index + 1;
						while (main_index < strTemp.Length && Char.IsLetterOrDigit (strTemp [main_index])) {
							main_index++;
						}
						word_length = main_index;
						temp_list [temp_list.Count - 1] = temp_list [temp_list.Count - 1] + strTemp.Substring (index_char, word_length - index_char);
					}
				}
			}

			List<string> tempStringList = new List<string> ();
			int tempctr = 0;
			// Nothing is grouped when text_word_groups is null. In that case each element of
			// temp_list is copied as it is.
			while (tempctr < temp_list.Count)
			{
				// Grouping applies when this token has a letter and text_word_groups gives a size
				// above 1 for the current lettered entry. Following tokens, spaces and punctuation
				// included, are then joined until that many lettered tokens are taken. Example:
				// tokens "Once", " ", "upon", " ", "a" with size 2 give "Once upon", and " " and
				// "a" continue separately. Digit-only tokens are never counted as words here.
				if (Regex.Replace(temp_list[tempctr], "[^a-zA-Z]", String.Empty) != String.Empty && textblock.text_word_groups != null && nctr < textblock.text_word_groups.Count && textblock.text_word_groups[nctr] > 1)
				{ 
					int grp_cnt = 0;
					String grp_wrd = null;
					for(;(tempctr<temp_list.Count)&&(grp_cnt < textblock.text_word_groups[nctr]);tempctr++)
					{
						grp_wrd = grp_wrd + temp_list[tempctr];
						if(Regex.Replace(temp_list[tempctr], "[^a-zA-Z]", String.Empty) != String.Empty)
						{
							grp_cnt++;
						}
					}
					tempStringList.Add(grp_wrd);
				}
				else
				{
					tempStringList.Add(temp_list[tempctr]);
					tempctr++;	
				}
				// nctr advances once per emitted entry containing a letter, so a group of several
				// words uses a single text_word_groups slot.
				if (Regex.Replace(tempStringList[tempStringList.Count-1], "[^a-zA-Z]", String.Empty) != String.Empty)
				{
					nctr++;
				}
			}
			// A line with no tokens becomes one " " token. Every line then has at least one object
			// and a nonzero lineBreak entry, which the line-width code in createText needs because
			// it reads the last object of each line.
			if(tempStringList.Count==0)
			{
				tempStringList.Add(" ");
			}
			// lineBreak holds this line's token count at the line's own position.
			main_index = tempStringList.Count;
			lineBreak [cnt_linebreak] = main_index;
			string[] tempStringArr = new string[main_index];
			main_index = 0;
			foreach (string sTemp in tempStringList) {
				tempStringArr [main_index] = tempStringList [main_index];
				main_index++;	
			}

			// The result array is regrown and copied for each line, keeping tokens in line order.
			string[] strTempsArr = new string[(str_arr.Length + lineBreak [cnt_linebreak])];
			Array.Copy (str_arr, strTempsArr, str_arr.Length);
			Array.Copy (tempStringArr, 0, strTempsArr, str_arr.Length, lineBreak [cnt_linebreak]);
			str_arr = strTempsArr;
			strTempsArr = null;
			tempStringArr = null;
			cnt_linebreak++;
		}
		return str_arr;
	
	}
	
	





	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 currPageLoadStringAudio
	* function parameter: 	BookConfig bookConfig, int index, int currentPhaseIndex, int textblockindex
	* description 		:	Load the text and audio from the current page for reading the text and audio with respect to screen to be displayed on screen at a time.
	*
	----------------------------------------------------------------*/
	public void currPageLoadStringAudio (BookConfig bookConfig, int index, int currentPhaseIndex, int textblockindex)
	{
		// Block 0 starts a new page. Previous block parents are destroyed, which also removes
		// their word children, and the per-page lists are cleared. Later blocks append to what
		// earlier blocks left.
		if (textblockindex == 0)
		{
			textObjList.Clear ();
			if (textBlkList != null)
			{
				for (int i = 0; i < textBlkList.Count; i++)
				{
					UnityEngine.GameObject.Destroy (textBlkList[i]);
				}
			}
			textBlkList.Clear ();
			currPage_textline_words_group_audiopath = null;
			text_color_list.Clear ();
			is_text_custom.Clear ();
			
		}
		
		// These book defaults are overwritten by the block's own style inside createText before
		// any object is built.
		currPage_textline_words_group = null;
		lineBreak = null;
		text_fontname = bookConfig.book.defaults.text_style.typeface;
		text_fontcolor = new ColorRGB (bookConfig.book.defaults.text_style.fill_color);
		text_fontsize = new Size (bookConfig.book.defaults.text_style.size);
		text_interline_space_multiplier = (float) bookConfig.book.defaults.text_style.interline_space_multiplier;
		text_interword_space_multiplier = (float) bookConfig.book.defaults.text_style.interword_space_multiplier;
		Debug.Log("interline_space_multiplier = " + text_interline_space_multiplier);
		high_fontcolor = new ColorRGB (bookConfig.book.defaults.highlight_text_style.fill_color);
		karaoke_fontcolor = new ColorRGB (bookConfig.book.defaults.karaoke_text_style.fill_color);
		isWordsGrouped = false;
		// The block is tokenised here for audio lookup and again inside createText. Both calls see
		// the same input, so the paths below line up one-to-one with the objects createText
		// appends.
		currPage_textline_words_group = getTextLineToStringArray (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex]);	
		// isWordsGrouped ends true only when the block produced at least one token.
		foreach (string temp in currPage_textline_words_group) {
			isWordsGrouped = true;
		}
		
		createText (bookConfig, index, currentPhaseIndex, textblockindex);
		String[] tmpString = null;
		// The path array grows by this block's token count and keeps earlier entries. Example:
		// block 0 with 7 tokens gives length 7. Block 1 with 4 tokens gives length 11 and writes
		// its paths at 7 to 10, matching the textObjList indexes of its objects.
		if (textblockindex == 0) {
			currPage_textline_words_group_audiopath = new string[currPage_textline_words_group.Length];
		} else {
			tmpString = currPage_textline_words_group_audiopath;
			currPage_textline_words_group_audiopath = new string[currPage_textline_words_group_audiopath.Length + currPage_textline_words_group.Length];
			for (int i=0;i<tmpString.Length;i++)
			{
				currPage_textline_words_group_audiopath[i] = tmpString[i];
			}
		}
					
		int tempCtr;
		if(textblockindex==0)
		{
			tempCtr=0;
		}
		else
		{
			tempCtr=tmpString.Length;
		}
		// Each token is looked up in word_to_audio_mapping with looser and looser keys, and the
		// first hit wins. The keys are: letters, spaces and apostrophes kept; the token as is;
		// letters only; letters only in lower case. Example: "Tom's," tries "Tom's", "Tom's,",
		// "Toms", "toms". A failed lookup throws and is caught; with no hit the entry stays null.
		foreach(string tester in currPage_textline_words_group)
		{
			string checkval;
			checkval=tester;
			if(checkval!=null)
			{ 
				string a = Regex.Replace (tester, "[^ a-zA-Z\\u2019\\']", String.Empty);
				bool flag = true;
				try {
					currPage_textline_words_group_audiopath [tempCtr] = bookConfig.book.defaults.word_to_audio_mapping [a];
					flag=true;
				} catch (Exception error1) {
					flag=false;
				}
				if(!flag)
				{
					try {
					currPage_textline_words_group_audiopath [tempCtr] = bookConfig.book.defaults.word_to_audio_mapping [tester];
					flag=true;
					} catch (Exception error1) {
						flag=false;
					}
				}
				if(!flag)
				{
					a = Regex.Replace (tester, "[^a-zA-Z]", String.Empty);
				try {
					currPage_textline_words_group_audiopath [tempCtr] = bookConfig.book.defaults.word_to_audio_mapping [a];
					flag=true;
				} catch (Exception error1) {
					flag=false;
				}
				}
				if(!flag)
				{
					a = Regex.Replace (tester, "[^a-zA-Z]", String.Empty);
					a=a.ToLower();
					try {
						currPage_textline_words_group_audiopath [tempCtr] = bookConfig.book.defaults.word_to_audio_mapping [a];
						flag=true;
					} catch (Exception error1) {
						flag=false;
					}
				}
				tempCtr++;
			}
				
		}
	}
	
	
	
	
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 LoadCrrPageAutoReadSound
	* function parameter: 	String st	
	* description 		:	The function represents a coroutine to load the current page sound.
	* 
	----------------------------------------------------------------*/
	public IEnumerator LoadCrrPageAutoReadSound (String st)
	{
		// Downloads PageFlipScript.path + st and keeps its clip in currPageAutoReadSound. It then
		// moves autoReadBook to initialTime, so the text is shown on its next call. Disposing the
		// request and unloading unused assets frees the download.
		var url = PageFlipScript.path + st;
		WWW www = new WWW (url);
		yield return www;
		if(www!=null)
		{
			currPageAutoReadSound=www.audioClip;
		}
		
		timeCounterCase = TimeCounter.initialTime;
		
		if (www!=null)
		{
			www.Dispose();
			www=null;
			Resources.UnloadUnusedAssets();
		}

	}
	
	
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 currPageLoadSound
	* function parameter: 	String st	
	* description 		:	The function represents a coroutine to load the audio clip of a clicked word and play it.
	* 
	----------------------------------------------------------------*/
	IEnumerator currPageLoadSound (String st)
	{
		// Plays a tapped word's clip from PageFlipScript.path + st when the source is idle and the
		// clip is ready, and logs otherwise. Priority becomes case_2 either way, so screenPosition
		// runs delayFunct, which resets the highlight once the source stops playing.
		var url = PageFlipScript.path + st;
		WWW www = new WWW (url);
		yield return www;
		gameObject.audio.clip = www.audioClip;
		if (!audio.isPlaying && audio.clip.isReadyToPlay) {
			audio.Play ();
		} else {
			Debug.Log ("Some issue with audio file : " + st);
		}
		priority = Priority.case_2;
		
		if (www!=null)
		{
			www.Dispose();
			www=null;
			Resources.UnloadUnusedAssets();
		}
		
		
	}


	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 createCustomText
	* function parameter: 	BookConfig bookConfig, int index, int currentPhaseIndex, int textblockindex
	* description 		:	Load the text and audio from the current page for reading the text and audio with respect to screen to be displayed on screen at a time. In case the text is in Custom mode.
	*
	----------------------------------------------------------------*/
	public List<List<bool>> is_audio_custom = new List<List<bool>>();
	/// <summary>
	/// is_text_custom holds one flag per created block, in creation order: true from
	/// createCustomText, false from createText. is_audio_custom, filled by loadAllAudio, holds one
	/// list per phase with one flag per block. autoReadBook uses both to choose between per-word
	/// karaoke highlighting and highlighting the whole block.
	/// </summary>
	public List<bool> is_text_custom = new List<bool>();
	public void createCustomText (BookConfig bookConfig, int index, int currentPhaseIndex, int textblockindex)
	{
		// Builds a block from personalised text. The whole contents of
		// "/Text/pg{p}ph{ph}tb{tb}.txt" under personalizationDataPath go into a single TextMesh
		// that is not split into words or laid out, so autoReadBook highlights the block as one
		// piece. Block 0 clears the previous page as currPageLoadStringAudio does.
		if (textblockindex == 0) 
		{	
			textObjList.Clear();
			if (textBlkList != null)
			{
				for (int i=0;i<textBlkList.Count;i++)
				{
					UnityEngine.GameObject.Destroy(textBlkList[i]);	
				}
			}
			is_text_custom.Clear ();
			textBlkList.Clear();
			currPage_textline_words_group_audiopath = null;
			text_color_list.Clear ();
		}
		is_text_custom.Add (true);
		currPage_textline_words_group = null;
		if (textblockindex == 0) {
			// Block 0 gets a one-slot path array that stays null, so highlightWord does nothing
			// for a tap on the object at index 0.
			currPage_textline_words_group_audiopath = new string[1];
		}
		lineBreak = null;
		text_fontname = bookConfig.book.defaults.text_style.typeface;
		text_fontcolor = new ColorRGB (bookConfig.book.defaults.text_style.fill_color);
		text_fontsize = new Size (bookConfig.book.defaults.text_style.size);
		text_interline_space_multiplier = (float) bookConfig.book.defaults.text_style.interline_space_multiplier;
		text_interword_space_multiplier = (float) bookConfig.book.defaults.text_style.interword_space_multiplier;
		high_fontcolor = new ColorRGB (bookConfig.book.defaults.highlight_text_style.fill_color);
		karaoke_fontcolor = new ColorRGB (bookConfig.book.defaults.karaoke_text_style.fill_color);
		isWordsGrouped = false;
		string[] str;
			var custom_text_url = "/Text/pg" + index.ToString() + "ph" + currentPhaseIndex.ToString() + "tb" + textblockindex.ToString() + ".txt";
			Debug.Log (string.Concat ("Loading custom text for reading text at path ", (PageFlipScript.personalizationDataPath + custom_text_url)));
			// StreamReader throws if the file does not exist, before any object for the block has
			// been created.
			using (TextReader reader = new StreamReader (UrlUtils.GetLocalPathFromLocalFileUrl(PageFlipScript.personalizationDataPath + custom_text_url))) 
			{
				str = new string[1];
				str[0] = reader.ReadToEnd ();
			}
		timeCounterCase = TimeCounter.startAutoRead;
		// tb_posit is the block position relative to its phase. It stays null when the phase has
		// no text blocks, and a fixed screen point is used further down instead.
		Position posit = new Position (bookConfig.book.pages[index].phases [currentPhaseIndex].position);
		Position tb_posit = null;
		if (bookConfig.book.pages [index].phases[currentPhaseIndex].text_blocks != null) {
			tb_posit = new Position(bookConfig.book.pages[index].phases[currentPhaseIndex].text_blocks[textblockindex].position);
			tb_posit.x = tb_posit.x - posit.x;
			tb_posit.y = tb_posit.y - posit.y ;		
		}
		Vector3 initialTextPosition = textLinePosition;
		// Reading counters are reset so autoReadBook starts again from the first block and the
		// first timing.
		count = 0;	
		currtime = Time.time + 1f;
		textCount=0;
		soundClipTimer=0;
		groupIndex=0;
		textReadingCompleted=false;
		currentTextblockIndex = 0;
		
		//code for font receiving
		//creating text font start
		ColorRGB font_stroke_color;
		Size stroke_size;
			// Each style value comes from the block's own text_style when set, otherwise from the
			// book defaults. The chosen fill colour is also appended to text_color_list for later
			// colour restores.
			if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.stroke_color != null) {
				font_stroke_color = new ColorRGB (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.stroke_color); 
			} else {
				font_stroke_color = new ColorRGB (bookConfig.book.defaults.text_style.stroke_color);
			}
			
			if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.stroke_width != null) {
				stroke_size = new Size (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.stroke_width);
			} else {
				stroke_size = new Size (bookConfig.book.defaults.text_style.stroke_width);
			}
			
			if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.fill_color != null) {
				text_fontcolor = new ColorRGB (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.fill_color);
			} else {
				text_fontcolor = new ColorRGB (bookConfig.book.defaults.text_style.fill_color);
			}
			text_color_list.Add (text_fontcolor);
			
			if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].highlight_text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].highlight_text_style.fill_color != null) {
				high_fontcolor = new ColorRGB (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].highlight_text_style.fill_color);
			} else {
				high_fontcolor = new ColorRGB (bookConfig.book.defaults.highlight_text_style.fill_color);
			}
			
			if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].karaoke_text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].karaoke_text_style.fill_color != null) {
				karaoke_fontcolor = new ColorRGB (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].karaoke_text_style.fill_color);
			} else {
				karaoke_fontcolor = new ColorRGB (bookConfig.book.defaults.karaoke_text_style.fill_color);
			}
			
			if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.size != null) {
				text_fontsize = new Size (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.size);
			} else {
				text_fontsize = new Size (bookConfig.book.defaults.text_style.size);
			}
			
			if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.typeface != null) {
				text_fontname = bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.typeface; 
			} else {
				text_fontname = bookConfig.book.defaults.text_style.typeface;
			}

			// Spacing multipliers take the block's value if above zero, else its text_style value
			// if above zero, else the default. Zero or a negative value therefore counts as unset.
			if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null) {
				if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].interline_space_multiplier > 0) {
					text_interline_space_multiplier = (float) bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].interline_space_multiplier;
				} else if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.interline_space_multiplier > 0) {
					text_interline_space_multiplier = (float) bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.interline_space_multiplier;
				} else {
					text_interline_space_multiplier = (float) bookConfig.book.defaults.text_style.interline_space_multiplier;
				}
			} else {
				text_interline_space_multiplier = (float) bookConfig.book.defaults.text_style.interline_space_multiplier;
			}

			if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null) {
				if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].interword_space_multiplier > 0) {
					text_interword_space_multiplier = (float) bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].interword_space_multiplier;
				} else if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.interword_space_multiplier > 0) {
					text_interword_space_multiplier = (float) bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.interword_space_multiplier;
				} else {
					text_interword_space_multiplier = (float) bookConfig.book.defaults.text_style.interword_space_multiplier;
				}
			} else {
				text_interword_space_multiplier = (float) bookConfig.book.defaults.text_style.interword_space_multiplier;
			}

			string text_alignment;
			if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null) {
				if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_alignment != null) {
					text_alignment = bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_alignment;
				} else {
					text_alignment = bookConfig.book.defaults.text_block_text_alignment;
				}
			} else {
				text_alignment = bookConfig.book.defaults.text_block_text_alignment;
			}
		
		Debug.Log("text_interword_space_multiplier = " + text_interword_space_multiplier);
		// Font lookup tries first with the book title and size joined before the dot, then with
		// the size only, then the common/fnt/Helvetica resource. Example: typeface
		// "common/fnt/Serif.ttf", title "B" and size 24 give "common/fnt/Serif_B_24.ttf", then
		// "common/fnt/Serif_24.ttf". When a font bundle is loaded, the "common/fnt/" prefix is
		// removed first.
		String tempString = text_fontname;
		text_fontname = text_fontname.Replace (".", "_" + bookConfig.book.title + "_" + text_fontsize.size + ".");
		
		Font tempFont;
		if (PageFlipScript.m_fonts_bundle != null) {
			text_fontname = text_fontname.Replace ("common/fnt/", String.Empty);
			tempFont = (Font)PageFlipScript.m_fonts_bundle.Load (text_fontname);
		} else {
			tempFont = Resources.Load (text_fontname) as Font;
		}
		
		
		if (tempFont == null) {
			text_fontname = tempString;
			text_fontname = text_fontname.Replace (".", "_" + text_fontsize.size + ".");
			if (PageFlipScript.m_fonts_bundle != null) {
				text_fontname = text_fontname.Replace ("common/fnt/", String.Empty);
				tempFont = (Font)PageFlipScript.m_fonts_bundle.Load (text_fontname);
			} else {
				tempFont = Resources.Load (text_fontname) as Font;
			}
		}
		if (tempFont == null) {
			tempFont = Resources.Load ("common/fnt/Helvetica") as Font;
		}
		
		///*---------------------------------------------------------------- VP-1.T15 start
		GameObject temp = Instantiate (textBlockPrefab) as GameObject;
		temp.name = "pg" + index + "ph" + currentPhaseIndex + "tb" + textblockindex;
		for (int i = 0; i < str.Length; i++) {
			GameObject tempObject = Instantiate (textPrefab) as GameObject;
			tempObject.GetComponent<TextMesh> ().text = str [i];				
			//Attachfontstyle to the text;
			tempObject.name = "textObject" + i + "tb" + textblockindex;
			tempObject.GetComponent<TextMesh>().font = tempFont;
			tempObject.GetComponent <TextMesh>().lineSpacing = text_interline_space_multiplier;
			if (text_alignment == "right") {
				tempObject.GetComponent <TextMesh>().alignment = TextAlignment.Right;
			} else {
				if (text_alignment == "center") {
					tempObject.GetComponent <TextMesh>().alignment = TextAlignment.Center;
				} else {
					tempObject.GetComponent <TextMesh>().alignment = TextAlignment.Left;
				}
			}
				
			// anchor_point defaults to object(50%, 50%) only when the phase has no text blocks.
			// Only object(0%, 0%) and object(50%, 50%) set a TextMesh anchor; every other listed
			// value keeps the prefab's anchor.
			string anchor_point="object(50%, 50%)";
			if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null) {
				anchor_point = bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].anchor_point;
			}
			switch (anchor_point) {
			case "object(0%, 0%)":
				tempObject.GetComponent <TextMesh>().anchor = TextAnchor.UpperLeft;
				break;
			case "object(0%, 100%)":
				break;
			case "object(100%, 0%)":
				break;
			case "object(100%,100%)":
				break;
			case "object(0%, 50%)":
				break;
			case "object(50%, 50%)":
				tempObject.GetComponent <TextMesh>().anchor = TextAnchor.MiddleCenter;
				break;
			case "object(50%, 0%)":
				break;
			case "object(100%, 50%)":
				break;
			case "object(50%, 100%)":
				break;
			}
				
			tempObject.GetComponent<MeshRenderer>().material = tempFont.material;
			// Colour channels are stored as 0 to 255 and divided by 255 for Unity's 0 to 1 range.
			tempObject.renderer.material.color = new Color (text_fontcolor.rgb [0] / 255.0f, text_fontcolor.rgb [1] / 255.0f, text_fontcolor.rgb [2] / 255.0f, 1);	
			
			// The BoxCollider is what the tap raycast in clickEvent hits.
			tempObject.AddComponent<BoxCollider> ();
			tempObject.transform.parent = temp.transform;
			textObjList.Add (tempObject);
		}
		//touch event
		touchMovementObject.bookName = bookConfig.book.title;
		textBlkList.Add (temp);
		
		//Setting the position of the first text at the User defined text block position also, Here only first text block position is considered.....
		if(textblockindex==0)
		{
			// At block 0 currentWordPositioned returns to 0 so it names this block's first object;
			// the end of the method moves it past the block.
			currentWordPositioned=0;
		}
		string screen_mode = bookConfig.book.screen_orientation;
		// The block's first object is passed to PosiOnly together with screen_mode. Its position
		// is the block position relative to the phase, or, when the phase has no text blocks,
		// (512, 384) in landscape and (384, 512) otherwise.
		if (tb_posit != null) {
			textObjList[currentWordPositioned].PosiOnly(new Vector3 (tb_posit.x,tb_posit.y,0),screen_mode);
		} else {
			if(screen_mode == "landscape") {
				textObjList [currentWordPositioned].PosiOnly (new Vector3 (512, 384, 0), screen_mode);
			} else {
				textObjList [currentWordPositioned].PosiOnly (new Vector3 (384, 512, 0), screen_mode);
			}
		}
		
		// In custom text or customization mode, a position saved in PlayerPrefs under title +
		// "pg{p}ph{ph}tb{tb}xpos" and "ypos" replaces the block parent's x and y; z is kept.
		if((PageFlpScrptObject.textMode==PageFlipScript.TextCustomizationMode.TextCustomizationModeCustom)|| PageFlpScrptObject.customization_mode)
		{
			if (PlayerPrefs.HasKey (bookConfig.book.title+"pg" + index + "ph" + currentPhaseIndex + "tb" + textblockindex + "xpos")) {
				float getxpos = PlayerPrefs.GetFloat (bookConfig.book.title+"pg" + index + "ph" + currentPhaseIndex + "tb" + textblockindex + "xpos");
				float getypos = PlayerPrefs.GetFloat (bookConfig.book.title+"pg" + index + "ph" + currentPhaseIndex + "tb" + textblockindex + "ypos");
				temp.transform.position = new Vector3 (getxpos, getypos, temp.transform.localPosition.z);
			}
		}
		
		currentWordPositioned = textObjList.Count;
		str = null;
		isTextLoaded = true;
		/*----------------------------------------------------------------VP-1.T15 End-------------------------------*/
		
	}
	
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 createText
	* function parameter: 	BookConfig bookConfig, int index, int currentPhaseIndex, int textblockindex
	* description 		:	Load the text and audio from the current page for reading the text and audio with respect to screen to be displayed on screen at a time. Specified for recorded text reading
	*
	----------------------------------------------------------------*/
	public void createText (BookConfig bookConfig, int index, int currentPhaseIndex, int textblockindex)
	{
		// Builds one object per token of a book text block, lays them out and appends them to
		// textObjList. The false flag marks the block as book text for autoReadBook. The str here
		// is a local array, separate from the public field of the same name.
		is_text_custom.Add (false);
		string[] str = getTextLineToStringArray (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex]);
		timeCounterCase = TimeCounter.startAutoRead;
		// The block position is made relative to its phase by subtracting the phase position.
		Position posit = new Position (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].position);
		Position z = new Position (bookConfig.book.pages [index].phases [currentPhaseIndex].position);
		posit.x = posit.x - z.x;
		posit.y = posit.y - z.y;	
		Vector3 initialTextPosition = textLinePosition;
		count = 0;	
		currtime = Time.time + 1f;
		textCount=0;
		soundClipTimer=0;
		groupIndex=0;
		textReadingCompleted=false;
		currentTextblockIndex = 0;

		ColorRGB font_stroke_color;
		Size stroke_size;

		// Style values come from the block's text_style when present, otherwise from the book
		// defaults. The fill colour is also recorded in text_color_list at this block's position.
		if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.stroke_color != null) {
			font_stroke_color = new ColorRGB (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.stroke_color); 
		} else {
			font_stroke_color = new ColorRGB (bookConfig.book.defaults.text_style.stroke_color);
		}
		
		if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.stroke_width != null) {
			stroke_size = new Size (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.stroke_width);
		} else {
			stroke_size = new Size (bookConfig.book.defaults.text_style.stroke_width);
		}
		
		if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.fill_color != null) {
			text_fontcolor = new ColorRGB (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.fill_color);
		} else {
			text_fontcolor = new ColorRGB (bookConfig.book.defaults.text_style.fill_color);
		}
		text_color_list.Add (text_fontcolor);
		
		if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].highlight_text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].highlight_text_style.fill_color != null) {
			high_fontcolor = new ColorRGB (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].highlight_text_style.fill_color);
		} else {
			high_fontcolor = new ColorRGB (bookConfig.book.defaults.highlight_text_style.fill_color);
		}
		
		if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].karaoke_text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].karaoke_text_style.fill_color != null) {
			karaoke_fontcolor = new ColorRGB (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].karaoke_text_style.fill_color);
		} else {
			karaoke_fontcolor = new ColorRGB (bookConfig.book.defaults.karaoke_text_style.fill_color);
		}
		
		if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.size != null) {
			text_fontsize = new Size (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.size);
		} else {
			text_fontsize = new Size (bookConfig.book.defaults.text_style.size);
		}
		
		if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null) {
			if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].interline_space_multiplier > 0) {
				text_interline_space_multiplier = (float) bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].interline_space_multiplier;
			} else if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.interline_space_multiplier > 0) {
				text_interline_space_multiplier = (float) bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.interline_space_multiplier;
			} else {
				text_interline_space_multiplier = (float) bookConfig.book.defaults.text_style.interline_space_multiplier;
			}
		} else {
			text_interline_space_multiplier = (float) bookConfig.book.defaults.text_style.interline_space_multiplier;
		}

		if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null) {
			if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].interword_space_multiplier > 0) {
				text_interword_space_multiplier = (float) bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].interword_space_multiplier;
			} else if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.interword_space_multiplier > 0) {
				text_interword_space_multiplier = (float) bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.interword_space_multiplier;
			} else {
				text_interword_space_multiplier = (float) bookConfig.book.defaults.text_style.interword_space_multiplier;
			}
		} else {
			text_interword_space_multiplier = (float) bookConfig.book.defaults.text_style.interword_space_multiplier;
		}

		// Stays null when the book defines no dictionary highlight colour; dictionary words then
		// get the normal fill colour.
		ColorRGB dictionary_highlight_color = null;
		if (bookConfig.book.defaults.dictionary_highlight_color != null)
		{
			dictionary_highlight_color = new ColorRGB(bookConfig.book.defaults.dictionary_highlight_color);
		}

		Debug.Log("text_interword_space_multiplier = " + text_interword_space_multiplier);
		if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.typeface != null) {
				text_fontname = bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_style.typeface; 
		} else {
			text_fontname = bookConfig.book.defaults.text_style.typeface;
		}
		// Four font lookups are tried in turn: title and size joined before the dot, size only,
		// the typeface unchanged, then Helvetica. For "common/fnt/Serif.ttf" with title "B" and
		// size 24 the named tries are "Serif_B_24.ttf", "Serif_24.ttf" and "Serif.ttf". Each is
		// under "common/fnt/", or without that prefix when a font bundle is loaded.
		String tempString = text_fontname;
		text_fontname = text_fontname.Replace(".", "_" + bookConfig.book.title + "_" + text_fontsize.size + ".");
		
		Font tempFont;
		if (PageFlipScript.m_fonts_bundle != null) {
			text_fontname = text_fontname.Replace ("common/fnt/", String.Empty);
			tempFont = (Font)PageFlipScript.m_fonts_bundle.Load (text_fontname);
		} else {
			tempFont = Resources.Load (text_fontname) as Font;
		}
		
		
		if (tempFont == null) {
			text_fontname = tempString;
			text_fontname = text_fontname.Replace (".", "_" + text_fontsize.size + ".");
			
			if (PageFlipScript.m_fonts_bundle != null) {
				text_fontname = text_fontname.Replace ("common/fnt/", String.Empty);
				tempFont = (Font)PageFlipScript.m_fonts_bundle.Load (text_fontname);
			} else {
				tempFont = Resources.Load (text_fontname) as Font;
			}
		}
		
		
		if (tempFont == null) {
			text_fontname = tempString;
			if (PageFlipScript.m_fonts_bundle != null) {
				text_fontname = text_fontname.Replace ("common/fnt/", String.Empty);
				tempFont = (Font)PageFlipScript.m_fonts_bundle.Load (text_fontname);
			} else {
				tempFont = Resources.Load (text_fontname) as Font;
			}
		}
		if (tempFont == null) {
			tempFont = Resources.Load ("common/fnt/Helvetica") as Font;
		}

		///*---------------------------------------------------------------- VP-1.T15 start
		GameObject temp = Instantiate (textBlockPrefab) as GameObject;
		temp.name = "pg" + index + "ph" + currentPhaseIndex + "tb" + textblockindex;
		/*
		 * HACK
		 */
		scalefactor = 1;
		if (bookConfig.book_format_version < 3 || bookConfig.book.screen_orientation == "landscape") {
			scalefactor = 1;
		}
		for (int i = 0; i < str.Length; i++) {
			GameObject tempObject = Instantiate (textPrefab) as GameObject;
			tempObject.GetComponent<TextMesh> ().text = str [i];				
			//Attachfontstyle to the text;
			tempObject.name = "textObject" + i + "tb" + textblockindex;
			tempObject.GetComponent<TextMesh>().font = tempFont;
			tempObject.GetComponent<MeshRenderer>().material = tempFont.material;
			// This applies in readMyself mode with a dictionary colour set. A token that is an
			// exact-case key of the pictionary or dictionary mapping, chosen by dictionary_mode,
			// gets the dictionary colour; every other token gets the block's fill colour.
			if (PageFlpScrptObject.readMyself) {
				if (dictionary_highlight_color != null)
				{
					if ((bookConfig.book.dictionary_mode == "pictionary" && bookConfig.book.defaults.word_to_pics_mapping.ContainsKey (str [i]))
					    || (bookConfig.book.dictionary_mode == "dictionary" && bookConfig.book.defaults.word_to_defn_mapping.ContainsKey (str [i])))
					{
						tempObject.renderer.material.color = new Color (dictionary_highlight_color.rgb [0] / 255.0f, dictionary_highlight_color.rgb [1] / 255.0f, dictionary_highlight_color.rgb [2] / 255.0f, 1);
					}
					else
					{
						tempObject.renderer.material.color = new Color (text_fontcolor.rgb [0] / 255.0f, text_fontcolor.rgb [1] / 255.0f, text_fontcolor.rgb [2] / 255.0f, 1);
					}
				}
				else
				{
					tempObject.renderer.material.color = new Color (text_fontcolor.rgb [0] / 255.0f, text_fontcolor.rgb [1] / 255.0f, text_fontcolor.rgb [2] / 255.0f, 1);
				}
			} else {
				tempObject.renderer.material.color = new Color (text_fontcolor.rgb [0] / 255.0f, text_fontcolor.rgb [1] / 255.0f, text_fontcolor.rgb [2] / 255.0f, 1);
			}
			// The collider takes its size from the rendered text when added, and that size is what
			// the layout below measures words with.
			tempObject.AddComponent<BoxCollider> ();
			tempObject.transform.localScale = new Vector3(scalefactor*tempObject.transform.localScale.x, scalefactor*tempObject.transform.localScale.y, scalefactor*tempObject.transform.localScale.z); 
			tempObject.transform.parent = temp.transform;
			textObjList.Add (tempObject);
		}		
		//touch event
		touchMovementObject.bookName = bookConfig.book.title;
		textBlkList.Add (temp);
		
		//Dummy objects used to measure the glyph size for positioning the words
		GameObject dummyobj = Instantiate (textPrefab) as GameObject;
		// The width of "-" sets the fallback width for tokens whose collider has zero width.
		dummyobj.GetComponent<TextMesh> ().text = "-";				
		dummyobj.GetComponent<TextMesh>().font = tempFont;
		dummyobj.GetComponent<MeshRenderer>().material = tempFont.material;
		dummyobj.AddComponent<BoxCollider> ();
		dummyobj.transform.localScale = new Vector3(scalefactor*dummyobj.transform.localScale.x, scalefactor*dummyobj.transform.localScale.y, scalefactor*dummyobj.transform.localScale.z); 
		//Dummy Object 2
		GameObject dummyobj2 = Instantiate (textPrefab) as GameObject;
		dummyobj2.GetComponent<TextMesh> ().text = "My";				
		dummyobj2.GetComponent<MeshRenderer>().material = tempFont.material;
		dummyobj2.AddComponent<BoxCollider> ();
		dummyobj2.GetComponent<TextMesh>().font = tempFont;

		//Setting the position of the first text at the User defined text block position also, Here only first text block position is considered.....
		if(textblockindex==0)
		{
			currentWordPositioned=0;
		}
		string screen_mode = bookConfig.book.screen_orientation;
		// The first object gets the block position, and every later object of the block is placed
		// from it.
		textObjList [currentWordPositioned].PosiOnly (new Vector3 (posit.x, posit.y, 0), screen_mode);
		
		
		// tempScale and textBlockposition come from this first object and serve as the scale and
		// left margin for the whole block.
		Vector3 tempScale = textObjList [currentWordPositioned].transform.localScale;
		textLinePosition = textObjList [currentWordPositioned].transform.position;
		Vector3 textBlockposition = textLinePosition;
		int j = 0;		
		int word_count = 1;
		
		// Words are laid out left to right: x is the previous word's x plus its collider width
		// times the scale. A zero-width collider is first widened to interword multiplier × dash
		// width × character count, e.g. 1.2 × 10 × 2 = 24 for a two-character token. After
		// lineBreak[j] words the line wraps: x returns to the left margin and y drops by interline
		// multiplier × previous height × scale.
		for (int i = currentWordPositioned + 1; i < textObjList.Count; i++) {
			if (textObjList [i - 1].GetComponent<BoxCollider> ().size.x > 0) {
				textLinePosition.x = textObjList [i - 1].transform.position.x + scalefactor * textObjList [i - 1].GetComponent<BoxCollider> ().size.x * tempScale.x;
			} else {
				textObjList [i - 1].GetComponent<BoxCollider> ().size = new Vector3 (text_interword_space_multiplier * dummyobj.GetComponent<BoxCollider> ().size.x * textObjList [i - 1].GetComponent<TextMesh> ().text.Length, textObjList [i - 1].GetComponent<BoxCollider> ().size.y, 0);
				textLinePosition.x = textObjList [i - 1].transform.position.x + scalefactor * textObjList [i - 1].GetComponent<BoxCollider> ().size.x * tempScale.x;
			}
			// word_count starts at 1 for the first word, which is already placed. Example:
			// lineBreak {3, 2} puts objects 0 to 2 on line one and wraps before object 3, which
			// restarts the count at 1.
			if (j < lineBreak.Length && word_count == lineBreak [j]) {
				j++;
				word_count = 0;
				textLinePosition.x = textBlockposition.x;
				textLinePosition.y = textObjList [i - 1].transform.position.y - scalefactor * text_interline_space_multiplier * textObjList [i - 1].GetComponent<BoxCollider> ().size.y * tempScale.x;
			}
			
			word_count++;
			textObjList [i].transform.position = new Vector3 (textLinePosition.x, textLinePosition.y, -1.5f);
		}
		
		
		// The measuring objects are hidden now and destroyed at the end of the method.
		dummyobj.active = false;
		dummyobj2.active = false;
		
		int curr_posn = currentWordPositioned;
		int j_pos = currentWordPositioned;
		float block_length = 0;
		
		string text_alignment;
		if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_alignment != null) {
			text_alignment = bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].text_alignment;
		} else {
			text_alignment = bookConfig.book.defaults.text_block_text_alignment;
		}
		
		// j_pos becomes one past the block's last object, which the block height below reads.
		for (int i = 0; i < lineBreak.Length; i++) {
			j_pos+=lineBreak[i];
		}
		
		// block_length is the widest line: from the line's first word x to its last word x, plus
		// that word's collider width divided by 3.34.
		for (int i = 0; i < lineBreak.Length; i++) {
			float val = textObjList [curr_posn + lineBreak [i] - 1].transform.position.x + textObjList [curr_posn + lineBreak [i] - 1].GetComponent<BoxCollider> ().size.x/3.34f - textObjList [curr_posn].transform.position.x;
			
			if (val > block_length) {
				block_length = val;
			}
			curr_posn = curr_posn + lineBreak [i];
		}
		// block_breadth runs from the first word's y down to the last word's y, plus the last
		// word's collider height divided by 3.34.
		float block_breadth = -textObjList[j_pos-1].transform.position.y + textObjList [j_pos - 1].GetComponent<BoxCollider>().size.y/3.34f + textObjList [currentWordPositioned].transform.position.y;
		curr_posn = currentWordPositioned;
		j_pos = currentWordPositioned;
		if (text_alignment == "right") {
			for (int i = 0; i < lineBreak.Length; i++) {
				float width_val = textObjList[curr_posn+lineBreak[i]-1].transform.position.x+textObjList[curr_posn+lineBreak[i]-1].GetComponent<BoxCollider>().size.x/3.34f - textObjList[curr_posn].transform.position.x;
				for (int k = curr_posn; k < (curr_posn + lineBreak [i]); k++) {
					textObjList[k].transform.position = new Vector3(textObjList[k].transform.position.x+(block_length-width_val),textObjList[k].transform.position.y,textObjList[k].transform.position.z);
				}
				curr_posn = curr_posn + lineBreak [i];
			}
		}
		
		curr_posn = currentWordPositioned;
		j_pos = currentWordPositioned;	
		if (text_alignment == "center") {
			for (int i = 0; i < lineBreak.Length; i++) {
				float width_val = textObjList[curr_posn+lineBreak[i]-1].transform.position.x+textObjList[curr_posn+lineBreak[i]-1].GetComponent<BoxCollider>().size.x/3.34f - textObjList[curr_posn].transform.position.x;
				for (int k = curr_posn; k < (curr_posn + lineBreak [i]); k++) {
					textObjList[k].transform.position = new Vector3(textObjList[k].transform.position.x+(block_length-width_val)/2,textObjList[k].transform.position.y,textObjList[k].transform.position.z);
				}
				curr_posn = curr_posn + lineBreak [i];
			}			
		}
		
		curr_posn = currentWordPositioned;
		j_pos = currentWordPositioned;
		
		
		// For object(50%, 50%), each line moves left by half the block width and up by half its
		// height, so the block position becomes the block's centre and tb_pivot is that position.
		// For object(0%, 0%), words stay put with the block position as the top-left corner, and
		// tb_pivot is set to the centre below and right of it. Other anchors change neither.
		for(int i=0;i<lineBreak.Length;i++)
		{
			String anchor_point = bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].anchor_point;
			switch (anchor_point) {
				case "object(0%, 0%)":
					tb_pivot = new Vector2(textBlockposition.x+block_length/2,textBlockposition.y - block_breadth/2);
					break;
				case "object(0%, 100%)":
					break;
				case "object(100%, 0%)":
					break;
				case "object(100%,100%)":
					break;
				case "object(0%, 50%)":
					break;
				case "object(50%, 50%)":
					for (int k = j_pos; k < (j_pos+lineBreak[i]); k++) {
						textObjList[k].transform.position = new Vector3(textObjList[k].transform.position.x-block_length/2,textObjList[k].transform.position.y+block_breadth/2,textObjList[k].transform.position.z);
					}	
					tb_pivot = new Vector2(textBlockposition.x,textBlockposition.y);
					break;
				case "object(50%, 0%)":
					break;
				case "object(100%, 50%)":
					break;
				case "object(50%, 100%)":
					break;
			}
			j_pos = j_pos + lineBreak[i];
		}
		
		//setting the config position saved 
		if((PageFlpScrptObject.textMode==PageFlipScript.TextCustomizationMode.TextCustomizationModeCustom) || PageFlpScrptObject.customization_mode)
		{
			if (PlayerPrefs.HasKey (bookConfig.book.title+"pg" + index + "ph" + currentPhaseIndex + "tb" + textblockindex + "xpos")) {
				float getxpos = PlayerPrefs.GetFloat (bookConfig.book.title+"pg" + index + "ph" + currentPhaseIndex + "tb" + textblockindex + "xpos");
				float getypos = PlayerPrefs.GetFloat (bookConfig.book.title+"pg" + index + "ph" + currentPhaseIndex + "tb" + textblockindex + "ypos");
				temp.transform.position = new Vector3 (getxpos, getypos, temp.transform.localPosition.z);		
			}
		}
		// rotation is an integer string in degrees, parsed with Int32.Parse (a non-integer string
		// throws FormatException) and converted using 3.14 / 180. Example: "90" gives 1.57
		// radians, which rotateTextBlock turns into about 89.95 degrees.
		if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].rotation != null) {
			rotateTextBlock (Int32.Parse (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [textblockindex].rotation) * 3.14f / 180, temp);
		}
		
		// The next block's objects start after this one's.
		currentWordPositioned = textObjList.Count;
		str = null;
		isTextLoaded = true;
		/*----------------------------------------------------------------VP-1.T15 End-------------------------------*/
		Destroy(dummyobj);
		Destroy(dummyobj2);
	}
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 loadAllAudio
	* function parameter: 	BookConfig bookConfig, int pageIndex
	* description 		:	The function represents a coroutine to load all the audio related to current phase of reading.
	* 
	----------------------------------------------------------------*/
	public IEnumerator loadAllAudio (BookConfig bookConfig, int pageIndex)
	{
		//(for normal mode), we will just load the whole page audio
		audioList.Clear();
		// is_text_custom is cleared here too, and createText and createCustomText are what fill
		// it. This coroutine must therefore be started before the page's blocks are created, or
		// their flags are lost. The clearing runs in StartCoroutine's first step, before any
		// yield.
		is_audio_custom.Clear ();
		is_text_custom.Clear ();
		currentTextblockIndex = 0;
		int ph = 0;
		// ph follows phase order, so audioList and is_audio_custom are indexed by phase and then
		// by block, matching the paths built below.
		foreach (Phase phase in bookConfig.book.pages[pageIndex].phases) {
			List<AudioClip> audios = new List<AudioClip>();
			List<bool> custom_audio_bools = new List<bool>();
			int tb = 0;
			if (phase.text_blocks != null) {
				foreach (TextBlock textblock in phase.text_blocks) {
					var customPath = "/Audio/pg" + pageIndex.ToString() + "ph" + ph.ToString() + "tb" + tb.ToString() + ".wav";
					// A recorded WAV at "/Audio/pg{p}ph{ph}tb{tb}.wav" under the personalisation
					// path is used in place of the book's audio when it exists. If a block has
					// neither, a null clip and a false flag keep the following blocks at their own
					// index, where autoReadBook looks them up.
					if (PageFlpScrptObject.audioMode == PageFlipScript.AudioCustomizationMode.AudioCustomizationModeCustom && File.Exists (UrlUtils.GetLocalPathFromLocalFileUrl(PageFlipScript.personalizationDataPath + customPath))) {
						Debug.Log (string.Concat ("Loading custom audio for reading text at path ", (PageFlipScript.personalizationDataPath + customPath)));
						yield return StartCoroutine (loadAudio (audios, PageFlipScript.personalizationDataPath + customPath));
						custom_audio_bools.Add(true);
					} else if (textblock.text_audio != null) {
						yield return StartCoroutine (loadAudio (audios, PageFlipScript.path + textblock.text_audio));
						custom_audio_bools.Add(false);
					} else {
						audios.Add(null);
						custom_audio_bools.Add(false);
					}
					tb++;
				}
			} else {
				// A phase without text blocks has one recording: the custom WAV for block 0 if
				// present, else phase.text_audio loaded relative to personalizationDataPath. The
				// second case adds no flag to custom_audio_bools, and it also marks the text as
				// loaded and resets the reading state. With neither, the phase's clip list stays
				// empty.
				var customPath = "/Audio/pg" + pageIndex.ToString() + "ph" + ph.ToString() + "tb" + 0 + ".wav";
				if (PageFlpScrptObject.audioMode == PageFlipScript.AudioCustomizationMode.AudioCustomizationModeCustom && File.Exists (UrlUtils.GetLocalPathFromLocalFileUrl(PageFlipScript.personalizationDataPath + customPath))) {
					Debug.Log (string.Concat ("Loading custom audio for reading text at path ", (PageFlipScript.personalizationDataPath + customPath)));
					yield return StartCoroutine (loadAudio (audios, PageFlipScript.personalizationDataPath + customPath));
					custom_audio_bools.Add(true);					
				} else if (phase.text_audio != null) {
					yield return StartCoroutine (loadAudio (audios, PageFlipScript.personalizationDataPath + phase.text_audio));
					isTextLoaded = true;
                    timeCounterCase = TimeCounter.startAutoRead;	
				}
			}
			audioList.Add(audios);
			is_audio_custom.Add (custom_audio_bools);
			ph++;
		}
		// Set only after every phase has been loaded, which is what autoReadBook waits for.
		m_audio_loaded = true;
	}
	
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 loadAudio
	* function parameter: 	List<AudioClip> audios, String st	
	* description 		:	The function represents a coroutine to load the audio clip from the server in a list of audio clips.
	* 
	----------------------------------------------------------------*/
	public IEnumerator loadAudio (List<AudioClip> audios, String st)
	{
		// Waits for the request at st, used as the full URL, to finish, then appends its clip as a
		// non-3D, streamed clip. Callers yield on this coroutine one at a time, so clips are
		// appended in block order.
		var url = st;
		WWW www = new WWW (url);
		yield return www;
		if(www!=null)
		{
			audios.Add (www.GetAudioClip (false, true));
		}
		if (www!=null)
		{
			www.Dispose();
			www=null;
			Resources.UnloadUnusedAssets();
		}
	}

	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 autoPlaySoundForNullTB
	* function parameter: 	int phaseIndex	
	* description 		:	The function represents a autoread audio function to play the autoread audios and plays based on the screen and page and phase number.
	* 
	----------------------------------------------------------------*/
	private void autoPlaySoundForNullTB (int phaseIndex)
	{
		if(audioList.Count < phaseIndex-1)
			return;
		// Plays the phase's first clip as a one-shot and jumps straight to moveTime, with a
		// deadline at the end of the clip, so no word is highlighted for this phase.
		base.audio.PlayOneShot (audioList[phaseIndex][0]);
		audioLength = audioList[phaseIndex][0].length;
		timeCounterCase = TimeCounter.moveTime;
		currtime = Time.time + audioLength;		
	}

	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 autoPlaySound
	* function parameter: 	int phaseIndex, int textIndex	
	* description 		:	The function represents a autoread audio function to play the autoread audios for text based on the screen page and phase number.
	* 
	----------------------------------------------------------------*/
	private void autoPlaySound (int phaseIndex, int textIndex)
	{
		if(audioList.Count < phaseIndex-1)
			return;
		if(audioList[phaseIndex].Count < textIndex-1)
			return;
		// Plays the block's clip and records its length. The caller then sets currtime to now,
		// which startTime and endTime treat as the start of the audio.
		base.audio.PlayOneShot (audioList[phaseIndex][textIndex]);
		audioLength = audioList[phaseIndex][textIndex].length;
		timeCounterCase = TimeCounter.startTime;
	}
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 stopAutoPlaySound
	* function parameter: 	
	* description 		:	The function represents function to stop playing of audio during autoread.
	* 
	----------------------------------------------------------------*/
	public void stopAutoPlaySound (){
		// Goes through every loaded clip of every phase, assigning each to the source before
		// checking isPlaying and stopping it. The source is left with the last clip of the last
		// phase assigned.
		for (int i = 0; i < audioList.Count; i++)
		{
			foreach (AudioClip clip in audioList[i])
			{
				gameObject.audio.clip = clip;
				if(audio.isPlaying){
					audio.Stop();
				}
			}
		}
	}
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 clickEvent
	* function parameter: 	
	* description 		:	Triggers when touches the screen for reading the text from the screen. and enables text clicking feature to momentarily no auto read
	* 
	----------------------------------------------------------------*/
	void clickEvent ()
	{
		// A left mouse press counts only if a raycast from the main camera hits an object tagged
		// "text", and nothing happens in customization mode. If a tapped word's sound is still
		// marked as playing (case_2), colours are reset first.
		if (true == Input.GetMouseButtonDown (0)) {
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			RaycastHit raychecker;
			if(Physics.Raycast(ray, out raychecker) && raychecker.collider.gameObject.tag == "text" && !PageFlpScrptObject.customization_mode)
			{
				GameObject currentObj = raychecker.collider.gameObject;
				tempGO = currentObj;
				if (priority == Priority.case_2) {
					resetText();
				}
				// Every object whose text matches the tapped text, ignoring case, is highlighted
				// and gets its own sound coroutine, so a word repeated on the page lights up at
				// each place.
				for(int i = 0; i < textObjList.Count; i++)
				{
					if(String.Compare(textObjList[i].GetComponent<TextMesh>().text, tempGO.GetComponent<TextMesh>().text, StringComparison.OrdinalIgnoreCase) == 0)
					{
						highlightWord(i);
					}
				}
				currtime = Time.time + 1f;
			}			
		}
	}
	
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 highlightWord
	* function parameter:   int i
	* description 		:	The function represents the function to highlight the text using the highlight_color specified by the user with respect to the text clicked. 
	*
	----------------------------------------------------------------*/
	void highlightWord(int i)
	{
		// Only tokens with an audio path react. The block index is the last character of the
		// object name, e.g. "textObject12tb3" gives 3, which covers block indexes 0 to 9. It picks
		// that block's highlight colour, with the book default as fallback.
		if(currPage_textline_words_group_audiopath[i] != null)
		{
			//Temproray method for asessment
			int textblockindex = int.Parse(textObjList[i].name[textObjList[i].name.Length - 1].ToString());
			if (PageFlpScrptObject.bookConfig.book.pages [PageFlpScrptObject.currPageIndex].phases [PageFlpScrptObject.currentPhaseIndex].text_blocks != null && PageFlpScrptObject.bookConfig.book.pages [PageFlpScrptObject.currPageIndex].phases [PageFlpScrptObject.currentPhaseIndex].text_blocks [textblockindex].highlight_text_style != null && PageFlpScrptObject.bookConfig.book.pages [PageFlpScrptObject.currPageIndex].phases [PageFlpScrptObject.currentPhaseIndex].text_blocks [textblockindex].highlight_text_style.fill_color != null) {
				high_fontcolor = new ColorRGB (PageFlpScrptObject.bookConfig.book.pages [PageFlpScrptObject.currPageIndex].phases [PageFlpScrptObject.currentPhaseIndex].text_blocks [textblockindex].highlight_text_style.fill_color);
			} else {
				high_fontcolor = new ColorRGB (PageFlpScrptObject.bookConfig.book.defaults.highlight_text_style.fill_color);
			}
			
			
			textObjList[i].renderer.material.color = new Color(high_fontcolor.rgb[0]/ 255.0f, high_fontcolor.rgb[1] / 255.0f, high_fontcolor.rgb[2] / 255.0f, 1);
			StartCoroutine(currPageLoadSound(currPage_textline_words_group_audiopath[i]));
		}
	}
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 CheckForDefinitionAtPosition
	* function parameter: Vector2 position, GameObject go
	* description 		:	The function represents the coroutine to to check if the text clicked with some definition and if true loads the dictionary definition with respect to the text clicked.
	* 
	----------------------------------------------------------------*/
	public void CheckForDefinitionAtPosition (Vector2 position, GameObject go)
	{
		// For each object whose text matches go's text, ignoring case,
		// LoadDefinitionForWordAtPosition is called with go's text. A word repeated on the page
		// therefore triggers one call per occurrence.
		for (int i = 0; i < textObjList.Count; i++) {
			if (String.Compare(textObjList [i].GetComponent<TextMesh> ().text, go.GetComponent<TextMesh> ().text, StringComparison.OrdinalIgnoreCase) == 0) {
				PageFlpScrptObject.mDictionaryManager.LoadDefinitionForWordAtPosition (go.GetComponent<TextMesh> ().text, position, PageFlpScrptObject.bookConfig);
			}
		}
	}
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 displayText
	* function parameter: 	
	* description 		:	The function represents the coroutine to display the text in the screen.
	* 
	----------------------------------------------------------------*/
	void displayText ()
	{
		// Once currtime has passed, every text object is activated and count grows by the number
		// of objects. autoReadBook then moves to audioPlay, and a new deadline is set one second
		// later.
		if (Time.time > currtime) {
			for (int i = 0; i < textObjList.Count; i++) {
				textObjList [i].active = true;
				count++;
			}
			timeCounterCase = TimeCounter.audioPlay;
			currtime = Time.time + 1f;
		}	
	}
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 screenPosition
	* function parameter: 	
	* description 		:	Specifies the case of the highlighting and other cases for rendering the text in the screen.
	*
	----------------------------------------------------------------*/
	
	public void screenPosition ()
	{
		//Text show
		if (count < textObjList.Count) {
			// displayText is called only until every object has been counted as shown.
			displayText ();
		}
		//Animations
		clickEvent ();
		
		// case_1 calls clickEvent. case_2 waits in delayFunct for the tapped word's sound to end
		// and then returns to case_1.
		switch (priority) {
			case Priority.case_1:
				clickEvent ();
				break;
			case Priority.case_2:
				delayFunct ();
				break;
			case Priority.case_3:
				break;
			case Priority.case_4:
				break;
	}
	}
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 restartautoreadText 
	* function parameter: 	
	* description 		:	The function represents a function to restart autoread from the starting line of the book and previous reading details are cleared.
	* 
	----------------------------------------------------------------*/
	public void restartautoreadText ()
	{
		// Stops playback and restores every object tagged "text" in the scene to its resting
		// colour. It then resets the reading counters and jumps to audioPlay, skipping the display
		// delay because the text is already shown.
		stopAutoPlaySound ();

		ColorRGB dictionary_highlight_color = null;
		if (PageFlpScrptObject.bookConfig.book.defaults.dictionary_highlight_color != null) {
			dictionary_highlight_color = new ColorRGB (PageFlpScrptObject.bookConfig.book.defaults.dictionary_highlight_color);
		}
		// Resting colour, in readMyself mode with a dictionary colour, is the dictionary colour
		// for exact-case keys of the active mapping. Otherwise it is the block colour from
		// text_color_list, chosen by the name's last character, or text_fontcolor when that index
		// is past the list.
		GameObject[] textObject = GameObject.FindGameObjectsWithTag ("text");
		if (textObject != null) {
			for (int j = 0; j < textObject.Length; j++) {
				if (PageFlpScrptObject.readMyself) {
					if (dictionary_highlight_color != null) {
						if ((PageFlpScrptObject.bookConfig.book.dictionary_mode == "pictionary" && PageFlpScrptObject.bookConfig.book.defaults.word_to_pics_mapping != null && PageFlpScrptObject.bookConfig.book.defaults.word_to_pics_mapping.ContainsKey (textObject [j].GetComponent<TextMesh> ().text))
						    || (PageFlpScrptObject.bookConfig.book.dictionary_mode == "dictionary" && PageFlpScrptObject.bookConfig.book.defaults.word_to_defn_mapping != null && PageFlpScrptObject.bookConfig.book.defaults.word_to_defn_mapping.ContainsKey (textObject [j].GetComponent<TextMesh> ().text))) {
							textObject [j].renderer.material.color = new Color (dictionary_highlight_color.rgb [0] / 255.0f, dictionary_highlight_color.rgb [1] / 255.0f, dictionary_highlight_color.rgb [2] / 255.0f, 1);
							continue;
						}
					}
					
				}

				if (text_color_list.Count > int.Parse (textObject [j].name [textObject [j].name.Length - 1].ToString ())) {
					textObject [j].GetComponent<TextMesh> ().renderer.material.color = new Color (text_color_list [int.Parse (textObject [j].name [textObject [j].name.Length - 1].ToString ())].rgb [0] / 255.0f, text_color_list [int.Parse (textObject [j].name [textObject [j].name.Length - 1].ToString ())].rgb [1] / 255.0f, text_color_list [int.Parse (textObject [j].name [textObject [j].name.Length - 1].ToString ())].rgb [2] / 255.0f, 1);
				} else {
					textObject [j].GetComponent<TextMesh> ().renderer.material.color = new Color (text_fontcolor.rgb [0] / 255.0f, text_fontcolor.rgb [1] / 255.0f, text_fontcolor.rgb [2] / 255.0f, 1);
				}
			}
		}
		textCount = 0;
		soundClipTimer = 0;
		groupIndex = 0;
		textReadingCompleted=false;
		currentTextblockIndex = 0;
		isTextLoaded = true;
		timeCounterCase = TimeCounter.audioPlay;
	}
	
	public void setTextLoaded(bool state){
		// Setting true lets autoReadBook run again after moveTime cleared isTextLoaded. The state
		// returns to startAutoRead, but the block and word counters are left as they are.
		isTextLoaded = state;
		timeCounterCase = TimeCounter.startAutoRead;
	}
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 autoReadBook
	* function parameter: 	BookConfig bookConfig, int index, int currentPhaseIndex
	* description 		:	The function represents a SMIL coroutine to play the audio and highlight the text synchronously using the timer similar to the SMIL audio time count timer.
	* 
	----------------------------------------------------------------*/
	public void autoReadBook (BookConfig bookConfig, int index, int currentPhaseIndex)
	{
		// Does nothing until both the text and all audio are loaded; after that, each call runs
		// one state of the switch.
		if (!isTextLoaded || !m_audio_loaded) {
			return;
		}

		switch (timeCounterCase) {
			case textScript.TimeCounter.startAutoRead:
				timeCounterCase = TimeCounter.initialTime;
				// The first block waits half a second before displayText; later blocks continue at
				// once.
				if (currentTextblockIndex == 0) {
					currtime = Time.time + 0.5f;
				} else {
					currtime = Time.time;
				}
				break;

			case textScript.TimeCounter.initialTime: //First Counter initiation
				displayText ();
				break;
		
			case textScript.TimeCounter.audioPlay: //Playing first audio clip

			var customPath = "/Audio/pg" + index.ToString() + "ph" + currentPhaseIndex.ToString() + "tb" + 0 + ".wav";
			// Whole-phase audio is played without word highlighting in two cases: the phase has no
			// blocks but has text_audio or a custom block-0 WAV, or the current block has no text
			// lines but has text_audio. Otherwise a block with text_audio gets its clip played,
			// and currtime marks the audio start.
			if ((bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks == null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_audio != null) ||
			    (
			     	(bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks[currentTextblockIndex].text_lines == null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [currentTextblockIndex].text_audio != null) ||
					(bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks == null && PageFlpScrptObject.audioMode == PageFlipScript.AudioCustomizationMode.AudioCustomizationModeCustom && File.Exists (UrlUtils.GetLocalPathFromLocalFileUrl(PageFlipScript.personalizationDataPath + customPath)))
			    ))
				{
					Debug.Log("Entering the right condition...");

					autoPlaySoundForNullTB(currentPhaseIndex);
				}

				else if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [currentTextblockIndex].text_audio != null)
				{
					autoPlaySound (currentPhaseIndex, currentTextblockIndex);
					currtime = Time.time;
				}

				// The block's highlight colour is refreshed here for startTime to use.
				if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [currentTextblockIndex].highlight_text_style != null && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [currentTextblockIndex].highlight_text_style.fill_color != null) {
					high_fontcolor = new ColorRGB (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [currentTextblockIndex].highlight_text_style.fill_color);
				} else {
					high_fontcolor = new ColorRGB (bookConfig.book.defaults.highlight_text_style.fill_color);
				}
				break;
		
			case textScript.TimeCounter.startTime: //Start audioclip execution
				//setting counter for highlighting the text in relation with SMIL audio clip time & user karaoke timimg clip time
				if (!is_text_custom[currentTextblockIndex] && !is_audio_custom[currentPhaseIndex][currentTextblockIndex])
				{
					if (Time.time >= currtime + bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [currentTextblockIndex].text_karaoke_timings [soundClipTimer] && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null) {
						try {
							while (Regex.Replace(textObjList[textCount].GetComponent<TextMesh>().text, "[^a-zA-Z0-9]", string.Empty) == string.Empty)
							{
								textCount++;	
							}
							textObjList [textCount].GetComponent<TextMesh> ().renderer.material.color = new Color (high_fontcolor.rgb [0] / 255.0f, high_fontcolor.rgb [1] / 255.0f, high_fontcolor.rgb [2] / 255.0f, 1);	
						} catch (Exception e) {
						Debug.Log ("the text log Exception" + e);
						}
						soundClipTimer++;
						timeCounterCase = TimeCounter.endTime;
					}			
				}
				else
				{
					// Custom text or custom audio has no timings, so every object of the block,
					// found by the last character of its name, is highlighted at once.
					foreach (GameObject obj in textObjList) {
						if (currentTextblockIndex == int.Parse (obj.name [obj.name.Length - 1].ToString ()))
						{
								obj.GetComponent <TextMesh>().renderer.material.color = new Color(high_fontcolor.rgb[0]/ 255.0f, high_fontcolor.rgb[1] / 255.0f, high_fontcolor.rgb[2] / 255.0f, 1);	
								textCount++;
						}
					}
					timeCounterCase = TimeCounter.endTime;
				}
				break;
		
			case textScript.TimeCounter.endTime: //Stop audioclip execution
				//setting the counter for highlighting time based on the time given by user in karaoke txt file
				if (!is_text_custom[currentTextblockIndex] && !is_audio_custom[currentPhaseIndex][currentTextblockIndex] && Time.time >= currtime + bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [currentTextblockIndex].text_karaoke_timings [soundClipTimer] && bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null) {
					try {
						if (text_color_list.Count > int.Parse (textObjList [textCount].name [textObjList [textCount].name.Length - 1].ToString ())) {
							textObjList [textCount].GetComponent <TextMesh>().renderer.material.color = new Color (text_color_list [int.Parse (textObjList [textCount].name [textObjList [textCount].name.Length - 1].ToString ())].rgb [0] / 255.0f, text_color_list [int.Parse (textObjList [textCount].name [textObjList [textCount].name.Length - 1].ToString ())].rgb [1] / 255.0f, text_color_list [int.Parse (textObjList [textCount].name [textObjList [textCount].name.Length - 1].ToString ())].rgb [2] / 255.0f, 1);
						} else {
							textObjList [textCount].GetComponent <TextMesh>().renderer.material.color = new Color (text_fontcolor.rgb [0] / 255.0f, text_fontcolor.rgb [1] / 255.0f, text_fontcolor.rgb [2] / 255.0f, 1);
						}
						textCount++;
					} catch (Exception e) {
						Debug.Log ("the exception found" + e);
					}
					soundClipTimer++;
					groupIndex++;
					timeCounterCase = TimeCounter.startTime;
				}
				
				// Separately from that step, the block ends once the reading length has passed:
				// the last karaoke timing for book audio, or the clip length for custom audio.
				// Custom blocks get their colours restored. The next block then starts from
				// startAutoRead with its timing index reset, or, after the last block, moveTime
				// follows 1.5 s later.
				if (bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks != null) {
					if(!is_audio_custom[currentPhaseIndex][currentTextblockIndex])
					{
						audioLength = (float) bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [currentTextblockIndex].text_karaoke_timings [bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks [currentTextblockIndex].text_karaoke_timings.Count - 1];
					}					
					if (Time.time >= currtime + audioLength) {						
						if(is_text_custom[currentTextblockIndex] || is_audio_custom[currentPhaseIndex][currentTextblockIndex])
						{
							foreach (GameObject obj in textObjList) {
								if (currentTextblockIndex == int.Parse (obj.name [obj.name.Length - 1].ToString ())) {
									if (text_color_list.Count > int.Parse (obj.name [obj.name.Length - 1].ToString ())) {
										obj.GetComponent <TextMesh>().renderer.material.color = new Color (text_color_list [int.Parse (obj.name [obj.name.Length - 1].ToString ())].rgb [0] / 255.0f, text_color_list [int.Parse (obj.name [obj.name.Length - 1].ToString ())].rgb [1] / 255.0f, text_color_list [int.Parse (obj.name [obj.name.Length - 1].ToString ())].rgb [2] / 255.0f, 1);
									} else {
										obj.GetComponent <TextMesh>().renderer.material.color = new Color (text_fontcolor.rgb [0] / 255.0f, text_fontcolor.rgb [1] / 255.0f, text_fontcolor.rgb [2] / 255.0f, 1);
									}
								}
							}
						}
						currentTextblockIndex++;
						if (currentTextblockIndex < bookConfig.book.pages [index].phases [currentPhaseIndex].text_blocks.Count) {
							soundClipTimer = 0;
							groupIndex = 0;
							timeCounterCase = TimeCounter.startAutoRead;
						} else {
							timeCounterCase = TimeCounter.moveTime;
							currtime = Time.time + 1.5f;
						}
					}

				} else if(is_text_custom[currentTextblockIndex] || is_audio_custom[currentPhaseIndex][currentTextblockIndex]){			
					if (Time.time > currtime + audioLength) 
					{
						foreach (GameObject obj in textObjList) {
							if (currentTextblockIndex == int.Parse (obj.name [obj.name.Length - 1].ToString ())) {
								if (text_color_list.Count > int.Parse (obj.name [obj.name.Length - 1].ToString ())) {
									obj.GetComponent <TextMesh>().renderer.material.color = new Color (text_color_list [int.Parse (obj.name [obj.name.Length - 1].ToString ())].rgb [0] / 255.0f, text_color_list [int.Parse (obj.name [obj.name.Length - 1].ToString ())].rgb [1] / 255.0f, text_color_list [int.Parse (obj.name [obj.name.Length - 1].ToString ())].rgb [2] / 255.0f, 1);
								} else {
									obj.GetComponent <TextMesh>().renderer.material.color = new Color (text_fontcolor.rgb [0] / 255.0f, text_fontcolor.rgb [1] / 255.0f, text_fontcolor.rgb [2] / 255.0f, 1);
								}
							}
						}
						currentTextblockIndex++;
						
						timeCounterCase = TimeCounter.moveTime;
						currtime = Time.time + 1.5f;
					}					
				}
				break;
		
			case textScript.TimeCounter.moveTime: //To move automatic audio to next page
				// After the pause the phase counts as read: textReadingCompleted is set and
				// isTextLoaded is cleared. autoReadBook then stays idle until the text is loaded
				// again or setTextLoaded(true) is called.
				if (Time.time > currtime) {
					textReadingCompleted=true;
					isTextLoaded=false;
					timeCounterCase = TimeCounter.startAutoRead;
				}
				break;
		}
	}

	/// <summary>
	/// Exposes m_audio_loaded; setting it to false makes autoReadBook return early until
	/// loadAllAudio completes again.
	/// </summary>
	public bool audio_loaded
	{
		get {
			return m_audio_loaded;
		}
		set {
			m_audio_loaded = value;
		}
	}
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 delayFunct
	* function parameter: 	
	* description 		:	The function represents a delay after the word sounds finished.
	* 
	----------------------------------------------------------------*/
	private void delayFunct ()
	{	
		// Runs while priority is case_2. Once the source stops, highlighted words are reset if a
		// word was tapped, priority returns to case_1 and the clip is released.
		if (!base.audio.isPlaying) {
			if (tempGO != null) {
				resetText ();
			}
			priority = Priority.case_1;
			base.gameObject.audio.clip=null;
			Resources.UnloadUnusedAssets();
		}
	}
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 resetText 
	* function parameter: 	
	* description 		:	The function represents a function to reset text color and remove highlighting effect from the screen after sound playing is completed.
	* 
	----------------------------------------------------------------*/
	public void resetText ()
	{
		// Restores colours the same way restartautoreadText does, for every object tagged "text"
		// in the scene, then returns priority to case_1 so taps are handled normally.
		ColorRGB dictionary_highlight_color = null;
		if (PageFlpScrptObject.bookConfig.book.defaults.dictionary_highlight_color != null)
		{
			dictionary_highlight_color = new ColorRGB(PageFlpScrptObject.bookConfig.book.defaults.dictionary_highlight_color);
		}
		GameObject[] textObject = GameObject.FindGameObjectsWithTag ("text");
		if (textObject != null) {
			for (int j = 0; j < textObject.Length; j++) {
				if (PageFlpScrptObject.readMyself) {
					if (dictionary_highlight_color != null) {
						if ((PageFlpScrptObject.bookConfig.book.dictionary_mode == "pictionary" && PageFlpScrptObject.bookConfig.book.defaults.word_to_pics_mapping != null && PageFlpScrptObject.bookConfig.book.defaults.word_to_pics_mapping.ContainsKey (textObject [j].GetComponent<TextMesh> ().text))
						    || (PageFlpScrptObject.bookConfig.book.dictionary_mode == "dictionary" && PageFlpScrptObject.bookConfig.book.defaults.word_to_defn_mapping != null && PageFlpScrptObject.bookConfig.book.defaults.word_to_defn_mapping.ContainsKey (textObject [j].GetComponent<TextMesh> ().text))) {
							textObject [j].renderer.material.color = new Color (dictionary_highlight_color.rgb [0] / 255.0f, dictionary_highlight_color.rgb [1] / 255.0f, dictionary_highlight_color.rgb [2] / 255.0f, 1);
							continue;
						}
					}

				}
				if (text_color_list.Count > int.Parse (textObject [j].name [textObject [j].name.Length - 1].ToString ())) {
					textObject [j].GetComponent<TextMesh> ().renderer.material.color = new Color (text_color_list [int.Parse (textObject [j].name [textObject [j].name.Length - 1].ToString ())].rgb [0] / 255.0f, text_color_list [int.Parse (textObject [j].name [textObject [j].name.Length - 1].ToString ())].rgb [1] / 255.0f, text_color_list [int.Parse (textObject [j].name [textObject [j].name.Length - 1].ToString ())].rgb [2] / 255.0f, 1);
				} else {
					textObject [j].GetComponent<TextMesh> ().renderer.material.color = new Color (text_fontcolor.rgb [0] / 255.0f, text_fontcolor.rgb [1] / 255.0f, text_fontcolor.rgb [2] / 255.0f, 1);
				}
			}
		}
		priority = Priority.case_1;
	}
	
	/*---------------------------------------------------------------- VP-1
	* function name	 	:	 freeStringAudio 
	* function parameter: 	
	* description 		:	The function represents the function to remove text and free up text allocations after complete reading of page.
	* 
	----------------------------------------------------------------*/
	public void freeStringAudio ()
	{	
		// Destroys every word and block object and replaces both lists with new empty ones. The
		// audio path array, colour list, flags and reading counters are left as they are.
		tempGO = null;
		if (textObjList != null) {
			for (int i=0;i<textObjList.Count;i++) {
				Destroy (textObjList [i]);
			}	
		}
		textObjList = null;
		textObjList = new List<GameObject> ();
		
		if (textBlkList != null) {
			for (int i=0;i<textBlkList.Count;i++) {
				Destroy (textBlkList [i]);
			}
		}
		textBlkList = null;
		textBlkList = new List<GameObject> ();
	}
}
