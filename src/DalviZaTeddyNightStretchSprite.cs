/*
 * Deforms a quad by sliding two of its corners, driven each frame by the height of a named object.
 */
using UnityEngine;

public class DalviZaTeddyNightStretchSprite : MonoBehaviour {

    private Vector3[] m_vertices_orig;
    private Vector3 m_bls;
    private Vector3 m_brs;

    Mesh m_mesh;
	
	void Start () {
        // Default offsets per unit of stretch. A setStretchFactor call made before Start is
        // overwritten here.
        m_bls = new Vector3(3.4f, 4, 0);
        m_brs = new Vector3(1.2f, 4, 0);

        m_mesh = GetComponent<MeshFilter>().mesh;
        m_vertices_orig = m_mesh.vertices;
	}

    public void setStretchFactor( Vector3 bl, Vector3 br )
    {
        m_bls = bl;
        m_brs = br;
    }

    public void stretch( float s )
    {
        Vector3[] m_verts = new Vector3[4];
        m_verts[0] = m_vertices_orig[0];
        m_verts[1] = m_vertices_orig[1];
        // Vertices 0 and 1 stay put, while 2 and 3 move by s times their vectors. With the
        // defaults, s = 10 shifts vertex 2 by (-34, -40) and vertex 3 by (-12, -40), with z forced
        // to 0.
        m_verts[2] = new Vector3(m_vertices_orig[2].x - (s * m_bls.x), m_vertices_orig[2].y - (s * m_bls.y), 0);
        m_verts[3] = new Vector3(m_vertices_orig[3].x - (s * m_brs.x), m_vertices_orig[3].y - (s * m_brs.y), 0);
        m_mesh.vertices = m_verts;
        m_mesh.RecalculateBounds();
        m_mesh.RecalculateNormals();
    }

    void Update()
    {
        // The object is looked up by name every frame; a local y of 689 gives a stretch of 10.
        float ty = 699.0f - GameObject.Find("5_pg8_moon").transform.localPosition.y;
        stretch( ty );
    }
}
