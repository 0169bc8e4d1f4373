using UnityEngine;
using Calmenia.BookEngine.ChalkBox.Overrides;
using Calmenia.BookEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	///Use this clas instead of AUTextBlock

	[RequireComponent(typeof(AUSprite))]
	public class CalmeniaBkEngChalkboxTextBlock : MonoBehaviour
		, AUTextBlockListener
		//Need this for word level touches because we are not directly attached to the AULayer hierarchy
		, AUTouchListener   
	{
		/// <summary>
		/// Static, so one disable flag is shared by every text block in every scene until it is set
		/// again.
		/// </summary>
		private static bool mIsTextBlockDisabled = false;

		#region AUTextBlockListener
		void AUTextBlockListener.OnConfigDone()
		{
			//ensures our pivot is in the top left, in case we are configured with a pivot in the bottom left
			this._auTextBlock.SetTextAlignMent(_textAlignment);
			// The inner block is offset by the negative of this object's local position, which
			// cancels this object's own offset.
			this._auTextBlock.transform.localPosition = new Vector3(-this.transform.localPosition.x, -this.transform.localPosition.y, this.transform.localPosition.z);
			// disable text block on scene load and will be enabled when needed
			hideTextBlock(this.attachTo);
			// Coloring and play requests queued before this point wait in Update until this flag
			// is true.
			_isConfigured = true;
		}
		#endregion
		
		private bool _is_debug_mode;
		private int _highlightWordIndex = -1;
		private Vector2 _replayButtonPosition;
		private string _textAlignment;
		private bool _isConfigured = false;
		private bool _isPlayRequested = false;
		private bool _isWordColoringRequested = false;
		private Color _highlightWordColor;
		private CalmeniaBkEngTextBlockListener listener;

		[SerializeField] 
		private AUTextBlock _auTextBlock;
		public AUTextBlock auTextBlock
		{
			set
			{
				_auTextBlock = value;
			}
			get
			{
				return _auTextBlock;
			}
		}
		
		[SerializeField] private GameObject _attachTo;
		
		public GameObject attachTo
		{
			set
			{
				_attachTo = value;
			}
			get
			{
				return _attachTo;
			}
		}
		
		/// <summary>
		/// Without attachTo, nothing is built and _isConfigured stays false. Any later ShowAndPlay
		/// is then queued forever.
		/// </summary>
		protected void Config(Vector3     textBlockAnchorPosition,
		                      string      textBlockText, 
		                      float[]     syncData,
		                      string      textAudioFilename,
		                      string      wordAudioFilenamePrefix,
		                      string      prefabTextObj,
		                      string      prefabButtonObj,
		                      Vector2     replayButtonPosition,
		                      string      textAlignment)
		{
			if (this._attachTo == null)
			{
				// When used as a prefab option will be there, but for now it needs to be made explicit
				Debug.LogError("Please set \"Text Block\" \"Attach To\" parameter to the text block's parent in the Hierarchy");
				return;
			}

			GameObject layoutObj = new GameObject("auTextBlock");
			
			layoutObj.AddComponent(typeof(AUTextBlock));
			layoutObj.AddComponent(typeof(AudioSource));
			// With min and max distance both 1000, the voice-over stays at full volume within 1000
			// units of the listener.
			layoutObj.GetComponent<AudioSource>().minDistance = 1000; 
			layoutObj.GetComponent<AudioSource>().maxDistance = 1000;
			// 1024x768 is the page size that the 768-based y flip below assumes.
			layoutObj.GetComponent<AULayer>().size = new Vector2(1024.0f, 768.0f);
			layoutObj.GetComponent<AULayer>().parent = _attachTo.GetComponent<AULayer>();
			
			_auTextBlock = (AUTextBlock)layoutObj.GetComponent(typeof(AUTextBlock));
			layoutObj.GetComponent<AULayer>().AddListener(_auTextBlock as AUTouchListener);

			this._replayButtonPosition = replayButtonPosition;
			this._textAlignment = textAlignment;
			_auTextBlock.SetListener(this);
			// Converts y from top origin to bottom origin, for example 768 - 158 = 610 for block
			// three.
			_auTextBlock.Config(new Vector2(textBlockAnchorPosition.x, 768.0f - textBlockAnchorPosition.y), 
			                    textBlockText,
			                    syncData,
			                    textAudioFilename, 
			                    wordAudioFilenamePrefix,
			                    prefabTextObj,
			                    prefabButtonObj);
		}

		private void _ColorWordAtIndex()
		{
			_auTextBlock.ColorWordAtIndex(this._highlightWordColor, this._highlightWordIndex);
		}

		/// <summary>
		/// The request is only recorded here and applied in the first Update after configuration. A
		/// second call before then overwrites the first.
		/// </summary>
		public void ColorWordAtIndex(Color color, int index)
		{
			this._isWordColoringRequested = true;
			this._highlightWordColor = color;
			this._highlightWordIndex = index;
		}

		// Use this for initialization
		void Start()
		{
		}
		
		// Update is called once per frame
		void Update()
		{
			// In a frame with both requests, coloring is applied before the block is shown and
			// played.
			if (_isWordColoringRequested && this._isConfigured)
			{
				_ColorWordAtIndex();
				_isWordColoringRequested = false;
			}

			if(_isPlayRequested && this._isConfigured)
			{
				_ShowAndPlay();
				_isPlayRequested = false;
			}
		}

		/// <summary>
		/// Sets the textblock to either pause or play the audio for the textblock
		/// </summary>
		/// <param name="flag">
		/// 	If <c>False</c> then textblock will not play any voiceover audio. Otherwise textblock is set to play audio.
		/// </param> 
		public void SetTextBlockDisplayMode(bool flag)
		{
			// Logs the new disabled state, which is the inverse of flag.
			if (UnityEngine.Debug.isDebugBuild)
			{
				UnityEngine.Debug.Log("Setting text block mode to " + !flag);
			}
			mIsTextBlockDisabled = !flag;
		}

		#region Util Method
		/// <summary>
		/// Shows the Text block.
		/// </summary>
		/// <param name='go'>
		/// Text Game object to show.
		/// </param>
		/// <remarks>
		/// Currently used this instead of deactivating the object because
		/// the level could not be reloaded after deactivate
		/// </remarks>
		public void showTextBlock(GameObject go)
		{
			// Renderers and buttons are switched off across the whole subtree, and the objects
			// stay active. The remarks give the reason for not deactivating them.
			if (go == null)
			{
				Debug.LogError("TextBlock show request with null gameobject");
				return;
			}

			if (go.GetComponent<Renderer>() != null)
			{
				go.renderer.enabled = true;
			}
			
			AUButton auButton = go.GetComponent<AUButton>();
			if (auButton != null)
			{
				auButton.enabled = true;
			}
			
			foreach (Transform child in go.transform)
			{
				showTextBlock(child.gameObject);
			}
		}
		
		/// <summary>
		/// Hides the Text block.
		/// </summary>
		/// <param name='go'>
		/// Text Game object to hide.
		/// </param>
		/// <remarks>
		/// Currently used this instead of deactivating the object because
		/// the level could not be reloaded after deactivate
		/// </remarks>
		public void hideTextBlock(GameObject go)
		{
			if (go == null)
			{
				Debug.LogError("TextBlock show request with null gameobject");
				return;
			}
			
			if (go.GetComponent<Renderer>() != null)
			{
				go.renderer.enabled = false;
			}
			
			AUButton auButton = go.GetComponent<AUButton>();
			if (auButton != null)
			{
				auButton.enabled = false;
			}
			
			foreach (Transform child in go.transform)
			{
				hideTextBlock(child.gameObject);
			}
		}
		#endregion

		#region Public Methods
		private void _ShowAndPlay()
		{
			_auTextBlock.ConfigRepeatButton(_replayButtonPosition);
			
			showTextBlock(attachTo);
			
			auTextBlock.Play();
		}

		/// <summary>
		/// While text blocks are disabled, the listener is told at once that the block stopped, so
		/// the event chain continues without voice-over.
		/// </summary>
		public void ShowAndPlay()
		{
			if (mIsTextBlockDisabled)
			{
				listener.TextBlockStopped(this);
				return;
			}
			// instead of directly showing this one, parent might be hiding this, wait for a while and check if playing is active.
			_isPlayRequested = true;
		}
		
		public void pause()
		{
			auTextBlock.Pause();
		}
		
		public void stop()
		{
			auTextBlock.Stop(true);
		}
		
		#endregion
		#region CalmeniaBkEngTextBlock.CalmeniaBkEngTextBlockListener
		
		private void ListenerMissing()
		{
			if (this._is_debug_mode)
				Debug.LogError("listener not set for TextBlock " + this);
		}
		
		public void setListener(CalmeniaBkEngTextBlockListener lr)
		{
			listener = lr;
		}
		
		public void removeListener()
		{
			listener = null;
		}
		#endregion
		
		#region AUTouchListener
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		/// <summary>
		/// All touch handlers return false, so touches are never consumed here.
		/// </summary>
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			// Canceling is usually paired with ending meaning, EndTouch won't be called so we end it here
			OnLayerTouchEnded(layer, evt);
		}
		#endregion
		#region Audio
		public void voiceoverStarted()
		{
			// TextBlock doesn't really need to care about Listener. TextBlock should only
			// care about the Presenter's behaviour and should not control what happens after startPlay
			// For now we only check if listener is set to wait for complete
			if (listener != null)
			{
				listener.TextBlockStarted(this);
			}else
			{
				ListenerMissing();
			}
		}
		
		public void voiceoverStopped()
		{
			if (listener != null)
			{
				listener.TextBlockStopped(this);
			}else
			{
				ListenerMissing();
			}
		}
		#endregion
		
		#region Listener Internal Calls
		public void notifyListenerTouchEnded(AULayer layer)
		{
			if (listener != null)
			{
				listener.OnLayerTouchedEnded(layer.name);
			}
			else
			{
				ListenerMissing();
			}
		}
		#endregion
	}
}
