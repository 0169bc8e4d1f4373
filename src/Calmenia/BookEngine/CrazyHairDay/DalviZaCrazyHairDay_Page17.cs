/*
 * A pajama-matching page: nine character meshes each get their own copy of a shared material that
 * combines a character texture, a mask and a pattern texture. Tapping a colour-coded region of a
 * hidden mask image cycles the pattern of the matching character, and when all nine show the same
 * pattern a win sound plays after a short delay. Awake starts the asset loads, and the last
 * pattern texture to arrive triggers Init, which builds the materials and starts the narration.
 * Update runs the hint timer and the touch raycasts. Start begins the random eye animations, the
 * clap clip load and the repeating hint cycle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class DalviZaCrazyHairDay_Page17 : MonoBehaviour, AUAnimationsListener, AUBasicAnimListener, AUButtonListener, AUSceneListener, AUSwipeListener, AUTouchListener
	{
		/// <summary>
		/// Template material; Init clones it once per character so that changing one character's
		/// pattern texture leaves the others unchanged.
		/// </summary>
		UnityEngine.Material			m_pajama_material;


		/// <summary>
		/// Filled in load-callback order, so a list position is not the pattern number;
		/// m_character_pattern_index maps between the two.
		/// </summary>
		List<UnityEngine.Texture2D>		m_pajama_textures = new List<UnityEngine.Texture2D>();
		/// <summary>
		/// Init and CheckState index this by character number, so the load callbacks must append in
		/// character order for each character to get its own texture and mask.
		/// </summary>
		List<UnityEngine.Texture2D>		m_character_textures = new List<UnityEngine.Texture2D>();
		List<UnityEngine.Texture2D>		m_character_masks = new List<UnityEngine.Texture2D>();
		/// <summary>
		/// These counts size every loop, while the per-character arrays below are fixed at 9, so
		/// the counts must not exceed 9.
		/// </summary>
		int								m_num_of_characters = 9; // hardcodded cheating
		int								m_num_of_patterns = 9; // hardcodded cheating

		List<GameObject>				m_character_gos = new List<GameObject>();
		/// <summary>
		/// For each character, the position in m_pajama_textures of its current pattern; two
		/// characters match when their entries are equal.
		/// </summary>
		int[]							m_character_pattern_index = new int[9];
		List<AULayer>					m_character_layers = new List<AULayer>();
		CoroutineManager 				m_coroutine_manager;
		// max 9 characters and 9 patterns for now

		public AudioSource				_reader_audio_source;
		AUTextFxManager					_text_fx_manager;

		/// <summary>
		/// Set when any touch reports Canceled and cleared when a touch with fingerId 0 is seen;
		/// while set, Update ignores touches.
		/// </summary>
		bool                            _touchWasCancelled;

		CoroutineManager                _coroutine_manager;

		GameObject						_3_pg17_kid_g_eyeb;
		GameObject						_4_pg17_kid_f_eyeb;
		GameObject						_5_pg17_kid_e_eyeb;
		GameObject						_6_pg17_kid_d_eyeb;
		GameObject						_7_pg17_kid_c_eyeb;
		GameObject						_8_pg17_kid_b_eyeb;
		GameObject						_9_pg17_kid_a_eyeb;
		GameObject						_10_pg17_winger_eyeb;

		GameObject _hint1;
		GameObject _hint2;
		GameObject _hint3;
		GameObject _hand1;
		GameObject _hand2;
		GameObject _hand3;

		/// <summary>
		/// True while input was held on the previous frame, so DetermineHintsStatus can act once on
		/// each press and once on each release.
		/// </summary>
		bool isEligibleToResetTimer;

		GameObject mask; 

		private AudioSource _clapSFX;
	        
		/// <summary>
		/// Per-character time of the last pattern change, used by CheckState to allow at most one
		/// change per 0.1 s for each character.
		/// </summary>
		private float[] m_last_pajama_updated_time = new float[9];

		void Awake()
		{
			m_coroutine_manager = new CoroutineManager( this );

			// Character objects are found by name with suffixes 1 to 9; list index i is character
			// i+1 throughout the class.
			for ( int i = 0; i < m_num_of_characters; ++i )
			{
				m_character_gos.Add( GameObject.Find( "3_pajamagame_character" + ( i + 1 ).ToString() ) );
				m_character_layers.Add( m_character_gos[ i ].GetComponent<AULayer>() );
			}

			// load the pajama material first
			AUAssetLoader.LoadResources(
				m_coroutine_manager,
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"DalviZaCrazyHairDay_PajamaMatchingGame_mat", 
				(System.Action<Object>) ( ( UnityEngine.Object val ) =>
				{
					m_pajama_material = val as UnityEngine.Material;
				})
			);
			
			// assets load for the character and its corresponding
			// textures
			for ( int i = 0; i < m_num_of_characters; ++i )
			{
				AUAssetLoader.LoadResources(
					m_coroutine_manager,
					PageManager.Instance.ResourceAssetBundleURL,
					1,
					"pg17_pajama0" + ( i+1 ).ToString() + "_char", 
					(System.Action<Object>) ( ( UnityEngine.Object val ) =>
					{
						m_character_textures.Add( val as UnityEngine.Texture2D );
					})
				);

				AUAssetLoader.LoadResources(
					m_coroutine_manager,
					PageManager.Instance.ResourceAssetBundleURL,
					1,
					"pg17_pajama0" + ( i+1 ).ToString() + "_mask", 
					(System.Action<Object>) ( ( UnityEngine.Object val ) =>
					{
						m_character_masks.Add( val as UnityEngine.Texture2D );
					})
				);
			}
			
			// load the textures
			for ( int i = 0; i < m_num_of_patterns; ++i )
			{
				AUAssetLoader.LoadResources(
					m_coroutine_manager,
					PageManager.Instance.ResourceAssetBundleURL,
					1,
					"pg17_pajama0" + ( i + 1 ).ToString() + "_texture", 
					(System.Action<Object>) ( ( UnityEngine.Object val ) =>
					{
						m_pajama_textures.Add( val as UnityEngine.Texture2D );
						// Reads the digit after "pg17_pajama0" (12 characters), e.g.
						// "pg17_pajama03_texture" gives 3, so character 3 (index 2) starts on
						// pattern 3 whatever order the loads finish in. Only one digit is read,
						// which limits this to patterns 1 to 9.
						int sub_index = int.Parse( m_pajama_textures[ m_pajama_textures.Count - 1 ].name.Substring( 12, 1 ) );
						m_character_pattern_index[ sub_index-1 ] = m_pajama_textures.Count - 1;

						// Init runs once, when the ninth pattern arrives, and it also reads the
						// material, character textures and masks, so those loads must have
						// completed by then.
						if ( m_pajama_textures.Count == m_num_of_patterns )
						{
							Init();
						}
					})
				);
			}

			_3_pg17_kid_g_eyeb = GameObject.Find("_3_pg17_kid_g_eyeb");
			_4_pg17_kid_f_eyeb = GameObject.Find("_4_pg17_kid_f_eyeb"); 
			_5_pg17_kid_e_eyeb = GameObject.Find("_5_pg17_kid_e_eyeb"); 
			_6_pg17_kid_d_eyeb = GameObject.Find("_6_pg17_kid_d_eyeb"); 
			_7_pg17_kid_c_eyeb = GameObject.Find("_7_pg17_kid_c_eyeb"); 
			_8_pg17_kid_b_eyeb = GameObject.Find("_8_pg17_kid_b_eyeb"); 
			_9_pg17_kid_a_eyeb = GameObject.Find("_9_pg17_kid_a_eyeb"); 
			_10_pg17_winger_eyeb = GameObject.Find("_10_pg17_winger_eyeb");

			mask = GameObject.Find("_3_pg17_Mask");
		}
		
		/// <summary>
		/// Gives each character its cloned material with the textures from Awake, then finds the
		/// text effect and loads the reader audio for page 17. When that audio load reports back,
		/// the callback loads the audio into effect 0 and plays it.
		/// </summary>
		void Init()
		{
			for ( int i = 0; i < m_num_of_characters; ++i )
			{
				MeshRenderer meshRenderer = m_character_gos[ i ].GetComponent<MeshRenderer>();

					meshRenderer.material = new Material( m_pajama_material );
					meshRenderer.material.SetTexture( "_MainTex", m_character_textures[ i ] );
					meshRenderer.material.SetTexture( "_MaskTex", m_character_masks[ i ] );
					meshRenderer.material.SetTexture( "_PatternTex", m_pajama_textures[ m_character_pattern_index[ i ] ] );
					
					// The texture size ratio is passed to the shader; e.g. a 1024-wide character
					// over a 512-wide pattern gives 2.
					float multiply_x = ( float )m_character_textures[ i ].width / m_pajama_textures[ m_character_pattern_index[ i ] ].width;
					float multiply_y = ( float )m_character_textures[ i ].height / m_pajama_textures[ m_character_pattern_index[ i ] ].height;

					meshRenderer.material.SetFloat( "_multiply_x", multiply_x );
					meshRenderer.material.SetFloat( "_multiply_y", multiply_y );
			}
			_text_fx_manager = GameObject.Find( "Pg17_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent(typeof(AUTextFxManager)) as AUTextFxManager ;
			AUTextFxWord tw = GameObject.Find("Pg17_Text_In_Effect").GetComponent<AUTextFxWord>();
			string audioFile = tw.m_textAudioFilename;
			PersonalizationData pd = PersonalizationData.Instance;
			bool finished = pd.LoadReaderAudio(17, audioFile, _reader_audio_source, (bool received_reader_audio)=> 
			{
				_text_fx_manager.LoadAudio(0 , false, received_reader_audio);
				_text_fx_manager.PlayEffect(0, 0.5f, 1.0f);
			});
		}

		/// <summary>
		/// Converts a UV coordinate into a pixel of the mask's main texture and returns that
		/// pixel's colour; e.g. UV (0.5, 0.25) on a 512×256 texture reads pixel (256, 64). The null
		/// checks only log, and the lookup proceeds afterwards regardless.
		/// </summary>
		private Color GetTappedColor( Vector2 pixelUV )
		{
			if ( mask.renderer == null )
			{
				Debug.Log ( "GetTappedColor : mask.renderer is null" );
			}
			else if ( mask.renderer.material == null )
			{
				Debug.Log ( "GetTappedColor : mask.renderer.material is null" );
			}
			else if ( mask.renderer.material.mainTexture == null )
			{
				Debug.Log ( "GetTappedColor : mask.renderer.material.mainTexture is null" );
			}
			var texture = mask.renderer.material.mainTexture as Texture2D;
			pixelUV.x *= texture.width;
			pixelUV.y *= texture.height;
			return texture.GetPixel( ( int )pixelUV.x, ( int )pixelUV.y );
		}

		void Update ()
		{
			// The hint timer is evaluated every frame, before touches are handled.
			DetermineHintsStatus();

			foreach ( Touch touch in Input.touches )
			{
				if( touch.fingerId == 0 )
					_touchWasCancelled = false;
				
				if( touch.phase == TouchPhase.Canceled )
					_touchWasCancelled = true;
				
				// Returning here skips the remaining touches this frame as well.
				if( _touchWasCancelled )
					return;
				
				// Began, Moved and Stationary phases all reach the raycast every frame, so a held
				// finger keeps cycling a pattern, limited by the 0.1 s check in CheckState.
				if ( touch.phase != TouchPhase.Canceled && touch.phase != TouchPhase.Ended )
				{
					Vector3 pos = new Vector3( touch.position.x, touch.position.y, 0.0f );
					updateTouchEvent( pos );
				}
			}
		}

		/// <summary>
		/// Casts a ray from the screen point and, if it hits the mask object, maps the colour under
		/// the touch to a character index. Fully transparent pixels and colours outside the table
		/// are ignored.
		/// </summary>
		void updateTouchEvent( Vector3 pos )
		{
			// Register the touch a touch only if the touch is on the Pixel color layer.
			{
				RaycastHit hit;
				// Convert to world coord
				UnityEngine.Ray ray = Camera.main.ScreenPointToRay( pos );
					
				Physics.Raycast(
					ray,
					out hit
				);

				if ( hit.collider != null )
				{
					// hit.textureCoord is only meaningful when the hit collider is a MeshCollider.
					if ( hit.collider.gameObject.name == "_3_pg17_Mask" )
					{
						Color tColor = GetTappedColor( hit.textureCoord );
						if ( tColor.a == 0.0f )
						{
							return;
						}
						// The table uses channel levels of 100/255 or 200/255, each within ±0.001,
						// with the other channels exactly 0: R→0, G→1, B→2, R+B→3, G+B→4, R+G→5,
						// then at 200 R→6, G→7, B→8. For example, a pixel of (100, 0, 100) selects
						// character 3.
						if ( tColor.r > ( ( 100.0f/255.0f ) - 0.001 ) && tColor.r < ( ( 100.0f/255.0f ) + 0.001 ) && tColor.g == 0.0f && tColor.b == 0.0f )
						{
							CheckState( 0 );
						}
						else if ( tColor.g > ( ( 100.0f/255.0f ) - 0.001 ) && tColor.g < ( ( 100.0f/255.0f ) + 0.001 ) && tColor.r == 0.0f && tColor.b == 0.0f )
						{
							CheckState( 1 );
						}
						else if ( tColor.b > ( ( 100.0f/255.0f ) - 0.001 ) && tColor.b < ( ( 100.0f/255.0f ) + 0.001 ) && tColor.r == 0.0f && tColor.g == 0.0f )
						{
							CheckState( 2 );
						}
						else if ( tColor.r > ( ( 100.0f/255.0f ) - 0.001 ) && tColor.r < ( ( 100.0f/255.0f ) + 0.001 ) && tColor.g == 0.0f && tColor.b > ( ( 100.0f/255.0f ) - 0.001f ) && tColor.b < ( ( 100.0f/255.0f ) + 0.001f ) )
						{
							CheckState( 3 );
						}
						else if ( tColor.g > ( ( 100.0f/255.0f ) - 0.001 ) && tColor.g < ( ( 100.0f/255.0f ) + 0.001 ) && tColor.r == 0.0f && tColor.b > ( ( 100.0f/255.0f ) - 0.001f ) && tColor.b < ( ( 100.0f/255.0f ) + 0.001f ) )
						{
							CheckState( 4 );
						}
						else if ( tColor.r > ( ( 100.0f/255.0f ) - 0.001 ) && tColor.r < ( ( 100.0f/255.0f ) + 0.001 ) && tColor.b == 0.0f && tColor.g > ( ( 100.0f/255.0f ) - 0.001f ) && tColor.g < ( ( 100.0f/255.0f ) + 0.001f ) )
						{
							CheckState( 5 );
						}
						else if ( tColor.r > ( ( 200.0f/255.0f ) - 0.001 ) && tColor.r < ( ( 200.0f/255.0f ) + 0.001 ) && tColor.g == 0.0f && tColor.b == 0.0f )
						{
							CheckState( 6 );
						}
						else if ( tColor.g > ( ( 200.0f/255.0f ) - 0.001 ) && tColor.g < ( ( 200.0f/255.0f ) + 0.001 ) && tColor.r == 0.0f && tColor.b == 0.0f )
						{
							CheckState( 7 );
						}
						else if ( tColor.b > ( ( 200.0f/255.0f ) - 0.001 ) && tColor.b < ( ( 200.0f/255.0f ) + 0.001 ) && tColor.g == 0.0f && tColor.r == 0.0f )
						{
							CheckState( 8 );
						}
					}
				}
			}
		}

		/// <summary>
		/// If more than 0.1 s has passed since this character last changed, advances it to the next
		/// pattern position, updates its shader texture and ratios, and then tests whether all nine
		/// entries are equal.
		/// </summary>
		private void CheckState( int i )
		{
			bool determineDiff = false;
			bool win = true;

			if ( Time.realtimeSinceStartup - m_last_pajama_updated_time[ i ] > 0.1f )
			{
				m_last_pajama_updated_time[ i ] = Time.realtimeSinceStartup;
	
				determineDiff = true;
	
				// Wraps around, e.g. position 8 becomes 0, so the patterns cycle in load order,
				// not by pattern number.
				m_character_pattern_index[ i ] = ( m_character_pattern_index[ i ] + 1 ) % m_num_of_patterns;
	
				MeshRenderer meshRenderer = m_character_gos[ i ].GetComponent<MeshRenderer>();
				meshRenderer.material.SetTexture( "_PatternTex", m_pajama_textures[ m_character_pattern_index[ i ] ] );
					
				float multiply_x = ( float )m_character_textures[ i ].width / m_pajama_textures[ m_character_pattern_index[ i ] ].width;
				float multiply_y = ( float )m_character_textures[ i ].height / m_pajama_textures[ m_character_pattern_index[ i ] ].height;

				meshRenderer.material.SetFloat( "_multiply_x", multiply_x );
				meshRenderer.material.SetFloat( "_multiply_y", multiply_y );
	
				if ( determineDiff ) {
					int first_sub_index = m_character_pattern_index[ 0 ];
					// Checks the whole fixed array of 9. On the first mismatch, any pending win
					// sound is cancelled and win audio already playing is stopped.
					for ( int j = 1; j < m_character_pattern_index.Length; ++j ) 
					{	
						if ( m_character_pattern_index[ j ] != first_sub_index ) {
							win = false;
							StopCoroutine( "playWinAudio" ); 
							if(GameObject.Find("3_pajamagame_win_audio").GetComponent<AudioSource>().isPlaying)
								GameObject.Find("3_pajamagame_win_audio").GetComponent<AudioSource>().Stop();
							break;
						}
					}
					if ( win ) {
						// The string form is used so that the StopCoroutine("playWinAudio") above
						// can cancel it.
						StartCoroutine( "playWinAudio" );
					}
				}
			}
		}

		/// <summary>
		/// Waits 0.14 s and then plays the AudioSource found on the win audio object.
		/// </summary>
		IEnumerator playWinAudio()
	        {
	            yield return new WaitForSeconds(0.14f);
		    Debug.Log("Its a win");
		    GameObject.Find("3_pajamagame_win_audio").GetComponent<AudioSource>().Play();
	        }

		/// <summary>
		/// Seeding the timestamps with the current time means no character can change within the
		/// first 0.1 s.
		/// </summary>
		void Start () 
		{
			for ( int i = 0; i < m_last_pajama_updated_time.Length; i++ )
			{
				m_last_pajama_updated_time[ i ] = Time.realtimeSinceStartup;
			}
			StartCoroutine ( PlayAnimAtRandomTime( _3_pg17_kid_g_eyeb.GetComponent< AUAnimations >() ) ) ;
			StartCoroutine ( PlayAnimAtRandomTime( _4_pg17_kid_f_eyeb.GetComponent< AUAnimations >() ) ) ; 
			StartCoroutine ( PlayAnimAtRandomTime( _5_pg17_kid_e_eyeb.GetComponent< AUAnimations >() ) ) ; 
			StartCoroutine ( PlayAnimAtRandomTime( _6_pg17_kid_d_eyeb.GetComponent< AUAnimations >() ) ) ; 
			StartCoroutine ( PlayAnimAtRandomTime( _7_pg17_kid_c_eyeb.GetComponent< AUAnimations >() ) ) ; 
			StartCoroutine ( PlayAnimAtRandomTime( _8_pg17_kid_b_eyeb.GetComponent< AUAnimations >() ) ) ; 
			StartCoroutine ( PlayAnimAtRandomTime( _9_pg17_kid_a_eyeb.GetComponent< AUAnimations >() ) ) ; 
			StartCoroutine ( PlayAnimAtRandomTime( _10_pg17_winger_eyeb.GetComponent< AUAnimations >() ) ) ; 

			// Adds a new AudioSource to the win audio object, whose clip is set when the clapping
			// clip finishes loading.
			_clapSFX = GameObject.Find("3_pajamagame_win_audio").AddComponent<AudioSource>();
			AUAssetLoader.LoadResources(
				new CoroutineManager(this),
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"pg17_crazy_sfx_clapping", 
				(System.Action<Object>) ( ( UnityEngine.Object val ) =>
				{
					_clapSFX.clip = val as AudioClip;
				})
			);

			_hint1 = GameObject.Find("_11_pg17_hint1");
			_hand1 = GameObject.Find("_12_pg17_hand1");

			_hint2 = GameObject.Find("_13_pg17_hint2");
			_hand2 = GameObject.Find("_14_pg17_hand2");

			_hint3 = GameObject.Find("_15_pg17_hint3");
			_hand3 = GameObject.Find("_16_pg17_hand3");

			// Hints and hands start invisible; StartHintsAnimation reveals them after the initial
			// delay.
			_hint1.GetComponent<AULayer>().opacity =  0.0f;
			_hint2.GetComponent<AULayer>().opacity =  0.0f;
			_hint3.GetComponent<AULayer>().opacity =  0.0f;

			_hand1.GetComponent<AULayer>().opacity =  0.0f;
			_hand2.GetComponent<AULayer>().opacity =  0.0f;
			_hand3.GetComponent<AULayer>().opacity =  0.0f;

			StartCoroutine( "StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay );
		}

		/// <summary>
		/// After the wait, and only if hints are enabled, starts glowing all three hints and one
		/// randomly chosen hand, then schedules HaltHintsAnimation. If hints are disabled, the
		/// cycle stops here until DetermineHintsStatus restarts it.
		/// </summary>
		IEnumerator StartHintsAnimation( float sec )
		{
			yield return new WaitForSeconds( sec );
			if( PersonalizationData.Instance.IsHintsEnabled )
			{
				_hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;

				_hint2.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;

				_hint3.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint3.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand3.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;

				var hands = new List<GameObject>();

				_hint1.renderer.enabled = true;
				_hint1.GetComponent<GlowSprite>().StartAnimation();
				hands.Add( _hand1 );

				_hint2.renderer.enabled = true;
				_hint2.GetComponent<GlowSprite>().StartAnimation();
				hands.Add( _hand2 );

				_hint3.renderer.enabled = true;
				_hint3.GetComponent<GlowSprite>().StartAnimation();
				hands.Add( _hand3 );

				// Integer Random.Range excludes the upper bound, so this picks 0, 1 or 2.
				var index = Random.Range( 0, hands.Count );
				hands[index].renderer.enabled = true;
				hands[index].GetComponent<GlowSprite>().StartAnimation();

				// The hide delay is hint1's fade-in plus fade-out time; all three hints share
				// these durations.
				StartCoroutine( "HaltHintsAnimation",  _hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration );
				hands.Clear();
				hands = null;
			}
		}

		void HideHints()
		{
			_hint1.renderer.enabled = false;
			_hand1.renderer.enabled = false;
			_hint2.renderer.enabled = false;
			_hand2.renderer.enabled = false;
			_hint3.renderer.enabled = false;
			_hand3.renderer.enabled = false;
		}

		/// <summary>
		/// Hides everything, then restarts the cycle after IntervalInHintsDisplay, so hints repeat
		/// for as long as they remain enabled.
		/// </summary>
		IEnumerator HaltHintsAnimation( float sec )
		{
			yield return new WaitForSeconds( sec );
			HideHints();
			StartCoroutine( "StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay );
		}

		/// <summary>
		/// On the frame input is first held, cancels the hint cycle and hides the hints. On the
		/// frame it is released, restarts the cycle with the regular interval, so hints reappear
		/// only after a period without input.
		/// </summary>
		void DetermineHintsStatus()
		{
			if ( Input.anyKey )
			{
				if( !isEligibleToResetTimer )
				{
					StopCoroutine( "StartHintsAnimation" );
					StopCoroutine( "HaltHintsAnimation" );
					HideHints();
				}
				isEligibleToResetTimer = true;
			}
			else
			{
				if( isEligibleToResetTimer )
				{
					isEligibleToResetTimer = false;
					StopCoroutine( "StartHintsAnimation" );
					StopCoroutine( "HaltHintsAnimation" );
					StartCoroutine( "StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay );
				}
			}
		}
	
		public bool OnLayerTouchBegan( AULayer layer, AUTouchEvent evt )
		{
			return false;
		}
		
		public bool OnLayerTouchMoved( AULayer layer, AUTouchEvent evt )
		{
			return false;
		}
	
		public bool OnLayerTouchEnded( AULayer layer, AUTouchEvent evt )
		{
			return false;
		}
	
		public void OnLayerTouchCanceled( AULayer layer, AUTouchEvent evt )
		{

		}

		public void OnSceneWillChange(AUScene scene)
		{
			// Stops the narration so it does not continue after leaving the page.
			_text_fx_manager.StopVoice();
		}
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
		}
		
		public void OnSceneReadyForChange(AUScene scene)
		{
		}

		public void OnBasicAnimEnded( AUBasicAnim anim )
		{
		}
		
		public void OnButtonDown( AUButton button )
		{

		}
		
		public void OnButtonUp( AUButton button )
		{
		}
	
		/// <summary>
		/// A right swipe goes to the previous page and a left swipe to the next.
		/// </summary>
		public void OnRightSwipe()
		{
			Debug.Log("call OnRightSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
		}
		
		public void OnLeftSwipe()
		{
			Debug.Log("call OnLeftSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.NextPage();
		}
		
		public void OnDownSwipe()
		{
			Debug.Log("call OnDownSwipe");
		}
		
		public void OnUpSwipe()
		{
			Debug.Log("call OnUpSwipe");
		}

        /// <summary>
        /// Re-arms the random wait after each eye animation, looping for as long as this component
        /// receives the animation-ended callback.
        /// </summary>
        public void OnAnimationEnded(AUAnimations anim)
        {
            StartCoroutine(PlayAnimAtRandomTime(anim));
        }
		private IEnumerator PlayAnimAtRandomTime( AUAnimations anim )
		{
			// With int arguments the maximum is exclusive, so the wait is 1, 2 or 3 whole seconds.
			float time = Random.Range( 1, 4 );
			yield return new WaitForSeconds( time );
			anim.PlayDefault();
		}

		// Must clean up all _textures that was never released since we used UnityEngine.Texture for temporary assignment
		void OnDestroy()
		{
			// Only drops this component's references to the loaded assets, objects and managers;
			// nothing is explicitly destroyed here.
			m_pajama_material = null;

			for ( int i = 0; i < m_pajama_textures.Count; ++i )
			{
				m_pajama_textures[ i ] = null ;
			}
			m_pajama_textures = null;
			for ( int i = 0; i < m_character_textures.Count; ++i )
			{
				m_character_textures[ i ] = null ;
			}
			m_character_textures = null;
			for ( int i = 0; i < m_character_masks.Count; ++i )
			{
				m_character_masks[ i ] = null ;
			}
			m_character_masks = null;

			for ( int i = 0; i < m_character_gos.Count; ++i )
			{
				m_character_gos[ i ] = null ;
			}
			m_character_gos = null;

			for ( int i = 0; i < m_character_layers.Count; ++i )
			{
				m_character_layers[ i ] = null;
			}
			m_character_layers = null;

			m_coroutine_manager = null;
			_reader_audio_source = null;
			_text_fx_manager = null;
			_coroutine_manager = null;
			_3_pg17_kid_g_eyeb = null;
			_4_pg17_kid_f_eyeb = null;
			_5_pg17_kid_e_eyeb = null;
			_6_pg17_kid_d_eyeb = null;
			_7_pg17_kid_c_eyeb = null;
			_8_pg17_kid_b_eyeb = null;
			_9_pg17_kid_a_eyeb = null;
			_10_pg17_winger_eyeb = null;

			_hint1 = null;
			_hint2 = null;
			_hint3 = null;
			_hand1 = null;
			_hand2 = null;
			_hand3 = null;

			mask = null;
			_clapSFX = null;
		}
	}
}
