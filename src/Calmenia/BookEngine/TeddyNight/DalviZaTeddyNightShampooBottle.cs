using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	public class DalviZaTeddyNightShampooBottle : MonoBehaviour, AUAnimationsListener, AUTouchListener
	{
		/// <summary>
		/// Bubbles are shared with DalviZaTeddyNightPage9 through the static fields. Holding the
		/// bottle emits bubbles and disables the page's tap, duck and drag interactions, and
		/// popping the last bubble turns them back on. A single instance of the pop prefab is
		/// reused for every pop effect.
		/// </summary>
		public GameObject m_bubblePop_prefab;
		public GameObject m_bubble_prefab;
		private AudioSource m_bloop_audio_source; 
		private AudioSource m_burst_audio_source;
		private GameObject m_bubble_pop;
		public static bool mIsInteractivtyEnabled = true;
		/// <summary>
		/// This counts bubbles alive on screen. Page 9 reads it to decide when dragging and
		/// interaction may come back.
		/// </summary>
		public static int m_bubbleCount;
		private GameObject[] m_allBubbles;
		
		void Start()
		{
			m_bubbleCount = 0;
			m_isEnabled = true;
			
			// The array has 50 slots to match emitBubble's limit of 50 live bubbles.
			m_allBubbles = new GameObject[50];
			
			m_bubble_pop = Instantiate(m_bubblePop_prefab) as GameObject;
			m_bubble_pop.transform.parent = GameObject.Find ("Scene").transform;
			m_bloop_audio_source = GetComponent<AudioSource>();
			m_burst_audio_source = (AudioSource)m_bubble_pop.GetComponent("AudioSource");
		}
		
		void Update()
		{
		}
		
		private bool m_isEnabled;
		
		public bool isEnabled
		{
			get
			{
				return m_isEnabled;
			}
			set
			{
				m_isEnabled = value;
			}
		}
		
		private void emitBubble() 
		{
			
			// Once 50 bubbles are alive no more are created and the bloop sound stops, but the
			// repeating call keeps running until the touch ends.
			if(m_bubbleCount > 49)
			{
				m_bloop_audio_source.Stop();
				return;
			}
			if(m_bubbleCount <= 0)
			{
				isEnabled = true;
			}
			m_bloop_audio_source.Play();
			// Each bubble is given a random first vector with x between 0 and 5 and y between -5
			// and 0, and a sprite name built from "bubble" and a random number. It starts at the
			// same fixed spot near the bottle.
			float rand = Random.value;
			float rand1 = Random.value;
			rand = rand * 5;
			rand1 = rand1 * -5;
			int r = (int)(Random.value * 3) + 1;
			GameObject m_bubble = Instantiate(m_bubble_prefab) as GameObject;
			m_bubble.transform.parent = GameObject.Find ("Scene").transform;
			DalviZaTeddyNightBubble em = m_bubble.GetComponent<DalviZaTeddyNightBubble>();
			em.initWithParams(new Vector2(rand, rand1), new Vector2(0f, 0f), "bubble" + r, this);
			m_bubble.transform.localPosition = new Vector3(145.0f, 670.0f, -995f);
			// The slot index is the count before the increment, and that count is at most 49 after
			// the check above.
			m_allBubbles[m_bubbleCount] = m_bubble;
			m_bubbleCount++;
		}
		
		public void popBubble (GameObject bubble) 
		{
			Vector3 popPosition = bubble.transform.localPosition;
			m_bubble_pop.transform.localPosition = popPosition;
			m_bubble_pop.renderer.enabled = true;
			m_bubble_pop.GetComponent < AUAnimations > ().PlayDefault(AUAnimations.AnimationType.Once);
			
			// When the count reaches zero, interaction, stopSignal and dragging of the boat and
			// duck are all restored.
			m_bubbleCount--;
			m_burst_audio_source.Play ();
			if (m_bubbleCount == 0) {
				mIsInteractivtyEnabled = true;
				DalviZaTeddyNightPage9.stopSignal = false;
				GameObject.Find ("7_boat_Anim").GetComponent < AUMovable > ().enabled = true;
				GameObject.Find ("8_duckbob_Anim").GetComponent < AUMovable > ().enabled = true;
			}
		}
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			mIsInteractivtyEnabled = false;
			DalviZaTeddyNightPage9.stopSignal = true;
			GameObject.Find ("7_boat_Anim").GetComponent < AUMovable > ().enabled = false;
			GameObject.Find ("8_duckbob_Anim").GetComponent < AUMovable > ().enabled = false;
			// emitBubble runs at once and then every 0.2 seconds until the touch ends or is
			// cancelled.
			InvokeRepeating("emitBubble", 0.0f, 0.2f);
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			CancelInvoke("emitBubble");
			m_bloop_audio_source.Stop();
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
			CancelInvoke("emitBubble");
			m_bloop_audio_source.Stop();
		}
		
		public void OnAnimationEnded(AUAnimations anim)
		{
			// The object is found by the name Unity gives the instantiated pop prefab, which hides
			// the pop effect after its animation.
			GameObject.Find ("CalmeniaBkEngTeddyNightBubblePopPrefab(Clone)").renderer.enabled = false;
		}
	}
}
