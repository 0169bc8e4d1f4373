/*
 * Builds a two-column grid of button children and turns their clicks into tool and colour events
 * for an IQBColorToolBar listener. Init clones the prefab for four tool buttons and
 * mNumColorButtons colour buttons, each wired back to this object through IQBButton. Clicks are
 * routed by name prefix. The colour group keeps one highlighted button, whose name is held in
 * mStrHighlightedButton.
 */
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
	// The colors on the tool bar:
	// Indv Color buttons, 8 buttons which are mapped to a list of 8 colors
	// Reset all colors
	// Brush
	// Eraser

	public class QBColorToolBar : MonoBehaviour,  IQBButton
	{
		
		public enum EOrientation
		{
			HORIZONTAL,
			VERTICAL,
		}
		
		public EOrientation mOrientation;
		public GameObject 	mPrefabMaskButton;
		public int 			mNumColorButtons = 8;
		
		public string  mStrHighlightedButton;
		public IQBColorToolBar mListener;


		Color[] buttonColors = {
			new Color(   (float) 0.0,   (float) 0.0,   (float) 0.0 ),  // Black
			new Color(   (float) 0.0,   (float) 0.0,   (float) 1.0 ),  // Blue
			new Color(   (float) 0.0,   (float) 1.0,   (float) 0.0 ),  // Green
			new Color(   (float) 0.0,   (float) 1.0,   (float) 1.0 ),  // Cyan
			new Color(   (float) 1.0,   (float) 0.0,   (float) 0.0 ),  // Red
			new Color(   (float) 1.0,   (float) 0.0,   (float) 1.0 ),  // Magenta
			new Color(   (float) 1.0,   (float) 1.0,   (float) 0.0 ),  // Yellow
			new Color(   (float) 1.0,   (float) 1.0,   (float) 1.0 ),  // White
			};
		
		 void IQBButton.OnButtonClick(GameObject button)
		{
			// Names starting with "qbTool" go to the tool handler, and names starting with
			// "qbButton" (the colour buttons are named "qbButtonsN") go to the colour handler. Any
			// other name is ignored.
			if(button.name.Substring(0,6) == "qbTool")
			{
				ProcessToolButtonClick(button);
			}
			else if (button.name.Substring(0,8) == "qbButton")
			{
				ProcessColorButtonClick(button);
			}
			
			return;
		}
		
		
		/// <summary>
		/// Odd indices go in the right column at x 1.1, and the row is index/2 by integer division,
		/// so index 5 gives (1.1, 2.2, 0). The GameObject parameter is not read.
		/// </summary>
		Vector3 GetRelativeButtonPosition(GameObject b,int index)
		{
			float x_factor = 0;
			float y_factor = index / 2;
			
			if (index % 2 == 1) {
				x_factor = (float)1.1;
			}
			
			y_factor = index /2;
						
			return new Vector3(x_factor,(float)1.1*y_factor,0);
		}
		void InitButton(string name, int index,Color color,QBButton.ButtonState buttonState)
		{
			GameObject button = GameObject.Instantiate(mPrefabMaskButton) as GameObject;
			
			button.name = name;
			button.transform.parent = transform;
			
			button.transform.position = transform.position + GetRelativeButtonPosition(button,index);
			// This tint is the colour that ProcessColorButtonClick later reports to the listener.
			button.renderer.material.color = color;
			button.GetComponent<QBButton> ().mListener = this;
			button.GetComponent<QBButton>().SetButtonState(buttonState);
		}
		public void Init ()
		{
			int i=0;
			
			InitButton("qbToolBrush",i++,Color.white,QBButton.ButtonState.BRUSH);
			InitButton("qbToolEraser",i++,Color.white,QBButton.ButtonState.ERASER);
			InitButton("qbToolReset",i++,Color.white,QBButton.ButtonState.RESET);
			InitButton("qbToolSetSize",i++,Color.white,QBButton.ButtonState.SETSIZE);
			
			// Tools fill indices 0 to 3 (rows 0 and 1). Skipping ahead to 6 leaves row 2 empty, so
			// colour 0 lands at (0, 3.3) and colour 7 at index 13, which is (1.1, 6.6).
			i+=2;
			
			QBButton.ButtonState color_button;
			for(int color_index=0; color_index <  mNumColorButtons;color_index++)
			{
				// Colour button 3 starts highlighted, and mStrHighlightedButton is set to its
				// name here.
				if(color_index==3) { color_button = QBButton.ButtonState.HIGHLIGHTED; mStrHighlightedButton = "qbButtons" + color_index; }
				else color_button = QBButton.ButtonState.NORMAL;
				
				// When mNumColorButtons exceeds 8, the modulo makes the colours repeat through the
				// 8 entries.
				InitButton("qbButtons" + color_index,i++,buttonColors[color_index%buttonColors.Length],color_button);
			}
		}
		
		public QBColorToolBar GetSelf()
		{
			return this;
		}
		void Start () 
		{
			
		}
		
		// Update is called once per frame
		void Update () 
		{
			
		}
		
		void ProcessToolButtonClick(GameObject button)
		{
			QBButton.ButtonState new_state;

			
			// Brush and Eraser switch the clicked button's texture, while Reset and SetSize only
			// notify the listener. An unknown name logs and returns before the listener is called.
			if(button.name == "qbToolBrush")
			{

				new_state = QBButton.ButtonState.BRUSH;
				button.GetComponent<QBButton>().SetButtonState(QBButton.ButtonState.BRUSH);
			}
			else if (button.name == "qbToolEraser")
			{
				new_state = QBButton.ButtonState.ERASER;
				button.GetComponent<QBButton>().SetButtonState(QBButton.ButtonState.ERASER);
			}
			else if (button.name == "qbToolReset")
			{
				new_state = QBButton.ButtonState.RESET;
			}
			else if (button.name == "qbToolSetSize")
			{
				new_state = QBButton.ButtonState.SETSIZE;
			}
			else
			{
				Debug.Log("Invalid button type");
				return;
			}
			
			
			mListener.OnToolChange(new_state);
			return;
			
		}
		
		void ProcessColorButtonClick(GameObject button)
		{
			
			// Clicking the colour that is already highlighted sends no event. The lookup below
			// relies on Init having set mStrHighlightedButton to an existing child's name, since
			// FindChild finds the button by that name.
			if(button.name == mStrHighlightedButton)
				return ;
			
			// reset the previously highlighted button
			if(mStrHighlightedButton != string.Empty)
			{
				transform.FindChild(mStrHighlightedButton).GetComponent<QBButton>().SetButtonState(QBButton.ButtonState.NORMAL);
			}
			
			button.GetComponent<QBButton>().SetButtonState(QBButton.ButtonState.HIGHLIGHTED);
			mStrHighlightedButton = button.name;
			
			mListener.OnColorChange(button.renderer.material.color);
			
			
		}
	}
}
