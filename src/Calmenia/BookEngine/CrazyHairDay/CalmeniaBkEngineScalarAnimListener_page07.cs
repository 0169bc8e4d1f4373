/*
 * Passes the stop event of the scalar animation on this object to the page 7 script on the 'Scene'
 * object, with this GameObject as the argument; the other callbacks do nothing.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
public class CalmeniaBkEngineScalarAnimListener_page07 : MonoBehaviour, AUScalarAnimationsListener {
	
	private DalviZaCrazyHairDay_Page07 m_Pg07;
	
	#region AUScalarAnimationsListener implementation
	void AUScalarAnimationsListener.OnAnimationStarted ()
	{
	}
	void AUScalarAnimationsListener.OnAnimationStopped ()
	{
		// Relies on Start having run first; m_Pg07 is null before that and after OnDestroy.
		m_Pg07.OnScalarAnimationStopped(this.gameObject);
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
		m_Pg07 = GameObject.Find("Scene").GetComponent<DalviZaCrazyHairDay_Page07>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	private void OnDestroy()
	{
		m_Pg07 = null;
	}
}
}
