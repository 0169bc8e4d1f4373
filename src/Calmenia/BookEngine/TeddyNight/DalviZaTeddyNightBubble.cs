using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.TeddyNight
{
    public class DalviZaTeddyNightBubble : MonoBehaviour, AUTouchListener
    {
        /// <summary>
        /// Units per frame, not per second.
        /// </summary>
        private Vector2 m_velocity;
        
        private float m_scaleToX;
        
        private int m_scaleSteps;
        
        private bool m_scalingMode;  // the scale modes are : shrink width, expand height or increase width and shrink height
        
        private DalviZaTeddyNightShampooBottle m_delegateEmitter;
        
        private bool m_hasSpawned;  // wait till the animation has finished because the scaling adjustment messes up the grow animation
        
        private int m_age;  // by design, the bubble will die if it goes this long without being popped
        

        
        // Use this for initialization
        void Start ()
        {
            m_scalingMode = false;
            m_scaleToX = 1.0f;
            m_hasSpawned = false;
            // Lifetime is counted in frames, not seconds, so how long a bubble lasts depends on
            // the frame rate.
            m_age = 800 + (int)(Random.value*400);  // will go between 800 and 1200
            transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            StartCoroutine(HasFinishedSpawning());  // there's a special routine for this because the animation isn't stopped smoothly
        }
        
        // Update is called once per frame
        void Update ()
        {
            m_age -= 1;
            if (m_age <= 0)
            {
                // Destroy only takes effect at the end of the frame, so the rest of this Update
                // still runs.
                popBubble();
            }
            
            // Bounds are tested on the position after this frame's move, so a bubble about to
            // leave reverses before it is moved.
            Vector2 position = (Vector2)(transform.localPosition + new Vector3(m_velocity.x, m_velocity.y, 0.0f));  // assume layer is always in 0,0
            Vector2 size = transform.GetComponent<AULayer>().size;
            size = new Vector2(size.x*transform.localScale.x, size.y*transform.localScale.y);
            
            // check if the bubble hit the edge of the layer, and if so then make it bounce!  (but also slow down the velocity by half due to friction)
            if (position.x >= 1034-size.x || position.x < -10)
            {
                // For example, a velocity of 4 becomes -2.
                m_velocity.x *= -0.5f;
            }
            if (position.y < (size.y-10) || position.y >= 778)
            {
                m_velocity.y *= -0.5f;
            }
            
            transform.Translate(m_velocity.x, m_velocity.y, 0.0f);
            
            // don't do the soap bubble growth until the spawn animation is finished
            if (m_hasSpawned == false && transform.localScale.x < 1.0f)
            {
                // Grows by deltaTime each frame, so going from 0.1 to 1.0 takes about 0.9 s
                // whatever the frame rate.
                transform.localScale += new Vector3(Time.deltaTime, Time.deltaTime, Time.deltaTime);
                return;  // continue enlarging the bubble until its size is normal
            }
            
            // animation to simulate being a soap bubble by cyclically expanding and contracting
            if (m_scaleSteps <= 0)
            {
                if (m_scalingMode)
                {
                    m_scaleToX = 0.95f;
                    m_scalingMode = false;
                    // For example, contracting from about 1.2 to 0.95 gives about 50 steps.
                    m_scaleSteps = (int)(Mathf.Abs(transform.localScale.x - m_scaleToX) / 0.005f);
                }
                else
                {
                    m_scaleToX = 1.2f;
                    m_scalingMode = true;
                    // Counted from 1.0 rather than from the current scale: 0.2 / 0.005 gives about
                    // 40 steps.
                    m_scaleSteps = (int)(Mathf.Abs(m_scaleToX - 1.0f) / 0.005f);
                }
            }
            if (transform.localScale.x < m_scaleToX)
            {
                // Height moves opposite to width, so the bubble squashes rather than swelling, and
                // z is pinned to 1.
                transform.localScale = new Vector3(transform.localScale.x + 0.005f, transform.localScale.y - 0.005f, 1f);
            }
            else
            {
                transform.localScale = new Vector3(transform.localScale.x - 0.005f, transform.localScale.y + 0.005f, 1f);
            }
            m_scaleSteps -= 1;
        }

        
        // set the velocity and image to this particular bubble
        public void initWithParams(Vector2 vel, Vector2 accel, string imagename, DalviZaTeddyNightShampooBottle emitter)
        {
            m_velocity = vel;
            
            gameObject.GetComponent<AUSprite>().SetImage(imagename);
            
            m_delegateEmitter = emitter;
        }
        
        
        // happens when the user pops the bubble -- tell the shampoo bottle object to spawn a soap lather particle system
        private void popBubble()
        {
            // The emitter must be set through initWithParams before the bubble can pop, and it is
            // told while this object still exists.
            m_delegateEmitter.popBubble(gameObject);
            Destroy(gameObject);
        }

        
        private IEnumerator HasFinishedSpawning()
        {
            // 1s should be more than twice the duration of the spawn animation, since this script can take over control at any point
            yield return new WaitForSeconds(1.0f);
            m_hasSpawned = true;
        }




        /* 
        * AUTouchListener methods to make the bubble respond to being popped
        */
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            popBubble();
            return false;  // doesn't matter
        }
        public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            return false;  // doesn't matter
        }
        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
        {
            return false;  // doesn't matter
        }
        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
            return;  // doesn't matter
        }
        
    }
}
