using UnityEngine;

namespace Calmenia.BookEngine.Born {
    /// <summary>
    /// The mesh, UVs and renderer are all built here from an atlas element or a plain texture.
    /// Vertex placement follows the layer's anchor so the mesh lines up with the layer's own
    /// geometry.
    /// </summary>
    [RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
    [ExecuteInEditMode]
    [AddComponentMenu("Calmenia/AU Sprite")]
    public class AUSprite : MonoBehaviour {

        #region Fields

        // Serialized variables - info to load an image
        [SerializeField]
        private string      _imageName = string.Empty;
        [SerializeField]
        private exAtlas     _atlas;

        // Cache variables
        private AULayer         _layer;
        private MeshFilter      _meshFilter;
        private MeshRenderer    _meshRenderer;

        #endregion

        #region Properties

        public string imageName {
            get { return _imageName; }
        }

        public Texture texture {
            // called by the editor only to get the current texture
            get {
                // The accessor returns a shared material in edit mode and an instanced one at play
                // time.
                if (!material) {
                    return null;
                }

                return material.mainTexture;
            }

            // called by the editor only to change the texture (without using atlas)
            set {
                // Clearing the name and atlas first means a null value leaves a sprite with no
                // image, mesh or material. A new texture always uses full 0..1 UVs because there
                // is no atlas.
                _imageName = string.Empty;
                _atlas = null;

                DestroyCurrentMesh();
                DestroyCurrentMaterial();

                if (!value)
                    return;

                _imageName = value.name;
                CreateMesh(new Vector2(value.width, value.height));

                // if in editor mode, create or re-use instantiated material
                if (!Application.isPlaying) {
                    // In edit mode a material already made for this image name is reused, so many
                    // sprites that share a texture do not each create an asset.
                    Material instancedMat = EditModeUtility.GetMaterialOfImage(value.name);
                    if (instancedMat) {
                        material = instancedMat;
                        meshRenderer.enabled = true;
                    } else {
                        CreateMaterial(value);
                    }
                }
                // otherwise just use create a new material
                else {
                    CreateMaterial(value);
                }
            }
        }

        // A. Internal components
        private AULayer layer {
            get { return _layer ? _layer : _layer = GetComponent<AULayer>(); }
        }

        private MeshFilter meshFilter {
            get { return _meshFilter ? _meshFilter : _meshFilter = GetComponent<MeshFilter>(); }
        }

        private MeshRenderer meshRenderer {
            get { return _meshRenderer ? _meshRenderer : _meshRenderer = GetComponent<MeshRenderer>(); }
        }

        // B. Mesh/Material wrappers
        private Mesh mesh {
            get {
                if (!Application.isPlaying) {
                    return meshFilter.sharedMesh;
                }

                // At play time, touching meshFilter.mesh instantiates a copy. A mesh with no
                // vertices is reported as missing so that callers will build one.
                return (meshFilter.mesh.vertices.Length > 0) ? meshFilter.mesh : null;
            }

            set {
                // when editing mesh shouldn't be instanced
                if (!Application.isPlaying) {
                    meshFilter.sharedMesh = value;
                }
                // while playing it must be instaced so editor don't save changes
                else {
                    meshFilter.mesh = value;
                }
            }
        }

        private Material material {
            get {
                if (!Application.isPlaying) {
                    return meshRenderer.sharedMaterial;
                }

                return meshRenderer.material;
            }

            set {
                // when editing material shouldn't be instanced
                if (!Application.isPlaying) {
                    meshRenderer.sharedMaterial = value;
                }
                // while playing it must be instanced so editor don't save changes
                else {
                    meshRenderer.material = value;
                }
            }
        }

        #endregion

        #region Public Methods

        public bool SetImage(string targetImageName) {
            // Asking for the current name returns success without rebuilding. An empty name clears
            // the image through the texture setter.
            if (targetImageName == imageName) {
                return true;
            }

            if (targetImageName == string.Empty) {
                texture = null;
                return true;
            }

            // We check that the image is on current atlas.
            // The objective of this method is allow the image to be changed by unit image selector.

            // If application is playing and image is to be changed, we guarantee that an atlas
            // is assigned.
            if (Application.isPlaying) {
                if (!_atlas) {
                    Debug.LogError("Can not set image to " + targetImageName + " because there is no atlas");
                    return false;
                }

                // Check if image is on current atlas.
                bool hasSetImage = SetImageOnCurrentAtlas(targetImageName);
                if (hasSetImage) {
                    return true;
                }

                Debug.LogError("Can not set image to " + targetImageName + " because it is not on current atlas " + _atlas.name);
                return false;
            }

            // In edit mode, names other than the current one or empty are always refused, because
            // images are changed there through the texture setter.
            return false;
        }

        /// <summary>
        /// Sets image based on atlas index.
        /// </summary>
        /// <returns><c>true</c>, if image at atlas index was set, <c>false</c> otherwise.</returns>
        /// <param name="atlasIndex">Atlas index.</param>
        public bool SetImageAtAtlasIndex(int atlasIndex) {
            if (!_atlas) {
                Debug.LogError("Can not set image at atlas index because there is no atlas");
                return false;
            }

            // The index is checked before any mesh is built, so a rejected call leaves the sprite
            // as it was.
            if (atlasIndex < 0 || atlasIndex >= _atlas.elements.Length) {
                Debug.LogError("Can not set image at atlas index bucause the index is out-of-range");
                return false;
            }

            // UVs and vertices can only be written to an existing mesh, so a missing one is built
            // first from the new image name.
            _imageName = _atlas.elements[atlasIndex].name;
            if (!mesh) {
                CreateMissingMesh();
            }

            exAtlas.Element element = _atlas.elements[atlasIndex];
            _imageName = element.name;

            float xStart = element.coords.x;
            float yStart = element.coords.y;
            float xEnd = element.coords.xMax;
            float yEnd = element.coords.yMax;

            // Update sprite's UVs.
            UpdateUVs(xStart, yStart, xEnd, yEnd, element.rotated);
            // If sprite's image is rotated, vertices must be updated considering rotation.
            if (element.rotated) {
                // A rotated atlas element has its width and height swapped in the atlas, so they
                // are swapped back here to keep the on-screen quad upright. Example: a 40x100 trim
                // rect marked as rotated gives a 100x40 quad.
                UpdateVertices(new Vector2(element.trimRect.height, element.trimRect.width));
            } else {
                UpdateVertices(new Vector2(element.trimRect.width, element.trimRect.height));
            }

            return true;
        }

        /// <summary>
        /// When layer's anchor changes, vertices must be updated.
        /// </summary>
        public void OnAnchorChanged() {
            UpdateVertices(layer.size);
        }

        #endregion

        #region MonoBehaviour Implementation

        private void Awake() {
            // At play time an empty mesh is not saved with the object, so the quad is rebuilt on
            // load whenever an image name is set.
            if (imageName != string.Empty && !mesh) {
                CreateMissingMesh();
            }
        }

        private void OnDestroy() {
            DestroyCurrentMesh();
            DestroyCurrentMaterial();
        }

        #endregion

        #region Private Methods

        private bool SetImageOnCurrentAtlas(string imgName) {
            if (!_atlas) {
                return false;
            }

            int idx = _atlas.GetIndexByName(imgName);
            if (idx == -1) {
                return false;
            }

            // The bool result is ignored because a valid index already passed the checks that
            // could fail.
            SetImageAtAtlasIndex(idx);
            return true;
        }

        private void CreateMissingMesh() {
            if (_atlas) {
                // create mesh with current atlas element
                int imgIndex = _atlas.GetIndexByName(_imageName);
                if (imgIndex != -1) {
                    Rect trimRect = _atlas.elements[imgIndex].trimRect;
                    CreateMesh(_atlas.elements[imgIndex].rotated ? new Vector2(trimRect.height, trimRect.width) : new Vector2(trimRect.width, trimRect.height));
                } else {
                    Debug.LogError("AUSprite " + name + " don't work properly because "
                        + imageName + " was not found on atlas " + _atlas.name);
                }
            } else if (material) {
                // create mesh with the material texture
                Vector2 texSize = new Vector2(material.mainTexture.width, material.mainTexture.height);
                CreateMesh(texSize);
            }
        }

        private void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, bool rotated) {
            Vector2[] uv = new Vector2[4];

            // Vertex order is top-left, top-right, bottom-left, bottom-right. When the element is
            // rotated, the UV corners are assigned in a quarter-turned order so the packed image
            // comes out upright.
            if (rotated) {
                uv[0] = new Vector2(xEnd, yEnd);
                uv[1] = new Vector2(xEnd, yStart);
                uv[2] = new Vector2(xStart, yEnd);
                uv[3] = new Vector2(xStart, yStart);
            } else {
                uv[0] = new Vector2(xStart, yEnd);
                uv[1] = new Vector2(xEnd, yEnd);
                uv[2] = new Vector2(xStart, yStart);
                uv[3] = new Vector2(xEnd, yStart);
            }

            if (mesh) {
                mesh.uv = uv;
            } else {
                Debug.LogError("Can not update UVs because there is no mesh");
            }
        }

        /// <summary>
        /// Update vertices based on a new size.
        /// </summary>
        /// <param name="newSize">New size.</param>
        private void UpdateVertices(Vector2 newSize) {
            Vector3[] vertices = new Vector3[4];
            AULayer.Anchor anchor = layer.anchor;

            // Make sure that mesh vertex positioning is same that layer's.
            switch (anchor) {
                case AULayer.Anchor.Center:
                    vertices[0] = new Vector3(-newSize.x / 2, newSize.y / 2, 0.0f);
                    vertices[1] = new Vector3(newSize.x / 2, newSize.y / 2, 0.0f);
                    vertices[2] = new Vector3(-newSize.x / 2, -newSize.y / 2, 0.0f);
                    vertices[3] = new Vector3(newSize.x / 2, -newSize.y / 2, 0.0f);

                    break;

                case AULayer.Anchor.BottomLeft:
                    vertices[0] = new Vector3(0.0f, newSize.y, 0.0f);
                    vertices[1] = new Vector3(newSize.x, newSize.y, 0.0f);
                    vertices[2] = new Vector3(0.0f, 0.0f, 0.0f);
                    vertices[3] = new Vector3(newSize.x, 0.0f, 0.0f);

                    break;
                case AULayer.Anchor.TopLeft:
                    vertices[0] = new Vector3(0.0f, 0.0f, 0.0f);
                    vertices[1] = new Vector3(newSize.x, 0.0f, 0.0f);
                    vertices[2] = new Vector3(0.0f, -newSize.y, 0.0f);
                    vertices[3] = new Vector3(newSize.x, -newSize.y, 0.0f);

                    break;
                // An unhandled anchor leaves all four vertices at the origin, which collapses the
                // quad.
                default:
                    break;
            }

            if (mesh) {
                mesh.vertices = vertices;
                mesh.RecalculateBounds();
                // The layer is notified only after the bounds are recalculated, so it reads the
                // updated extents.
                layer.OnVerticesUpdate();
            }
        }

        #endregion

        public void ResetVerticesSize(Vector2 newSize) {
            UpdateVertices (newSize);
        }

        private void CreateMesh(Vector2 textureSize) {
            // Vertices positions based on layer's anchor.
            Vector3[] mVertices = new Vector3[4];
            AULayer.Anchor anchor = layer.anchor;
            switch (anchor) {
                case AULayer.Anchor.Center:
                    mVertices[0] = new Vector3(-textureSize.x / 2, textureSize.y / 2, 0.0f);
                    mVertices[1] = new Vector3(textureSize.x / 2, textureSize.y / 2, 0.0f);
                    mVertices[2] = new Vector3(-textureSize.x / 2, -textureSize.y / 2, 0.0f);
                    mVertices[3] = new Vector3(textureSize.x / 2, -textureSize.y / 2, 0.0f);

                    break;

                case AULayer.Anchor.BottomLeft:
                    mVertices[0] = new Vector3(0.0f, textureSize.y, 0.0f);
                    mVertices[1] = new Vector3(textureSize.x, textureSize.y, 0.0f);
                    mVertices[2] = new Vector3(0.0f, 0.0f, 0.0f);
                    mVertices[3] = new Vector3(textureSize.x, 0.0f, 0.0f);

                    break;
                case AULayer.Anchor.TopLeft:
                    mVertices[0] = new Vector3(0.0f, 0.0f, 0.0f);
                    mVertices[1] = new Vector3(textureSize.x, 0.0f, 0.0f);
                    mVertices[2] = new Vector3(0.0f, -textureSize.y, 0.0f);
                    mVertices[3] = new Vector3(textureSize.x, -textureSize.y, 0.0f);

                    break;
                default:
                    break;
            }

            // create triangles for the mesh
            int[] meshTris = new int[6] {
                0, 1, 2,
                2, 1, 3
            };

            // create mesh normals
            Vector3 normalVec = new Vector3(0, 0, -1);
            Vector3[] normals = new Vector3[4];
            normals[0] = normalVec;
            normals[1] = normalVec;
            normals[2] = normalVec;
            normals[3] = normalVec;

            // create vertex colours (white with layer opacity)
            Color[] colors = new Color[4];
            Color vertColor = Color.white;
            // The layer opacity is baked into the vertex colors only when the mesh is built, so a
            // later opacity change needs either a rebuild or a separate color update.
            vertColor.a = layer.worldOpacity;
            colors[0] = vertColor;
            colors[1] = vertColor;
            colors[2] = vertColor;
            colors[3] = vertColor;

            // pack mesh data
            Mesh meshData = new Mesh();
            meshData.vertices = mVertices;
            meshData.triangles = meshTris;
            meshData.normals = normals;
            meshData.colors = colors;

            // set new mesh
            DestroyCurrentMesh();
            mesh = meshData;

            // calculate UVs
            if (_atlas) {
                int imgIndex = _atlas.GetIndexByName(imageName);
                if (imgIndex != -1) {
                    exAtlas.Element element = _atlas.elements[imgIndex];
                    // From 0.0 to 1.0 value of where the element image is on the current atlas.
                    float xStart    = element.coords.x;
                    float yStart    = element.coords.y;
                    float xEnd      = element.coords.xMax;
                    float yEnd      = element.coords.yMax;
                    UpdateUVs(xStart, yStart, xEnd, yEnd, element.rotated);
                } else {
                    // image not found -> full texture mapping
                    UpdateUVs(0, 0, 1.0f, 1.0f, false);
                }
            } else {
                // no atlas -> full texture mapping
                UpdateUVs(0, 0, 1.0f, 1.0f, false);
            }
        }

        private void CreateMaterial(Texture tex) {
            // create alpha blended material
            Material texMaterial = new Material(Shader.Find("ex2D/Alpha Blended"));

            // set material options
            texMaterial.name = tex.name;
            texMaterial.color = Color.white;
            texMaterial.SetTexture("_MainTex", tex);

            // assign new material
            DestroyCurrentMaterial();
            material = texMaterial;
            meshRenderer.enabled = true;
        }

        private void DestroyCurrentMesh() {
            if (mesh) {
                DestroyImmediate(mesh);
            }
        }

        private void DestroyCurrentMaterial() {
            // Edit-mode materials are shared or reused between sprites, so only play-time
            // instances are destroyed.
            if (Application.isPlaying && material) {
                DestroyImmediate(material);
            }
        }
    }
}
