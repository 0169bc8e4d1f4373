using UnityEngine;

/* This script can be placed on any object in the book.
 * It shifts transform.localPosition.x by a clamped offset
 * to compensate for the screen aspect ratio.
 */
public class DalviZaCrazyHairDay_ShiftPage : MonoBehaviour
{
	/* Here define a screenAlignment variable. It can be any of the 3 enum constants.
	 * This gives the choice to move the coordinates of LEFT or CENTER or RIGHT objects.
	 */
	public ScreenAlignment screenAlignment;
	// Convenient variable so that 'screenAlignment' affects all following code.
	private int Xcoordinate;
	
	// xOffset exposes the shifted value of x.
    public int xOffset {
    	get { return Xcoordinate; }
    }
	 
	/// <summary>
	/// Runs in Awake, so the shift is applied before any Start reads transform or xOffset. Integer
	/// maths: on 1024x768, 1024*768/(2*768)=512, so LEFT gives 683-512=171 and RIGHT gives -171. On
	/// 1366x768 both give 0. LEFT is kept in 0..200 and RIGHT in -200..0.
	/// </summary>
	private void Awake()
	{
		// Decide what the shifted 'x' will be according to the choice of alignment variable.
		// 683 is half of HDTV screen width; 768 is the reference screen height; 200 is the maximum shift.
		// (-200 < x < 200)
		if(screenAlignment == ScreenAlignment.LEFT)
			Xcoordinate = Mathf.Clamp(683 - Screen.width * 768 / (2 * Screen.height), 0, 200);
		else if (screenAlignment == ScreenAlignment.CENTER)
			Xcoordinate = 0;
		else if (screenAlignment == ScreenAlignment.RIGHT)
			Xcoordinate = Mathf.Clamp(Screen.width * 768 / (2 * Screen.height) - 683, -200, 0);
		
		// Overwrite the transform position.
		this.transform.localPosition = new Vector3(Xcoordinate , this.transform.localPosition.y , this.transform.localPosition.z);
	}

	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Unity stores enum fields as their integer value, so reordering these changes what scenes
	/// already set.
	/// </summary>
	public enum ScreenAlignment
	{
		LEFT,
		CENTER,
		RIGHT,
	}
}
