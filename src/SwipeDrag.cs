/*
 * Scrolls this object vertically with a mouse drag and lets it coast after release. Input is
 * ignored while CustomizationBlock.text_scrolling is set or while the "Splash" object's renderer
 * is shown. A press records the start position and time. A held button moves the object by the
 * pointer's world-space vertical change and sets the static is_Scrolling. Release turns the total
 * travel over the elapsed time into a speed and reports user activity. Each frame, a speed beyond
 * ±1 keeps moving the object and decays; otherwise the object eases back into the range 0 to
 * indexLength.
 */
using UnityEngine;

public class SwipeDrag : MonoBehaviour {

    public float startPos;
    public float endPos;
    public float startTime;
    public float endTime;
    public bool inertia;
    public float speed;
    public float indexLength;
    /// <summary>
    /// Pointer position in world space on the previous frame, used as the reference for the next
    /// drag delta.
    /// </summary>
    private Vector3 lastpos;
    public static bool is_Scrolling = false;

    void Start()
    {

    }

    void Update()
    {
        if(CustomizationBlock.text_scrolling == false && GameObject.Find("Splash").renderer.enabled == false)
        {
            if (Input.GetMouseButtonDown(0))
            {
                startPos = transform.position.y;
                endPos = 0;
                speed = 0;
                startTime = Time.time;
                inertia = false;
                endTime = 0;
                // Sets the pointer reference at press time, so the first held frame moves by the
                // pointer's movement only.
                lastpos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
            }
            else if (Input.GetMouseButton(0))
            {
                Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
                transform.position = new Vector3(transform.position.x, transform.position.y + pos.y - lastpos.y, transform.position.z);
                lastpos = pos;
                is_Scrolling = true;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                if (PageFlipScript.mBookEngineClient != null) {
                    PageFlipScript.mBookEngineClient.OnUserActivity();
                }
                is_Scrolling = false;
                endPos = transform.position.y;
                endTime = Time.time;
                inertia = true;
                // For example, moving from y 2 to y 5 in 0.5 seconds gives a speed of 6 units per
                // second.
                if (endTime - startTime > 0)
                    speed = (endPos - startPos) / (endTime - startTime);
                else
                    speed = 0;
                startTime = 0;
                endTime = 0;
            }

            // A downward fling keeps moving. Above indexLength it slows by 0.5 each frame;
            // otherwise it loses a fifth each frame, for example -10, -8, -6.4, until it is no
            // longer below -1.
            if (speed < -1)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y + speed * Time.deltaTime, transform.position.z);
                if (speed < 1)
                {
                    if (transform.position.y > indexLength)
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
                    if (transform.position.y < 0)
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
            else if (transform.position.y > indexLength)
            {
                // Pulls back 5 × deltaTime of the overshoot each frame. At indexLength + 2 with a
                // deltaTime of 0.02, the object moves down 0.2.
                transform.position = new Vector3(transform.position.x, transform.position.y - (-indexLength + transform.position.y) * Time.deltaTime * 5, transform.position.z);
            }
            else if (transform.position.y < 0)
            {
                // Eases back up toward 0 in the same way, with the step shrinking as the object
                // nears 0.
                transform.position = new Vector3(transform.position.x, transform.position.y - transform.position.y * Time.deltaTime * 5, transform.position.z);
            }
              
        }
    }
}
