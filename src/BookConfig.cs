using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using LitJson;

public class Book {
        public string title;
        public int version_number;
        public string dictionary_mode = "dictionary";
        public string version_string;
        public string type;
	public string screen_orientation;
	public int[] expected_screen_resolution;
	public string screen_fitting_method;
	public string screen_fitting_bar_tile_image;
        public string page_transition_style;
	public string page_transition_audio ;
	public CustomizationUiSettings customization_ui;
        public NavigationUiSettings navigation_ui;
        public  BookDefaultSettings defaults;
	public  List<Page> pages;


    	public  List<PageFlow> page_flows;
       public Dictionary<string, string> page_slots;
       public Dictionary<string, string> page_flow_slots;
}
public class BookConfig  {

	public int book_format_version;
	public Book book;
}


public class BookConfigReader : MonoBehaviour {

	private BookConfig bookConfig;

	// Use this for initialization
	void Start () {

		string configPath = Application.streamingAssetsPath + "/BookConfig/book_config.json";
		if (!configPath.Contains("://")) configPath = "file://" + configPath;
		StartCoroutine(loadJSONToString (configPath));
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	 public  IEnumerator loadJSONToString(string fileName)
    	{
    		
    		string fileInput = string.Empty + fileName;
		WWW www = new WWW(fileInput);
		// Suspends the coroutine until the request finishes, so the text read below is complete.
		yield return www;
		
		if (www.isDone)
		{
			string jsonString = www.text;
			parseJSON(jsonString);

		}
		else
		{
			print("File NotFound");
		}
		
	}
	
	public  void parseJSON(string jsonString){

		// The mapped object is kept in the private bookConfig field, replacing any earlier result;
		// the print reads book.pages, so the JSON must contain both.
		bookConfig = JsonMapper.ToObject<BookConfig>(jsonString);
		print("done: "+bookConfig.book.pages.Count);

	}

	
}
