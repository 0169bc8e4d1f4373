/*
 * Lets the user drag a text element's parent with one finger while the main camera's
 * PageFlipScript is in customization mode, and saves its position in PlayerPrefs. Each frame, a
 * raycast from the mouse position that hits a "text"-tagged collider starts a drag. The drag
 * records the parent transform and the first touch's world position. The static is_Text_Dragging
 * stops new picks until the finger lifts. Moves shift the parent by the world-space delta and
 * store x and y under keys made of bookName, the object's name and "xpos" or "ypos".
 */
using UnityEngine;

public class TouchMovement : MonoBehaviour {
    public static bool is_Text_Dragging = false;
    public string bookName;
    private Transform ltransform;
    private Vector3 lastpos;

    void Start()
    {

    }

    void Update()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit) && is_Text_Dragging == false)
        {
            // Checks for a PageFlipScript on "Main Camera" first, so the customization_mode read
            // below does not run against a missing component.
            if(hit.collider.gameObject.tag == "text" && GameObject.Find("Main Camera").GetComponent<PageFlipScript>() != null){
            if (GameObject.Find("Main Camera").GetComponent<PageFlipScript>().customization_mode == true && Input.touchCount > 0)
            {
                is_Text_Dragging = true;
                ltransform = hit.collider.gameObject.transform.parent;
                lastpos = Camera.main.ScreenToWorldPoint(new Vector3(Input.touches[0].position.x, Input.touches[0].position.y, 0));

                }
            }
        }
        if (is_Text_Dragging == true && Input.touchCount > 0)
        {
            Touch touch = Input.touches[0];
            if (touch.phase == TouchPhase.Began)
            {
                lastpos = Camera.main.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, 0));
            }
            else if (touch.phase == TouchPhase.Moved)
            {
                Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, 0));
                // Moves only x and y and keeps the parent's depth.
                ltransform.position = new Vector3(ltransform.position.x + pos.x - lastpos.x, ltransform.position.y + pos.y - lastpos.y, ltransform.position.z);
                lastpos = pos;
                PlayerPrefs.SetFloat(bookName+ltransform.gameObject.name + "xpos", ltransform.position.x);
                PlayerPrefs.SetFloat(bookName+ltransform.gameObject.name + "ypos", ltransform.position.y);
            }
            else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                // On release, reports activity, ends the drag and saves the final position again.
                if (PageFlipScript.mBookEngineClient != null) {
                    PageFlipScript.mBookEngineClient.OnUserActivity();
                }
                is_Text_Dragging = false;
                PlayerPrefs.SetFloat(bookName+ltransform.gameObject.name + "xpos", ltransform.position.x);
                PlayerPrefs.SetFloat(bookName+ltransform.gameObject.name + "ypos", ltransform.position.y);
            }
        }

        else if (Input.touchCount == 0)
        {
            is_Text_Dragging = false;
            ltransform = null;
        }
    }
}
