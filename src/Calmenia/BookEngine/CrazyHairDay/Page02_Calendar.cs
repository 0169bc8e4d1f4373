/*
 * Lays out a one-month calendar page with two highlighted days. Awake sets the controls for
 * today's date, then asynchronously loads the day-sprite prefab, which builds today's calendar,
 * and a GUI skin. The Any Date button switches OnGUI to text fields for a date and a weekday, and
 * the Set button rebuilds the calendar from those fields. The layout works out the weekday of day
 * 1 from the chosen day and its weekday name, then places one sprite per day in a 6×7 grid using
 * the position tables. The chosen day and the day one week later are highlighted, and any touch
 * that ends on the page moves to the next page.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Calmenia.BookEngine.CrazyHairDay
{
    public class Page02_Calendar : MonoBehaviour, AUButtonListener, AUTouchListener
    {

        private UnityEngine.Object _date_sprite_prefab;

        /// <summary>
        /// True shows today's date as a read-only label, and false shows editable date and weekday
        /// fields.
        /// </summary>
        bool _if_current_date = true;

        private string _dayOfWeek;
        private int _day;
        private int[] _numOfDays;

        private string _date_string = "-";
        private string _day_string = "-";

        /// <summary>
        /// The order matches System.DayOfWeek names with Sunday first, so IndexOf on
        /// DayOfWeek.ToString() gives a grid column from 0 (Sunday) to 6.
        /// </summary>
        private string[] _daysOfWeek = new string[7] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
        /// <summary>
        /// Indexed [row, column]: six week rows by seven weekday columns, giving the position of
        /// each day sprite.
        /// </summary>
        private Vector2[,] _datePositions = new Vector2[6, 7]
        {
            { new Vector2(31,147), new Vector2(60,147), new Vector2(95,147), new Vector2(131,147), new Vector2(167,147), new Vector2(200,147), new Vector2(234,147) },
            { new Vector2(28,122), new Vector2(60,122), new Vector2(92,122), new Vector2(127,122), new Vector2(163,122), new Vector2(196,122), new Vector2(231,122) },
            { new Vector2(28,99), new Vector2(60,99), new Vector2(90,99), new Vector2(126,99), new Vector2(163,99), new Vector2(193,99), new Vector2(229,99) },
            { new Vector2(28,75), new Vector2(60,75), new Vector2(90,75), new Vector2(125,75), new Vector2(162,75), new Vector2(193,75), new Vector2(229,75) },
            { new Vector2(28,51), new Vector2(60,51), new Vector2(90,51), new Vector2(123,51), new Vector2(160,51), new Vector2(193,51), new Vector2(229,51) },
            { new Vector2(28,29), new Vector2(60,29), new Vector2(90,29), new Vector2(123,29), new Vector2(160,29), new Vector2(193,29), new Vector2(229,29) }
        };
        /// <summary>
        /// Highlight positions, indexed the same way as the day positions.
        /// </summary>
        private Vector2[,] _highlightPositions = new Vector2[6, 7]
        {
            { new Vector2(9,133), new Vector2(38,133), new Vector2(69,133), new Vector2(103,133), new Vector2(139,133), new Vector2(177,133), new Vector2(209,133) },
            { new Vector2(9,109), new Vector2(38,109), new Vector2(70,109), new Vector2(103,109), new Vector2(139,109), new Vector2(177,109), new Vector2(208,109) },
            { new Vector2(6,84), new Vector2(38,84), new Vector2(70,84), new Vector2(102,84), new Vector2(137,84), new Vector2(175,84), new Vector2(206,84) },
            { new Vector2(6,60), new Vector2(38,60), new Vector2(70,60), new Vector2(101,60), new Vector2(136,60), new Vector2(174,60), new Vector2(205,60) },
            { new Vector2(6,39), new Vector2(38,39), new Vector2(70,39), new Vector2(100,39), new Vector2(135,39), new Vector2(173,39), new Vector2(205,39) },
            { new Vector2(6,17), new Vector2(38,17), new Vector2(70,17), new Vector2(101,17), new Vector2(140,17), new Vector2(177,17), new Vector2(203,14) }
        };
        /// <summary>
        /// The highlight sprite variant for each cell, appended to "pg02_highlight_".
        /// </summary>
        private int[,] _highlightSpriteType = new int[6, 7]
        {
            { 1,1,1,2,2,1,1 },
            { 1,1,1,2,2,1,1 },
            { 1,1,1,2,2,1,2 },
            { 1,1,1,1,2,1,2 },
            { 1,1,1,1,2,1,2 },
            { 1,1,1,1,2,1,2 }
        };

        private GUISkin _Skin;
        private DalviZaCrazyHairDay_Page02 _thisPage;

        GameObject _hairDayGO;
        GameObject _pictureDayGO;

        private CoroutineManager _coroutine_manager;
        void Awake()
        {
            _hairDayGO = GameObject.Find("Hair Day Highlight");
            _pictureDayGO = GameObject.Find("Picture Day Highlight");

            // SetupUI runs before the loads start, so the indicators and strings are already set
            // for today's mode when the first layout happens.
            SetupUI();

            _coroutine_manager = new CoroutineManager(this);
            // ArrangeCalendarDates instantiates this prefab, so a calendar can only be laid out
            // once this load has completed.
            AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "page02_date_sprite", (UnityEngine.Object val) =>
            {
                _date_sprite_prefab = val;
                Debug.Log("Initializing calendar");
                ArrangeCalendarDates(true);
            }); 
            AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "Test GUI Skin 2", (UnityEngine.Object val) => {
                _Skin = val as GUISkin;
                // The font size scales with screen width using integer division, for example 900 /
                // 45 = 20.
                _Skin.label.fontSize = Screen.width / 45;
                _Skin.textField.fontSize = Screen.width / 45;
            });
        }


        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
        void OnGUI()
        {
            // The GUI is drawn only while the "Debug Layer" is visible at all, and that layer is
            // looked up on every OnGUI call.
            if (GameObject.Find("Debug Layer").GetComponent<AULayer>().opacity > 0)
            {
                GUI.skin = _Skin;
                Vector3 pos1 = UnityEngine.Camera.mainCamera.WorldToScreenPoint(new Vector3(200, 130, 0));
                Vector3 pos2 = UnityEngine.Camera.mainCamera.WorldToScreenPoint(new Vector3(200, 260, 0));
                Vector3 pos3 = UnityEngine.Camera.mainCamera.WorldToScreenPoint(new Vector3(200, 310, 0));
                Vector3 pos4 = UnityEngine.Camera.mainCamera.WorldToScreenPoint(new Vector3(0, -40, 0));

                float _sizeX = 300;
                // Each field is 300 wide and 60 high.
                float _sizeY = 300 / 5;

                if (_if_current_date)
                {
                    GUI.Label(new Rect(pos1.x, pos1.y, _sizeX, _sizeY), _date_string);
                }
                else
                {
                    // The maximum length of 10 fits the "mm/dd/yyyy" pattern exactly.
                    _date_string = GUI.TextField(new Rect(pos2.x, pos2.y, _sizeX, _sizeY), _date_string, 10);
                    _day_string = GUI.TextField(new Rect(pos3.x, pos3.y, _sizeX, _sizeY), _day_string, 10);
                }
            }
        }

        void SetupUI()
        {
            UpdateUI(_if_current_date);
        }

        void UpdateUI(bool ifCurrentDate)
        {
            if (ifCurrentDate)
            {
                GameObject.Find("Date Indicator Current").GetComponent<AULayer>().opacity = 1;
                GameObject.Find("Date Indicator Select").GetComponent<AULayer>().opacity = 0;
                GameObject.Find("Set Button").GetComponent<AULayer>().opacity = 0;
                // The "d" short-date format depends on the current culture; it is only used for
                // the label, since today's layout reads DateTime directly.
                _date_string = System.DateTime.Today.ToString("d");
                _day_string = System.DateTime.Today.DayOfWeek.ToString();
            }
            else
            {
                GameObject.Find("Date Indicator Current").GetComponent<AULayer>().opacity = 0;
                GameObject.Find("Date Indicator Select").GetComponent<AULayer>().opacity = 1;
                GameObject.Find("Set Button").GetComponent<AULayer>().opacity = 1;
                // These are placeholders; pressing Set without editing them fails to parse, and
                // the calendar stays as it is.
                _date_string = "mm/dd/yyyy";
                _day_string = "Enter day of week..";
            }
        }

        void ArrangeCalendarDates(bool if_current_date)
        {
            
            System.DateTime date;
            string day;
            if (if_current_date)
            {
                date = System.DateTime.Today;
                // In today's mode the weekday comes from the date itself; in typed mode it is the
                // user's text, which must match a _daysOfWeek entry exactly, including case, for
                // the grid to line up.
                day = date.DayOfWeek.ToString();
            }
            else
            {
                // A typed date must be month/day/year with numeric parts; other input leaves the calendar as it is.
                try
                {
                // Fewer than three parts throws IndexOutOfRangeException, a non-number throws
                // FormatException and an impossible date throws ArgumentOutOfRangeException; the
                // catch below handles all of them.
                int mm = System.Convert.ToInt32(_date_string.Split('/')[0]);
                int dd = System.Convert.ToInt32(_date_string.Split('/')[1]);
                int yyyy = System.Convert.ToInt32(_date_string.Split('/')[2]);

                Debug.Log("mm: " + mm);
                Debug.Log("dd: " + dd);
                Debug.Log("yyyy: " + yyyy);

                date = new System.DateTime(yyyy, mm, dd);
                }
                catch (Exception e)
                {
                    Debug.Log("Invalid date: " + e.Message);
                    return;
                }
                day = _day_string;
            }

            // Setting up sprites:
            GameObject.Find("Month Sprite").GetComponent<AUSprite>().SetImage("pg02_month_" + date.Month);
            // The table is rebuilt for every layout, and any year divisible by 4 gets a 29-day
            // February.
            _numOfDays = new int[12] { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

            if ((date.Year % 4) == 0) // check for february __ 29days
            {
                _numOfDays[1] = 29;
            }

            #region find first day
            // This is how many weekdays day 1 lies before the chosen day. Day 10 gives 9 % 7 = 2,
            // so a Wednesday (3) gives 3 - 2 = 1, meaning the month starts on Monday; day 6 on a
            // Tuesday gives 2 - 5 = -3, which wraps to 4, Thursday.
            int ThisDayIndex = (date.Day - 1) % 7;
            Debug.Log("ThisDayIndex: " + ThisDayIndex);
            Debug.Log("This Day of week: " + day);
            int dayIndex = Array.IndexOf(_daysOfWeek, day) - (ThisDayIndex);
            if (dayIndex < 0) { dayIndex += 7; }


            Debug.Log("First dayIndex: " + dayIndex);
            Debug.Log("First day of the month: " + _daysOfWeek[dayIndex]);
            #endregion

            #region Calendar setup
            // Sprites from an earlier layout are removed by name. Destroy is deferred until the
            // end of the frame, so for a moment the old and new sprites share the same names.
            for (int j = 1; j <= 31; j++) // for loop along days of the month
            {
                GameObject prev_date_go = GameObject.Find("date_" + System.Convert.ToString(j));
                if (prev_date_go != null)
                {

                    Destroy(prev_date_go);
                }
            }

            // x is the weekday column and starts at day 1's weekday; w is the week row.
            int x = dayIndex;
            int w = 0;
            // Only the picture-day highlight is hidden first, because its day, seven days later,
            // can fall past the month's end and stay hidden; the chosen day is always inside the
            // month.
            _pictureDayGO.GetComponent<AULayer>().opacity = 0;
            for (int i = 0; i < _numOfDays[date.Month - 1]; i++) // for loop along days of the month
            {
                //date sprite instantiate
                GameObject date_go = (GameObject)Instantiate(_date_sprite_prefab);
                date_go.transform.parent = GameObject.Find("Calendar").transform;
                // A local z of -1 puts the sprite in front of the calendar; the 2D position is set
                // through the layer below.
                date_go.transform.localPosition = new Vector3(0, 0, -1);
                date_go.name = "date_" + System.Convert.ToString(i + 1);
                AUSprite date_sprite = date_go.GetComponent<AUSprite>();
                date_sprite.SetImage("pg02_" + System.Convert.ToString(i + 1));

                //set date pos
                AULayer date_layer = date_go.GetComponent<AULayer>();
                // A 31-day month that starts on Saturday ends at cell 6 + 30 = 36, which is row 5,
                // column 1, so six rows always suffice.
                date_layer.position = _datePositions[w, x];



                // set highlights

                if (i + 1 == date.Day)
                {
                    _hairDayGO.GetComponent<AUSprite>().SetImage("pg02_highlight_" + _highlightSpriteType[w, x]);
                    _hairDayGO.GetComponent<AULayer>().position = _highlightPositions[w, x];
                    _hairDayGO.GetComponent<AULayer>().opacity = 1;
                }
                // The picture-day highlight marks the day exactly one week after the chosen day.
                if (i + 1 == date.Day + 7)
                {
                    _pictureDayGO.GetComponent<AUSprite>().SetImage("pg02_highlight_" + _highlightSpriteType[w, x]);
                    _pictureDayGO.GetComponent<AULayer>().position = _highlightPositions[w, x];
                    _pictureDayGO.GetComponent<AULayer>().opacity = 1;
                }

                // After Saturday (column 6) the column wraps to Sunday and the row moves down.
                x++;
                if (x > 6)
                {
                    x = 0;
                    w++;
                }
            }
            #endregion
        }

        #region AUButtonListener
        public void OnButtonDown(AUButton button)
        {
        }

        public void OnButtonUp(AUButton button)
        {
            // Buttons are told apart by their GameObject name.
            if (button.name == "Today Button")
            {
                _if_current_date = true;
                UpdateUI(true);
                ArrangeCalendarDates(true);
            }
            else if (button.name == "Any Date Button")
            {
                _if_current_date = false;
                // Any Date only switches the UI; the calendar changes when Set is pressed.
                UpdateUI(false);
            }
            else if (button.name == "Set Button")
            {
                ArrangeCalendarDates(false);
            }
		}
		#endregion

		public IEnumerator loadImageToSprite(AUSprite sprite, string path)
		{
            Debug.Log("Loading image");
			// The path is loaded as a local file through WWW, and on success its texture replaces
			// the sprite's texture; on failure the error is only logged.
			WWW w = new WWW("file://" + path);
			yield return w;
            Debug.Log("loading path: " + path);
            if (w.error == null)
			{
                Debug.Log("Loading image succesful for: " + path);
				AULayer spriteLayer = sprite.GetComponent<AULayer>();
				sprite.texture = w.texture;
			} else {
                Debug.Log("Error: "+w.error);
			}
		}

        #region AUTouchListener
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            
            // Touch begin and move events are consumed here.
            return true;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
            return true;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
            Debug.Log("Transitioning to next page..");
            // Every touch end reported to this listener advances to the next page.
            DalviZaCrazyHairDayPageNavigationHelper.NextPage();
            return true;

		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
		}
        #endregion

        void OnDestroy()
        {
            // Drops references to the loaded assets and scene objects when the page is destroyed.
            _date_sprite_prefab = null;
            _Skin = null;
            _thisPage = null;
            _hairDayGO = null;
            _pictureDayGO = null;
            _coroutine_manager = null;
        }
	}
}
