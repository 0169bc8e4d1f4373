/*
 * Drags the object vertically with the left mouse button, lets it glide on after release at the
 * release speed, and eases it back inside a band from -mHeight/2 to mHeight/2 in world y, where
 * mHeight comes from the QBDictionaryManager on the same object. Each frame, Update handles a
 * press, a drag or a release, and then runs either the glide or the spring-back. The press and
 * release store positions and times in the public fields, and the release turns them into speed.
 * The static m_is_Scrolling flag is shared by every instance and marks a drag in progress.
 */
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
    public class DictionaryScroll : MonoBehaviour
    {
        public float startPos;
        public float endPos;
        public float startTime;
        public float endTime;
        public bool inertia = false;
        /// <summary>
        /// Vertical velocity in world units per second. It is set on release and shrinks during the
        /// glide. It stays zero during a drag, so the spring-back branch also runs on every drag
        /// frame.
        /// </summary>
        public float speed;
        public bool m_to_scroll;
        public static bool m_is_Scrolling = false;
        /// <summary>
        /// World-space pointer position from the previous drag frame, so each drag frame moves the
        /// object only by the pointer's change since then.
        /// </summary>
        Vector3 lastpos = new Vector3();

        void Start()
        {
        }

        void Update()
        {
            if (m_to_scroll == false)
                return;

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hitInfo;
            // While the button is down, or on a release that ends no drag, a pointer over any
            // collider other than DictionaryBG skips the frame. A drag released over a button still
            // ends with its glide, and frames without the button always run the glide and
            // spring-back. Hitting nothing lets it run.
            if ((Input.GetMouseButton(0) || (Input.GetMouseButtonUp(0) && !m_is_Scrolling)) && Physics.Raycast(ray, out hitInfo))
            {
                if (hitInfo.collider.gameObject.name != "DictionaryBG")
                {
                    return;
                }
            }

            if (Input.GetMouseButtonDown(0))
            {
                // The press frame only records the start. GetMouseButton is also true on this
                // frame, but the else-if keeps this frame from moving the object.
                startPos = transform.position.y;
                endPos = 0;
                speed = 0;
                startTime = Time.time;
                inertia = false;
                endTime = 0;
                lastpos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
            }
            else if (Input.GetMouseButton(0))
            {
                Vector3 currentpos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
                transform.position = new Vector3(transform.position.x, transform.position.y + currentpos.y - lastpos.y, transform.position.z);
                lastpos = currentpos;
                m_is_Scrolling = true;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                if (PageFlipScript.mBookEngineClient != null)
                {
                    PageFlipScript.mBookEngineClient.OnUserActivity();
                }
                m_is_Scrolling = false;
                endPos = transform.position.y;
                endTime = Time.time;
                inertia = true;
                // Speed is the average over the whole press, pauses included: going from y 0 at
                // 1.0 s to y 3 at 1.5 s gives 6 units per second. A press and release in the same
                // frame give a duration of zero, so speed becomes 0 rather than a division by
                // zero.
                if ((endTime - startTime) > 0)
                    speed = (endPos - startPos) / (endTime - startTime);
                else
                    speed = 0;
                startTime = 0;
                endTime = 0;
            }

            
            // Each glide frame moves the object by speed times deltaTime and then removes a fifth
            // of the speed, so -10 becomes -8 and then -6.4, until the speed passes -1 and the
            // spring-back takes over. While the object is still above mHeight/2, the speed loses
            // only 0.5 per frame.
            if (speed < -1)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y + speed * Time.deltaTime, transform.position.z);
                if (speed < 1)
                {
                    if (transform.position.y > gameObject.GetComponent<QBDictionaryManager>().mHeight / 2)
                        speed = speed + 0.5f;
                    else
                        speed = speed - speed / 5;
                }
                else
                {
                    speed = 0;
                    inertia = false;
                }
            }
            else if (speed > 1)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y + speed * Time.deltaTime, transform.position.z);
                if (speed > -1)
                {
                    if (transform.position.y < -gameObject.GetComponent<QBDictionaryManager>().mHeight / 2)
                        speed = speed - 0.5f;
                    else
                        speed = speed - speed / 5;
                }
                else
                {
                    speed = 0;
                    inertia = false;
                }
            }
            else
            {
                // Each frame, an object past a bound is pulled back by five times deltaTime of its
                // overshoot. With mHeight 10, y 7 and deltaTime 0.02, the overshoot of 2 shrinks
                // by 0.2, giving y 6.8. The pull eases off as the object nears the bound.
                if (transform.position.y > gameObject.GetComponent<QBDictionaryManager>().mHeight / 2)
                    transform.position = new Vector3(transform.position.x, transform.position.y - (-gameObject.GetComponent<QBDictionaryManager>().mHeight / 2 + transform.position.y) * Time.deltaTime * 5, transform.position.z);
                else if (transform.position.y < -gameObject.GetComponent<QBDictionaryManager>().mHeight / 2)
                    transform.position = new Vector3(transform.position.x, transform.position.y + (-gameObject.GetComponent<QBDictionaryManager>().mHeight / 2 - transform.position.y) * Time.deltaTime * 5, transform.position.z);
            }
        }
    }
}
