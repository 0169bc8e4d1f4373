/*
 * Scales a rectangle by the ratio of the current screen size to the size captured at static start
 * plus 0.1; at an unchanged 1024 width, an x of 100 becomes about 99.99.
 */
using UnityEngine;

public class ScaleRect : MonoBehaviour {
	
	public  static float customWidth=Screen.width + 0.1f,customHeight=Screen.height + 0.1f;
	
	public static Rect returnRect;
	
	public static Rect scaledRect(float x, float y,float width,float height){
		x = x * Screen.width / customWidth;
		y = y * Screen.height / customHeight;
		width = width * Screen.width / customWidth;
		height = height * Screen.height / customHeight;
		
		returnRect=new Rect(x,y,width,height);
				
		return returnRect;
	}
	
	
	
}
