/*
 * Shows sequences of hint images of three kinds under a scene object named HintManager, and tells
 * a listener when each sequence ends. ShowHint creates the hint prefab, finds its exit and
 * don't-show buttons by name, and picks one of three fixed Hint lists. ShowNextHint then steps
 * through that list each time the exit button is released or an animation stops. A don't-show flag
 * for each kind is toggled by its button and loaded from PlayerPrefs keys suffixed with the book
 * title. When that flag is set, the sequence is cut short and the flag is saved. SetListener and
 * Start must run before ShowHint.
 */
using UnityEngine;


namespace Calmenia.BookEngine.QuickBook {
public class HintManager : MonoBehaviour,AUButtonListener,AUScalarAnimationsListener {

	/// <summary>
	/// One screen of a hint: mResourcePath becomes the hint button's image name, and the three
	/// vectors are local positions for the image, the don't-show tick and the exit button.
	/// </summary>
	private struct Hint{
		public string mResourcePath;
		public Vector3 mPosition;
		public Vector3 mTickPosition;
		public Vector3 mExitPosition;
	}

	public enum HintType : int{
		camera,
		hotspot,
		text}
	;
	private IHintManager mListener;

	public bool mIsGlobalHintOn=true;

	private GameObject mGoExitHint;
	private GameObject mGoDontShowHint;
	private GameObject mGoHintImage;
	private GameObject mHintManagerParent;
	public GameObject mHintImagePrefab;

	private HintType mPlayingHintType;
	private int mPlayingHintIndex;

	private bool mDisableCameraHint ;
	private bool mDisableHotspotHint ;
	private bool mDisableTextHint ;

	/// <summary>
	/// These base keys get the book title appended by UpdatePrefKeys, so each book keeps its own
	/// don't-show settings.
	/// </summary>
	private string mCAMERA_HINT_PLAYER_PREFS_KEY="is_camera_hint_disable_player_prefs_key";
	private string mHOTSPOT_HINT_PLAYER_PREFS_KEY="is_hotspot_hint_diable_player_prefs_key";
	private string mTEXT_HINT_PLAYER_PREFS_KEY="is_text_hint_diable_player_prefs_key";

	private Hint[] mCameraHintList=new Hint[]{
		new Hint( ){
			mResourcePath="pinchAndZoom",
			mPosition=new Vector3(0,0,0),
			mTickPosition=new Vector3(276,-325,-1),
			mExitPosition=new Vector3(517f,0,-1)},
		new Hint( ){
			mResourcePath="rotate",
			mPosition=new Vector3(0,0,0),
			mTickPosition=new Vector3(276,-325,-1),
			mExitPosition=new Vector3(517f,0,-1)
		},
		new Hint( ){
			mResourcePath="dragPicture",
			mPosition=new Vector3(0,0,0),
			mTickPosition=new Vector3(276,-325,-1),
			mExitPosition=new Vector3(517f,0,-1)}
	};
	private Hint[] mHotspotHintList=new Hint[]{
		new Hint( ){
			mResourcePath="hotspot_new",
			mPosition=new Vector3(0,0,0),
			mTickPosition=new Vector3(275f,-441,-1),
			mExitPosition=new Vector3(510,0,-1)
		}
	};
	private Hint[] mTextHintList=new Hint[]{
		new Hint( ){
			mResourcePath="text_hint_new",
			mPosition=new Vector3(0,0,0),
			mTickPosition=new Vector3(272,-343,-1),
			mExitPosition=new Vector3(502,0,-1)
			
		}
	};
	
	/// <summary>
	/// The list now playing. Null means no sequence is running, which makes ShowNextHint do
	/// nothing.
	/// </summary>
	private Hint[] mHintList;

	void AUButtonListener.OnButtonDown(AUButton button) {
	}

	void AUButtonListener.OnButtonUp(AUButton button) {
		if (button.name.Equals("ExitHint")){
			ShowNextHint();
		}
		else if (button.name.Equals("DontShowHint")){
			// This only flips the flag and shows or hides the tick. The flag is written to
			// PlayerPrefs only when ShowNextHint next runs and ends the sequence.
			if(mPlayingHintType==HintType.camera){
				mDisableCameraHint=!mDisableCameraHint;
				if(mDisableCameraHint){
					
					mGoDontShowHint.gameObject.renderer.enabled=true;
				}
				else{
					mGoDontShowHint.gameObject.renderer.enabled=false;
				}
			}
			else if(mPlayingHintType==HintType.hotspot){
				mDisableHotspotHint=!mDisableHotspotHint;
				if(mDisableHotspotHint){
					
					mGoDontShowHint.gameObject.renderer.enabled=true;
				}
				else{
					mGoDontShowHint.gameObject.renderer.enabled=false;
				}
			}
			else if(mPlayingHintType==HintType.text){
				mDisableTextHint=!mDisableTextHint;
				if(mDisableTextHint){
					
					mGoDontShowHint.gameObject.renderer.enabled=true;
				}
				else{
					mGoDontShowHint.gameObject.renderer.enabled=false;
				}
			}

		}
	}

	void AUScalarAnimationsListener.OnAnimationStarted() {
		Debug.Log ("Animation started");
	}

	void AUScalarAnimationsListener.OnAnimationStopped() {
		Debug.Log ("Animation stopped");
		// A stopped animation advances the hint just as the exit button does.
		ShowNextHint();
	}
	

	void AUScalarAnimationsListener.OnAnimationPaused() {
	}

	void AUScalarAnimationsListener.OnAnimationResumed() {
	}

	void AUScalarAnimationsListener.OnAnimationUpdated() {
		
	}
	// Use this for initialization
	void Start ()
	{
		mHintManagerParent=GameObject.Find("HintManager");
	}
	
	/// <summary>
	/// Each call appends to the current keys, then reloads all three flags from them.
	/// </summary>
	public void UpdatePrefKeys(string bookTitle){
		mCAMERA_HINT_PLAYER_PREFS_KEY+=bookTitle;
		mHOTSPOT_HINT_PLAYER_PREFS_KEY+=bookTitle;
		mTEXT_HINT_PLAYER_PREFS_KEY+=bookTitle;
		mDisableCameraHint=IsPreferenceToDisable(mCAMERA_HINT_PLAYER_PREFS_KEY);
		mDisableHotspotHint=IsPreferenceToDisable(mHOTSPOT_HINT_PLAYER_PREFS_KEY);
		mDisableTextHint=IsPreferenceToDisable(mTEXT_HINT_PLAYER_PREFS_KEY);
	}

	/// <summary>
	/// A missing key counts as not disabled; a stored value counts as disabled when it is non-zero.
	/// </summary>
	bool IsPreferenceToDisable(string key){
		if(PlayerPrefs.HasKey(key)){
			return GetPlayerPref(key);
		}
		return false;
	}
	bool GetPlayerPref(string key){
		if(PlayerPrefs.GetInt(key)!=0){
			return true;
		}
		return false;
	}
	
	void SetPlayerPref(string key,bool flag){
		if(flag){
			PlayerPrefs. SetInt(key,1);
		}
		else{
			PlayerPrefs. SetInt(key,0);
		}
	}
	private void DisableHintInPlayerPrefs(HintType t){
		if(mPlayingHintType==HintType.camera)     
			SetPlayerPref(mCAMERA_HINT_PLAYER_PREFS_KEY,true);
		else if(mPlayingHintType==HintType.hotspot)     
			SetPlayerPref(mHOTSPOT_HINT_PLAYER_PREFS_KEY,true);
		else if(mPlayingHintType==HintType.text)     
			SetPlayerPref(mTEXT_HINT_PLAYER_PREFS_KEY,true);
	}
	
	
	// Update is called once per frame
	void Update ()
	{

	}

	public void SetListener(IHintManager listener){
		mListener=listener;
	}
	/// <summary>
	/// DisableHint runs before the listener is called, so the hint list is already null and any
	/// later ShowNextHint call does nothing.
	/// </summary>
	void ExitFromHint(){
		DisableHint();
		DestroyHintPrefab();
		mListener.OnHintExit(mPlayingHintType);
	}
	
	public void DestroyHintPrefab(){
		if(mGoHintImage!=null){
			Destroy(mGoHintImage);
			mGoHintImage=null;
		}
		
	}

	private void ShowNextHint(){
		if(mHintList == null)
			return ;
	
		// The don't-show flag is checked before advancing. Ticking it on any screen ends the whole
		// sequence at the next exit click and stores the flag.
		if((mPlayingHintType == HintType.camera && mDisableCameraHint)||
		(mPlayingHintType == HintType.hotspot && mDisableHotspotHint)||
		(mPlayingHintType == HintType.text && mDisableTextHint))
		{
			DisableHintInPlayerPrefs(mPlayingHintType);
			ExitFromHint();
			return;
		}
		// mPlayingHintIndex starts at -1, so the camera list of three shows indices 0, 1 and 2,
		// and the fourth call exits.
		if(mPlayingHintIndex+1 < mHintList.Length){
			mPlayingHintIndex++;
			mGoHintImage.gameObject.SetActive(true);
			mGoHintImage.GetComponent<AUButton>().defaultImageName=mHintList[mPlayingHintIndex].mResourcePath;
			mGoExitHint.transform.localPosition=mHintList[mPlayingHintIndex].mExitPosition;
			mGoDontShowHint.transform.localPosition=mHintList[mPlayingHintIndex].mTickPosition;
			mGoHintImage.transform.localPosition=mHintList[mPlayingHintIndex].mPosition;
		}
		else{
			ExitFromHint();
		}
	}

	public void DisableHint(){
		mHintList =null;
		DestroyHintPrefab();
		if(mGoHintImage)
			mGoHintImage.gameObject.SetActive(false);
		
		if(mGoExitHint != null)
			mGoExitHint.GetComponent<AUButton>().enabled = false;
	}
	public void ShowHint(HintType t){

		// With hints switched off globally, the listener is told at once, as if the hint had been
		// shown and closed.
		if(mIsGlobalHintOn==false){
			mListener.OnHintExit(t);

			return;
		}

		// The prefab is parented to the object found in Start and scaled 2x in x and y.
		GameObject goHintPrefab = Instantiate(mHintImagePrefab)as GameObject;
		goHintPrefab.name="HintImage";
		goHintPrefab.transform.parent = mHintManagerParent.gameObject.transform;
		goHintPrefab.transform.localScale = new Vector3(2f, 2f, 1f);

		mGoExitHint=GameObject.Find("ExitHint");
		mGoExitHint.GetComponent<AUButton>().AddListener(this);
		mGoDontShowHint=GameObject.Find("DontShowHint");
		mGoDontShowHint.GetComponent<AUButton>().AddListener(this);
		// This finds the instance named just above. It is kept hidden until ShowNextHint sets the
		// first image.
		mGoHintImage=GameObject.Find("HintImage");
		mGoHintImage.gameObject.SetActive(false);
		mGoDontShowHint.gameObject.renderer.enabled=false;
		if(mGoExitHint !=null)
			mGoExitHint.GetComponent<AUButton>().enabled = true;
		if(t==HintType.camera){
			Debug.Log ("Show Camera hint");
			mPlayingHintType=t;
			mHintList =mCameraHintList;
			// -1 makes the first ShowNextHint call land on index 0.
			mPlayingHintIndex=-1;
			ShowNextHint();
		}
		else if(t==HintType.hotspot){
			mPlayingHintType=t;
			mHintList =mHotspotHintList;
			mPlayingHintIndex=-1;
			ShowNextHint();
		}
		else if(t==HintType.text){
			mPlayingHintType=t;
			mHintList =mTextHintList;
			mPlayingHintIndex=-1;
			ShowNextHint();
		}
		else{
			mHintList =null;
		}
	}
}
}
