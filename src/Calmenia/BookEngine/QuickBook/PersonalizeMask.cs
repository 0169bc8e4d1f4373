/*
 * Lets a user outline coloured hotspot regions on a canvas laid over a book page, record an audio
 * clip for each region, and play that clip back when the region is tapped. Init sets up the canvas
 * and its Draw component, then the buttons, then LoadPage, which reads the page's Mask folder
 * (config.json plus mask.png) into mMaskInfoList and the canvas. Drawing flows from Draw through
 * OnHotSpotDrawingDone to an AudioPanel, and the panel's callbacks commit or delete the entry.
 * Entries are matched to painted pixels by exact colour, so the list's colour strings and the
 * canvas texture must stay in step. Save writes both back to disk.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;

using Calmenia;
using Calmenia.BookEngine;
using Calmenia.Common;

using LitJson;
using QuickBook;


namespace Calmenia.BookEngine.QuickBook
{
	/// <summary>
	/// Acts as listener for the interface buttons, the colour toolbar, the audio panel and the Draw
	/// canvas, so every user action comes back through the interface methods below.
	/// </summary>
	public class PersonalizeMask : MonoBehaviour, IQBButton, IQBColorToolBar, IAudioPanel, IDraw
	{
		/// <summary>
		/// The colour toolbar is placed one unit in front of this depth, at z = -11.9.
		/// </summary>
		const float MASK_Z_DEPTH = -10.9f;


		private IPersonalizeMask mListener;
		private string mMaskDataPathPrefix;
		private Draw mDraw;
		private Vector3 textureSizeInPixel;
		private GameObject mToolBar;
		public GameObject qbButtonPrefab;
		public GameObject qbColorToolBar;
		public bool mKeepInterfaceButton;

		private AudioPanel mAudioPanel;
		/// <summary>
		/// Scales both the audio panel and the interface buttons, and is replaced by the scale
		/// passed to the five-argument Init.
		/// </summary>
		private float mAudioPanelScale = 2.0f;
		public GameObject mGoAudioPanel;

		string mBookOrientation;

		public struct PersonalizeMaskInfo
		{
			public string mWord;
			public string mColor;
			public string mAudioPath;
		};
		/// <summary>
		/// -1 means no page is loaded, so the next LoadPage call always reads from disk.
		/// </summary>
		private int mPageIndex = -1;

		/// <summary>
		/// List position is the hotspot index used by editing, deletion and playback, and the whole
		/// list is what gets serialized to config.json.
		/// </summary>
		private List <PersonalizeMaskInfo> mMaskInfoList = new List<PersonalizeMaskInfo>();

		private GameObject mGoCanvas;
		private Coroutines mCoroutineManager;

		private bool mIsDebugMode;
		private bool mIsMaxNumHotspotReached = false;

		private AudioSource mAudioSource;
		private AudioSource pageAudio;

		/// <summary>
		/// -1 means the open audio panel belongs to a newly drawn polygon, while a value of 0 or
		/// more points at the existing entry being edited.
		/// </summary>
		private int mEditingHotspotWithIndex = -1;
		/// <summary>
		/// Holds the pixel colour that was tapped, so a delete can clear exactly that colour from
		/// the canvas.
		/// </summary>
		private Color mEditingHotspotForColor;

		private bool mIsPlaybackMode = true;

		public PersonalizeMask()
		{
		}

		public PersonalizeMask(PersonalizeMaskInfo p)
		{

		}

		void IQBColorToolBar.OnColorChange(Color c)
		{
			mDraw.mToolColor = c;
		}

		void IQBColorToolBar.OnToolChange(QBButton.ButtonState bs)
		{
		}

		void IDraw.OnTotalReset()
		{
			// Runs on Draw's request, and it deletes the page's whole Mask folder with its audio,
			// PNG and JSON, then recreates it empty so later saves have a directory to write into.
			UnityEngine.Debug.Log ("On total reset, removing " + mMaskInfoList.Count + " number of hotspots");
			mMaskInfoList.Clear ();
			if (Directory.Exists (UrlUtils.GetLocalPathFromLocalFileUrl(mMaskDataPathPrefix)))
			{
				Directory.Delete (UrlUtils.GetLocalPathFromLocalFileUrl(mMaskDataPathPrefix), true);
			}			
			CreateRequiredDirectories(UrlUtils.GetLocalPathFromLocalFileUrl(mMaskDataPathPrefix));
		}

		void IDraw.OnHotSpotDrawingDone()
		{
			GetAudioForCurrentMask ();
		}


		void IQBButton.OnButtonClick(GameObject button)
		{
			UnityEngine.Debug.Log ("Button clicked = " + button.name);
			if (button.name == "PM_Done")
			{
				SaveAndExit();
			}
			else if (button.name == "PM_Audio")
			{
				GetAudioForCurrentMask();
			}
			else if (button.name == "PM_Reset")
			{
				RemoveCurrentPolygon();
			}
			else if (button.name == "PM_tmp")
			{
				 mDraw.ResetCanvasColor(Color.red, Color.white, false); 
			}
		}

		void IAudioPanel.OnRecordingDone()
		{
			SaveCurrentlyEditedMaskInfo ();
			DeInitAudioPanel ();
		}

		void IAudioPanel.OnDeleteRequest()
		{
			// A negative index means the panel was opened for a polygon that has not been
			// committed yet, so only Draw's unsaved stroke is discarded.
			if (mEditingHotspotWithIndex < 0)
			{
				MyDebug("Deleting currently drawn hotspot");
				RemoveCurrentPolygon();
			}
			else
			{
				// The canvas rework is bracketed by the renderTexture counter, with Increment
				// before it and the matching Decrement after it.
				mCoroutineManager.IncrementCoroutineStatus(Coroutines.CoroutinesType.renderTexture);

				// Removing the entry shifts the indices of later entries down by one, and their
				// audio files keep their old names.
				mMaskInfoList.RemoveAt(mEditingHotspotWithIndex);
				UnityEngine.Debug.Log("Reseting canvas");
				mDraw.ResetCanvasColor(mEditingHotspotForColor);
				mDraw.SaveChanges();
				mEditingHotspotWithIndex = -1;
				// The freed slot may make a colour available again, so the maximum flag is
				// recomputed from the new count.
				GetNextToolColor();

				mCoroutineManager.DecrementCoroutineStatus(Coroutines.CoroutinesType.renderTexture);
			}
			DeInitAudioPanel();
		}

		bool IAudioPanel.IsAudioAvaiable()
		{
			// Returns false rather than throwing when no existing hotspot is being edited.
			if ((mEditingHotspotWithIndex < 0) || (mEditingHotspotWithIndex >= mMaskInfoList.Count))
			{
				return false;
			}
			// File.Exists needs a plain file path, so the URL-form prefix is converted first.
			string absolutePath = UrlUtils.GetLocalPathFromLocalFileUrl(mMaskDataPathPrefix) + mMaskInfoList[mEditingHotspotWithIndex].mAudioPath;
			if (File.Exists(absolutePath))
			{ 				
				return true;
			}
			return false;
		}

		string IAudioPanel.getAudioPath()
		{			
			// Returns the URL form of the path, not the local path, and indexes the list directly
			// with the editing index.
			return mMaskDataPathPrefix + mMaskInfoList[mEditingHotspotWithIndex].mAudioPath;
		}

		private void MyDebug(string s)
		{
			if (mIsDebugMode)
			{
				UnityEngine.Debug.Log(s);
			}
		}

		public void SetListener(IPersonalizeMask listner)
		{
			mListener = listner;
		}

		private void UpdateColliderStatus()
		{
			// With the canvas at z = 1200 it sits far behind the UI, so raycasts hit the interface
			// colliders before the mask.
			int zOffset = 1200;

			// WHen switching back and forth, make sure that the collider of the UI cannot take precedence over collider of personalize mask
			if (mIsPlaybackMode || mDraw.IsDrawingModeEnabled())
			{
				mGoCanvas.transform.localPosition = new Vector3(0f, 0f, -1f);
			}
			else
			{
				mGoCanvas.transform.localPosition = new Vector3(0f, 0f, zOffset);
			}
		}

		public void SetMaskPlaybackMode(bool flag)
		{
			mIsPlaybackMode = flag;
			UpdateColliderStatus ();

			if (mIsPlaybackMode == false)
			{
				StopAudioPlayback();
			}
		}

		public void SetDrawingMode(bool flag)
		{
			if (null == mDraw)
			{
				UnityEngine.Debug.LogError("Canvas not set");
				return;
			}
			// The renderer is shown only while drawing is on.
			mDraw.SetDrawingMode(flag);
			mGoCanvas.renderer.enabled = flag;
			UpdateColliderStatus ();

			if (mIsMaxNumHotspotReached == true)
			{
				// We just want to show the Mask setup but not let use make any changes to it.
				mDraw.SetDrawingMode(false);			
			}
		}

		private void GetNextToolColor()
		{
			// Draw picks the next free colour based on how many hotspots exist, and a false result
			// means no colour is left.
			bool isSuccess = mDraw.setNextToolColor(mMaskInfoList.Count); 
			if (false == isSuccess)
			{
				mIsMaxNumHotspotReached = true;
				mDraw.SetDrawingMode(!mIsMaxNumHotspotReached);
				UnityEngine.Debug.Log("Max number of hotspot reached");
			}
			else
			{
				mIsMaxNumHotspotReached = false;
			}
		}

		private void SaveCurrentlyEditedMaskInfo()
		{
			if (null == mAudioPanel)
			{
				UnityEngine.Debug.Log("audio panel null");
				return;
			}

			int index;
			bool isNewColor = true;

			// When the selected color is not editied
			Color c = mDraw.getToolColor();
			if (mEditingHotspotWithIndex >= 0)
			{
				index = mEditingHotspotWithIndex;
				isNewColor = false;
			}
			else
			{
				index = mDraw.GetToolColorIndex();
			}


			if (index < 0)
			{
				UnityEngine.Debug.LogError(("Something wrong with the mask info index, could not save the data." + index));
				return;
			}
			// A new clip file is named after the hotspot index, so hotspot 2 records to "2.wav"
			// under the page's Mask folder. Removing an entry from the list does not rename the
			// files of the entries after it.
			string localMaskAudioPath = isNewColor ? index.ToString() + ".wav" : mMaskInfoList[index].mAudioPath;

			if (isNewColor) 
			{
				PersonalizeMaskInfo p;
				p = new PersonalizeMaskInfo();
				p.mAudioPath = localMaskAudioPath;
				// Channels are stored as whole numbers from 0 to 255 rounded up, so a tool colour
				// of (1, 0.5, 0) becomes "rgb(255,128,0)"; GetMaskInfoIndexFromColor later
				// compares tapped pixels against these numbers.
				p.mColor = "rgb(" + Mathf.Ceil(c.r * 255.0f) + "," + Mathf.Ceil(c.g * 255.0f) + "," + Mathf.Ceil(c.b * 255.0f) + ")";

				mMaskInfoList.Add (p);
				mDraw.SaveChanges();
				// Should be call before getting the next color
				mDraw.UpdateMaskColorDrawnStatus(c, true);

				GetNextToolColor();
			}
			else 
			{
				// Just change the audio for the pased index for the edited hotspot
				UnityEngine.Debug.Log("Just updating the audio for the current hotspot");
			}

			// The audio is written only when the panel reports a change, so closing the panel
			// without recording keeps any existing clip.
			if (null != mAudioPanel && mAudioPanel.AudioModified()) 
			{
				mAudioPanel.SaveAudioFile(UrlUtils.GetLocalPathFromLocalFileUrl(mMaskDataPathPrefix) + localMaskAudioPath);		
			}
			// The editing state is cleared on every path that gets past the index check, so the
			// next panel is treated as a new hotspot unless EditHotspot sets it again.
			mEditingHotspotWithIndex = -1;
		}

		private void LoadCustomizationData()
		{
			UnityEngine.Debug.Log("Loading customdata");
			if (null == mDraw)
			{
				UnityEngine.Debug.LogError("Canvas not set");
				return;
			}

			// The canvas and tool colours are cleared before loading, so the page being left
			// behind does not show through on the new page.
			ResetHotspotInfo ();

			string jsonFilePath = mMaskDataPathPrefix + "config.json";

			mMaskInfoList.Clear();
			if (File.Exists( UrlUtils.GetLocalPathFromLocalFileUrl(jsonFilePath)))
			{
				StreamReader sr = new StreamReader(UrlUtils.GetLocalPathFromLocalFileUrl(jsonFilePath));
				PersonalizeMaskInfo[] js = JsonMapper.ToObject <PersonalizeMaskInfo[]>(File.ReadAllText(UrlUtils.GetLocalPathFromLocalFileUrl(jsonFilePath)));				
				// Replays each saved colour into Draw in order, so the marked-used colours and the
				// next free tool colour match what was on disk.
				for (int i = 0 ; i < js.Length; i++)
				{
					mMaskInfoList.Add(js[i]);	
					
					// Update the toolbar index
					ColorRGB a = new ColorRGB(mMaskInfoList[i].mColor);
					// ColorRGB values are on the 0 to 255 scale, so alpha 255 divided by 255 gives
					// an opaque colour with channels from 0 to 1.
					Color maskInfoColor = new Color(a.colorVector.x, a.colorVector.y, a.colorVector.z,  255);
					maskInfoColor = maskInfoColor / 255f;
					mDraw.UpdateMaskColorDrawnStatus(maskInfoColor, true);					
					GetNextToolColor();
				}

				jsonFilePath = mMaskDataPathPrefix + "mask.png";

				if (File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(jsonFilePath)))
				{
					// The PNG is loaded through WWW, so the URL-form path is passed, not the local
					// path used for the existence check.
					StartCoroutine (loadImageFile(jsonFilePath));
				}
			}
			else
			{
				if (mIsDebugMode)
				{
					UnityEngine.Debug.LogError("No hotspot found for page " + mPageIndex + " for file " + jsonFilePath);				
				}
			}
		}

		private void OnImageLoaded (String path, Texture2D tex)
		{
			// Update the main texture
			if (path.Equals(mMaskDataPathPrefix + "mask.png"))
			{
				mDraw.SaveChanges(tex);	
				// Draw has already taken the pixels through SaveChanges, so the temporary texture
				// is destroyed to free its memory.
				GameObject.Destroy(tex);
				tex = null ; 
			}
		}

		IEnumerator loadImageFile(string path)
		{
			Texture2D tempTex = null;
			// The 4x4 size is only a placeholder, because LoadImageIntoTexture resizes the texture
			// to the image it loads.
			tempTex = new Texture2D(4, 4, TextureFormat.ARGB32, false);	
			WWW www = new WWW (path);
			UnityEngine.Debug.Log ("Loading canvas texture from " + path);

			// Load the data and wait for the load to complete
			yield return www;

			// When the load has finished, the data can be read.
			if (www.error == null)
			{
				www.LoadImageIntoTexture (tempTex) ; 
				OnImageLoaded(path, tempTex);
			} 
			else 
			{
				UnityEngine.Debug.Log("loadImageFile error = " + www.error);
			}

			// Cancel the www object which attempts to download the file
			www.Dispose () ; 
			www = null ; 
			Resources.UnloadUnusedAssets(); 
		}


		// Calculates a proper size for the canvas:
		public void InitOffsets()
		{
			// Calculate a proper size for the canvas:
			Vector3 pixelSize = UnityEngine.Camera.main.WorldToScreenPoint(mGoCanvas.renderer.bounds.max) - 
				UnityEngine.Camera.main.WorldToScreenPoint(mGoCanvas.renderer.bounds.min);
			// The canvas bounds are measured in screen pixels, for example min at (100,50) and max
			// at (900,650) give a size of (800,600) and offsets of 100 and 50.
			mDraw.SetTextureSizeInPixel (pixelSize);

			mDraw.mOffsetX = UnityEngine.Camera.main.WorldToScreenPoint(mGoCanvas.renderer.bounds.min).x;
			mDraw.mOffsetY = UnityEngine.Camera.main.WorldToScreenPoint(mGoCanvas.renderer.bounds.min).y;
		}

		private void InitCanvas(GameObject g)
		{
			mGoCanvas = GameObject.Find ("PM_Canvas");
			if (null == mGoCanvas)
			{
				UnityEngine.Debug.LogError("Hotspot drawing canvas not found");
				return;
			}
			// Copy the transform settings from the page to the canvas game object
			mGoCanvas.transform.localScale = g.transform.localScale;
			mGoCanvas.transform.localPosition = g.transform.localPosition;
			mGoCanvas.transform.localRotation = g.transform.localRotation;
			// Scale and rotation come from the page, but the position is then forced to just in
			// front of it at z = -1.
			mGoCanvas.transform.localPosition = new Vector3(0f, 0f, -1f);
			mGoCanvas.renderer.enabled = false;
			// Draw is added at runtime, so every use of mDraw depends on InitCanvas having run
			// first.
			mGoCanvas.AddComponent("Draw");
			mDraw = mGoCanvas.GetComponent<Draw>();
			mDraw.SetListener(this);
		}

		private void CreateRequiredDirectories(string datapath)
		{
			if (!Directory.Exists(datapath))
			{
				// After an existing or successful create the method simply falls through, and the
				// log only covers a null result.
				if (Directory.CreateDirectory(datapath) == null)
				{
					UnityEngine.Debug.Log("Could not create Directory at " + datapath);
					return;
				}
			}
		}

		public void LoadPage(int pageIndex, string dataPath)
		{
			if (null == mGoCanvas)
			{
				UnityEngine.Debug.LogError("Canvas not set yet!");
				return;
			}
			// Repeated calls for the same page are ignored, and Reset sets the index back to -1 to
			// force a reload.
			if (mPageIndex == pageIndex)
			{
				UnityEngine.Debug.Log("Page " + pageIndex + " already loaded");
				return;
			}
			StopAudioPlayback ();
			mPageIndex = pageIndex;

			// Each page gets its own folder, formed as dataPath, then PageEditor.mPageDirPrefix,
			// then the page number, then "/Mask/", and all saved files live under it.
			mMaskDataPathPrefix = dataPath + PageEditor.mPageDirPrefix + pageIndex + "/Mask/";

			mIsMaxNumHotspotReached = false;
			mEditingHotspotWithIndex = -1;

			CreateRequiredDirectories(UrlUtils.GetLocalPathFromLocalFileUrl(mMaskDataPathPrefix));			

			LoadCustomizationData();
		}

		public void Init(GameObject g, int pageIndex, string dataPath)
		{
			InitCanvas (g);
			CreateInterfaceButtons ();
			LoadPage (pageIndex, dataPath);
		}

		public void Init(GameObject g, int pageIndex, string dataPath, float scale, string orientation)
		{
			mAudioPanelScale = scale;
			mBookOrientation = orientation;	
			Init(g, pageIndex, dataPath);
		}

		private void InitColorToolBar()
		{
			// Create the tool bar
			mToolBar = Instantiate(qbColorToolBar) as GameObject;
			mToolBar.transform.parent = transform;
			mToolBar.transform.position = new Vector3(-6, -8, MASK_Z_DEPTH - 1);
			mToolBar.name = "colorToolBar";

			mToolBar.GetComponent<QBColorToolBar>().mListener = this;
			mToolBar.GetComponent<QBColorToolBar>().GetSelf().Init();
		}

		private Vector3 GetRelativeButtonPosition(GameObject b, int index)
		{
			// Spaces buttons 1.1 units apart on a row at y = -1, so index 2 gives (2.2, -1, 0).
			return new Vector3(index * 1.1f, -1, 0);
		}

		private void InitButton(string name, string texture)
		{
			GameObject g = GameObject.Find (name);
			// When interface buttons are not wanted, the scene's button objects are destroyed
			// instead of wired up.
			if (false == mKeepInterfaceButton)
			{				
				GameObject.DestroyObject(g);
				return;
			}
			
			g.GetComponent<QBButton>().mListener = this;
			g.GetComponent<QBButton>().setNormalImageFileName (texture);
			g.GetComponent<QBButton>().InitButton();
			if (mBookOrientation == "portrait")
			{
				g.transform.localPosition += new Vector3 (0f, 248f, 0f);
			}
			if (mAudioPanelScale != 1)
			{
				g.transform.localScale *= mAudioPanelScale;
				// Positions scale with the buttons, so with a scale of 2 a button at (100, -50)
				// moves to (200, -100) while z stays the same.
				g.transform.localPosition = new Vector3(g.transform.localPosition.x * mAudioPanelScale , g.transform.localPosition.y * mAudioPanelScale, g.transform.localPosition.z);
			}				

		}

		private void CreateInterfaceButtons()
		{
			UnityEngine.Debug.Log ("Create interface buttons");
			InitButton("PM_Done", "Mask/doneButton");
			InitButton("PM_Reset", "Mask/resetButton");
			InitButton("PM_Audio", "Mask/audioButton");
		}

		private void Exit()
		{
			mDraw.SaveAndExit();
		}

		private void StorePersonalizePngAndJson()
		{
			// Closing the panel first puts drawing back to its normal state before saving.
			if(mAudioPanel) // deinit the audio panel before storing
			{
				DeInitAudioPanel();
			}
			if( null == mDraw)
			{
				UnityEngine.Debug.LogError ("No mask drawn to save, exiting");
				return;
			}

			// With no hotspots nothing is written, so any files already on disk stay as they are,
			// but the listener is still notified.
			if (mMaskInfoList.Count > 0)
			{
				UnityEngine.Debug.Log("Store the PNG and (color,text,audio) in json and exit : stored at  " + mMaskDataPathPrefix);
				mDraw.SaveTextureAsPng(UrlUtils.GetLocalPathFromLocalFileUrl(mMaskDataPathPrefix) + "mask.png");

				string result = JsonMapper.ToJson(mMaskInfoList);
				UnityEngine.Debug.Log ("REsult = " + result);
				
				string jsonFilePath = UrlUtils.GetLocalPathFromLocalFileUrl(mMaskDataPathPrefix) + "config.json";
				// The existing JSON is deleted before writing, so the file always holds the full
				// current list.
				if (File.Exists (jsonFilePath))
				{
					File.Delete (jsonFilePath);
				}
				File.WriteAllText( jsonFilePath,result);
			}
			Resources.UnloadUnusedAssets();
			mListener.OnPersonalizeDone();
		}

		private void ResetHotspotInfo()
		{
			// Draw is marked dirty before its canvas is reset.
			mDraw.SetCanvasAsDirty();

			mDraw.ResetCanvas ();
			UnityEngine.Debug.Log ("On total reset, removing " + mMaskInfoList.Count + " number of hotspots");
			mMaskInfoList.Clear ();
			mDraw.ResetToolColor ();
		}

		public void Reset()
		{
			ResetHotspotInfo ();
			// The page is no longer loaded, so the next LoadPage reads its folder again.
			mPageIndex = -1;
			// The folder is deleted but not recreated, and LoadPage creates it again when the next
			// page loads.
			if (Directory.Exists (UrlUtils.GetLocalPathFromLocalFileUrl(mMaskDataPathPrefix)))
			{
				Directory.Delete (UrlUtils.GetLocalPathFromLocalFileUrl(mMaskDataPathPrefix), true);
			}		
		}

		public void Save()
		{
			// Any recording still open in the panel is committed first, so it is part of the saved
			// JSON.
			SaveCurrentlyEditedMaskInfo();
			DeInitAudioPanel ();
			StorePersonalizePngAndJson ();
		}

		public void SaveAndExit()
		{
			Save ();
			Exit ();
		}

		private void RemoveCurrentPolygon()
		{
			// If draw is not null, currently a polygon is bein drawn and it is not approved by the user.
			// So discard the unsaved changes
			if (mDraw != null) 
			{
				// Drawing is switched back on so the user can redraw the polygon straight away.
				mDraw.DiscardUnsavedChanges();
				mDraw.SetDrawingMode(true);
			}
		}

		private void DeInitAudioPanel()
		{
			if (mAudioPanel)
			{
				mAudioPanel.Exit();
				UnityEngine.Object.Destroy(mAudioPanel.gameObject); // to remove the gameobject and its renderer
				mAudioPanel = null;
			}			
			// Drawing stays off once the colour limit is reached, even after the panel closes.
			mDraw.SetDrawingMode(!mIsMaxNumHotspotReached);

			Resources.UnloadUnusedAssets();
		}

		private void InitAudioPanel()
		{
			// Drawing is disabled while the panel is open, so taps on the panel do not add
			// strokes, and a panel that is already open is reused.
			mDraw.SetDrawingMode(false);
			if (mAudioPanel != null)
			{
				// Already instantiated
				return;
			}

			GameObject newGo = Instantiate(mGoAudioPanel) as GameObject;			
			newGo.transform.parent = transform;
			mAudioPanel = newGo.GetComponent<AudioPanel>();
			newGo.name = "AudioPanel";

			newGo.transform.localScale = new Vector3(mAudioPanelScale, mAudioPanelScale, 1f);
			// z = -2 places the panel in front of the canvas, which sits at z = -1.
			newGo.transform.localPosition = new Vector3(0, 0, -2);

			mAudioPanel.EnableHotspotMode(); 
			mAudioPanel.SetListener(this);
		}

		private void GetAudioForCurrentMask()
		{
			// Opens the panel only when Draw holds a polygon, and the hotspot entry itself is
			// created later in SaveCurrentlyEditedMaskInfo.
			if(mDraw != null && mDraw.IsAnythingDrawn()) // This will get the index which will get updated at the DoneDrawing Event
			{
				// Fill the polygon
				mDraw.FillPolygon();
				mDraw.editingNewHotspot = true;
				InitAudioPanel();
			}
			else
			{
				UnityEngine.Debug.Log("No polygon drawn");
			}
		}

		private int GetMaskInfoIndexFromColor(Color c)
		{
			// The tapped colour is scaled to the 0 to 255 range and compared with each stored
			// "rgb(r,g,b)" string, and the first match wins; -1 means the pixel belongs to no
			// hotspot.
			Vector4 toolColorInV4 = (Vector4) (255f * c);
			for (int i = 0 ; i < mMaskInfoList.Count ; i++)
			{				
				ColorRGB maskInfoColorRGB = new ColorRGB (mMaskInfoList[i].mColor);
				if (new Vector3(toolColorInV4.x, toolColorInV4.y, toolColorInV4.z) == maskInfoColorRGB.colorVector)
				{
					return i;
				}
			}
			return -1;
		}

		private void EditHotspot(int i)
		{
			// Setting the index makes the later save or delete act on this existing entry instead
			// of creating a new one.
			mEditingHotspotWithIndex = i;
			MyDebug ("Delete color " + mMaskInfoList [i].mColor + " MaskIndex  =  " + mEditingHotspotWithIndex);

			mDraw.editingNewHotspot = false;
			InitAudioPanel ();
		}

		private Color GetTappedColor(Vector2 pixelUV)
		{
			Texture2D tex = mGoCanvas.renderer.material.mainTexture as Texture2D;
			
			// Turns UV coordinates into texel coordinates, so UV (0.5,0.25) on a 1024x768 texture
			// reads pixel (512,192).
			pixelUV.x *= tex.width;
			pixelUV.y *= tex.height;
			
			return tex.GetPixel((int)pixelUV.x, (int)pixelUV.y);
		}



		IEnumerator loadWordAudio(string filepath)
		{
			WWW www = new WWW (filepath);
			// Load the data and wait for the load to complete
			yield return www;
			
			// When the load has finished, the data can be read.
			if (www.error != null)
			{
				UnityEngine.Debug.LogWarning("Error while loading audio file. Error = " + www.error);
			}
			
			if (null == mAudioSource)
			{
				// The AudioSource is created on first use and reused for every later clip.
				mAudioSource = gameObject.AddComponent("AudioSource") as AudioSource;
			}
			
			mAudioSource.clip = www.GetAudioClip(false, true); // StreamChuncks = true , 2DSound = false
			// A clip is started only if nothing is already playing and it is at least 0.25 seconds
			// long.
			if (mAudioSource.isPlaying == false && mAudioSource.clip.isReadyToPlay && mAudioSource.clip.length > 0.25)
			{
				mAudioSource.Play(); 
			}
			
			www.Dispose () ; 
			www = null;
			Resources.UnloadUnusedAssets();
			
		}

		private void StopAudioPlayback()
		{
			if (mAudioSource != null && mAudioSource.isPlaying)
			{
				mAudioSource.Stop ();
			}
		}

		private void PlayAudioForColor(int hotspotIndex)
		{			
			// The clip is fetched through WWW, so the URL-form prefix is used here.
			base.StartCoroutine(loadWordAudio(mMaskDataPathPrefix + mMaskInfoList[hotspotIndex].mAudioPath));
		}
		private void stopPageAudio()
		{
			if (pageAudio!=null && pageAudio.isPlaying == true)
			{
				pageAudio.Stop ();
			}
			
		}

		private void Start()
		{
			// Both objects are found by name, so the scene must contain a "pageAudio" object with
			// an AudioSource and a "CoroutineManager" object with Coroutines.
			pageAudio = GameObject.Find ("pageAudio").GetComponent<AudioSource>();
			mCoroutineManager = GameObject.Find("CoroutineManager").GetComponent<Coroutines>();
		}


		private void Update()
		{
			// if there are info for editing
			if (mMaskInfoList.Count > 0)
			{
				// Taps are handled only in playback, in drawing, or once the colour limit is
				// reached, and only while no audio panel is open.
				if (Input.GetMouseButtonDown(0))
				{
					// Check only for Mouse button down for now
					if (mIsMaxNumHotspotReached || mDraw.IsDrawingModeEnabled() || mIsPlaybackMode)
					{
						//If the audio panel has not been initialized yet
						if (null == mAudioPanel)
						{
							RaycastHit hit;
							Ray ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
							// Only the nearest collider is tested, which is why
							// UpdateColliderStatus moves the canvas in front of or behind the UI.
							Physics.Raycast(ray, out hit);
							
							if (null != hit.collider)
							{
								if (hit.collider.gameObject.name == "PM_Canvas")
								{
									
									Color tappedColor = GetTappedColor(hit.textureCoord);
									UnityEngine.Debug.Log("Got color " + tappedColor);
									int pickedUpMaskInfoIndex = GetMaskInfoIndexFromColor(tappedColor);
									if (pickedUpMaskInfoIndex >= 0)
									{
										mEditingHotspotForColor = tappedColor;
										// In playback a tap stops the page narration and plays the
										// hotspot's clip, while in editing it opens the audio
										// panel for that hotspot.
										if (mIsPlaybackMode)
										{
											stopPageAudio();											
											PlayAudioForColor(pickedUpMaskInfoIndex);
										}
										else if (mDraw.IsDrawingModeEnabled() || mIsMaxNumHotspotReached)
										{
											EditHotspot(pickedUpMaskInfoIndex);
										}
									}									
								}							
							}
						}						
					}

				}      
			}			

		}
	}
}
