/*
 * Runs a record, play and reset panel for one audio clip. Button callbacks start and stop the
 * QBCaptureAudio child object. Each frame the panel polls that object to keep its flags, button
 * images and slider in step, then swings a meter needle by volume. It asks an IAudioPanel listener
 * for the existing clip path and reports done and delete requests to it. SetListener must run
 * before Start, because Start reads the listener without a null check.
 */
using System;
using System.IO;
using UnityEngine;
using Calmenia.BookEngine.QuickBook;

namespace Calmenia.BookEngine.QuickBook{
	public class AudioPanel : MonoBehaviour, AUButtonListener{
		void AUButtonListener.OnButtonUp(AUButton button){
			// The done button only notifies the listener. The reset button either discards the
			// clip or, in delete mode, asks the listener to delete.
			if( button == mDoneButton.GetComponent<AUButton>()){
				SaveAndExit();
			}
			else if(button == mResetButton.GetComponent<AUButton>()){
				ResetAudioPanel();
			}
		}
		
		void AUButtonListener.OnButtonDown(AUButton button){
			// Any recording is stopped first, so playback uses the finished clip. The button then
			// toggles between play and pause.
			if(button == mPlayPauseButton.GetComponent<AUButton>()){
				if(mIsRecording){
					StopRecording();
				}
				
				if(mIsPlaying){
					PausePlaying();
				}else{
					StartPlaying();
				}
			}
			else if(button == mRecordButton.GetComponent<AUButton>()){
				// Playback is paused first so recording and playing never overlap.
				if(mIsPlaying){
					PausePlaying();
				}
				
				if(!mIsRecording){
					StartRecording();
				}else{
					StopRecording();
				}
			}
		}
		
		private void Awake(){
			// Each named child must exist. If one is missing, FindChild returns null and reading
			// gameObject throws.
			mResetButton = transform.FindChild("reset").gameObject;
			mPlayPauseButton = transform.FindChild("playPause").gameObject;
			mRecordButton = transform.FindChild("record").gameObject;
			mDoneButton = transform.FindChild("x").gameObject;
			mMeterNeedle = transform.FindChild("needle").gameObject;
			mSlider = transform.FindChild("slider").gameObject;
		}
		// Use this for initialization
		private void Start () {
			// An existing clip is loaded by a coroutine, so it may not be ready yet. The modified
			// flag stays false until a new recording starts.
			if(mListener.IsAudioAvaiable()){
				mAudioPath = mListener.getAudioPath();
				GameObject go = new GameObject();
				go.transform.parent = transform;
				go.AddComponent("QBCaptureAudio");
				go.name = "Record Audio";
				mCaptureAudio = go.GetComponent<QBCaptureAudio>().GetSelf();
				mCaptureAudio.InitAudioSource();
				mAudioModified = false;
				StartCoroutine(mCaptureAudio.LoadAudioClip(mAudioPath));
			}
		}
		// Update is called once per frame
		private void Update () {
			// State is updated first so the needle reads the current flags.
			UpdatePanelState();
			ShowAnimation();
		}
		
		public void SetListener(IAudioPanel listener){
			mListener = listener;
		}
		
		public bool SaveAudioFile(string filepath){
			if(mCaptureAudio){
				return mCaptureAudio.SaveAudioFile(filepath);
			}
			return false;
		}
		
		public bool AudioModified(){
			return mAudioModified;
		}
		
		/// <summary>
		/// Swaps the background, moves every direct child up 15 units, and turns reset into delete.
		/// After this, ResetAudioPanel only forwards OnDeleteRequest.
		/// </summary>
		public void EnableHotspotMode(){
			GetComponent<AUButton>().defaultImageName = "hotspotAudioBG";
			
			//Adjust y coordinate 15 px upwards;
			foreach(Transform child in transform){
				child.localPosition += new Vector3(0,15,0);
			}
			
			mResetButton.GetComponent<AUButton>().defaultImageName = "audiodeletebutton";
			mIsDeleteMode = true;
			
		}
		
		/// <summary>
		/// Destroys only the QBCaptureAudio component. Cleanup, by contrast, destroys its whole
		/// GameObject.
		/// </summary>
		public void Exit(){
			if(mCaptureAudio){
				Destroy (mCaptureAudio);
				mCaptureAudio = null;
			}
			Resources.UnloadUnusedAssets();
		}
		
		/// <summary>
		/// Does not save anything here. It only calls OnRecordingDone, and does nothing if no
		/// listener is set.
		/// </summary>
		public void SaveAndExit(){
			if(mListener!= null){
				mListener.OnRecordingDone();
			}
		}
		
		private void UpdatePanelState(){
			if(mCaptureAudio){
				mIsRecording = mCaptureAudio.IsRecording();
				if(mIsRecording){
					mIsPlaying = false;
				}else{
					// When the clip ends on its own, IsPlaying turns false while mIsPlaying is
					// still true. The flag flips, the play image returns and the slider rewinds.
					if(mIsPlaying != mCaptureAudio.IsPlaying()){//Playing stopped
						mIsPlaying = !mIsPlaying;
						if(mIsPlaying){//Start Playing
							SetPlayPauseImage(mPauseImg);
						}else{//Stop Playing;
							SetPlayPauseImage(mPlayImg);
							UpdateSliderState(SliderState.Reset);
						}
					}
				}
			}
		}
		
		private void UpdateSliderState(SliderState sliderState){
			AUScalarAnimations sliderAnim = mSlider.GetComponent<AUScalarAnimations>();
			switch(sliderState){
			// Reset also sets the needle back to 0.
			case SliderState.Reset:
				sliderAnim.stop();
				sliderAnim.play_at_begin = true;
				sliderAnim.current_pos = sliderAnim.start_pos;
				UpdateMeterAngle(0);
				break;
			case SliderState.Paused:
				sliderAnim.pause();
				break;
			// Playing resumes a paused slider, or starts a new run timed to the clip length. A
			// slider already running is left alone.
			case SliderState.Playing:
				if(sliderAnim.paused){
					sliderAnim.resume();
				}else{
					if(!sliderAnim.playing){
						MyDebugLog("Started playing");
						sliderAnim.duration = mCaptureAudio.GetAudioLength();
						sliderAnim.play();
					}
				}
				break;
			}
		}
		
		private void UpdateMeterAngle(float angle){
			// Rotate is relative, so only the change is applied. For example, with a last angle of
			// 30 and a new angle of 50, the needle turns by 20.
			mMeterNeedle.transform.Rotate(Vector3.back,angle - mLastAngle,Space.Self);
			mLastAngle = angle;
		}
		
		private void ShowMeterAnimation(){
			if(!mIsPlaying && !mIsRecording){
				return;
			}
			
			if(mIsRecording){
				// Recorded samples are refreshed before reading the volume.
				mCaptureAudio.UpdateRecordedSamples();
			}
			
			float maxAngle = 180f;
			float amplifyFactor = 4;
			
			//need to amplify things;
			float angle = amplifyFactor * maxAngle * mCaptureAudio.GetVolume();
			
			
			// Angle is 720 times the volume, clamped to 0 through 170. A volume of 0.1 gives 72,
			// and 0.3 gives 216, which is clamped to 170.
			if(angle < 0){
				angle = 0;
			}else if(angle > maxAngle - 10){//Idea angle is 180, but we leave some buffer to shiw the graph on arc
				angle = maxAngle - 10;
			}
			
			UpdateMeterAngle(angle);
		}
		
		private void ShowAnimation(){
			
			ShowMeterAnimation();
			
		}
		
		/// <summary>
		/// Each recording gets a fresh capture child set up with Init, not InitAudioSource. The
		/// modified flag is set so AudioModified returns true.
		/// </summary>
		private void StartRecording(){
			MyDebugLog("In Start Recording");
			UpdateSliderState(SliderState.Reset);
			
			mCaptureAudio = null;
			GameObject go = new GameObject();
			go.transform.parent = transform;
			go.AddComponent("QBCaptureAudio");
			
			go.name = "Record Audio";
			mCaptureAudio = go.GetComponent<QBCaptureAudio>().GetSelf();
			mCaptureAudio.Init();
			
			mIsRecording = true;
			mAudioModified = true;
			mCaptureAudio.StartAudioCapture();
			SetRecordImage(mStopImg);
		}
		
		private void StopRecording(){
			mCaptureAudio.StopRecording();
			mIsRecording = false;
			SetRecordImage(mRecordImg);
			UpdateSliderState(SliderState.Reset);
		}
		
		private void StartPlaying(){
			if(mCaptureAudio){
				mCaptureAudio.Play();
				SetPlayPauseImage(mPauseImg);
				UpdateSliderState(SliderState.Playing);
				mIsPlaying = true;
			}
		}
		
		private void PausePlaying(){
			if(mCaptureAudio){
				mCaptureAudio.Pause();
			}
			// The flag and image reset even when there is no capture object.
			mIsPlaying = false;
			SetPlayPauseImage(mPlayImg);
			UpdateSliderState(SliderState.Paused);
		}
		
		private void ResetAudioPanel(){
			
			// Delete mode hands the request to the listener and leaves all local state as it is.
			if(mIsDeleteMode){
				mListener.OnDeleteRequest();
				return;
			}
			
			if(mCaptureAudio){
				mCaptureAudio.DiscardRecording();
				Destroy (mCaptureAudio.gameObject);
				mCaptureAudio = null;
				//Delete file
				if(mListener.IsAudioAvaiable()){
					string path = mListener.getAudioPath();
					File.Delete(UrlUtils.GetLocalPathFromLocalFileUrl(path));
				}
			}
			UpdateSliderState(SliderState.Reset);
			SetRecordImage(mRecordImg);
			SetPlayPauseImage(mPlayImg);
			
			mIsRecording = false;
			mIsPlaying = false;
		}
		
		private void ToggleButtonImage(AUButton button){
			// Swaps the pressed and default image names.
			String temp = button.pressedImageName;
			button.pressedImageName = button.defaultImageName;
			button.defaultImageName = temp;
		}
		
		private void SetPlayPauseImage(String img){
			mPlayPauseButton.GetComponent<AUButton>().defaultImageName  = img;
		}
		
		private void SetRecordImage(String img){
			mRecordButton.GetComponent<AUButton>().defaultImageName  = img;
		}
		
		public void Cleanup(){
			if(mCaptureAudio != null){
				// Destroys the capture child's whole GameObject.
				Destroy(mCaptureAudio.gameObject);
				mCaptureAudio = null;
			}
		}
		
		private void MyDebugLog(String s){
			if(mIsDebugging){
				Debug.Log(s);
			}
		}

		private IAudioPanel mListener;

		private enum SliderState {
			Playing,
			Paused,
			Reset
		};
	
		private GameObject mResetButton;
		private GameObject mPlayPauseButton;
		private GameObject mRecordButton;
		private GameObject mDoneButton;
		private GameObject mMeterNeedle;
		private GameObject mSlider;
		private bool mIsRecording = false;
		private bool mIsPlaying = false;
	
		private QBCaptureAudio mCaptureAudio;
		private SliderState mSliderState = SliderState.Reset;
	
		private String mAudioPath;
		private bool mAudioModified = false;
	
		private String mPlayImg = "audioplaybutton";
		private String mPauseImg = "audiopausebutton";
		private String mRecordImg = "audiorecordbutton";
		private String mStopImg = "audiostopbutton";
		/// <summary>
		/// The needle's current absolute angle, which UpdateMeterAngle uses to work out each
		/// relative turn.
		/// </summary>
		private float mLastAngle = 0;
		private bool mIsDebugging = false;
		private bool mIsDeleteMode = false;
	}
	
}
