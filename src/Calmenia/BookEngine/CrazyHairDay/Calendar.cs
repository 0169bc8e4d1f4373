/*
 * Lays out a month calendar for today or for a typed date, and marks that day and the day one week
 * later. Start lays out today's month. OnButtonUp switches modes with the Today and Any Date
 * buttons, and lays out the typed date when Set is pressed. OnGUI shows _date_string as a label or
 * edits both strings in text fields, and ArrangeCalendarDates later parses what was typed.
 */
using UnityEngine;
using System.Collections;

using System;

namespace Calmenia.BookEngine.CrazyHairDay
{
public class Calendar : MonoBehaviour, AUButtonListener {
	 
	private string _dayOfWeek;
	private int _day;

	private string[] _daysOfWeek;
	private int[] _numOfDays;	// Number of days in a month

	/// <summary>
	/// True shows today's date as a label; false shows the two entry fields and the Set button.
	/// </summary>
	private bool _if_current_date = true;
	
	private string _date_string = "-";
	private string _day_string = "-";
	
	void Start () {
		Debug.Log("Initializing calendar");
		
		_daysOfWeek = new string[]{"Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday"};
		
		SetupUI();
		ArrangeCalendarDates(true);
	}
	
	// Update is called once per frame
	void Update () {}
	
	
	void OnGUI() {
		
		GUISkin gui_skin = (GUISkin) Resources.Load("Test GUI Skin");
		gui_skin.label.fontSize = Screen.width / 45;
		gui_skin.textField.fontSize = Screen.width / 45;
		GUI.skin = gui_skin;
		
		
		// Four fixed world points are mapped to the screen: p1 places the label, p2 and p3 place
		// the fields, and p4 with p1 gives their shared size.
		Vector3 p1 = Camera.mainCamera.WorldToScreenPoint (new Vector3 (-314f, -120f, 0.0f));
		Vector3 p2 = Camera.mainCamera.WorldToScreenPoint (new Vector3 (-314f, 10f, 0.0f));
		Vector3 p3 = Camera.mainCamera.WorldToScreenPoint (new Vector3 (-314f, 70f, 0.0f));
		Vector3 p4 = Camera.mainCamera.WorldToScreenPoint (new Vector3 (-60f, -40f, 0.0f));
		float w = p4.x - p1.x;
		float h = p4.y - p1.y;
		
		
		if(_if_current_date) {
			GUI.Label(new Rect(p1.x, p1.y, w, h), _date_string);
		} else {
			// Each GUI pass writes the edited text back into the fields, capped at 10 characters,
			// so Set reads what was last typed.
			_date_string = GUI.TextField(new Rect (p2.x, p2.y, w, h), _date_string, 10);
			_day_string = GUI.TextField(new Rect (p3.x, p3.y, w, h), _day_string, 10);
		}
    }
	
	void SetupUI () {
		
		UpdateUI(_if_current_date);	
	}
	
	/// <summary>
	/// Switches the indicator layers and the Set button by opacity, and resets both strings to
	/// today's values or to prompt text.
	/// </summary>
	void UpdateUI (bool ifCurrentDate) {
		
		if(ifCurrentDate) {
			GameObject.Find("Date Indicator Current").GetComponent<AULayer>().opacity = 1.0f;
			GameObject.Find("Date Indicator Select").GetComponent<AULayer>().opacity = 0.0f;
			GameObject.Find("Set Button").GetComponent<AULayer>().opacity = 0.0f;
			_date_string = DateTime.Today.ToString("d");
			_day_string = DateTime.Today.DayOfWeek.ToString();
		} else {
			GameObject.Find("Date Indicator Current").GetComponent<AULayer>().opacity = 0.0f;
			GameObject.Find("Date Indicator Select").GetComponent<AULayer>().opacity = 1.0f;
			GameObject.Find("Set Button").GetComponent<AULayer>().opacity = 1.0f;
			_date_string = "mm/dd/yyyy";
			_day_string = "Enter day of week..";
		}
		
	}
	
	void ArrangeCalendarDates(bool if_current_date) {
		
		DateTime date;
		string day_of_week;
		
		if(if_current_date) {
			
			date = DateTime.Today;
			day_of_week = date.DayOfWeek.ToString();
			
		} else {
			
			// Input must be "mm/dd/yyyy"; other input leaves the calendar as it is.
			try {
			// Convert.ToInt32 throws on non-numeric parts, a missing part throws on the index, and
			// new DateTime throws on an impossible date.
			int mm = System.Convert.ToInt32( _date_string.Split('/')[0] );
			int dd = System.Convert.ToInt32( _date_string.Split('/')[1] );
			int yyyy = System.Convert.ToInt32( _date_string.Split('/')[2] );
			Debug.Log("mm: " + mm);
			Debug.Log("dd: " + dd);
			Debug.Log("yyyy: " + yyyy);
			
			date = new DateTime(yyyy, mm, dd);
			} catch(Exception e) {
				Debug.Log("Invalid date: " + e.Message);
				return;
			}
			// The weekday is taken from the typed text as is, not computed from the date.
			day_of_week = _day_string;
			
		}
		
		// Load the calendar top and the month sprite for the month of the date.
		AUSprite calendar_top = GameObject.Find("Calendar Top").GetComponent<AUSprite>();
		string topRoot = Application.persistentDataPath + "/Crazy/DevRes/calendar_tops/top_" + date.Month + ".jpg";
		calendar_top.texture = (Texture)Resources.Load("top_" + date.Month);
		GameObject.Find("Month Sprite").GetComponent<AUSprite>().SetImage("month_" + date.Month);
		
		_numOfDays = new int[]{31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31};
		
		// Any year divisible by 4 gets a 29-day February.
		if(date.Year % 4 == 0) {
			_numOfDays[1] = 29;
		}
		
		
		// Verifications
		// Output x: [0..6]. Offset of the date from the first day of the month within a week.
		int x = (date.Day - 1) % 7;
		Debug.Log("x: " + x);
		// 0..6 = Sunday, Monday, Tuesday...
		Debug.Log("Day of week: " + day_of_week);
		// Stepping back x days from the given weekday gives the weekday of day 1. For example, day
		// 10 on Wednesday (3) gives x = 2 and dayIndex = 1, Monday. A name not in the list gives
		// -1, and the wrap below still lands in 0..6.
		int dayIndex = Array.IndexOf(_daysOfWeek, day_of_week) - x;
		
		if(dayIndex < 0) {
			dayIndex += 7;
		}
		
		
		Debug.Log("dayIndex: " + dayIndex);
		Debug.Log("First day of the month: " + _daysOfWeek[dayIndex]);
		
        int x_init = 122;
        int x_final = 1000;
        int x_delta = 144;
		
        int y_init = 746;
		int y_delta = 126;
		
        // Columns sit 144 apart from 122, giving seven columns up to 986. The eighth, 1130, passes
        // x_final, so the row wraps and y drops by 126.
        int x_pos = x_init + (dayIndex * x_delta);
		int y_pos = y_init;
        
		
		
		AULayer calendar_layer = GameObject.Find("Calendar").GetComponent<AULayer>();
		
			// Removes the previous layout's date sprites by name before new ones named date_1
			// onward are made.
			for (int i=1; i<32; i++) {  	// Clear all the days
                GameObject d = GameObject.Find("date_" + (Convert.ToString(i)));
	
                if (d != null) {
                    Destroy(d); 
                }
			}

			// Hidden first because it is shown again only when day + 7 falls inside the month.
			GameObject.Find("Picture Day Indicator").GetComponent<AULayer>().opacity = 0;		// Clear the picture day indicator opacity
			
        	for (int i=0; i<_numOfDays[(date.Month-1)]; i++) {
        		// Instantiate the date sprite object
        		GameObject o = (GameObject) Instantiate(Resources.Load("date_sprite"));
        		o.transform.parent = GameObject.Find("Calendar").transform;
	            o.transform.position = new Vector3(0, 0, 0);
	            o.name = "date_" + Convert.ToString(i+1);
				
	            // Change the date sprite e.g. 1
	            AUSprite s = o.GetComponent<AUSprite>();
	            s.SetImage(Convert.ToString(i+1));
				
				
	            AULayer l = o.GetComponent<AULayer>();
	            l.position = new Vector2(x_pos, y_pos);
				
				if((i+1) == date.Day) {
					GameObject.Find("Hair Day Indicator").GetComponent<AULayer>().position = new Vector2(x_pos-100, y_pos-82);
					GameObject.Find("Hair Day Indicator").GetComponent<AULayer>().opacity = 1;
				}

				if((i+1) == (date.Day+7)) {
					GameObject.Find("Picture Day Indicator").GetComponent<AULayer>().position = new Vector2(x_pos-100, y_pos-82);
					GameObject.Find("Picture Day Indicator").GetComponent<AULayer>().opacity = 1;
				}
				
				x_pos += x_delta;
	            if(x_pos > x_final) {
	                x_pos = x_init;
	                y_pos -= y_delta;
	            }
        	}
	
	}
	
	public void OnButtonDown (AUButton button) {}
	
	/// <summary>
	/// Any Date only switches to entry mode; the typed date is laid out only when Set calls
	/// ArrangeCalendarDates(false).
	/// </summary>
	public void OnButtonUp (AUButton button) {
		if(button.name == "Today Button") {
			_if_current_date = true;
			
			UpdateUI(true);
			ArrangeCalendarDates(true);
		}
		
		if(button.name == "Any Date Button") {
			_if_current_date = false;
			
			
			UpdateUI(false);
			
		}
		
		if(button.name == "Set Button") {
			ArrangeCalendarDates(false);
		}
	}
	
	/// <summary>
	/// Coroutine that reads a local file through WWW and waits for it; on success it assigns the
	/// texture to the sprite, and errors are only logged.
	/// </summary>
	public IEnumerator loadImageToSprite (AUSprite sprite, string path) {
		Debug.Log("Loading image");
		WWW w_variable = new WWW("file://" + path);
        yield return w_variable;
		
		Debug.Log("loading path: " + path);
        if (w_variable.error == null) {
			Debug.Log("Loading image succesful for: " + path);
			
			AULayer spriteLayer = sprite.GetComponent<AULayer>();
			sprite.texture = w_variable.texture;
		} else {
			Debug.Log("Error: " + w_variable.error);
		}
	}
	
}
}
