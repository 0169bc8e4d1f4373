/*
 * Sets up the voiceover page on Start and locks the record controls in the sample version. It then
 * reacts to button releases by resetting the layers through the LayersView or by returning to page
 * 00 with a fade.
 */
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;

namespace Calmenia.BookEngine.CrazyHairDay {
public class PageVoiceover : MonoBehaviour, AUButtonListener
{
    private enum page_state
    {
        page_state_show_whisperers = 0,
        page_state_show_popup = 1
    }
    
    private page_state _pageState;
    
	private AUButton button_reset;
	
	private AUButton button_done;
	
    private LayersView _layersView; 

    void Start ()
    {
        _pageState = page_state.page_state_show_whisperers;
        
        // Layers
        _layersView = GameObject.Find("Audio Layers View").GetComponent(typeof(LayersView)) as LayersView;
        
        if (PageManager.Instance.isSampleVersion())
        {
            GameObject.Find("Layers Mask").GetComponent<AULayer>().opacity = 0.3f;
            
            // Covers layers 6 through 23, eighteen in all. Each one must exist, or Find returns
            // null and the next line throws. Children whose name contains "Record" have their
            // button disabled and are drawn at half opacity.
            for (int i = 6; i < 24; ++i)
            {
                GameObject l = GameObject.Find("Audio Layer " + i);
                Transform[] ts = l.GetComponentsInChildren<Transform>();
                foreach( Transform t in ts )
                {
                    if (t.name.Contains("Record"))
                    {
                        t.gameObject.GetComponent<AUButton>().enabled = false;
                        t.gameObject.GetComponent<AULayer>().opacity = 0.5f;
                    }
                }
            }
        }
    }

    void Update ()
    {
    }
    
    public void OnButtonDown(AUButton button)
    {        
    }
    
    public void OnButtonUp(AUButton button)
    {
        // Buttons are told apart by a substring of their name, and Reset is tested first, so a
        // name containing both phrases resets.
        if (button.name.Contains("Reset Button"))
        {
            Debug.Log("Resetting voiceovers to default");
            _layersView.ResetLayers();
        }
        else if (button.name.Contains("Done Button"))
        {
            AUScene.ChangeScene("DalviZaCrazyHairDay_Page00", AUSceneTransition.TransitionType.Fade);
        }
    }
    
    void OnDestroy ()
    {
        button_reset = null;
        button_done = null;
        _layersView = null;
    }
}
}
