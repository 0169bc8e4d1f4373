/*
 * Plays a word's audio and floats its text when the player clicks a coloured region of the page
 * foreground. A click on "Cube_FG" samples the pixel under the pointer. That colour is matched
 * against a per-page custom mask and its config.json when custom audio mode has a mask, or
 * otherwise against the book config's per-page word-to-colour table. A match downloads the word's
 * audio. Once the audio plays, executeWord spawns popup text from each matching text object on the
 * page, or from the click point. loadMaskCustomizationData runs per page to set the mask state
 * that this matching uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.IO;
using LitJson;
using Calmenia.BookEngine;
using CookComputing.XmlRpc;
using System.Linq;
using Spline;
using UnityEngine;




public class PopupManager: MonoBehaviour
{
	PageFlipScript pageScriptObj;
	 textScript textScriptObj;
	private MaskCustomizationObject[] image_objects;
	private Vector3 textPosition ;
	/// <summary>
	/// CheckTextExist sets this as a second result. It is true only when the text object checked
	/// last matched.
	/// </summary>
	public bool checkTextExist ;
	private bool is_mask_customized;
	public string mCurrentDirPath;
	 
	
	/// <summary>
	/// One entry of the mask's config.json: the word, its colour string, and an audio path relative
	/// to the mask folder.
	/// </summary>
	public class MaskCustomizationObject
	{
		public string mWord;
		public string mColor;
		public string mAudioPath;
	
		
	}
	// Use this for initialization
	void Start()
	{
		
		pageScriptObj = Camera.mainCamera.GetComponent<PageFlipScript>();
		textScriptObj = Camera.mainCamera.GetComponent<textScript>();
		
		
	}
	

	void Update()
	{
		if(Input.GetMouseButtonDown(0)) // for each touch
		{
			// Clicks are ignored until a book config with a word-to-audio mapping is loaded, and
			// are also ignored on the home page.
			if( pageScriptObj.bookConfig != null && pageScriptObj.bookConfig.book.defaults.word_to_audio_mapping != null && !pageScriptObj.homePage )
			{
				RaycastHit hit;   
				Ray ray=Camera.mainCamera.ScreenPointToRay(Input.mousePosition); 
				if(!Physics.Raycast(ray, out hit))
					return;
			
				// Stored for executeWord, which uses its x and y as the popup's end point.
				textPosition=Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x,Input.mousePosition.y,Input.mousePosition.z));
					
				GameObject obj = hit.collider.gameObject;
				if(obj.name =="Cube_FG")
				{	
					Texture2D tex = GameObject.Find("Cube_FG").renderer.material.mainTexture as Texture2D;
					if(tex!=null)
					{
						// Scales the 0–1 UV to pixel coordinates. Unity fills textureCoord only
						// for mesh colliders, so Cube_FG needs one.
						Vector2 pixelUV = hit.textureCoord;
						pixelUV.x *= tex.width;
						pixelUV.y *= tex.height;
						Color col = tex.GetPixel((int)pixelUV.x,(int)pixelUV.y);
					
						// Scales the colour to 0–255, so pure red (1,0,0,1) becomes (255,0,0,255).
						// Pixels with zero alpha are skipped. The configured colours must be on
						// this same scale to compare equal.
						Vector4 vcolor = (Vector4)(col * 255);
						Debug.Log("Color clicked = " + vcolor);
						
						if(vcolor.w!=0)
							checkForColor(vcolor);
						
					}
				}
			}
		}	
	}
	/// <summary>
	/// Call this once per page, after pageScriptObj is set. Default audio mode always uses the
	/// book's own colour map and ignores any custom mask.
	/// </summary>
	public void loadMaskCustomizationData()
	{
		// Default mode clears the custom flag and leaves image_objects as they were, so
		// checkForColor uses the book's table.
		if(pageScriptObj.audioMode == PageFlipScript.AudioCustomizationMode.AudioCustomizationModeDefault)
		{
			is_mask_customized = false;
			return;
		}
		
		
		// load mask configuration
		mCurrentDirPath = PageFlipScript.personalizationDataPath + "/" +  PageEditor.mPageDirPrefix + pageScriptObj.currPageIndex + "/Mask/";
		string config_json_file_path = UrlUtils.GetLocalPathFromLocalFileUrl(mCurrentDirPath) + "config.json";
		// The array stays empty when config.json is missing, so the custom branch of checkForColor
		// finds no match.
		image_objects = new MaskCustomizationObject[0];
	
		if(System.IO.File.Exists(config_json_file_path))  
		{
			
			StreamReader sr = new StreamReader(config_json_file_path);
			
			string json_string = File.ReadAllText(config_json_file_path);
			image_objects = JsonMapper.ToObject<MaskCustomizationObject[]>(json_string);

		}
		
		// load image texture
		string img_url = mCurrentDirPath + "mask.png";
		// The flag is set as soon as the load starts. The mask replaces Cube_FG's texture only
		// when loadImageFile finishes, so clicks before then sample the old texture.
		if(System.IO.File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(img_url)))
		{
			StartCoroutine(loadImageFile(img_url));
			is_mask_customized = true;
		}
		else
		{
			is_mask_customized = false;
		}
		
	}

	
	
	
	
	void checkForColor(Vector4 color)
	{
		if ( (pageScriptObj.audioMode == PageFlipScript.AudioCustomizationMode.AudioCustomizationModeCustom)  && is_mask_customized)
		{
			// Every entry with a matching colour starts its own audio load, so duplicate colours
			// start several loads.
			for(int i=0;i<image_objects.Length;i++)
			{       
					ColorRGB config_color = new ColorRGB( image_objects[i].mColor);
					if(new Vector3(color.x,color.y,color.z)==config_color.colorVector)
					{
						StartCoroutine(loadWordAudio(mCurrentDirPath+image_objects[i].mAudioPath, image_objects[i].mWord));
					}
			}
		}
		else
		{
			if(pageScriptObj.bookConfig.book.pages[pageScriptObj.currPageIndex].popup_text_words != null)
			{
				// Index i pairs a word with its colour only because Keys and Values enumerate in
				// the same order.
				List<string> color_list = new  List<string>(pageScriptObj.bookConfig.book.pages[pageScriptObj.currPageIndex].popup_text_words.Values);
				List<string> word_list = new  List<string>(pageScriptObj.bookConfig.book.pages[pageScriptObj.currPageIndex].popup_text_words.Keys);
				
				for(int i=0;i<color_list.Count;i++)
				{
					ColorRGB config_color = new ColorRGB(color_list[i]);
					if(new Vector3(color.x,color.y,color.z)==config_color.colorVector)
					{
						string wordToAudioFile = pageScriptObj.bookConfig.book.defaults.word_to_audio_mapping[word_list[i]];
						StartCoroutine(loadWordAudio(PageFlipScript.path+pageScriptObj.bookConfig.book.defaults.word_to_audio_mapping[word_list[i]],word_list[i]));
						config_color = null;
					}
				}
				
				
			}
		}
		
	}
	
	/// <summary>
	/// Strips curly quotes, commas, full stops and exclamation marks from both strings and compares
	/// them ignoring case, so "Hello!" matches "hello". On a match it returns the text object's
	/// position and sets checkTextExist. An out-of-range index, a null entry or a mismatch gives
	/// the zero vector with the flag false.
	/// </summary>
	private Vector3 CheckTextExist(string textStrng, int index)
	{
		string s1=string.Empty;
		string textString = string.Empty;
		checkTextExist = false;
		
		Vector3 textPos ;
		textPos= new Vector3();
		if(textScriptObj.textObjList.Count>index)
		{
			if(textScriptObj.textObjList[index] == null)
			{
					return textPos;
			
			}
			s1 = textScriptObj.textObjList[index].GetComponent<TextMesh>().text.ToString();
			s1 = s1.Replace("“",string.Empty);
			s1 = s1.Replace("”",string.Empty);
			s1 = s1.Replace(",",string.Empty);
			s1 = s1.Replace(".",string.Empty);
			s1 = s1.Replace("!",string.Empty);
			
			textString = textStrng;
			textString = textString.Replace("“",string.Empty);
			textString = textString.Replace("”",string.Empty);
			textString = textString.Replace(",",string.Empty);
			textString = textString.Replace(".",string.Empty);
			textString = textString.Replace("!",string.Empty);
			if(string.Equals(s1, textString, StringComparison.CurrentCultureIgnoreCase))
			{
				textPos = textScriptObj.textObjList[index].transform.position;
				checkTextExist = true;
			}
		}
		
		return textPos;
	}
	private void executeWord(string word)
	{
		
		bool check =false;
		if(pageScriptObj.bookConfig.book.pages[pageScriptObj.currPageIndex].phases[pageScriptObj.currentPhaseIndex].text_blocks!=null)
		{
				for(int i=0;i<textScriptObj.textObjList.Count;i++)
				{
				
					Vector3 pos = CheckTextExist(word,i);
					if(checkTextExist)
					{

						GameObject poptext=null;
						poptext =  Instantiate(pageScriptObj.popupText) as GameObject;
						poptext.GetComponent<exSpriteFont>().text = word;
						// The typeface name is also written back to pageScriptObj.fontName. On
						// iPhone a fixed font replaces it, and if loading gives null, the prefab's
						// own font stays.
						pageScriptObj.fontName = pageScriptObj.bookConfig.book.defaults.popup_text_style.typeface;
						exBitmapFont popTextFont = (exBitmapFont)Resources.Load(pageScriptObj.fontName, typeof(exBitmapFont));
						if (Application.platform == RuntimePlatform.IPhonePlayer) {
							popTextFont = (exBitmapFont)Resources.Load ("common/fnt/Kidprint-strokeout.ttf", typeof(exBitmapFont));
						}
						if(popTextFont!=null)
						{
							poptext.GetComponent<exSpriteFont>().fontInfo =popTextFont;
						}
						textPopupscript textobj = poptext.GetComponent<textPopupscript>();
					    textobj.audioSource = pageScriptObj.audioSource;
						textobj.color = new Color(((float)textScriptObj.text_fontcolor.rgb[0])/255,((float)textScriptObj.text_fontcolor.rgb[1])/255,((float)textScriptObj.text_fontcolor.rgb[2])/255);
						
						ColorRGB highlight_color = new ColorRGB(pageScriptObj.bookConfig.book.defaults.highlight_text_style.fill_color);
						// Colours the matched word on the page with the highlight fill, converting
						// 0–255 components to 0–1.
						textScriptObj.textObjList[i].GetComponent<TextMesh>().renderer.material.color = new Color(((float)highlight_color.rgb[0])/255,((float)highlight_color.rgb[1])/255,((float)highlight_color.rgb[2])/255,1);
						
						// The popup starts on the page word and is given the click point as
						// finalPos.
						poptext.transform.position = pos;
						textobj.finalPos = new Vector3(textPosition.x,textPosition.y,-3);
						check = true;
					 }
					 else
					 {
						checkTextExist =false;
					 }
				
				}
		}
		// When no word on the page matched, one popup both starts and ends at the click point.
		if(!check)
		{
			GameObject poptext=null;
			poptext =  Instantiate(pageScriptObj.popupText) as GameObject;
			poptext.GetComponent<exSpriteFont>().text = word;
			pageScriptObj.fontName = pageScriptObj.bookConfig.book.defaults.popup_text_style.typeface;
			exBitmapFont popTextFont = (exBitmapFont)Resources.Load(pageScriptObj.fontName, typeof(exBitmapFont));
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				popTextFont = (exBitmapFont)Resources.Load ("common/fnt/Kidprint-strokeout.ttf", typeof(exBitmapFont));
			}
			if(popTextFont!=null)
			{
				poptext.GetComponent<exSpriteFont>().fontInfo =popTextFont;
			}
			textPopupscript textobj = poptext.GetComponent<textPopupscript>();
			textobj.audioSource = pageScriptObj.audioSource;
			poptext.transform.position = new Vector3(textPosition.x,textPosition.y,-3);
			textobj.finalPos = new Vector3(textPosition.x,textPosition.y,-3);
			check = false;
		}
        
	}
	IEnumerator loadImageFile(string path){
		Texture2D tempTex= null;
			tempTex = new Texture2D(4, 4, TextureFormat.ARGB32, false);

		WWW www = new WWW(path); 
		yield return www;
		
		if (www.error == null) {
			www.LoadImageIntoTexture(tempTex);
			// Update samples this texture, so after the swap, clicks read their colours from the
			// mask image.
			GameObject.Find("Cube_FG").renderer.material.mainTexture= tempTex;
		}
		else{
			Debug.Log("Error loading texture from "+path); 
			Debug.LogError(www.error );
		}
		
		www.Dispose();
		www = null;
		Resources.UnloadUnusedAssets();
	}
	
	IEnumerator loadWordAudio(string filepath, string textword){

		// Only the file name is escaped. EscapeURL turns spaces into '+', which is then rewritten
		// as %20, so "audio/big dog.mp3" becomes "audio/big%20dog.mp3".
		string lastPart = filepath.Substring(filepath.LastIndexOf('/') + 1);
		filepath = filepath.Substring(0, filepath.LastIndexOf('/') + 1);
		lastPart = WWW.EscapeURL(lastPart);
		lastPart = lastPart.Replace("+", "%20");
		filepath += lastPart;

		WWW www = new WWW(filepath);
		yield return www;
	
		if(www.error!=null)
		{
			Debug.Log("Error while loading audio file. Error = " + www.error + "\nPath is " + filepath);
		}
		
		pageScriptObj.audioSource.audio.clip = www.audioClip;
			
		// Playback and the word popup happen only if nothing is already playing and the clip is
		// ready. Otherwise the word is not shown for this click.
		if(!pageScriptObj.audioSource.audio.isPlaying && pageScriptObj.audioSource.audio.clip.isReadyToPlay)
		{	
			pageScriptObj.audioSource.audio.Play();
			executeWord(textword);		
		}
	
		www.Dispose();
		www = null;
		Resources.UnloadUnusedAssets();
		
	}
	
}
