/*
 * Runs a text-only page. Start finds the page's text-effect manager and its word component by
 * name, loads the page 16 reader audio under the word's audio filename, and plays the effect once
 * loading calls back. Horizontal swipes turn pages, and a scene change stops the voice.
 */
using UnityEngine;
using Spline;
using System;

namespace Calmenia.BookEngine.CrazyHairDay
{
  public class DalviZaCrazyHairDay_Page16 : MonoBehaviour, AUSceneListener, AUSwipeListener
  {

    private AUTextFxManager _text_fx_manager;
    public AudioSource _reader_audio_source;
    
    // To Manage Corotutine work
    private CoroutineManager _coroutine_manager;

    private void Awake()
    {
      _coroutine_manager = new CoroutineManager(this);
    }
    
    // USE THIS FOR INITIALIZATION
    private void Start()
    {
      _text_fx_manager = (AUTextFxManager)GameObject.Find ("Pg16_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent (typeof(AUTextFxManager));
      AUTextFxWord textFxWord = GameObject.Find("Pg16_Text_In_Effect").GetComponent<AUTextFxWord>();
			String filename    = textFxWord.m_textAudioFilename;
      
      // The effect starts inside the callback, so nothing plays until the load reports back; the
      // flag it returns goes straight to LoadAudio.
      PersonalizationData.Instance.LoadReaderAudio(16, filename, _reader_audio_source, (bool val) =>
                {
                  _text_fx_manager.LoadAudio(0, false, val);
                  _text_fx_manager.PlayEffect(0, 0.5f, 1f);
                });
    }
    
    
    // Update is called once per frame
    private void Update()
    {
    }
    
    
    

    #region AUSwipeListener implementation
    public void OnRightSwipe ()
    {
      Debug.Log ("call OnRightSwipe");
      // A right swipe goes back a page and a left swipe goes forward; up and down swipes only log.
      DalviZaCrazyHairDayPageNavigationHelper.PreviousPage ();
    }
    public void OnLeftSwipe ()
    {
      Debug.Log ("call OnLeftSwipe");
      DalviZaCrazyHairDayPageNavigationHelper.NextPage ();
    }
    
    
    public void OnDownSwipe ()
    {
      Debug.Log ("call OnDownSwipe");
    }
    public void OnUpSwipe ()
    {
      Debug.Log ("call OnUpSwipe");
    }
    #endregion
    #region AUSceneListener implementation
    public void OnSceneWillChange (AUScene scene)
    {
      // Cuts the narration when the page is about to change.
      _text_fx_manager.StopVoice ();
    }
    public void OnSceneTransitionEnded (AUScene scene)
    {
    }
    public void OnSceneReadyForChange (AUScene scene)
    {
    }
    #endregion

    private void OnDestroy()
    {
      _reader_audio_source = null;      
      _text_fx_manager = null;
      _coroutine_manager = null;
    }
  }
  


}
