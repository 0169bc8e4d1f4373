/*
 * Draws one image on a four-vertex quad. The quad is sized from a texture's pixel size or an atlas
 * element's trimmed rect, and its corners sit around the anchor of the sibling AULayer. Its UVs
 * come from the element's atlas coordinates, or span the whole texture. An image is chosen by
 * assigning a texture, which builds a mesh and material, or by name or index on the serialized
 * atlas, which rewrites UVs and vertices, creating the mesh first if missing. Outside play mode
 * the mesh and material accessors use shared objects; in play mode they use per-object instances.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay {
  [RequireComponent(
    typeof(AULayer),
    typeof(MeshRenderer),
    typeof(MeshFilter))]
  [ExecuteInEditMode]
  [AddComponentMenu("Calmenia/AU Sprite")]
  public class AUSprite : MonoBehaviour {

    /// <summary>
    /// Name of the shown image, looked up in _atlas when the mesh is rebuilt; empty means no image.
    /// </summary>
    [SerializeField]
    string _imageName = string.Empty;
    [SerializeField]
    exAtlas _atlas;

    AULayer _layer;
    MeshFilter _meshFilter;
    MeshRenderer _meshRenderer;

    #region public api
    /// <summary>
    /// Read-only; change the image through SetImage, SetImageAtAtlasIndex or texture.
    /// </summary>
    public string imageName {
      get { return _imageName; }
    }


    public Texture texture {
      get {
        return material ? material.mainTexture : null;
      }

      // Clears the atlas and name and destroys the old mesh and material before anything else, so
      // assigning null leaves the sprite with no mesh. A non-null texture gets a quad of its pixel
      // size with 0..1 UVs, since _atlas is already null.
      set {
        _imageName = string.Empty;
        _atlas = null;

        DestroyCurrentMesh();
        DestroyCurrentMaterial();

        if (!value) return;

        _imageName = value.name;
        CreateMesh(new Vector2(value.width, value.height));

        // Outside play mode a material found through EditModeUtility for this image name is
        // reused; otherwise a new one is built.
        if (!Application.isPlaying) {
          var mat = EditModeUtility.GetMaterialOfImage(value.name);
          if (mat) {
            material = mat;
            meshRenderer.enabled = true;
          } else CreateMaterial(value);

        } else CreateMaterial(value);
      }
    }
    #endregion

    #region properties
    AULayer layer {
      get { return _layer ? _layer : (_layer = GetComponent<AULayer>()); }
    }

    MeshFilter meshFilter {
      get { return _meshFilter ? _meshFilter : (_meshFilter = GetComponent<MeshFilter>()); }
    }

    MeshRenderer meshRenderer {
      get { return _meshRenderer ? _meshRenderer : (_meshRenderer = GetComponent<MeshRenderer>()); }
    }

    /// <summary>
    /// Play-mode meshes with no vertices are reported as null, so Awake and SetImageAtAtlasIndex
    /// treat them as missing and rebuild.
    /// </summary>
    Mesh mesh {
      get {
        if (!Application.isPlaying) return meshFilter.sharedMesh;
        return meshFilter.mesh.vertices.Length > 0 ? meshFilter.mesh : null;
      }

      set {
        if (!Application.isPlaying) meshFilter.sharedMesh = value;
        else meshFilter.mesh = value;
      }
    }

    Material material {
      get { 
        // In play mode Renderer.material gives this renderer its own instance, which
        // DestroyCurrentMaterial may later destroy.
        return Application.isPlaying ? meshRenderer.material : meshRenderer.sharedMaterial; 
      }

      set {
        if (!Application.isPlaying) {
          meshRenderer.sharedMaterial = value;
        } else {
          meshRenderer.material = value;
        }
      }
    }
    #endregion

    #region public methods
    /// <summary>
    /// Returns true at once when the name already matches. An empty name clears the sprite. Outside
    /// play mode any other name is not applied and false is returned.
    /// </summary>
    public bool SetImage(string targetImageName) {
      if (targetImageName == imageName) return true;

      if (targetImageName == string.Empty) {
        texture = null;
        return true;
      }
      
      if (Application.isPlaying) {
        if (!_atlas) {
          Debug.LogError("Can not set image to " + targetImageName + " because there is no atlas");
          return false;
        }

        if (SetImageOnCurrentAtlas(targetImageName)) return true;

        Debug.LogError("Can not set image to " + targetImageName + " because it is not on current atlas " + _atlas.name);
        return false;
      }
      
      return false;
    }

    public bool SetImageAtAtlasIndex(int atlasIndex) {
      if (!_atlas) {
        Debug.LogError("Can not set image at atlas index because there is no atlas");
        return false;
      }

      // Valid indices run from 0 to elements.Length - 1.
      if (atlasIndex < 0 || atlasIndex >= _atlas.elements.Length) {
        Debug.LogError("Can not set image at atlas index bucause the index is out-of-range");
        return false;
      }

      // Create new mesh if it's missing
      _imageName = _atlas.elements[atlasIndex].name;
      // CreateMissingMesh looks up _imageName in the atlas, which is why the name is set just
      // above.
      if (!mesh) CreateMissingMesh();

      var elem = _atlas.elements[atlasIndex];

      _imageName = elem.name;
      float xStart = elem.coords.x;
      float yStart = elem.coords.y;
      float xEnd = elem.coords.xMax;
      float yEnd = elem.coords.yMax;
      UpdateUVs(xStart, yStart, xEnd, yEnd, elem.rotated);

      // Rotated elements are stored turned a quarter turn in the atlas, so width and height are
      // swapped to get the on-screen size.
      if (elem.rotated) {
        UpdateVertices(new Vector2(elem.trimRect.height, elem.trimRect.width));
      } else {
        UpdateVertices(new Vector2(elem.trimRect.width, elem.trimRect.height));
      }
      return true;
    }

    /// <summary>
    /// Resizes the existing quad to the layer's size, not to the image size.
    /// </summary>
    public void OnAnchorChanged() {
      UpdateVertices(layer.size);
    }
    #endregion

    #region private methods
    void Awake() {
      // ExecuteInEditMode makes this run in the editor as well, rebuilding a quad for a named
      // image whose mesh is absent or empty.
      if (imageName != string.Empty && !mesh) CreateMissingMesh();
    }

    void OnDestroy() {
      // Only play-mode materials are destroyed; see DestroyCurrentMaterial.
      DestroyCurrentMesh();
      DestroyCurrentMaterial();
    }

    bool SetImageOnCurrentAtlas(string imgName) {
      if (!_atlas) return false;

      var index = _atlas.GetIndexByName(imgName);
      // GetIndexByName returns -1 when the name is not on the atlas.
      if (index == -1) return false;

      SetImageAtAtlasIndex(index);
      return true;
    }

    void CreateMissingMesh() {
      if (_atlas) {
        var atlasIndex = _atlas.GetIndexByName(_imageName);
        if (atlasIndex != -1) {
          var r = _atlas.elements[atlasIndex].trimRect;
          if (_atlas.elements[atlasIndex].rotated) CreateMesh(new Vector2(r.height, r.width));
          else CreateMesh(new Vector2(r.width, r.height));
        } else {
          Debug.LogError("AUSprite " + name + " don't work properly because " + imageName + " was not found on atlas " + _atlas.name);
        }
      } else {
        // Without an atlas the quad is sized from the current material's main texture; with no
        // material nothing is created.
        if (material) {
          var texSize = new Vector2(material.mainTexture.width, material.mainTexture.height);
          CreateMesh(texSize);
        }
      }
    }
    
    /// <summary>
    /// Vertex order is top-left, top-right, bottom-left, bottom-right, as built in CreateMesh. When
    /// rotated, each corner takes the UV of a neighbouring atlas corner, turning the sampled region
    /// a quarter turn.
    /// </summary>
    void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, bool rotated) {
      var UVs = new Vector2[4];
      if (rotated) {
        UVs[0] = new Vector2(xEnd, yEnd);
        UVs[1] = new Vector2(xEnd, yStart);
        UVs[2] = new Vector2(xStart, yEnd);
        UVs[3] = new Vector2(xStart, yStart);
      } else {
        UVs[0] = new Vector2(xStart, yEnd);
        UVs[1] = new Vector2(xEnd, yEnd);
        UVs[2] = new Vector2(xStart, yStart);
        UVs[3] = new Vector2(xEnd, yStart);
      }

      if (mesh) {
        mesh.uv = UVs; 
      } else {
        Debug.LogError("Can not update UVs because there is no mesh");
      }
    }
    
    /// <summary>
    /// Moves the four corners of the existing mesh without rebuilding it. For example, size (100,
    /// 50) with Center gives (-50, 25), (50, 25), (-50, -25), (50, -25); with TopLeft it gives (0,
    /// 0), (100, 0), (0, -50), (100, -50).
    /// </summary>
    void UpdateVertices(Vector2 newSize) {
      var vertices = new Vector3[4];

      switch(layer.anchor) {
        case AULayer.Anchor.Center:
          vertices[0] = new Vector3(-newSize.x / 2, newSize.y / 2, 0);
          vertices[1] = new Vector3(newSize.x / 2, newSize.y / 2, 0);
          vertices[2] = new Vector3(-newSize.x / 2, -newSize.y / 2, 0);
          vertices[3] = new Vector3(newSize.x / 2, -newSize.y / 2, 0);
          break;

        case AULayer.Anchor.BottomLeft:
          vertices[0] = new Vector3(0, newSize.y, 0);
          vertices[1] = new Vector3(newSize.x, newSize.y, 0);
          vertices[2] = new Vector3(0, 0, 0);
          vertices[3] = new Vector3(newSize.x, 0, 0);
          break;

        case AULayer.Anchor.TopLeft:
          vertices[0] = new Vector3(0, 0, 0);
          vertices[1] = new Vector3(newSize.x, 0, 0);
          vertices[2] = new Vector3(0, -newSize.y, 0);
          vertices[3] = new Vector3(newSize.x, -newSize.y, 0);
          break;

      }

      if (mesh) {
        mesh.vertices = vertices;
        mesh.RecalculateBounds();

        // The layer is told only when a mesh actually received the new vertices.
        layer.OnVerticesUpdate();
      }
    }
    
    /// <summary>
    /// Builds a fresh quad with the same corner layout as UpdateVertices, then replaces the current
    /// mesh and sets its UVs.
    /// </summary>
    void CreateMesh(Vector2 textureSize) {
      var vertices = new Vector3[4];

      switch(layer.anchor) {
        case AULayer.Anchor.Center:
          vertices[0] = new Vector3(-textureSize.x / 2, textureSize.y / 2, 0);
          vertices[1] = new Vector3(textureSize.x / 2, textureSize.y / 2, 0);
          vertices[2] = new Vector3(-textureSize.x / 2, -textureSize.y / 2, 0);
          vertices[3] = new Vector3(textureSize.x / 2, -textureSize.y / 2, 0);
          break;

        case AULayer.Anchor.BottomLeft:
          vertices[0] = new Vector3(0, textureSize.y, 0);
          vertices[1] = new Vector3(textureSize.x, textureSize.y, 0);
          vertices[2] = new Vector3(0, 0, 0);
          vertices[3] = new Vector3(textureSize.x, 0, 0);
          break;

        case AULayer.Anchor.TopLeft:
          vertices[0] = new Vector3(0, 0, 0);
          vertices[1] = new Vector3(textureSize.x, 0, 0);
          vertices[2] = new Vector3(0, -textureSize.y, 0);
          vertices[3] = new Vector3(textureSize.x, -textureSize.y, 0);
          break;

      }

      // Two triangles share the 1–2 diagonal to cover the quad.
      var triangles = new int[] { 0, 1, 2, 2, 1, 3 };
      var normals = new Vector3[4];
      var forward = new Vector3(0, 0, -1);
      normals[0] = forward;
      normals[1] = forward;
      normals[2] = forward;
      normals[3] = forward;

      var colors = new Color[4];
      var c = Color.white;
      // Vertex alpha carries the layer's world opacity at creation time; the mesh tint is
      // otherwise white.
      c.a = layer.worldOpacity;
      colors[0] = c;
      colors[1] = c;
      colors[2] = c;
      colors[3] = c;

      var newMesh = new Mesh();
      newMesh.vertices = vertices;
      newMesh.triangles = triangles;
      newMesh.normals = normals;
      newMesh.colors = colors;

      // The old mesh is destroyed before assignment so it is not left behind unreferenced.
      DestroyCurrentMesh();
      mesh = newMesh;

      if (_atlas) {
        var atlasIndex = _atlas.GetIndexByName(imageName);
        if (atlasIndex != -1) {
          var elem = _atlas.elements[atlasIndex];
          float xStart = elem.coords.x;
          float yStart = elem.coords.y;
          float xEnd = elem.coords.xMax;
          float yEnd = elem.coords.yMax;
          UpdateUVs(xStart, yStart, xEnd, yEnd, elem.rotated);
        } else {
          // A name missing from the atlas falls back to the full 0..1 texture range.
          UpdateUVs(0.0f, 0.0f, 1.0f, 1.0f, false);
        }
      } else {
        UpdateUVs(0.0f, 0.0f, 1.0f, 1.0f, false);
      }
    }

    void CreateMaterial(Texture tex) {
      // The shader is looked up by name at runtime.
      var mat = new Material(Shader.Find("ex2D/Alpha Blended"));
      mat.name = tex.name;
      mat.color = Color.white;
      mat.SetTexture("_MainTex", tex);
      
      // Any previous play-mode material instance is destroyed before the new one replaces it.
      DestroyCurrentMaterial();
      material = mat;
      meshRenderer.enabled = true;
    }

    void DestroyCurrentMesh() {
      if (mesh) DestroyImmediate(mesh);
    }

    void DestroyCurrentMaterial() {
      // Outside play mode the shared material is left in place, since it may be one returned by
      // EditModeUtility.
      if (Application.isPlaying && material) DestroyImmediate(material);
    }
    #endregion

    #region editor methods
    /// <summary>
    /// Gives editor code read access to the serialized atlas.
    /// </summary>
    public exAtlas GetAtlas() { return _atlas; }
    #endregion
  }
}
