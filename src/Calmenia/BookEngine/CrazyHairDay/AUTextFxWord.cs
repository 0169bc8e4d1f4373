/*
 * Highlights the words of an effect's text in time with its voice-over, and plays a word's own
 * audio when that word is touched. The EffectManager on the same object calls the TextFxListener
 * methods: TextFxLoadAudio fetches the voice clip, TextFxStarted splits the sync data into timed
 * word chunks mapped to letter ranges of the render mesh, and TextFxStopped builds per-word touch
 * bounds from the letter meshes. Play starts the voice, and LateUpdate then walks the chunks by
 * elapsed time, recolouring four vertices per letter. m_state is shared by the touch path and the
 * playback path, and touches act only while the state is idle and no word is highlighted. In
 * customized mode the whole text is highlighted for the clip's length instead of word by word.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
	[System.Serializable]
	public class AUTextFxWord: MonoBehaviour, TextFxListener
	{
		public enum states { stateIdle, 
							 statePaused, 
							 statePlayingText,
							 statePlayingWord};
		
		/// <summary>
		/// One word of the sync data: its text, its start and end in seconds from the voice start,
		/// and the inclusive range of letters it covers.
		/// </summary>
		public struct textChunk
		{
			public int index;
			public string word;
			public float t_begin;
			public float t_end;
			
			/// <summary>
			/// Letter indices into the render mesh, inclusive on both ends, filled in by
			/// InitTextWord after parsing.
			/// </summary>
			public int start_letter_index;
			public int end_letter_index;
		};
		
		private bool m_is_touchable;
		public bool IsTouchable
		{
			get{ return m_is_touchable; }
			set{ m_is_touchable = value; }
		}
		
		/// <summary>
		/// Depth given to touch points so they can fall inside the letter bounds; it holds the
		/// first vertex z of the last letter seen by SetTextWordMeshes.
		/// </summary>
		float m_mesh_z;

		public Color m_lowlight_color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		public Color m_highlight_color = new Color(1.0f, 0.0f, 0.0f, 1.0f);
		
		Mesh m_render_mesh;
		bool m_configured = false;
		bool m_touching = false;
		bool m_is_loaded_from_file;
		public bool IsLoadedFromFile
		{
			get{ return m_is_loaded_from_file; }
			set{ m_is_loaded_from_file = value; }
		}
		bool m_is_customized;
		public bool IsCustomized
		{
			get{ return m_is_customized; }
			set{ m_is_customized = value; }
		}
		
		public states m_state = states.stateIdle;
		public AudioSource m_audioSource;
		[SerializeField] private AUTextWordListener m_listener; public AUTextWordListener listener { get { return m_listener; } set { m_listener = value; } }

		
		public string m_textAudioFilename = "";
		public string m_wordAudioFilenamePrefix = "";
		float m_voAudioLength;
		AudioClip m_voAudio;
		/// <summary>
		/// True while a word or the whole text is in highlight colour; touches are ignored
		/// meanwhile.
		/// </summary>
		bool m_is_highlight_word;
		float m_voStartTime;
		
		//data for highlighted chunk
		float m_timeMarker;
		List<textChunk> m_text_chunks = new List<textChunk>();
		/// <summary>
		/// Chunk being highlighted; Play and Stop reset it to 0, and LateUpdate advances it.
		/// </summary>
		int m_hilightedChunkIdx;
		
		List<List<Mesh>> m_word_meshes = new List<List<Mesh>>();
		List<Bounds> m_word_bounds = new List<Bounds>();
		
		CoroutineManager m_coroutineManager;

		/// <summary>
		/// Each word's box is the union of its letter mesh bounds, so SetTextWordMeshes must set
		/// the letter bounds first. The large starting values are replaced by the first letter's
		/// corners.
		/// </summary>
		void CreateWordBounds()
		{
			m_word_bounds.Clear();
			
			for(int w_idx=0; w_idx<m_word_meshes.Count; w_idx++)
			{
				float min_x = 999999.0f;
				float max_x = -999999.0f;
				float min_y = 999999.0f;
				float max_y = -999999.0f;
				float min_z = 999999.0f;
				float max_z = -999999.0f;
				
				
				for(int l_idx=0; l_idx<m_word_meshes[w_idx].Count; l_idx++)
				{
					Vector3 l_pos_min = m_word_meshes[w_idx][l_idx].bounds.min;
					Vector3 l_pos_max = m_word_meshes[w_idx][l_idx].bounds.max;
					
					min_x = (min_x > l_pos_min.x) ? l_pos_min.x : min_x;
					max_x = (max_x < l_pos_max.x) ? l_pos_max.x : max_x;
					min_y = (min_y > l_pos_min.y) ? l_pos_min.y : min_y;
					max_y = (max_y < l_pos_max.y) ? l_pos_max.y : max_y;
					min_z = (min_z > l_pos_min.z) ? l_pos_min.z : min_z;
					max_z = (max_z < l_pos_max.z) ? l_pos_max.z : max_z;
				}
				
				m_word_bounds.Add(new Bounds(
					new Vector3((min_x + max_x)/2.0f, (min_y+max_y)/2.0f, (min_z+max_z)/2.0f),
					new Vector3(max_x - min_x, max_y - min_y, max_z - min_z)));
			}
		}
		
		/// <summary>
		/// Returns the first word whose box contains the point, or -1; where boxes overlap, the
		/// lower index wins.
		/// </summary>
		int GetTouchWordIndex(Vector3 pos)
		{
			for(int i=0; i<m_word_meshes.Count; i++)
			{
				if(m_word_bounds[i].Contains(pos))
				{
					return i;
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Changes only red, green and blue, so the opacity kept in alpha stays. Each letter is a
		/// quad of four vertices, so letters 2 to 4 are vertices 8 to 19; a negative index
		/// recolours every vertex.
		/// </summary>
		void SetLowLightColor(int word_index)
		{
			Color[] colors = m_render_mesh.colors;
			
			if(word_index >= 0)
			{
				for(int i=4*m_text_chunks[word_index].start_letter_index;
				    i<4*(m_text_chunks[word_index].end_letter_index+1);
				    i++)
				{
					colors[i].r = m_lowlight_color.r;
					colors[i].g = m_lowlight_color.g;
					colors[i].b = m_lowlight_color.b;
				}
			}
			else
			{
				for(int i=0; i<colors.Length; i++)
				{
					colors[i].r = m_lowlight_color.r;
					colors[i].g = m_lowlight_color.g;
					colors[i].b = m_lowlight_color.b;
				}
			}
			
			m_render_mesh.colors = colors;
			
			m_is_highlight_word = false;
		}
		
		void SetHighLightColor(int word_index)
		{
			Color[] colors = m_render_mesh.colors;
			
			if(word_index >= 0)
			{
				for(int i=4*m_text_chunks[word_index].start_letter_index;
				    i<4*(m_text_chunks[word_index].end_letter_index+1);
				    i++)
				{
					colors[i].r = m_highlight_color.r;
					colors[i].g = m_highlight_color.g;
					colors[i].b = m_highlight_color.b;
				}
			}
			else
			{
				for(int i=0; i<colors.Length; i++)
				{
					colors[i].r = m_highlight_color.r;
					colors[i].g = m_highlight_color.g;
					colors[i].b = m_highlight_color.b;
				}
			}
			
			m_render_mesh.colors = colors;
			
			m_is_highlight_word = true;
		}

		void ProcessTouchEvent(Vector3 pos)
		{
			// A word already lit, by playback or an earlier touch, blocks new touches until
			// LateUpdate restores the low colour.
			if(m_is_highlight_word)  return;
			
			int word_index = GetTouchWordIndex(pos);
			if(word_index != -1 && m_state == states.stateIdle)
			{
				if(!m_is_customized)
				{
					m_hilightedChunkIdx = word_index;
					
					// The word audio asset name is the prefix followed by the word as written in
					// the sync data. State and colour change only once a clip arrives, so a
					// missing clip leaves the word idle.
					string wordAudioFilename = m_wordAudioFilenamePrefix + m_text_chunks[m_hilightedChunkIdx].word;
					
					AUAssetLoader.LoadResources(m_coroutineManager, PageManager.Instance.ResourceAssetBundleURL, (int)AUAssetLoader.ResourceType.Audio, wordAudioFilename, delegate(UnityEngine.Object val){
						AudioClip clip = (AudioClip) val;
						if(clip != null)
						{
							m_state = states.statePlayingWord;
							
							SetHighLightColor(m_hilightedChunkIdx);
						
							m_audioSource.clip = clip;
							m_audioSource.Play();
						}
					});
				}
				else
				{
					// In customized mode there is no per-word audio, so a touch on any word plays
					// the whole text.
					Play ();
				}
			}
		}
		
		void Awake ()
		{
			m_coroutineManager = new CoroutineManager(this);
			m_touching = false;
			
			m_state = states.stateIdle;
			
			// Registering here makes the EffectManager's load, start, stop and voice calls reach
			// this component.
			EffectManager em = (EffectManager) GetComponent(typeof(EffectManager));
			if(em != null)
			{
				em.listener = this;
			}
		}

		/// <summary>
		/// From file, the clip arrives in a callback from the resource bundle, so it may still be
		/// null when Play runs; otherwise the clip already on the AudioSource is used. A null clip
		/// gives length 0.
		/// </summary>
		public void LoadAudio()
		{
			if(m_is_loaded_from_file)
			{
				AUAssetLoader.LoadResources(m_coroutineManager, PageManager.Instance.ResourceAssetBundleURL, (int)AUAssetLoader.ResourceType.Audio, m_textAudioFilename, delegate(UnityEngine.Object val){
					m_voAudio = (AudioClip) val;
					m_voAudioLength = (m_voAudio == null) ? 0.0f : m_voAudio.length;
				});
			}
			else
			{
				m_voAudio = m_audioSource.clip;
				m_voAudioLength = (m_voAudio == null) ? 0.0f : m_voAudio.length;
			}
		}

		public void Update ()
		{
			foreach(Touch touch in Input.touches)
			{
				if(touch.phase == TouchPhase.Began)
				{
					Vector3 pos = UnityEngine.Camera.main.ScreenToWorldPoint(touch.position);
					// The touch is converted with the main camera, and its z is replaced by the
					// letters' depth because the bounds test is three-dimensional.
					pos.z = m_mesh_z;
					
					ProcessTouchEvent(pos);
				}
			}
		}

		public void LateUpdate ()
		{
			if(m_configured)
			{
				if(m_state == states.statePlayingText)
				{
					float timer = Time.time - m_voStartTime;
					
					if(!m_is_customized)
					{
						if(m_hilightedChunkIdx < m_text_chunks.Count)
						{
							textChunk curChunk = m_text_chunks[m_hilightedChunkIdx];
							
							// At most one chunk moves per frame. With chunks at 0 to 0.4 s and 0.5
							// to 1.0 s, chunk 0 is lit at 0.3 s; at 0.45 s it is dimmed and the
							// index moves to 1, which stays dark until 0.5 s.
							if(timer >= curChunk.t_begin 
							   && timer < curChunk.t_end)
							{
								SetHighLightColor(m_hilightedChunkIdx);
							}
							else if(timer > curChunk.t_end || 
							        (timer == 0.0f && m_hilightedChunkIdx != 0))
							{
								SetLowLightColor(m_hilightedChunkIdx);
							
								m_hilightedChunkIdx ++;
							}
						}
						
						// Passing the last chunk ends playback even if the audio still runs, since
						// Stop(true) stops it.
						if(m_hilightedChunkIdx >= m_text_chunks.Count)
						{
							Stop (true);

							if(m_listener != null)
							{
								m_listener.voiceoverStopped();
							}
						}
					}
					else
					{
						// Customized text stays highlighted as a whole until the clip's length has
						// elapsed; a missing clip stops at once.
						if(timer >= m_voAudioLength)
						{
							Stop (true);

							if(m_listener != null)
							{
								m_listener.voiceoverStopped();
							}
						}
						else
						{
							SetHighLightColor(-1);
						}
					}
				}
				
				if(m_state == states.statePlayingWord)
				{
					// A touched word stays lit until its clip finishes; then the state returns to
					// idle and touches work again.
					if(!m_audioSource.isPlaying)
					{	
						if(!m_is_customized)
						{
							SetLowLightColor(m_hilightedChunkIdx);
						}
						else
						{
							SetLowLightColor(-1);
						}
						
						m_state = states.stateIdle;
					}
				}
			}
		}
		
		/*a text is already decomposed into letters and words, each letter is contained in a separated mesh;
		  the letters are grouped into the timed word chunks of the sync data so that each word can be highlighted*/
		public void InitTextWord(LetterSetup[] letters, string sync_data, Mesh render_mesh)
		{
			int word_index = 0;
			m_render_mesh = render_mesh;
			
			// The separator is a backslash followed by n, two characters, not a newline.
			string[] sep_string = {"\\n"};
			string[] sync_words = sync_data.Split(sep_string, StringSplitOptions.RemoveEmptyEntries);
			
			m_text_chunks.Clear();
			for(int i=0; i<sync_words.Length; i++)
			{
				// Each entry is "word begin end" in seconds, space separated; fewer than three
				// fields throws, and float.Parse uses the invariant culture.
				string[] word_and_time = sync_words[i].Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
				
				textChunk new_chunk = new textChunk();
				new_chunk.index = i;
				new_chunk.word = word_and_time[0];
				new_chunk.t_begin = float.Parse(word_and_time[1], System.Globalization.CultureInfo.InvariantCulture);
				new_chunk.t_end = float.Parse(word_and_time[2], System.Globalization.CultureInfo.InvariantCulture);
				
				m_text_chunks.Add(new_chunk);
			}
			
			int letter_begin_idx = 0;
			int letter_end_idx = letter_begin_idx;
			int v=0;
			
			// Consecutive letters with the same word index form one chunk, in order. Letters with
			// word indices 0,0,1,1,1 give chunk 0 letters 0 to 1 and chunk 1 letters 2 to 4. The
			// sync data needs at least as many entries as letter groups, or the list index throws.
			for(int i=0; i<letters.Length; i++)
			{
				if(word_index == letters[i].m_word_index)
				{
					letter_end_idx = letter_end_idx + 1;
				}
				else
				{
					textChunk curChunk = m_text_chunks[v];
					curChunk.start_letter_index = letter_begin_idx;
					curChunk.end_letter_index = letter_end_idx - 1;
					m_text_chunks[v] = curChunk;
					
					letter_begin_idx = letter_end_idx;
					letter_end_idx = letter_end_idx + 1;
					
					word_index = letters[i].m_word_index;
					v++;
				}
			}
			
			// The loop closes a word only when the next one begins, so the last word is closed
			// here.
			textChunk curChunk2 = m_text_chunks[v];
			curChunk2.start_letter_index = letter_begin_idx;
			curChunk2.end_letter_index = letter_end_idx - 1;
			m_text_chunks[v] = curChunk2;
			
			m_configured = true;
		}
		
		public void SetTextWordMeshes(LetterSetup[] letters)
		{
			int word_index = 0;
			List<Mesh> cur_word_meshes = new List<Mesh>();
			
			Vector3 offset = this.transform.localPosition;
			
			m_word_meshes.Clear();
			
			for(int i=0; i<letters.Length; i++)
			{
				Vector3[] verts = letters[i].m_mesh.vertices;
				
				m_mesh_z = verts[0].z;
				
				// Each letter's bounds are rebuilt from vertices 0 and 2 as opposite corners,
				// shifted by this object's local position, with a fixed depth of 0.2.
				letters[i].m_mesh.bounds = new Bounds(
				                               (verts[0] + verts[2])*0.5f + offset,
				                               new Vector3(Mathf.Abs(verts[2].x - verts[0].x),
				                                                  Mathf.Abs(verts[2].y - verts[0].y),
				                                                  0.2f));
				
				// Letters are grouped exactly as in InitTextWord, so word i here matches chunk i.
				if(word_index == letters[i].m_word_index)
				{
					cur_word_meshes.Add(letters[i].m_mesh);
				}
				else
				{
					m_word_meshes.Add(cur_word_meshes);
					
					word_index = letters[i].m_word_index;
					
					cur_word_meshes = new List<Mesh>();
					cur_word_meshes.Add(letters[i].m_mesh);
				}
			}
			
			m_word_meshes.Add(cur_word_meshes);
			
			CreateWordBounds();
		}
		
		public void Play ()
		{
			// A second call while the text plays does nothing; from idle or paused it restarts at
			// the first chunk.
			if(m_state != states.statePlayingText)
			{
				m_state = states.statePlayingText;
				m_hilightedChunkIdx = 0;
	
				if(m_audioSource.clip != m_voAudio)
				{
					m_audioSource.clip = m_voAudio;
				}
				
				// The start time is taken only when the source starts here; if it was already
				// playing, the earlier start time stays.
				if(!m_audioSource.isPlaying)		
				{
					m_audioSource.Play();
					m_voStartTime = Time.time;
					m_state = states.statePlayingText;
					
					if(m_is_customized)
					{
						SetHighLightColor(-1);
					}
				}
					
				if(m_listener != null)
				{
					m_listener.voiceoverStarted();
				}
			}
		}
		
		public void Pause ()
		{
			// Stopping rather than pausing the source means the next Play starts the voice from
			// its beginning. Paused is not idle, so touches and LateUpdate do nothing meanwhile.
			m_audioSource.Stop();
			m_state = states.statePaused;
		}
		
		public void Stop(bool stopAudio)
		{	
			if(stopAudio)
			{
				m_audioSource.Stop();

				if(m_listener != null)
				{
					m_listener.voiceoverStopped();
				}
			}
			
			// Only the current chunk can be lit, so it alone is dimmed; an index past the end
			// means LateUpdate already dimmed every chunk.
			if(!m_is_customized)
			{
				if(m_hilightedChunkIdx < m_text_chunks.Count)
				{
					SetLowLightColor(m_hilightedChunkIdx);
				}
			}
			else
			{
				SetLowLightColor(-1);
			}
			
			m_hilightedChunkIdx = 0;
			m_timeMarker = Time.time;
			
			m_state = states.stateIdle;
		}
		
		public bool IsFinished()
		{
			// Paused counts as not finished.
			if(m_state == states.stateIdle)
			{
				return true;
			}
			
			return false;
		}

		#region TextFxListener implementation

		public void TextFxLoadAudio (EffectManager effect, bool is_loaded_from_file, bool is_customized)
		{
			IsLoadedFromFile = is_loaded_from_file;
			IsCustomized = is_customized;
			LoadAudio();
		}

		/// <summary>
		/// Chunks are rebuilt from the effect's letters and sync data each time the effect starts.
		/// </summary>
		public void TextFxStarted (EffectManager effect)
		{
			InitTextWord(effect.m_letters, effect.m_sync_data, effect.m_mesh);
		}

		/// <summary>
		/// Touch bounds are built when the effect stops, from the letter meshes as they are then.
		/// </summary>
		public void TextFxStopped (EffectManager effect)
		{
			SetTextWordMeshes(effect.m_letters);
		}

		public void TextFxStopVoice (EffectManager effect)
		{
			Stop(true);
		}

		public void TextFxStartVoice (EffectManager effect)
		{
			Play();
		}

		#endregion
	}
}
