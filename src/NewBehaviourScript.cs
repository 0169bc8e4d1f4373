/*
 * Scrolls the object it is attached to sideways with the mouse and keeps it moving after release.
 * While the pointer is over Navi_BG or an object tagged index or pageIndex, a press records the
 * start, a drag moves x by the pointer's world delta, and release sets speed from the distance
 * covered over the time taken. Each frame a speed beyond ±1 keeps moving x; otherwise x eases back
 * into the range -NavigationScript.navigationLength to 0.
 */
using UnityEngine;

public class NewBehaviourScript : MonoBehaviour
{
    /// <summary>
    /// Pointer world position at the previous drag frame; only its x change moves the object.
    /// </summary>
    private Vector3 lastpos = new Vector3 ();
    public float startPos;
    public float endPos;
    public float startTime;
    public float endTime;
    public bool inertia;
    public float speed;
    public float indexLength;
    // Use this for initialization
    void Start ()
    {

    }
    
    // Update is called once per frame
    void Update ()
    {
        Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast (ray, out hit)) {
            if (hit.collider.gameObject.name == "Navi_BG" || hit.collider.gameObject.tag == "index" || hit.collider.gameObject.tag == "pageIndex") {
                // Press, drag and release are recorded only while the ray hits one of these
                // objects, so a release elsewhere leaves speed unchanged.
                if (Input.GetMouseButtonDown (0)) {
                    startPos = transform.position.x;
                    endPos = 0;
                    speed = 0;
                    startTime = Time.time;
                    inertia = false;
                    endTime = 0;
                    lastpos = Camera.main.ScreenToWorldPoint (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 0));
                }
                else if (Input.GetMouseButton (0)) {
                    Vector3 v3 = Camera.main.ScreenToWorldPoint (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 0));
                    
                    transform.position = new Vector3 (transform.position.x + (v3.x - lastpos.x), transform.position.y, transform.position.z);
                    
                    lastpos = v3;
                    inertia = true;
                    
                    
                }
                else if (Input.GetMouseButtonUp (0)) {
                    endPos = transform.position.x;
                    endTime = Time.time;
                    inertia = false;
                    if (endTime - startTime > 0) {
                        // Dragging from x 0 to -3 in 0.5 s gives speed -6 units per second.
                        speed = (endPos - startPos) / ((endTime - startTime));
                    }
                    else {
                        speed = 0;
                    }
                    startTime = 0;
                    endTime = 0;
                }
            }
            
            
        }
        // Inside the range, speed moves toward zero by 0.5 per frame; past -navigationLength it
        // loses a fifth per frame instead. From -6 inside the range, it stops being below -1 after
        // ten frames.
        if (speed < -1) {
            
            transform.position = new Vector3 (transform.position.x + speed * Time.deltaTime, transform.position.y, transform.position.z);
            if (speed < 1) {
                if (transform.position.x > -NavigationScript.navigationLength) {
                    speed = speed + 0.5f;
                }
                else {
                    speed = speed - (speed / 5);
                }
                
            }
            else {
                speed = 0;
            }
            
        }
        else if (speed > 1) {
            // The rightward case: speed drops by 0.5 per frame while x is below 0, and by a fifth
            // per frame once x passes 0.
            transform.position = new Vector3 (transform.position.x + speed * Time.deltaTime, transform.position.y, transform.position.z);
            if (speed > -1) {
                if (transform.position.x < 0) {
                    speed = speed - 0.5f;
                }
                else {
                    speed = speed - (speed / 5);
                }
                
            }
            else {
                speed = 0;
            }
            
        }
        else {
        
            // Each frame pulls back 5 × deltaTime of the overshoot: at 60 fps an overshoot of 1.2
            // shrinks by 0.1.
            if (transform.position.x > 0) {
                transform.position = new Vector3 (transform.position.x - transform.position.x * Time.deltaTime * 5, transform.position.y, transform.position.z);
            }
            else if (transform.position.x < -NavigationScript.navigationLength) {
                transform.position = new Vector3 (transform.position.x + (-transform.position.x - NavigationScript.navigationLength) * Time.deltaTime * 5, transform.position.y, transform.position.z);
            }
            
        }
        
    }
}
