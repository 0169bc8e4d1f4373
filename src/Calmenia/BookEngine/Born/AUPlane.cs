/*
 * Builds and maintains one textured quad for the sibling AULayer. The quad is a four-vertex mesh
 * shaped by the layer's anchor, plus a material using the "ex2D/Alpha Blended" shader that holds
 * the texture. Setting Size rebuilds the whole mesh, and setting texture replaces the material.
 * OnAnchorChanged rewrites only the vertex positions from the layer's size and then tells the
 * layer through OnVerticesUpdate. The mesh and material accessors use shared assets in edit mode
 * and per-renderer instances in play mode, and only play-mode instances are destroyed. Because the
 * component also runs in edit mode, Awake creates a missing mesh in the editor as well.
 */
namespace Calmenia.BookEngine.Born {
  using UnityEngine;


  [AddComponentMenu("Calmenia/AU Plane")]
  [RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
  [ExecuteInEditMode]
  public class AUPlane : MonoBehaviour {
    [SerializeField] Texture _tex;  
    /// <summary>
    /// Quad size used when the mesh is built. The build is skipped while either component is zero
    /// or negative.
    /// </summary>
    [SerializeField] Vector2 _size;

    AULayer _layer;
    MeshFilter _meshFilter;
    MeshRenderer _meshRenderer;

    /// <summary>
    /// Each assignment builds a new material, even for the same texture or for null.
    /// </summary>
    public Texture texture {
      get { return _tex; }
      set {
        _tex = value;
        CreateMaterial(value);
      }
    }

    AULayer layer {
      get {
        if ( _layer ) {
          return _layer;
        }
        return _layer = GetComponent<AULayer>();
      }
    }

    MeshFilter meshFilter {
      get {
        if ( _meshFilter ) {
          return _meshFilter;
        }
        return _meshFilter = GetComponent<MeshFilter>();
      }
    }

    MeshRenderer meshRenderer {
      get {
        if ( _meshRenderer ) {
          return _meshRenderer;
        }

        return _meshRenderer = GetComponent<MeshRenderer>();
      }
    }

    /// <summary>
    /// In play mode a mesh with no vertices reads as null, so Awake treats it as missing. Reading
    /// meshFilter.mesh in play mode also gives this renderer its own mesh instance instead of the
    /// shared one.
    /// </summary>
    Mesh mesh {
      get {
        if ( !Application.isPlaying ) {
          return meshFilter.sharedMesh;
        }

        if ( meshFilter.mesh.vertices.Length > 0 ) {
          return meshFilter.mesh;
        }

        return null;
      }

      set {
        if ( !Application.isPlaying ) {
          meshFilter.sharedMesh = value;
        }
        else {
          meshFilter.mesh = value;
        }
      }
    }

    Material material {
      get {
        if ( !Application.isPlaying ) {
          return meshRenderer.sharedMaterial;
        }
        return meshRenderer.material;
      }

      set {
        if ( !Application.isPlaying ) {
          meshRenderer.sharedMaterial = value;
        }
        else {
          meshRenderer.material = value;
        }
      }
    }

    public Vector2 Size {
      get { return _size; }
      set {
        _size = value;
        CreateMesh(_size);
      }
    }

    /// <summary>
    /// Uses the layer's size rather than _size, and changes only the vertex positions; triangles,
    /// UVs and colors are kept.
    /// </summary>
    public void OnAnchorChanged() {
      UpdateVertices(layer.size);
    }


    void Awake() {
      if ( !mesh ) {
        CreateMissingMesh();
      }
    }


    void OnDestroy() {
      DestroyCurrentMesh();
      DestroyCurrentMaterial();
    }


    void CreateMissingMesh() {
      CreateMesh(_size);
    }


    /// <summary>
    /// Vertices run top-left, top-right, bottom-left, bottom-right, so without rotation yEnd maps
    /// to the top edge. With rotated set, the corners shift a quarter turn, so the top-left vertex
    /// takes (xEnd, yEnd).
    /// </summary>
    public void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, bool rotated = false) {
      Vector2[] uvs = new Vector2[4];
      if ( rotated ) {
        uvs[0] = new Vector2(xEnd, yEnd);
        uvs[1] = new Vector2(xEnd, yStart);
        uvs[2] = new Vector2(xStart, yEnd);
        uvs[3] = new Vector2(xStart, yStart);
      } else {
        uvs[0] = new Vector2(xStart, yEnd);
        uvs[1] = new Vector2(xEnd, yEnd);
        uvs[2] = new Vector2(xStart, yStart);
        uvs[3] = new Vector2(xEnd, yStart);
      }

      if ( mesh ) {
        mesh.uv = uvs;
      } else {
        Debug.LogError("Can not update UVs because there is no mesh");
      }
    }


    void UpdateVertices(Vector2 newSize) {
      Vector3[] newVertices = new Vector3[4];
      // Center puts the origin in the middle, so a 200x100 size gives corners at ±100, ±50.
      // BottomLeft puts the origin at the bottom-left corner, and TopLeft puts it at the top-left
      // corner with the quad extending into negative y.
      switch ( layer.anchor )
        {
        case AULayer.Anchor.Center:
          newVertices[0] = new Vector3(-newSize.x/2, (newSize.y)/2, 0);
          newVertices[1] = new Vector3(newSize.x/2, (newSize.y)/2, 0);
          newVertices[2] = new Vector3(-newSize.x/2, -(newSize.y)/2, 0);
          newVertices[3] = new Vector3(newSize.x/2, -(newSize.y)/2, 0);
          break;
        case AULayer.Anchor.BottomLeft:
          newVertices[0] = new Vector3(0, newSize.y, 0);
          newVertices[1] = new Vector3(newSize.x, newSize.y, 0);
          newVertices[2] = new Vector3(0, 0, 0);
          newVertices[3] = new Vector3(newSize.x, 0, 0);
          break;
        case AULayer.Anchor.TopLeft:
          newVertices[0] = new Vector3(0, 0, 0);
          newVertices[1] = new Vector3(newSize.x, 0, 0);
          newVertices[2] = new Vector3(0, -newSize.y, 0);
          newVertices[3] = new Vector3(newSize.x, -newSize.y, 0);
          break;
      }

      if ( mesh ) {
        mesh.vertices = newVertices;
        // Bounds are recomputed so that culling follows the new extent.
        mesh.RecalculateBounds();
        layer.OnVerticesUpdate();
      }
    }


    void CreateMesh(Vector2 textureSize) {
      // The guard reads _size while the vertices use textureSize, and both callers here pass
      // _size.
      if (_size.x <= 0f || _size.y <= 0f)
        return;

      Vector3[] newVertices = new Vector3[4];
      switch ( layer.anchor )
        {
        case AULayer.Anchor.Center:
          newVertices[0] = new Vector3(-textureSize.x/2, (textureSize.y)/2, 0);
          newVertices[1] = new Vector3(textureSize.x/2, (textureSize.y)/2, 0);
          newVertices[2] = new Vector3(-textureSize.x/2, -(textureSize.y)/2, 0);
          newVertices[3] = new Vector3(textureSize.x/2, -(textureSize.y)/2, 0);
          break;
        case AULayer.Anchor.BottomLeft:
          newVertices[0] = new Vector3(0, textureSize.y, 0);
          newVertices[1] = new Vector3(textureSize.x, textureSize.y, 0);
          newVertices[2] = new Vector3(0, 0, 0);
          newVertices[3] = new Vector3(textureSize.x, 0, 0);
          break;
        case AULayer.Anchor.TopLeft:
          newVertices[0] = new Vector3(0, 0, 0);
          newVertices[1] = new Vector3(textureSize.x, 0, 0);
          newVertices[2] = new Vector3(0, -textureSize.y, 0);
          newVertices[3] = new Vector3(textureSize.x, -textureSize.y, 0);
          break;
      };

      // Two triangles that share the top-right to bottom-left diagonal.
      int[] newTriangles = new int[] {0, 1, 2, 2, 1, 3};

      Vector3[] newNormals = new Vector3[4];
      Vector3 direction = new Vector3(0, 0, -1);
      newNormals[0] = direction;
      newNormals[1] = direction;
      newNormals[2] = direction;
      newNormals[3] = direction;

      Color[] newColors = new Color[4];
      Color     color   = Color.white;
      // Vertex alpha takes the layer's world opacity once, at build time.
      color.a = layer.worldOpacity;
      newColors[0] = color;
      newColors[1] = color;
      newColors[2] = color;
      newColors[3] = color;

      Mesh mesh = new Mesh();
      mesh.vertices = newVertices;
      mesh.triangles = newTriangles;
      mesh.normals = newNormals;
      mesh.colors = newColors;

      // The previous play-mode instance is destroyed before assignment. this.mesh is needed
      // because the local variable hides the property.
      DestroyCurrentMesh();
      this.mesh = mesh;

      // Every new mesh starts with the full 0–1 texture range.
      UpdateUVs(0, 0, 1, 1, false);
    }


    /// <summary>
    /// A null tex gives an unnamed material without a texture.
    /// </summary>
    void CreateMaterial(Texture tex) {
      Material mat = new Material( Shader.Find("ex2D/Alpha Blended") );
      mat.name  = tex ? tex.name : string.Empty;
      mat.color = Color.white;
      mat.SetTexture("_MainTex", tex);

      // The old play-mode material is destroyed first, so replacing the texture does not leave
      // orphaned instances.
      DestroyCurrentMaterial();
      material = mat;

      // Force enable just in case it was disabled in a previous session!
      meshRenderer.enabled = true;
    }


    void DestroyCurrentMesh() {
      // Only runtime instances are destroyed; in edit mode the shared asset is left alone.
      if ( Application.isPlaying && mesh ) {
        DestroyImmediate(mesh);
      }
    }


    void DestroyCurrentMaterial() {
      if ( Application.isPlaying && material ) {
        DestroyImmediate(material);
      }
    }
  }
}
