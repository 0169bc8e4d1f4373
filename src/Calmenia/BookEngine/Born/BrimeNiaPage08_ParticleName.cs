/*
 * Animates the child's name as snow letters falling onto the page. Awake prepares a render texture
 * that a perspective camera draws into and a display layer shows, strips whitespace from the
 * child's name, and loads the letter prefab asynchronously. InitParticles then builds one sprite
 * per letter in a row above the scene. Nothing moves until Play sets the playing flag. After that,
 * Update drops each letter after its own delay, and when a letter lands, ApplyGroundEffect
 * squashes it, plays its snow particles and swaps in the _fx image. OnDestroy frees the texture.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Calmenia.BookEngine.Born
{

public class BrimeNiaPage08_ParticleName : MonoBehaviour
{
    public Mesh[] m_particle_meshes;
    public List<Material> m_particle_materials = new List<Material>();
    
    public Vector3 m_particle_rotate = new Vector3(0.0f, 0.0f, 0.0f);
    public Vector3 m_position_offset = new Vector3(0.0f, 0.0f, 0.0f);
    public float m_particle_scale = 1.0f;
    public float m_speed = 500.0f;
    public float m_init_y_position = 2600;
    
    public string m_name_text;

    List<ParticlePack.shape> m_pack_shapes;
    List<GameObject> m_snowletter_gameobjects = new List<GameObject>();
    List<float> m_particle_object_y_position = new List<float>();
    List<float> m_particle_object_time_offsets = new List<float>();
    
    ParticlePack m_particle_pack_script;

    float m_acceleration = 50000;
    float m_blow_force_threshold = 100.0f;
    bool[] m_is_particle_flying;
    List<bool> m_particle_anim_done = new List<bool>();
    
    AULayer m_moon_layer;
    
    GameObject m_perspectiveCam;
    GameObject m_perspectiveLayer;
    
    RenderTexture m_perspCamRenderTexture;
    
    UnityEngine.Object m_snowletter_prefab;
    GameObject m_particle_name_root_node;
    float m_snow_letter_anim_timer;
    
    bool m_is_playing;
    public bool IsPlaying
    {
        get
        {
            return m_is_playing;
        }
    }

    void Awake()
    {
        // No depth buffer. The texture is briefly made active and cleared to transparent white,
        // then the previously active target is restored so other rendering is unaffected.
        m_perspCamRenderTexture = new RenderTexture(1366, 768, 0, RenderTextureFormat.ARGB1555);
        m_perspCamRenderTexture.Create();

        RenderTexture tmpRT = RenderTexture.active;
        RenderTexture.active = m_perspCamRenderTexture;
        GL.Clear(true, true, new Color(1, 1, 1, 0));
        RenderTexture.active = tmpRT;

        m_perspectiveCam = GameObject.Find("Main Camera_Perspective_name");
        // 1366 divided by 768, matching the texture so the perspective view is not stretched.
        m_perspectiveCam.camera.aspect = 1.77864583333333333333f;
        m_perspectiveCam.camera.targetTexture = m_perspCamRenderTexture;

        m_perspectiveLayer = GameObject.Find("_pg08_display_name");
        m_perspectiveLayer.renderer.material.mainTexture = m_perspCamRenderTexture;

        m_particle_name_root_node = GameObject.Find("_pg08_particle_name");
        
        // Whitespace is removed so each remaining character becomes a letter sprite; a name made
        // only of spaces yields no letters.
        m_name_text = Regex.Replace(PersonalizationData.Instance.ChildName, @"\s+", String.Empty);
        // Letters are built only in this callback, so until it runs the lists are empty and Update
        // moves nothing, even if Play was already called.
        AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "BrimeNiaPage08_snowletter_prefab", (UnityEngine.Object val) =>
        {
            m_snowletter_prefab = val;
            InitParticles(m_position_offset);
        });
    }

    void InitParticles(Vector3 offset)
    {
        m_snowletter_gameobjects.Clear();
        
        // gameAreaWidth is the screen width scaled to a 768 height, capped at 1366, minus 20,
        // times 1.6. For example, a 1024 by 768 screen gives (1024 - 20) * 1.6 = 1606.4.
        float screenRatio = (float)Screen.width / (float)Screen.height;
        float hScale = 768 * screenRatio;
        
        float gameAreaWidth = (Mathf.Min(hScale, 1366) - 20) * 1.6f;
        
        float total_timeoffset = 0;
        // Letters are created last to first. Each one subtracts its scaled width plus 10 from
        // gameAreaWidth and is placed at the result, so the name reads left to right and ends near
        // the right edge. Insert(0) restores name order in m_snowletter_gameobjects.
        for (int i = m_name_text.Length - 1; i >= 0; --i)
        {
            GameObject one_letter_gameobject = (GameObject)Instantiate(m_snowletter_prefab);
            
            AUSprite one_letter_sprite = one_letter_gameobject.GetComponent<AUSprite>();
            one_letter_sprite.SetImage("pg08_snow_"+(""+m_name_text[i]).ToUpper());
            
            one_letter_gameobject.transform.parent = m_particle_name_root_node.transform;
            one_letter_gameobject.layer = m_particle_name_root_node.layer;
            
            AULayer one_letter_sprite_layer = one_letter_gameobject.GetComponent<AULayer>();
            
            // Offsets are appended in creation order but read by list index in Update, so letter 0
            // gets offset 0 and each following letter waits a further 0.2 to 1.0 seconds.
            m_particle_object_time_offsets.Add(total_timeoffset);
            total_timeoffset += UnityEngine.Random.Range(0.2f, 1.0f);
            
            gameAreaWidth -= one_letter_sprite_layer.size.x * m_particle_scale + 10;
            one_letter_gameobject.transform.localPosition = new Vector3(gameAreaWidth, m_init_y_position, one_letter_gameobject.transform.localPosition.z) + offset;
            one_letter_gameobject.transform.localEulerAngles = new Vector3(30, 0, 0);
            one_letter_gameobject.transform.localScale = new Vector3(m_particle_scale, m_particle_scale, 1);
            
            m_snowletter_gameobjects.Insert(0, one_letter_gameobject);
            m_particle_anim_done.Add(false);
        }
        
        // The root node is reset and scaled to 0.3, so the letter positions set above are in that
        // node's local space.
        m_particle_name_root_node.transform.localEulerAngles = new Vector3(0, 0, 0);
        m_particle_name_root_node.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        
        m_snow_letter_anim_timer = 0.0f;
        
        m_is_playing = false;
    }

    /// <summary>
    /// Only raises the flag; Update does the falling.
    /// </summary>
    public void Play()
    {
        m_is_playing = true;
    }

    /// <summary>
    /// Runs once per letter on landing. It tilts the letter by m_particle_rotate plus a z angle of
    /// -10 to 4 degrees, stretches its height to about 2.33 times its width with 0.15 jitter, and
    /// nudges it 15 to 59 up and -10 to 9 sideways. It then plays the letter's child snow particles
    /// and, after 0.1 s, switches to the letter's _fx image.
    /// </summary>
    IEnumerator ApplyGroundEffect(int index)
    {
        // apply ground effect
        m_snowletter_gameobjects[index].transform.localEulerAngles = m_particle_rotate + new Vector3(0,0,(float)UnityEngine.Random.Range(-10,5));
        m_snowletter_gameobjects[index].transform.localScale = new Vector3(m_particle_scale+ UnityEngine.Random.Range(-0.15f,0.15f), (2.33f* m_particle_scale)+UnityEngine.Random.Range(-0.15f,0.15f), 1);
        m_snowletter_gameobjects[index].transform.localPosition = m_snowletter_gameobjects[index].transform.localPosition + new Vector3(UnityEngine.Random.Range(-10,10),UnityEngine.Random.Range(15,60),0);
        
        m_snowletter_gameobjects[index].transform.Find("BrimeNiaPage08_snowletter_particle").gameObject.particleSystem.Play();
        
        yield return new WaitForSeconds(0.1f);
        
        AUSprite one_letter_sprite = m_snowletter_gameobjects[index].GetComponent<AUSprite>();
        one_letter_sprite.SetImage("pg08_snow_"+(""+m_name_text[index]).ToUpper()+"_fx");
    }
    
    void Update()
    {
        if (m_is_playing == false)
            return;
            
        m_snow_letter_anim_timer+=Time.deltaTime;
        
        for (int i = 0; i < m_snowletter_gameobjects.Count; ++i)
        {
            // check if it's to fall..	
            if (m_snow_letter_anim_timer > m_particle_object_time_offsets[i])
            {
                // free falling
                Vector3 pos = m_snowletter_gameobjects[i].transform.localPosition;
                // Time since this letter's own start. Displacement grows with t cubed: with the
                // defaults, t = 0.1 gives 500*0.1 + 0.5*50000*0.001 = 75, and the letter reaches y
                // = 0 after about 0.46 s.
                float time = m_snow_letter_anim_timer - m_particle_object_time_offsets[i];
                
                float displacement = m_speed * time + 0.5f * m_acceleration * time * time * time;
                
                // update position
                if (pos.y > 0.0f && m_particle_anim_done[i] == false)
                {
                    float newY = m_init_y_position - displacement;
                    
                    // newY is computed from m_init_y_position rather than the current position,
                    // and is clamped at 0; once clamped, pos.y > 0 fails and the letter stops
                    // updating.
                    m_snowletter_gameobjects[i].transform.localPosition = new Vector3(pos.x, Mathf.Max(0.0f, newY), pos.z);

                    // apply ground effect
                    if (newY <= 0.0f)
                    {
                        // Marked done before the coroutine starts, so the ground effect runs only
                        // once per letter.
                        m_particle_anim_done[i] = true;
                        StartCoroutine(ApplyGroundEffect(i));
                    }
                }
            }
        }
    }
    void OnDestroy()
    {
        // Releases the camera target texture created in Awake and then destroys the texture
        // object.
        m_perspCamRenderTexture.Release();
        DestroyImmediate(m_perspCamRenderTexture);
    }
}

}
