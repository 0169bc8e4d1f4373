using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
/// <summary>
/// Passes scalar animation stops on this object to the page 6 script on 'Scene'.
/// </summary>
public class CalmeniaBkEngineScalarAnimListener_page06 : MonoBehaviour, AUScalarAnimationsListener {
	
	private DalviZaCrazyHairDay_Page06 m_Pg06;
	
	/* Callback functions called by the scalar animation attached to this object.
	 * Once the animation stops, m_Pg06.OnScalarAnimationStopped is called with this object.
	 */ 
	#region AUScalarAnimationsListener implementation
	void AUScalarAnimationsListener.OnAnimationStarted ()
	{
	}
	void AUScalarAnimationsListener.OnAnimationStopped ()
	{
		// Needs Start to have found DalviZaCrazyHairDay_Page06 on 'Scene' before the first stop
		// callback.
		m_Pg06.OnScalarAnimationStopped(this.gameObject);
	}
	
	void AUScalarAnimationsListener.OnAnimationPaused ()
	{
	}
	void AUScalarAnimationsListener.OnAnimationResumed ()
	{
	}
	void AUScalarAnimationsListener.OnAnimationUpdated ()
	{
	}
	#endregion
	// Use this for initialization
	void Start () {
		// Obtain the page 6 script on the 'Scene' GameObject.
		m_Pg06 = GameObject.Find("Scene").GetComponent<DalviZaCrazyHairDay_Page06>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	private void OnDestroy()
	{
		m_Pg06 = null;
	}
}
}
