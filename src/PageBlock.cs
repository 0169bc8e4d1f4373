using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class PageBlock : MonoBehaviour
{
    private int _resolutionHeight = 30;
    private int _resolutionWidth = 30;

    public int resolutionHeight {
        get {
            return _resolutionHeight;
        }
    }

    public int resolutionWidth {
        get {
            return _resolutionWidth;
        }
    }

    /// <summary>
    /// Create a plane mesh that is used as front and back face of the page block.
    /// </summary>
    /// <returns>The mesh of the plane.</returns>
    /// <param name="backFace">If set to <c>true</c> the mesh is used
    /// for a back side of a page block.
    /// Otherwise it is created for a front side of the page block.</param>
    private Mesh CreateMesh(bool backFace)
    {
        Color defaultColor = Color.white;

        // One more vertex than cells on each axis: a 30x30 grid gives 31*31 = 961 vertices.
        int numVertices = (resolutionHeight + 1) * (resolutionWidth + 1);
        Vector3[] vertices = new Vector3[numVertices];
        Color[] colors = new Color[numVertices];

        // Create vertices and set the color.
        int iVertex = 0;
        for (int iVertH = 0; iVertH <= resolutionHeight; iVertH++) 
            for (int iVertW = 0; iVertW <= resolutionWidth; iVertW++)
            {
                float x = iVertW;
                float y = iVertH;
                // The plane lies in XZ with y = 0, one unit per cell, so the page is
                // resolutionWidth by resolutionHeight units before scaling.
                vertices[iVertex] = new Vector3(x, 0, y);
                colors[iVertex] = defaultColor;

                iVertex++;
            }

        // Create triangles indices.
        int numIndices = resolutionHeight * resolutionWidth * 2;
        // Two triangles per cell, three indices each: 30*30*2*3 = 5400 indices.
        int[] indices = new int[numIndices * 3];
        int iIndex = 0;

        for (int iSquare = 0; iSquare < resolutionHeight * resolutionWidth; iSquare++)
        {
            // Current block vertex idx.
            int iBlockH = iSquare / resolutionWidth;
            int iBlockW = iSquare % resolutionWidth;

            // Absolute position in vertice array.
            int iBlockBottomLeft = iBlockH * (resolutionWidth + 1) + iBlockW;
            int iBlockBottomRight = iBlockBottomLeft + 1;
            int iBlockTopLeft = (iBlockH + 1) * (resolutionWidth + 1) + iBlockW;
            int iBlockTopRight = iBlockTopLeft + 1;

            // Front and back use opposite winding of the same quad corners, so each face is
            // visible from the opposite side and their normals point opposite ways.
            if (!backFace) {
            // UP RIGHT
                indices[iIndex] = iBlockBottomRight;
                indices[iIndex + 1] = iBlockBottomLeft;
                indices[iIndex + 2] = iBlockTopLeft;

                // LEFT DOWN
                indices[iIndex + 3] = iBlockBottomRight;
                indices[iIndex + 4] = iBlockTopLeft;
                indices[iIndex + 5] = iBlockTopRight;
            }
            else
            {
                // DOWN LEFT
                indices[iIndex] = iBlockBottomLeft;
                indices[iIndex + 1] = iBlockBottomRight;
                indices[iIndex + 2] = iBlockTopRight;

                // RIGHT TOP
                indices[iIndex + 3] = iBlockBottomLeft;
                indices[iIndex + 4] = iBlockTopRight;
                indices[iIndex + 5] = iBlockTopLeft;
            }

            iIndex += 6;
        }

        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.colors = colors;
        mesh.triangles = indices;
        // Normals are derived from the winding, so this must run after triangles are set.
        mesh.RecalculateNormals();

        return mesh;
    }

    // Use this for initialization
    void Awake()
    {
        // Create the front side of the page
        GetComponent<MeshFilter>().sharedMesh = CreateMesh(false);

        // Create the back side of the page as child (no collider!)
        GameObject backPage = new GameObject();
        backPage.name = "Back_Side";
        backPage.transform.position = transform.position;
        backPage.transform.localScale = transform.localScale;
        backPage.transform.rotation = transform.rotation;
        // Position, rotation and scale are copied before parenting so the back face lines up
        // exactly with the front.
        backPage.transform.parent = transform;
        // Only a filter and renderer are added, so the back face has no collider.
        backPage.AddComponent(typeof(MeshFilter));
        backPage.GetComponent<MeshFilter>().sharedMesh = CreateMesh(true);

        // Renderer.
        Texture2D texture = new Texture2D(1,1);
        texture.SetPixel(0, 0, Color.white);
        texture.Apply();
        // Requires a MeshRenderer with a material on this object; the back face reuses its shader
        // with a 1x1 white texture.
        Material material = new Material(GetComponent<MeshRenderer>().sharedMaterial.shader);
        material.mainTexture = texture;

        backPage.AddComponent(typeof(MeshRenderer));
        backPage.GetComponent<MeshRenderer>().sharedMaterial = material;
    }
}
