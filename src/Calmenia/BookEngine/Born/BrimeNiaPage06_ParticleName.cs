using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born {
/// <summary>
/// Lays the child's name out as leaf meshes rendered by a dedicated camera into a texture shown on
/// the name layer.
/// </summary>
public class BrimeNiaPage06_ParticleName : MonoBehaviour {

    // a list of mesh objects to be rendered as particle
    public Mesh[] m_particle_meshes;
    public Vector3 m_position_offset = new Vector3(0, 0, 0);

    // a list of materials to be used in distribution
    public List<Material> m_particle_materials = new List<Material>();
    public Vector3 m_rotation_axis = new Vector3(1, 1, 0);

    // Particle plane
    private List<ParticlePack.shape> m_pack_shapes;
    private ParticlePack m_particle_pack_script;
    private bool[] m_is_particle_flying;
    private float m_blow_force_threshold = 100f;

    // the moon_layer of this sample layer
    private AULayer m_moon_layer;

    // render texture
    private GameObject m_perspectiveCam;
    private GameObject m_perspectiveLayer;
    private RenderTexture m_perspCamRenderTexture;

    void Awake() {

        // create new render texture
        m_perspCamRenderTexture = new RenderTexture(1366, 768, 0, RenderTextureFormat.ARGB1555);
        m_perspCamRenderTexture.Create();

        // clear the render texture
        RenderTexture tmp = RenderTexture.active;
        RenderTexture.active = m_perspCamRenderTexture;
        // Clears to transparent so only the leaf meshes show through the name layer, then restores
        // the previously active target.
        GL.Clear(true, true, new Color(0,0,0,0));
        RenderTexture.active = tmp;

        // capture what the perspCam sees to render texture
        m_perspectiveCam = GameObject.Find("Main Camera_Perspective_name");
        m_perspectiveCam.camera.aspect = 1366.0F / 768.0F;
        m_perspectiveCam.camera.targetTexture = m_perspCamRenderTexture;

        // put the rendered render texture to _3_pg06_name_layer
        m_perspectiveLayer = GameObject.Find("_3_pg06_name_layer");
        m_perspectiveLayer.renderer.material.mainTexture = m_perspCamRenderTexture;

        // pack the child's name into particle shapes
        m_particle_pack_script = (ParticlePack) GetComponent (typeof (ParticlePack));
        // The pack script lays out shapes from this text, so it must be set before packing starts.
        m_particle_pack_script.text = PersonalizationData.Instance.ChildName; // childs name
        m_particle_pack_script.StartParticlePacking();
        m_pack_shapes = m_particle_pack_script.PackShapes;

        // find the moon layer
        m_moon_layer = GameObject.Find("_2_pg06_moon").GetComponent<AULayer>();

        InitParticles(m_position_offset);
    }

    // perform necessary mesh generation, paritcle initialisation and assignment of value
    void InitParticles(Vector3 offset) {

        // the value witin the shape is the one reside in the circle
        for (int i = 0; i < m_pack_shapes.Count; i++)
        {
            // create the appropriate child gameobject, and assign the geometry with proper material
            GameObject go = new GameObject();
            go.name = "ParticleNameMesh";

            // put in the mesh and material
            MeshFilter mesh = go.AddComponent<MeshFilter>();
            // Each shape gets a random mesh; an empty mesh array makes the index invalid and
            // throws.
            mesh.mesh = m_particle_meshes[Random.Range(0, m_particle_meshes.Length)];

            MeshRenderer mesh_renderer = go.AddComponent<MeshRenderer>();
            // In the editor the shared material avoids per-instance copies; on devices each leaf
            // gets its own material instance.
            if ( Application.isEditor ) // preserve the material across the play mode to maintain interactivity
                mesh_renderer.sharedMaterial = m_particle_materials[Random.Range(0, m_particle_materials.Count)];
            else
                mesh_renderer.material = m_particle_materials[Random.Range(0, m_particle_materials.Count)];

            // parent and sibling required to perserve inter-op compat
            go.transform.parent = this.transform;

            // on XBOX, the instantion gamobject layer would be "Default"
            // the conflicted issue result in missing particle when switching to fullscreen mode
            // on iPad, it will be kept correct
            go.layer = gameObject.layer;

            // required only diring the startup instantion stage
            go.renderer.enabled = true;

            // apply the initial position, rotation, scale and angular value too
            // affect the position of this shape separately
            m_pack_shapes[i].m_position += offset; // apply global offset to the parent instance

            // update transform only after addition
            go.transform.localPosition = m_pack_shapes[i].m_position;
            go.transform.localRotation = Quaternion.AngleAxis(m_pack_shapes[i].m_rotate_angle, m_rotation_axis); // offset the angle with target rotation
            // Uniform scale equal to the shape width, so a leaf keeps its proportions.
            Vector3 modified_width = m_pack_shapes[i].m_width*new Vector3(1.0f, 1.0f, 1.0f);
            go.transform.localScale = modified_width;
        }

        // enable name layer after child name has been assigned
        StartCoroutine(RenderName());
    }

    /// <summary>
    /// Waits until the end of the frame so the camera has drawn the name into the texture before
    /// the layer appears.
    /// </summary>
    IEnumerator RenderName() {

        yield return new WaitForEndOfFrame();
        m_perspectiveLayer.renderer.enabled = true;
    }

    /// <summary>
    /// The texture was created in code, so it is released and destroyed here to free its GPU
    /// memory.
    /// </summary>
    void OnDestroy() {
        m_perspCamRenderTexture.Release();
        DestroyImmediate(m_perspCamRenderTexture);
    }
}
}
