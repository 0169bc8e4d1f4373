/*
 * Counts pending asynchronous loads by category and loads audio clips and textures for the page.
 * IncrementCoroutineStatus turns on the page editor's loading animation. Once every counter
 * reaches zero, DecrementCoroutineStatus calls resetCoroutineStatus, which turns the animation off
 * again. setPageEditor must run before Start, because resetCoroutineStatus writes to mPageEditor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.QuickBook
{
public class Coroutines : MonoBehaviour {
	PageEditor mPageEditor ;
	CameraPicsManager mCameraPicsManager;
	TextBlockManager mTextBlockManager;
	Icoroutines mListener;
	
	struct CoroutineHandler {
		public uint BGImages;
		public uint Audio;
		public uint CameraImages;
		public uint renderTexture;
	}
    public enum CoroutinesType{
		BGImages,
		Audio,
		CameraImages,
		renderTexture,
	};
	
	/// <summary>
	/// Counters are unsigned, so the "&lt;= 0" checks in DecrementCoroutineStatus pass only when
	/// all four are zero.
	/// </summary>
	private CoroutineHandler CoroutineStatus;
	
	void Start () {
		
		mTextBlockManager = GameObject.Find("TextblockManager").GetComponent<TextBlockManager>();
		resetCoroutineStatus();
	}
	
	// Update is called once per frame
	void Update () {

	}
	
	public IEnumerator loadAudio(AudioSource src_audio, string path,bool updateHandler){
		WWW localFile = new WWW(path);  
		yield return localFile;
		
		if (localFile != null) {

			src_audio.clip = localFile.GetAudioClip (false, true);  
		}  
		  
		// Yields one frame at a time until the clip can play.
		while(src_audio.clip.isReadyToPlay != true){
			yield return null;
		}
		// The Audio counter is decremented only when the clip is ready and not already playing;
		// otherwise this only logs.
		if(src_audio.isPlaying != true && src_audio.clip.isReadyToPlay == true){  /* gets the Ready To Play state */  
			if(updateHandler)
			{
				DecrementCoroutineStatus(CoroutinesType.Audio);
			}
		} else {
			Debug.Log("waiting - isplaying : " + src_audio.isPlaying + " isreadyToPlay : "+src_audio.clip.isReadyToPlay);
		}

		localFile.Dispose ();
		localFile = null;
		Resources.UnloadUnusedAssets ();
	}
	
    public IEnumerator LoadTexture(string urlstr, GameObject go ,bool updateHandler)
    {
          Texture2D tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
          WWW www = new WWW(urlstr);
          yield return www;
          if(www.error == null)
          {
			  www.LoadImageIntoTexture(tex);
			  go.renderer.material.mainTexture = tex;
			  go.renderer.enabled = true;
			  // The page background texture goes to the page editor: with an existing baked
			  // texture the page curl starts, and otherwise, for page 0 with the edit bar hidden,
			  // the page is marked to play.
			  if(go.name == "PageGO")
			  {
				  mPageEditor.mNextBakedTex = tex;
				  mPageEditor.mPageTexLoaded = true;
				  if(mPageEditor.mCurrentBakedTex !=null)
				  {
				      mPageEditor.StartPageCurl();				      
				  }
				  else
				  {
					   if(!mPageEditor.mIsEditBarShown
					   && mPageEditor.mActivePageIndex ==0){
						mPageEditor.mPlayPage = true; 
			             }
				  }
			  }
			  // BGImages is decremented on success and on error alike, so a failed download does
			  // not leave the count pending.
			  if(updateHandler)
			  {
				  DecrementCoroutineStatus(CoroutinesType.BGImages);
			  }
          }
          else if(updateHandler)
          {
			  DecrementCoroutineStatus(CoroutinesType.BGImages);
          }
		  www.Dispose();
		  www = null;
		  Resources.UnloadUnusedAssets();
     }
	
	public void setPageEditor(PageEditor pe)
	{
		mPageEditor = pe;
	}
	
	public void SetListener( Icoroutines listener)
	{
		mListener = listener;
	}
	
	public void DecrementCoroutineStatus(CoroutinesType type)
	{
		if( type == CoroutinesType.Audio){
			CoroutineStatus.Audio--;
		} else if( type == CoroutinesType.BGImages){
			CoroutineStatus.BGImages--;
		} else if( type == CoroutinesType.CameraImages){
			CoroutineStatus.CameraImages--;
		} else if( type == CoroutinesType.renderTexture){
			CoroutineStatus.renderTexture--;
		}
		if( CoroutineStatus.CameraImages <=0 &&
		   CoroutineStatus.BGImages <=0 &&
		   CoroutineStatus.Audio <=0 &&
		   CoroutineStatus.renderTexture <=0){
			resetCoroutineStatus();
		}
	}
	
	public void IncrementCoroutineStatus(CoroutinesType type)
	{
		if( type == CoroutinesType.Audio){
			CoroutineStatus.Audio++;
		} else if( type == CoroutinesType.BGImages){
			CoroutineStatus.BGImages++;
		} else if( type == CoroutinesType.CameraImages){
			CoroutineStatus.CameraImages++;
		} else if( type == CoroutinesType.renderTexture){
			CoroutineStatus.renderTexture++;
		}
		mPageEditor.mPlayTexLoadingAnimation =true;
	}
	
	public void resetCoroutineStatus()
	{
		CoroutineStatus.Audio = 0;
		CoroutineStatus.BGImages = 0;
		CoroutineStatus.CameraImages = 0;
		// The renderTexture counter is not set here.
		mPageEditor.mPlayTexLoadingAnimation=false;
	}
}
}
