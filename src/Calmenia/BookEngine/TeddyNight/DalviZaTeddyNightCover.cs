/*
 * Drives the book's cover page: a draggable sky mask whose horizontal position fades the overlay
 * layer, narrated title text, a star glow effect and a button that leaves the book. Text and
 * narration are started through PageManager.SetText when the scene transition ends or the language
 * changes, and the callback marks the audio as played. Update then watches the AudioSource and
 * calls SetText a second time once playback stops. Scene objects are looked up by name in Awake,
 * so they must exist when the cover loads.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
    public class DalviZaTeddyNightCover : MonoBehaviour, AUButtonListener, AUSceneListener, AUTouchListener, GlowSpriteListener
    {
		GameObject[] _text_go = new GameObject[3];
		
		AudioSource _textAudioSource			= null;
		bool	    _textAudioCompleteNotified  = false;
		bool	    _textAudioIsPlayed			= false;
		
		GameObject _moonMask			 = null;
		AULayer	   _foreground			 = null;
		AULayer    _moonlayer			 = null;
        AUTouchEvent _MoonEvt			= null;
		AUButton	_LibraryButton		= null;
		
        void Awake()
		{
			_text_go[0] = GameObject.Find("pg0_text_gameobject");
			_text_go[1] = GameObject.Find("pg0_text_gameobject_shadow");
			_text_go[2] = GameObject.Find("pg0_text_author");
			
			_moonMask = GameObject.Find("2_pg0_skyMask");
			_foreground = GameObject.Find("3_pg0_overlay").GetComponent<AULayer>();
			_LibraryButton = GameObject.Find("Librarybutton").GetComponent<AUButton>();
			
			// Registering here lets a language switch restart the text and narration through
			// OnLanguageChanged.
			GetComponent<TeddyNightScene>().languageChangeFunc = OnLanguageChanged;
			_textAudioSource = GameObject.Find("pg0_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
		}
		
		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			// Both flags are cleared so that the completion check in Update fires again for the
			// new language's audio.
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			PageManager.Instance.SetText(new CoroutineManager(this), 0, _text_go, _textAudioSource, true, (val) => { 
				_textAudioIsPlayed = true;
			}); 
		}
		
        void OnTextAudioComplete()
        {
            PageManager.Instance.SetText(new CoroutineManager(this), 0, _text_go, _textAudioSource, false, null);
        }
		
		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			var star = GameObject.Find("starEffect").GetComponent<GlowSprite>();
			star.StartAnimation();
		}

        void Update()
        {
			// Keeps the mask x within 0 to 200; dropping below 0 also ends the drag by disabling
			// AUMovable, using the layer and event stored at touch begin, which are still null if
			// no touch has begun, though OnLayerTouchEnded ignores them.
			if( _moonMask.transform.localPosition.x < 0 ) 
			{
				OnLayerTouchEnded( _moonlayer, _MoonEvt );
				_moonMask.transform.localPosition = new Vector3(0, 0, -2);
			}
			else if( _moonMask.transform.localPosition.x > 200 )
			{
				_moonMask.transform.localPosition = new Vector3(200, 0, -2);
			}

            // x = 0 gives opacity 0.8 and x = 200 gives 0, so the overlay fades out as the mask
            // moves right.
            _foreground.opacity = (200 - _moonMask.transform.localPosition.x) / 250;

            // The check on the AudioSource turns false once OnSceneWillChange destroys it, and the
            // notified flag limits the second SetText call to once per playback.
            if( _textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying && !_textAudioCompleteNotified )
            {
                Debug.Log("_textAudioIsPlayed:"+_textAudioIsPlayed+",  \t_textAudioSource.isPlaying: "+_textAudioSource.isPlaying+", _textAudioCompleteNotified: "+_textAudioCompleteNotified );
                _textAudioCompleteNotified = true;
                OnTextAudioComplete();
            }
        }

        public void OnButtonDown(AUButton button)
        {
        }

        public void OnButtonUp(AUButton button)
        {
			if (button == _LibraryButton)
            {
                PageManager.Instance.OnBookEngineExit("ExitBook");
            }
		}
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
			_moonlayer = layer;
			_MoonEvt =  evt;
			// The mask can be dragged only between touch begin and touch end, or until Update
			// clamps it below x = 0.
			_moonMask.GetComponent<AUMovable>().enabled = true;
            return false;
        }

        public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            return false;
        }

        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
        {
			_moonMask.GetComponent<AUMovable>().enabled = false;
			return false;
        }

        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
        }
        
        public void OnSceneTransitionEnded(AUScene scene)
        {
            Debug.Log("scene transition ended");
			
			PageManager.Instance.SetText(new CoroutineManager(this), 0, _text_go, _textAudioSource, true, (val) => { 
				_textAudioIsPlayed = true;
			}); 
			
			var star = GameObject.Find("starEffect").GetComponent<GlowSprite>();
			star.StartAnimation();
        }
		
		public void OnSceneWillChange(AUScene scene)
		{
			// Destroys just the AudioSource component, which stops narration; Update's check then
			// skips the completion logic.
			GameObject.DestroyImmediate(_textAudioSource);
		}
    }
}
