/*
 * Drives a promo popup that leads through a birth-year gate to a prefilled email request. Button
 * releases arrive in OnButtonUp and are matched by name. They move between three panels: the promo
 * popup, the age gate and the age-failure notice. Each panel is shown or hidden by switching the
 * renderers and AUButton components of scene objects found by name. OnGUI draws a digits-only text
 * field only while enableGUIText is set, and the typed value in Age is checked when the gate's OK
 * button is released. A passing value opens the mail composer on Android, and
 * OnMailComposerFinished restores the popup afterwards.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Calmenia.BookEngine.LittleMermaid;
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	public class DalviZaLMPromoPage :MonoBehaviour, AUButtonListener, AUSceneListener
	{
		
		/// <summary>
		/// Screen-space GUI rectangle for the year field, computed once in Start from fixed world
		/// coordinates.
		/// </summary>
		private Rect AgeArea;
		
		string Age = string.Empty;
		/// <summary>
		/// Gates OnGUI. Every show/hide helper except showAgeGate clears it, so the text field
		/// appears only while the age gate is up.
		/// </summary>
		private bool enableGUIText;

		
		private GUISkin _customSkin;
		private TouchScreenKeyboard mKeyboard;
   
		
		
		void Start()
		{
      
			// The skin arrives asynchronously, and until then OnGUI draws with the default skin.
			// Its text field font scales with screen width, for example 35 px on a 1225-pixel-wide
			// screen.
			AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "PromoPage_skin", (UnityEngine.Object val) =>
      		{
				_customSkin = (GUISkin)val;
				_customSkin.textField.fontSize = Screen.width/35;
				Debug.Log("PromoPage_skin loaded");
        	});
			
			// The keyboard must exist before the hide and show calls below run, because each of
			// them writes mKeyboard.active.
			mKeyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.NumberPad, false, true, false, false, string.Empty);
			mKeyboard.active = false;
			
			
			HideAgeGate();
			HideAgeFailure();
			showPromoBG();
			
			
			Vector3 mmmin = Camera.mainCamera.WorldToScreenPoint(new Vector3(301, 513, 0));
        	Vector2 mmmax = Camera.mainCamera.WorldToScreenPoint(new Vector3(461, 573, 0));
        	
			
			// WorldToScreenPoint measures y from the bottom while GUI rects measure from the top,
			// so y is flipped against Screen.height here.
			AgeArea.x = mmmin.x;
			AgeArea.y = Screen.height - mmmax.y;
			AgeArea.height = mmmax.y-mmmin.y;
			AgeArea.width = mmmax.x-mmmin.x;
			
			
		}
		

		// Update is called once per frame
		void Update () {
		
		}
		
		void OnGUI() {
			if (!enableGUIText)	return;
			
			if (_customSkin != null)
				GUI.skin = _customSkin;
			// TextField caps input at 4 characters, and the result is trimmed and stripped of
			// non-digits on every GUI pass. Age therefore holds 0 to 4 digits, so int.Parse later
			// never sees letters.
			Age = GUI.TextField(AgeArea, Age,4);
			
			
			Age = Age.TrimStart();
			Age = Regex.Replace(Age,"[^0-9]",string.Empty);
			
		}
		
		public void OnSceneWillChange(AUScene scene) {
		}
		
		public void OnSceneTransitionEnded(AUScene scene){}
		
		public void OnButtonDown(AUButton button){}
		
		
		public void OnButtonUp(AUButton button){
			Debug.Log("OnButtonUp:"+button.name);
			
			// Matching is by substring of the GameObject name, and the first branch whose text the
			// name contains wins.
			if (button.name.Contains("PromoCodeButton")) {
				
				Debug.Log("promocode button pressed");
				enableGUIText = true;
				Age = string.Empty;
				
				hidePromoBG();
				showAgeGate();
				
			}
			else if (button.name.Contains("AgeGateCancel")) {
				Age = string.Empty;
				HideAgeGate();
				showPromoBG();
			}
			else if (button.name.Contains("AgeGateOk")) {
				// With nothing typed the press is ignored and the gate stays open.
				if(Age == string.Empty) return;
				HideAgeGate();
				HideAgeFailure();
				
				
				hidePromoBG();
				
				// Age is treated as a year: with current year Y it passes when Y-100 < value <=
				// Y-16, so Y-99 through Y-16 are accepted and a short entry such as 12 fails.
				if(int.Parse(Age) <= (System.DateTime.Now.Year-16) && int.Parse(Age) > (System.DateTime.Now.Year-100))
				{
					Age = string.Empty;
					sendEmail();
				}
				else
				{
					Debug.Log(System.DateTime.Now.Year+" age criteria not passed "+int.Parse(Age));
					Age = string.Empty;
					HideAgeGate();
					showAgeFailure();
				}
			}
			else if (button.name.Contains("AgeFailOK")) {
				Age = string.Empty;
				HideAgeFailure();
				showPromoBG();
			}
      	}
		
		MailComposer _mailComposer = new MailComposer();
    
     	void sendEmail ()
    	{
     		// Mail is only offered on Android; elsewhere the promo popup is shown again.
     		if(Application.platform == RuntimePlatform.Android){
    			Resources.UnloadUnusedAssets();
      			// If mail cannot be sent the promo popup is restored here, since
      			// OnMailComposerFinished never runs to restore it.
      			if (!MailComposer.CanSendMail()) {
        		showPromoBG();
        		return;
      			}
      
      			// Recipient, HTML body and subject are fixed here; the composer is released again
      			// in OnMailComposerFinished.
      			_mailComposer.CreateMailComposer("Scene");
      			_mailComposer.SetTo("promotions@talebox.example");
				_mailComposer.SetBody("<html> <body> <p>Please send me my FREE promo code (No Strings Attached!) so that I may sample the new exciting children's library, TaleBox!</p> </body> </html>");
      			
      			_mailComposer.SetSubject("FREE promo code request");
      			_mailComposer.ShowMailComposer();
     		}
     		else {
     			showPromoBG();
     		}
    	}
		
		/// <summary>
		/// Each hide helper disables both the renderer and the AUButton so hidden buttons neither
		/// show nor react; the matching show helper re-enables exactly the same objects.
		/// </summary>
		void HideAgeGate(){
			enableGUIText = false;
			mKeyboard.active = false;
			
			GameObject.Find("AgeGate").renderer.enabled = false;
			GameObject.Find("AgeGateCancel").renderer.enabled = false;
			GameObject.Find("AgeGateOk").renderer.enabled = false;
			
			GameObject.Find("AgeGateCancel").GetComponent<AUButton>().enabled = false;
    		GameObject.Find("AgeGateOk").GetComponent<AUButton>().enabled = false;
		}
		
		void showAgeGate(){
			enableGUIText = true;
			
			GameObject.Find("AgeGate").renderer.enabled = true;
			GameObject.Find("AgeGateCancel").renderer.enabled = true;
			GameObject.Find("AgeGateOk").renderer.enabled = true;
			
			GameObject.Find("AgeGateCancel").GetComponent<AUButton>().enabled = true;
    		GameObject.Find("AgeGateOk").GetComponent<AUButton>().enabled = true;
		}
		
		void HideAgeFailure(){
			
			mKeyboard.active = false;
			enableGUIText = false;
			
			GameObject.Find("AgeBarFailed").renderer.enabled = false;
			GameObject.Find("AgeFailOK").renderer.enabled = false;
			GameObject.Find("AgeFailOK").GetComponent<AUButton>().enabled = false;
			
		}
		
		void showAgeFailure(){
			enableGUIText = false;
			
			mKeyboard.active = false;
			
			GameObject.Find("AgeBarFailed").renderer.enabled = true;
			GameObject.Find("AgeFailOK").renderer.enabled = true;
			GameObject.Find("AgeFailOK").GetComponent<AUButton>().enabled = true;
		}
		
		void hidePromoBG(){
			enableGUIText = false;
			mKeyboard.active = false;
			
			GameObject.Find("PromoPopUp").renderer.enabled = false;
			GameObject.Find("PromoCodeButton").renderer.enabled = false;
			GameObject.Find("PromoCodeButton").GetComponent<AUButton>().enabled = false;
		}
		
		void showPromoBG(){
			enableGUIText = false;
			mKeyboard.active = false;
			
			GameObject.Find("PromoPopUp").renderer.enabled = true;
			GameObject.Find("PromoCodeButton").renderer.enabled = true;
			GameObject.Find("PromoCodeButton").GetComponent<AUButton>().enabled = true;
		}
		

    	
		/// <summary>
		/// Sets portrait once more 2.5 seconds after OnMailComposerFinished starts it.
		/// </summary>
		IEnumerator AllowRotation()
	    {
	        yield return new WaitForSeconds(2.5f);
	        Screen.orientation = UnityEngine.ScreenOrientation.Portrait;
	    }
    	
    	/// <summary>
    	/// Forces portrait, releases the composer and brings back the promo popup whatever msg is.
    	/// Only "Sent" and "Failed" are expected; any other value logs a warning.
    	/// </summary>
    	public void OnMailComposerFinished (string msg)
    	{
      		print ("Email Status::: " + msg);
			Screen.orientation = UnityEngine.ScreenOrientation.Portrait;
			StartCoroutine("AllowRotation");
      		_mailComposer.DeleteMailComposer ();
			showPromoBG();
      		if (msg == "Sent") {
        		print ("message sending successful");
      		} else if (msg == "Failed") {
        		print ("message sending failed");
      		} else {
        		Debug.LogWarning("Wasn't supposed to be in this condition");
      		}
    	}
		
		
	}
	
}
