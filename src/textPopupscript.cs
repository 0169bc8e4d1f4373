/*
 * Animates a short-lived popup. It starts tiny with a random tilt, grows while turning slowly,
 * glides toward finalPos and plays its sound. It destroys itself after 1.5 seconds. If color is
 * anything other than clear, it also calls resetText on the main camera's textScript when it goes.
 */
using UnityEngine;

public class textPopupscript : MonoBehaviour {

	public Color color = Color.clear;
    private float rot;
    private float time;
    public GameObject audioSource;
    public Vector3 finalPos;
    private float deltaRot;
    private bool should_rotate = true;
    private textScript mTextScriptObj;

	void Start () {
        // Sets the quaternion's z component directly rather than an angle. The same raw z is read
        // back and nudged in Update.
        transform.rotation = new Quaternion(0, 0, Random.Range(-0.9f, 0.9f), 1);
        transform.localScale = new Vector3(0.00024f, 0.00024f, 0.00024f);
        audioSource.audio.Play();
        rot = transform.rotation.z;
        time = Time.time;
        deltaRot = Random.Range(-0.5f, 0.5f);
        should_rotate = true;
        mTextScriptObj = Camera.main.GetComponent<textScript>();
	}
	
	// Update is called once per frame
	void Update () {
        float r = transform.rotation.z;
        if (r > -1.2f && r < 1.2f && should_rotate == true )
            transform.rotation = new Quaternion(0, 0, r + deltaRot * Time.deltaTime, 1);
        // Grows by 0.0012 per frame in x and y until x reaches 0.012, which takes about ten frames
        // from 0.00024. Turning then stops.
        if (transform.localScale.x < 0.012f)
            transform.localScale = new Vector3(transform.localScale.x + 0.0012f, transform.localScale.y + 0.0012f, transform.localScale.z + 0.00012f);
        else
            should_rotate = false;
        // Covers 10% of the remaining distance each frame, so a gap of 1 becomes 0.9, then 0.81.
        transform.position = new Vector3((finalPos.x - transform.position.x) * 0.1f + transform.position.x, (finalPos.y - transform.position.y) * 0.1f + transform.position.y, transform.position.z);
        if (audioSource.audio.isPlaying == false) {
            audioSource.audio.clip = null;
            Resources.UnloadUnusedAssets();
        }
        if (Time.time > time + 1.5f)
        {
            Destroy(gameObject);
            // Destroy takes effect at the end of the frame, so resetText is still reached on the
            // frame the popup expires.
            if (color != Color.clear)
                mTextScriptObj.resetText();
        }
    }
}
