/*
 * Base class for an image effect that holds the screen and image sizes, the
 * normalized-device-coordinate (NDC) bounding box, the projection matrix, the Unity mesh objects
 * and the update policy, and leaves the effect work to virtual hooks that do nothing here. Each
 * base initParameters overload first stores the base settings and then calls initEffectProgram,
 * setupView, createVertexBuffers and runSimulation in that order, so every hook can read the
 * stored sizes. tearDown destroys the Unity objects and drops the auto-generator list. A frame
 * rate of zero or less means the effect updates every time, and a positive rate selects the
 * frame-rate policy.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


namespace Calmenia.BookEngine.LittleMermaid
{ 
public class AUVisualEffect
{
    public enum TouchType
    {
        TOUCH_START,
        TOUCH_MOTION,
        TOUCH_END,
        TOUCH_CANCELED
    };

    public enum UPDATE_POLICY_TYPE
    {
        UPDATE_POLICY_EVERY_TIME,
        UPDATE_POLICY_FRAME_RATE
    }

    // NDC boundary box. mainly for use of VGA.
    private Vector2 m_ndc_bbox_ll;
    private Vector2 m_ndc_bbox_ur;
    /// <summary>
    /// Set to (1, 1) by the two Vector2-based initBaseSettings overloads and left at zero
    /// otherwise.
    /// </summary>
    private Vector2 m_max_uv;
    
    // Screen information
    private int m_backing_width;
    private int m_backing_height;
    /// <summary>
    /// Half the view extent in NDC, with the shorter side kept at 1: 1024x768 gives ratio 1.333 and
    /// (1.333, 1). Only the int-based initBaseSettings sets it.
    /// </summary>
    private Vector2 m_half_ndc;
    private Vector2 m_img_dim;
    private float m_aspect_ratio;

    // Cpmmon mesh GameObject 
    private GameObject m_effect_go;

    // Mesh rendering related objects
    private Material m_effect_material;
    private Mesh m_mesh;

    private Material m_mesh_material;


    //Camera matrices
    private Matrix4x4 m_proj_mat;

    /// <summary>
    /// Defaults to UPDATE_POLICY_EVERY_TIME, the enum's zero value, which matches the -1 default
    /// rate below.
    /// </summary>
    private UPDATE_POLICY_TYPE m_update_policy;
    private float m_elapsed_time_secs;
    
    private List<EffectAutoGenerator> m_auto_generators = new List<EffectAutoGenerator>();

    private int m_desired_frame_rate = -1;
    
    public class EffectAutoGenerator
    {
        public Vector3 m_pos;
        public int m_interval;
    }

    #region public accessors
    public GameObject effectGameObject
    {
        set
        {
            m_effect_go = value;
        }

        get
        {
            return m_effect_go;
        }
    }

    public Material effectMaterial
    {
        set
        {
            m_effect_material = value;
        }

        get
        {
            return m_effect_material;
        }
    }

    public Mesh effectMesh
    {
        set
        {
            m_mesh = value;
        }
        get
        {
            return m_mesh;
        }
    }

    public Material effectMeshMaterial
    {
        set
        {
            m_mesh_material = value;
        }

        get
        {
            return m_mesh_material;
        }
    }

    public UPDATE_POLICY_TYPE frameUpdatePolicy
    {
        get
        {
            return m_update_policy;
        }
    }

    /// <summary>
    /// Unlike effectFrameRate, this setter leaves m_update_policy unchanged.
    /// </summary>
    public int desiredFrameRate
    {
        set
        {
            m_desired_frame_rate = value;
        }

        get
        {
            return m_desired_frame_rate;
        }
    }

    public float elapsedTimeSecs
    {
        set
        {
           m_elapsed_time_secs = value;
        }

        get
        {
            return m_elapsed_time_secs;
        }
    }

    /// <summary>
    /// Keeps the rate and the policy in step: a value of 0 or -1 selects every-time updates, and a
    /// value of 30 selects frame-rate updates.
    /// </summary>
    public int effectFrameRate
    {
        set
        {
            this.m_desired_frame_rate = value;
            if (m_desired_frame_rate <= 0)
            {
                m_update_policy = UPDATE_POLICY_TYPE.UPDATE_POLICY_EVERY_TIME;
            }
            else
            {
                m_update_policy = UPDATE_POLICY_TYPE.UPDATE_POLICY_FRAME_RATE;
            }
        }
        get
        {
            return m_desired_frame_rate;
        }
    }

    #endregion

    /// <summary>
    /// Destroys the mesh, mesh material and GameObject, but only drops the reference to
    /// m_effect_material. Afterwards getAutoGenerator returns null until setAutoGenerator is called
    /// again.
    /// </summary>
    public virtual void tearDown()
    {
        UnityEngine.Object.DestroyImmediate(m_mesh);
        UnityEngine.Object.DestroyImmediate(m_mesh_material);
        UnityEngine.Object.DestroyImmediate(m_effect_go);
        m_effect_material = null;
        m_mesh = null;
        m_mesh_material = null;
        m_effect_go = null;

        // Clear empties the list object itself, so a list handed in through setAutoGenerator is
        // emptied for the caller as well.
        m_auto_generators.Clear();
        m_auto_generators = null;

        // Asks Unity to release assets that are no longer referenced, now that the destroyed
        // objects are gone.
        Resources.UnloadUnusedAssets();
    }

    public virtual void tearDownOpenGL()
    {
    }

    // Property Accessers
    public int backingWidth
    {
        get
        {
            return m_backing_width;
        }
    }


    public int backingHeight
    {
        get
        {
            return m_backing_height;
        }
    }

    public Vector2 halfNDC
    {
        get
        {
            return m_half_ndc;
        }

    }

    public float aspectRatio
    {
        get
        {
            return m_aspect_ratio;
        }
    }

    public Vector2 NDCBBoxLL
    {
        get
        {
            return m_ndc_bbox_ll;
        }
    }

    public  Vector2 NDCBBoxUR
    {
        get
        {
            return m_ndc_bbox_ur;
        }
    }

    public Matrix4x4 projectionMatrix
    {
        get
        {
            return m_proj_mat;
        }
    }

    public Vector2 maxUV
    {
        get
        {
            return m_max_uv;
        }
    }

    /// <summary>
    /// Stores the caller's list by reference instead of copying it.
    /// </summary>
    public void setAutoGenerator(List<EffectAutoGenerator> generator)
    {
        m_auto_generators = generator;
    }
    
    public List<EffectAutoGenerator> getAutoGenerator()
    {
        return m_auto_generators;
    }
    
    public Vector2 imageDim
    {
        get
        {
            return m_img_dim;
        }
    }

    public virtual void update(float elapsed_time_secs)
    {

    }

    public virtual void runSimulation()
    {

    }

    public virtual void renderEffect(int texture_id, int texture2_id, Matrix4x4 mv_mat)
    {
    }

    public virtual void initParameters(Vector2 img_dim, Vector2 ndc_bbox_ll, Vector2 ndc_bbox_ur,
        Matrix4x4 projection_matrix, float input_aspect_ratio, Texture2D init_img, float update_frame_rate)
    {
        // Base settings must come first because the hooks that follow read the stored dimensions
        // and matrix.
        initBaseSettings(img_dim, ndc_bbox_ll, ndc_bbox_ur, projection_matrix, input_aspect_ratio, update_frame_rate);
        initEffectProgram();
        setupView();
        createVertexBuffers();
        runSimulation();

    }

    public virtual void initParameters(Vector2 img_dim, float input_aspect_ratio, Texture2D init_img, float update_frame_rate)
    {
        initBaseSettings(img_dim, input_aspect_ratio, update_frame_rate);
        initEffectProgram();
        setupView();
        createVertexBuffers();
        runSimulation();
    }

    public virtual void initParameters(int input_backing_width, int input_backing_height, float input_aspect_ratio, Texture2D init_img)
    {
        // For a 1024x768 backing the ratio is 1.333, which gives ur = (1.333, 1) and ll = (-1.333,
        // -1).
        float ratio = (float)input_backing_width / input_backing_height;
        Vector2 ur = new Vector2(Mathf.Max(1.0f, ratio), Mathf.Max(1.0f, 1.0f / ratio));
        Vector2 ll = -ur;
        // Bottom is given ur.y and top is given ll.y, so this orthographic matrix flips the y
        // axis.
        Matrix4x4 r_proj_mat = Matrix4x4.Ortho(ll.x, ur.x, ur.y, ll.y, 0f, 1000f);

        // Passes -1 as the frame rate.
        initParameters(new Vector2(input_backing_width, input_backing_height), ll, ur,
          r_proj_mat, input_aspect_ratio, init_img,-1);
    }

    /// <summary>
    /// The base returns false for every touch, so an effect reacts to touches only if a subclass
    /// overrides this.
    /// </summary>
    public virtual bool disturb(Vector2 input_pt, int num_of_touches, int motion_type, int dir_type, Color[] mask_data, int mask_width, int mask_height)
    {
        return false;
    }

    protected void initBaseSettings(int input_backing_width, int input_backing_height,
        float input_aspect_ratio)
    {
        m_img_dim = new Vector2(input_backing_width, input_backing_height);

        m_backing_width = input_backing_width;
        m_backing_height = input_backing_height;

        m_aspect_ratio = input_aspect_ratio;


        // The float cast keeps the fraction; integer division of 768 by 1024 would give 0.
        float ratio = (float)m_backing_width / m_backing_height;

        m_half_ndc = new Vector2(Mathf.Max(1.0f, ratio), Mathf.Max(1.0f, 1.0f / ratio));
    }

    protected void initBaseSettings(Vector2 img_dim, Vector2 ndc_bbox_ll, Vector2 ndc_bbox_ur,
        Matrix4x4 projection_matrix, float input_aspect_ratio, float update_frame_rate)
    {
        // This overload stores the bounding box and matrix as given and does not read
        // update_frame_rate.
        m_img_dim = img_dim;

        m_ndc_bbox_ll = ndc_bbox_ll;
        m_ndc_bbox_ur = ndc_bbox_ur;

        m_max_uv.x = 1.0f;
        m_max_uv.y = 1.0f;

        m_proj_mat = projection_matrix;

        m_aspect_ratio = input_aspect_ratio;
    }

    protected void initBaseSettings(Vector2 img_dim,  float input_aspect_ratio, float update_frame_rate)
    {
        m_img_dim = img_dim;

        // For a 640x480 image the ratio is 1.333, so the box runs from (-1.333, -1) to (1.333, 1).
        // For 480x640 it runs from (-1, -1.333) to (1, 1.333).
        float ratio = img_dim.x / img_dim.y;
        Vector2 ur = new Vector2(Mathf.Max(1.0f, ratio), Mathf.Max(1.0f, 1.0f / ratio));
        Vector2 ll = -ur;

        m_ndc_bbox_ll = ll;
        m_ndc_bbox_ur = ur;

        m_max_uv.x = 1.0f;
        m_max_uv.y = 1.0f;

        m_aspect_ratio = input_aspect_ratio;
        // The cast truncates, so 29.9 becomes 29 and 0.5 becomes 0. A rate of 0 falls into the
        // every-time branch below.
        m_desired_frame_rate = (int)update_frame_rate;

        if (m_desired_frame_rate <= 0)
        {
            m_update_policy = UPDATE_POLICY_TYPE.UPDATE_POLICY_EVERY_TIME;
        }
        else
        {
            m_update_policy = UPDATE_POLICY_TYPE.UPDATE_POLICY_FRAME_RATE;
        }
    }

    /// <summary>
    /// Hook called after the base settings are stored. It is the first step of the setup order.
    /// </summary>
    public virtual void initEffectProgram()
    {
    }

    public virtual void setupView()
    {
    }

    public virtual void createVertexBuffers()
    {
    }

    public virtual void saveSimulationToPNG()
    {
    }
}
}
