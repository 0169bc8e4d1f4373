/*
 * A single memory-game card that shows a back image when face-down and a tile image when face-up,
 * changing texture partway through a flip animation. flip starts the scalar animation and
 * ChangeTexture; after 0.25 s ChangeTexture loads the texture for the new side, and FlipFinished
 * releases the flip lock another 0.25 s later. A card therefore accepts a new flip about half a
 * second after the last one. Taps are passed to the DalviZaTeddyNightMemoryGame given through
 * setListener, which must be set before any tap or flip.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyNight
{
    public class DalviZaTeddyNightCard : MonoBehaviour, AUTouchListener
    {
        string m_imagename;
        string m_tilename;
        /// <summary>
        /// Set by setFinished once the card is matched; while true, flip refuses to act.
        /// </summary>
        bool m_isDone;
        /// <summary>
        /// Lock held from the start of a flip until FlipFinished or flipFinished clears it, so
        /// overlapping flips are refused.
        /// </summary>
        bool m_isAllowedToFlip;

        public int m_cardId;
        public bool m_isFaceUp;
		
		DalviZaTeddyNightMemoryGame m_listener;

	    void Start()
	    {
            m_isDone = false;
            m_isAllowedToFlip = true;
            m_isFaceUp = false;
	    }

        void Update()
        {
        }

        public void setPosition(Vector2 pos)
        {
            // The fixed z of -10 puts every card at the same depth whatever 2D position is given.
            gameObject.transform.localPosition = new Vector3(pos.x, pos.y, -10.0f);
        }

        public string getTileName()
        {
            return m_tilename;
        }

        public void setTileName(string tilename)
        {
            m_tilename = tilename;
        }

        public string getImageName()
        {
            return m_imagename;
        }

        public void setImageName(string imagename)
        {
            m_imagename = imagename;
			// Loading is asynchronous, so the sprite keeps its old texture until the callback
			// runs; this back image is also what ChangeTexture shows when the card turns
			// face-down.
			AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 
                                        (int)AssetType.AUTOMATIC, m_imagename, 
				(UnityEngine.Object val) => {
					var texture = val as Texture2D;
					this.gameObject.GetComponent<AUSprite>().texture = texture;
				});
        }

        public void setCardId(int id)
        {
            m_cardId = id;
        }

        public int getCardId()
        {
            return m_cardId;
        }
		
        public void setListener(DalviZaTeddyNightMemoryGame listener) 
		{
			m_listener = listener;	
		}

        public bool isDone()
        {
            return m_isDone;
        }

        public bool flip()
        {
            if( m_isDone )
                return false;

            if( !m_isAllowedToFlip )
                return false;

            m_isAllowedToFlip = false;

            if( m_isFaceUp )
            {
                // Turning face-down plays the animation in reverse; turning face-up plays it
                // forward.
                gameObject.GetComponent<AUScalarAnimations>().reverse_direction = true;
                gameObject.GetComponent<AUScalarAnimations>().play();
                StartCoroutine( ChangeTexture() );
                // The flag changes after StartCoroutine, but ChangeTexture pauses at its first
                // yield before reading it, so it sees the new side.
                m_isFaceUp = false;
            }
            else
            {
                gameObject.GetComponent<AUScalarAnimations>().reverse_direction = false;
                gameObject.GetComponent<AUScalarAnimations>().play();
                StartCoroutine( ChangeTexture() );
                m_isFaceUp = true;
            }
            // The listener is used on every accepted flip, so setListener must have been called
            // first.
            m_listener.PlayFlipSound();

            return true;
        }

        public void setFinished()
        {
            m_isDone = true;
        }

        public void reset()
        {
            m_isDone = false;
            // Flipping a face-up card turns it back down; if the lock from an earlier flip is
            // still held, flip returns false and the card stays face-up.
            if( m_isFaceUp )
                flip();
        }

        /// <summary>
        /// Exchanges face tile, id and position with another card; the back image name is not
        /// exchanged.
        /// </summary>
        public void swap( DalviZaTeddyNightCard card )
        {
            string temp_imagename = card.getTileName();
            card.setTileName( m_tilename );
            m_tilename = temp_imagename;

            int temp = card.getCardId();
            card.setCardId( m_cardId );
            m_cardId = temp;

            Vector3 temp_pos = card.gameObject.transform.localPosition;
            card.gameObject.transform.localPosition = this.transform.localPosition;
            this.transform.localPosition = temp_pos;
        }

        IEnumerator ChangeTexture()
        {
            yield return new WaitForSeconds(0.25f);

            if( m_isFaceUp )
			{
				AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 
                                            (int)AssetType.AUTOMATIC, m_tilename, 
					(UnityEngine.Object val) => {
						var texture = val as Texture2D;
						this.gameObject.GetComponent<AUSprite>().texture = texture;
				});
			}
            else
			{
				AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 
                                            (int)AssetType.AUTOMATIC, m_imagename, 
					(UnityEngine.Object val) => {
						var texture = val as Texture2D;
						this.gameObject.GetComponent<AUSprite>().texture = texture;
				});
			}

            // The lock is released 0.25 s after the texture request, about 0.5 s after flip was
            // called.
            StartCoroutine( FlipFinished() );
        }

        IEnumerator FlipFinished()
        {
            yield return new WaitForSeconds(0.25f);
            m_isAllowedToFlip = true;
        }

        /// <summary>
        /// Releases the lock at once, without waiting for the timed FlipFinished.
        /// </summary>
        public void flipFinished()
        {
            m_isAllowedToFlip = true;
        }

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
            // A tap is reported on touch end only; this method does not flip the card itself.
            m_listener.CardTapped( this );
            return false;
        }

        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
        }
    }
}
