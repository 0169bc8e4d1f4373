using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
/* This script controls page 24 of the Crazy Hair Day story book. It starts the page animations and audio
 * and listens for left/right page swipes to navigate between pages.
 */
public class DalviZaCrazyHairDay_Page24 : MonoBehaviour, AUAnimationsListener, AUSwipeListener, AUTouchListener
{
	// A utility class that helps to start and stop coroutines
	private CoroutineManager _coroutine_manager;
	
	// Constructor
	public DalviZaCrazyHairDay_Page24()
	{
	}
	
	// Called once when the script instance is being loaded
	private void Awake()
	{
		// Initializes a CoroutineManager that is a helper to start/stop coroutines
		_coroutine_manager = new CoroutineManager(this);
	}

	// Called once in the beginning - after all the game objects have been setup
	private void Start()
	{
		// Start animation on the 'stanley sleep' object
		GameObject.Find("_2_pg24_stanleySleep_ol").GetComponent<AUAnimations>().PlayDefault();
		
		// Start animation on the 'stanley' object
		GameObject.Find("_3_pg24_stanley").GetComponent<AUAnimations>().PlayDefault();
		
		// Play the audio attached to the 'stanley' object
		GameObject.Find("_3_pg24_stanley").GetComponent<AudioSource>().Play();
	}

	// Called every frame to perform some actions
	private void Update()
	{
	}
	
	/* From here there are callback functions that get called when certain events occur, such as touches,
	 * swipes and completed animations.
	 */	
	public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
	{
		// Every touch handler returns false, so this page never claims a touch.
		return false;
	}
	
	public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
	{
		return false;
	}
	
	public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
	{
		return false;
	}
	
	public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
	{
	}
	
	/// <summary>
	/// A right swipe goes back a page and a left swipe goes forward. Up and down swipes only log.
	/// </summary>
	public void OnRightSwipe()
	{
		// Called upon right swipes
		Debug.Log("call OnRightSwipe");
		DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();	// Go to the previous page
	}

	public void OnLeftSwipe()
	{
		// Called upon left swipes
		Debug.Log("call OnLeftSwipe");
		DalviZaCrazyHairDayPageNavigationHelper.NextPage();		// Go to the next page
	}

	public void OnDownSwipe()
	{
		// Called upon down swipes
		Debug.Log("call OnDownSwipe");
	}

	public void OnUpSwipe()
	{
		// Called upon up swipes
		Debug.Log("call OnUpSwipe");
	}
    
    /// <summary>
    /// Fires for any animation that reports to this listener, so 'Scene' audio may start more than
    /// once if both Start animations end.
    /// </summary>
    public void OnAnimationEnded(AUAnimations anim)
    {
        // When the animation completes, play the audio attached to 'Scene'
    	GameObject.Find("Scene").GetComponent<AudioSource>().Play();
    }
    
	/// <summary>
	/// Only the coroutine helper is dropped here; the Find lookups in Start are not cached, so
	/// nothing else needs clearing.
	/// </summary>
	private void OnDestroy()
	{
		_coroutine_manager = null;
	}
}
}
