/*
 * Each frame, sorts the first touch by screen position into a shared static label string.
 */
using UnityEngine;

public class Swipe : MonoBehaviour {
	
	Touch touch;

	public static string p;
	
	void Update()
	{
		if(Input.touchCount > 0)
		{
			p = Compare(Input.GetTouch(0).position);
		}
	}
	
	public string Compare(Vector2 v)
	{
		if(v.x<20 || v.y<200)
			return "navigationbar";
		return "pagefliping";
	}
}
