/*
 * Memory card game with 14 pairs on 28 cards: Start gives each pair id to two slots, shuffles them
 * and creates a card at each fixed position. CardTapped opens up to two cards; a match marks both
 * finished, a mismatch flips both back after 2 seconds, and a lone first card flips back after 5
 * seconds. When all 28 are matched, EndMemoryGame shows the "youdidit" object, and resetMemoryGame
 * later resets and reshuffles the cards. m_card1 and m_card2 hold the open cards, and
 * ClearCurrentCards empties them.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

namespace Calmenia.BookEngine.TeddyNight {
	public class DalviZaTeddyNightMemoryGame : MonoBehaviour 
	{
		public GameObject 			m_card_prefab;
		public bool 				m_isMemoryGameInPlay = true;

		private GameObject[]		m_cards;
		private DalviZaTeddyNightCard 	m_card1;
		private DalviZaTeddyNightCard 	m_card2;
		private GameObject			m_youDidIt;
		private AudioSource			m_flip_audio;
		/// <summary>
		/// Counts selections of a first card; CheckCard1 decrements it and uses it to decide
		/// whether to flip m_card1 back.
		/// </summary>
		private int					m_card1FlipCount;
		/// <summary>
		/// Number of matched cards, rising by 2 per pair; reaching 28 ends the game.
		/// </summary>
		private int					m_tileCount;	

		void Start()
		{
			m_cards = new GameObject[28]; 

			//creates arrays and sets each index to an element of string tile {tile00 = tile00...}
			string[] tiles = new string[14];
			for (int i = 0; i < 14; i++)			{
				tiles [i] = "Images/tile" + i.ToString ("00");
			}			

			//creates arrays and sets each index to an element of Vector2 pos{pos0 pos1{x,y} {}...}
			var pos = new Vector2[28] 
			{
				new Vector2 (50, 341), new Vector2 (50, 248), new Vector2 (50, 156),
				new Vector2 (142, 341), new Vector2 (142, 248), new Vector2 (142, 156),
				new Vector2 (234, 156), new Vector2 (327, 156), new Vector2 (419, 248),
				new Vector2 (419, 341), new Vector2 (511, 341), new Vector2 (511, 248),
				new Vector2 (511, 156), new Vector2 (603, 341), new Vector2 (603, 248),
				new Vector2 (603, 156), new Vector2 (695, 341), new Vector2 (695, 248),
				new Vector2 (695, 156), new Vector2 (787, 341), new Vector2 (787, 248),
				new Vector2 (787, 156), new Vector2 (879, 341), new Vector2 (879, 248),
				new Vector2 (879, 156), new Vector2 (973, 341), new Vector2 (973, 248),
				new Vector2 (973, 156),
			};
		
			//For each two tiles, assigns the same value. tileIds is now a array that has 2 of each value
			int[] tileIds = new int[28];
			// Pair id i goes to slots i and 27 - i, for example id 0 to slots 0 and 27, so each id
			// appears exactly twice before shuffling.
			for (int i = 0; i < 14; i++)
			{
				tileIds[i] = i;
				tileIds[27 - i] = i;
			}
			//Calls the Shuffle Method 
			tileIds = Shuffle(tileIds);		

			//For each tile, creates a GameObject cloned from card prefab, sets its names, position, id and listener and stores card object
			for (int i = 0; i < 28; i++)
			{
			  	GameObject go = Instantiate(m_card_prefab) as GameObject;
			    go.transform.parent = transform;
			    
			    DalviZaTeddyNightCard card = go.GetComponent<DalviZaTeddyNightCard> ();
				// The image name follows the slot (tile_01 to tile_28), while the tile name
				// follows the pair id plus one, so matching cards share an ICON name.
				card.setImageName("tile_" + (i + 1).ToString("00"));
				card.setTileName("ICON_" + (tileIds[i] + 1).ToString("00"));
			    card.setPosition(pos[i]);
			    card.setCardId(tileIds[i]);
			    card.setListener(this);

			    m_cards[i] = go;
			}

			m_youDidIt = GameObject.Find("youdidit");
			m_flip_audio = GameObject.Find("grout").GetComponent<AudioSource>();
		}

		void Update()
		{

		}

		public void CardTapped(DalviZaTeddyNightCard card)
		{
			// Taps are ignored while DalviZaTeddyNightShampooBottle's static flag is off, while
			// two cards are open, on finished or face-up cards, and when flip reports failure.
			if (!DalviZaTeddyNightShampooBottle.mIsInteractivtyEnabled)
				return;

			if(m_card1 != null && m_card2 != null)
				return;

			if(card.isDone() || card.m_isFaceUp || card == m_card1)
				return;

			if(!card.flip())
				return;

			if(m_card1 == null) 
			{
				m_card1 = card;
				m_card1FlipCount++;
				// Started by name so that the second tap can stop this 5 second timer with
				// StopCoroutine("FlipFirstCard").
				StartCoroutine( "FlipFirstCard" );  	
			}
			else 
			{
				if(m_card2 == null)
				{
					StopCoroutine( "FlipFirstCard" );  	
					m_card2 = card;

					if(m_card1.getCardId() == m_card2.getCardId())
					{
						m_card1.setFinished();
						m_card2.setFinished();
						m_tileCount += 2 ;
						ClearCurrentCards();

						// 28 is the total number of cards.
						if (m_tileCount == 28) 
						{										
							StartCoroutine( EndMemoryGame());
						}
					}
					else
					{
						StartCoroutine( ResetOpenCards() );
					}
				}			
			}
		}
		
		IEnumerator FlipFirstCard()
		{
			yield return new WaitForSeconds(5.0f);
			m_card1.flip();
			ClearCurrentCards();
		}
		
		
		public void PlayFlipSound()
		{
			m_flip_audio.Play();
		}

		public void StartMemoryGame()
		{
			m_isMemoryGameInPlay = true;
			m_tileCount = 0;
		}

		IEnumerator ResetOpenCards()
		{
			yield return new WaitForSeconds(2.0f) ;
			m_card1.flip() ;
			m_card2.flip() ;
			ClearCurrentCards() ;			
		}

		IEnumerator EndMemoryGame()
		{
			yield return new WaitForSeconds(1.0f) ;
			m_isMemoryGameInPlay = false;
			m_card1FlipCount = 0;
			m_tileCount = 0;
			m_youDidIt.renderer.enabled = true;
			StartCoroutine( resetMemoryGame() );
		}

		IEnumerator resetMemoryGame()
		{
			// After 10 seconds each card is reset and swapped with one chosen the same way as in
			// Shuffle, and then the message is hidden.
			yield return new WaitForSeconds(10.0f);
			for(int i = 0 ; i < m_cards.Length ; i++)
			{
				m_cards[i].GetComponent<DalviZaTeddyNightCard>().reset();
			}
			
			ClearCurrentCards();
			int count = m_cards.Length;
			
			for(int i = 0 ; i < count ; i ++)
			{
				int nElements = count - i;
				int n = (int)((Random.value) * nElements) + i;
				DalviZaTeddyNightCard firstCard = m_cards[i].GetComponent<DalviZaTeddyNightCard>();
				DalviZaTeddyNightCard secondCard = m_cards[n].GetComponent<DalviZaTeddyNightCard>();
				firstCard.swap(secondCard);
			}
			m_youDidIt.renderer.enabled = false;
		}

		/// <summary>
		/// Does nothing when no first card selections are recorded. If a second card is open, it
		/// only decrements the count. Otherwise, when exactly one selection is pending and m_card1
		/// is still face up and unfinished, it flips that card back and clears it; any other case
		/// decrements the count.
		/// </summary>
		public void CheckCard1()
		{
			if(m_card1FlipCount == 0)
				return;
			
			if(m_card2)
			{
				m_card1FlipCount--;
				return;
			}
			
			if(m_card1FlipCount == 1 && m_card1.m_isFaceUp && !m_card1.isDone())
			{
				m_card1.flip();
				m_card1 = null;
				m_card1FlipCount = 0;
			}
			else
			{
				m_card1FlipCount --;
			}
		}

		public void ClearCurrentCards()
		{
			m_card1 = null;
			m_card2 = null;
		}

		/// <summary>
		/// Shuffles in place and returns the same array: each index i swaps with index i +
		/// floor(Random.value times (count - i)). For example, count 28, i 5 and value 0.5 give n =
		/// 5 + 11 = 16.
		/// </summary>
		int[] Shuffle(int[] array)
		{
			int count = array.Length;
			
			for(int i = 0 ; i < count ; i ++)
			{
				int nElements = count - i;
				int n = (int)((Random.value) * nElements) + i;
				var temp = array[i] ;
				array[i] = array[n];
				array[n] = temp;
			}
			
			return array;
		}
	} // End Class
} // End namespace
