using UnityEngine;

public class win : MonoBehaviour {

	public Rect windowRect = new Rect (20, 20, 120, 50);
	public Rect windowRect2 = new Rect (20, 20, 120, 50);

	void Start () {
	
	}
	
	void OnGUI ()
	{
		// Buttons are drawn in call order, and the later, smaller ones overlap this one.
		// Input goes to the first control called, so the background handles input last.
		bool repaint = Event.current.type == EventType.Repaint;
		if (repaint)
			GUI.Button(new Rect(0, 0, 500, 600), "This box");
			
		if (GUI.Button(new Rect(0, 0, 50, 100), "This box "))
			Debug.Log ("clicked on 2 ");

		if (GUI.Button(new Rect(60, 0, 50, 60), "This box i"))
		Debug.Log ("clicked on 3 ");

		if (!repaint && GUI.Button(new Rect(0, 0, 500, 600), "This box"))
		Debug.Log ("clicked on back");
	}
}
