/*
 * Builds and maintains a textured quad with four vertices for the layer on this GameObject.
 * CreateMesh sizes the quad from _size according to the layer's anchor, with white vertex colors
 * carrying the layer's world opacity and UVs covering the full texture. UpdateVertices later
 * reshapes the quad from the layer's size and notifies the layer. The texture setter replaces the
 * material. In edit mode it works on the filter's and renderer's shared assets; in play mode it
 * works on per-object instances, which are the only ones it destroys.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
    [RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
    [ExecuteInEditMode]
    [AddComponentMenu("Calmenia/AU Plane")]
    public class AUPlane : MonoBehaviour
    {
        [SerializeField]
        private Texture _tex = null;

        [SerializeField]
        private Vector2 _size = Vector2.zero;
        
        private AULayer _layer;
        private MeshFilter _meshFilter;
        private MeshRenderer _meshRenderer;

        public Texture texture
        {
            get { return _tex; }
            // Always builds a new material, including when the texture is null.
            set { _tex = value; CreateMaterial(value); }
        }

        /// <summary>
        /// Lazy lookups cache each required component on first use.
        /// </summary>
        private AULayer layer
        {
            get
            {
                if (_layer) return _layer;
                return _layer = GetComponent<AULayer>();
            }
        }

        private MeshFilter meshFilter
        {
            get
            {
                if (_meshFilter) return _meshFilter;
                return _meshFilter = GetComponent<MeshFilter>();
            }
        }

        private MeshRenderer meshRenderer
        {
            get
            {
                if (_meshRenderer) return _meshRenderer;
                return _meshRenderer = GetComponent<MeshRenderer>();
            }
        }

        /// <summary>
        /// In play mode a mesh with no vertices counts as missing, so Awake builds one and
        /// UpdateUVs logs an error instead of writing.
        /// </summary>
        private Mesh mesh
        {
            get
            {
                if (!Application.isPlaying) return meshFilter.sharedMesh;
                return (meshFilter.mesh.vertices.Length > 0) ? meshFilter.mesh : null;
            }
            set
            {
                if (!Application.isPlaying) meshFilter.sharedMesh = value;
                else meshFilter.mesh = value;
            }
        }

        private Material material
        {
            // Same edit/play split as mesh: the shared material in edit mode, the instance in play
            // mode.
            get { return Application.isPlaying ? meshRenderer.material : meshRenderer.sharedMaterial; }
            set
            {
                if (!Application.isPlaying) meshRenderer.sharedMaterial = value;
                else meshRenderer.material = value;
            }
        }

        public Vector2 Size
        {
            get { return _size; }
            // Rebuilds the whole mesh. A size with a non-positive side leaves the current mesh as
            // it is.
            set
            {
                _size = value;
                CreateMesh(_size);
            }
        }

        private void Awake()
        {
            if (!mesh)
                CreateMissingMesh();
        }
        
        private void OnDestroy()
        {
            DestroyCurrentMesh();
            DestroyCurrentMaterial();
        }

        /// <summary>
        /// Uses the layer's size, not _size, and keeps the existing triangles, colors and UVs.
        /// </summary>
        public void OnAnchorChanged()
        {
            UpdateVertices(layer.size);
        }
        
        private void CreateMissingMesh()
        {
            CreateMesh(_size);
        }

        // Update UV coordinates.
        public void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, bool rotated)
        {
            // Vertex order is top-left, top-right, bottom-left, bottom-right, matching the vertex
            // arrays built below.
            Vector2[] uv = new Vector2[4];

            // Unrotated, vertex 0 takes (xStart, yEnd). For example, (0, 0, 1, 1) gives the
            // top-left corner (0,1) and the bottom-right corner (1,0).
            if (!rotated)
            {
                uv[0] = new Vector2(xStart, yEnd);
                uv[1] = new Vector2(xEnd, yEnd);
                uv[2] = new Vector2(xStart, yStart);
                uv[3] = new Vector2(xEnd, yStart);
            }
            else
            {
                // Rotated by a quarter turn: the quad's top edge samples the region's right
                // column, going from (xEnd, yEnd) to (xEnd, yStart).
                uv[0] = new Vector2(xEnd, yEnd);
                uv[1] = new Vector2(xEnd, yStart);
                uv[2] = new Vector2(xStart, yEnd);
                uv[3] = new Vector2(xStart, yStart);
            }

            if (mesh)
            {
                mesh.uv = uv;
            }
            else
            {
                Debug.LogError("Can not update UVs because there is no mesh");
            }
        }

        private void UpdateVertices(Vector2 newSize)
        {
            Vector3[] vertices = new Vector3[4];

            // Any anchor other than these three leaves all four vertices at the origin.
            switch (layer.anchor)
            {
                case AULayer.Anchor.Center:
                    // Example: size (100,50) with the Center anchor gives corners at x ±50 and y
                    // ±25.
                    vertices[0] = new Vector3(-newSize.x / 2f, newSize.y / 2f, 0f);
                    vertices[1] = new Vector3(newSize.x / 2f, newSize.y / 2f, 0f);
                    vertices[2] = new Vector3(-newSize.x / 2f, -newSize.y / 2f, 0f);
                    vertices[3] = new Vector3(newSize.x / 2f, -newSize.y / 2f, 0f);
                    break;

                case AULayer.Anchor.BottomLeft:
                    vertices[0] = new Vector3(0f, newSize.y, 0f);
                    vertices[1] = new Vector3(newSize.x, newSize.y, 0f);
                    vertices[2] = new Vector3(0f, 0f, 0f);
                    vertices[3] = new Vector3(newSize.x, 0f, 0f);
                    break;

                case AULayer.Anchor.TopLeft:
                    vertices[0] = new Vector3(0f, 0f, 0f);
                    vertices[1] = new Vector3(newSize.x, 0f, 0f);
                    vertices[2] = new Vector3(0f, -newSize.y, 0f);
                    vertices[3] = new Vector3(newSize.x, -newSize.y, 0f);
                    break;
            }

            if (mesh)
            {
                mesh.vertices = vertices;
                mesh.RecalculateBounds();
                layer.OnVerticesUpdate();
            }
        }

        private void CreateMesh(Vector2 textureSize)
        {
            // Checks the stored _size, not the argument; both callers pass _size.
            if (_size.x <= 0 || _size.y <= 0)
                return;

            Vector3[] vertices = new Vector3[4];
            
            switch (layer.anchor)
            {
                case AULayer.Anchor.Center:
                    vertices[0] = new Vector3(-textureSize.x / 2f, textureSize.y / 2f, 0f);
                    vertices[1] = new Vector3(textureSize.x / 2f, textureSize.y / 2f, 0f);
                    vertices[2] = new Vector3(-textureSize.x / 2f, -textureSize.y / 2f, 0f);
                    vertices[3] = new Vector3(textureSize.x / 2f, -textureSize.y / 2f, 0f);
                    break;

                case AULayer.Anchor.BottomLeft:
                    vertices[0] = new Vector3(0f, textureSize.y, 0f);
                    vertices[1] = new Vector3(textureSize.x, textureSize.y, 0f);
                    vertices[2] = new Vector3(0f, 0f, 0f);
                    vertices[3] = new Vector3(textureSize.x, 0f, 0f);
                    break;

                case AULayer.Anchor.TopLeft:
                    vertices[0] = new Vector3(0f, 0f, 0f);
                    vertices[1] = new Vector3(textureSize.x, 0f, 0f);
                    vertices[2] = new Vector3(0f, -textureSize.y, 0f);
                    vertices[3] = new Vector3(textureSize.x, -textureSize.y, 0f);
                    break;
            }

            // Two triangles, 0-1-2 and 2-1-3, share the diagonal from vertex 1 to vertex 2.
            int[] triangles = new int[6] { 0, 1, 2, 2, 1, 3 };
            // Every normal points along -Z.
            Vector3 normal = new Vector3(0f, 0f, -1f);
            Vector3[] normals = new Vector3[4] { normal, normal, normal, normal };

            Color white = Color.white;
            // The layer's opacity is set into vertex alpha only here. UpdateVertices does not
            // touch colors, so it does not pick up later opacity changes.
            white.a = layer.worldOpacity;
            Color[] colors = new Color[4] { white, white, white, white };

            Mesh newMesh = new Mesh();
            newMesh.vertices = vertices;
            newMesh.triangles = triangles;
            newMesh.normals = normals;
            newMesh.colors = colors;

            // In play mode the old instance is destroyed before the new mesh is assigned; in edit
            // mode the shared mesh is just replaced.
            DestroyCurrentMesh();
            mesh = newMesh;

            // Resets UVs to the full texture, so any region set earlier by UpdateUVs is lost on
            // rebuild.
            UpdateUVs(0f, 0f, 1f, 1f, false);
        }

        private void CreateMaterial(Texture tex)
        {
            // Looks up the shader by name, then puts the texture into _MainTex with a white tint.
            Material mat = new Material(Shader.Find("ex2D/Alpha Blended"));
            mat.name = tex ? tex.name : string.Empty;
            mat.color = Color.white;
            mat.SetTexture("_MainTex", tex);

            DestroyCurrentMaterial();
            material = mat;

            // Re-enables the renderer whenever a texture is set.
            meshRenderer.enabled = true;
        }
        
        private void DestroyCurrentMesh()
        {
            // Shared assets in edit mode are never destroyed here, only instances in play mode.
            if (Application.isPlaying && mesh)
                DestroyImmediate(mesh);
        }

        private void DestroyCurrentMaterial()
        {
            if (Application.isPlaying && material)
                DestroyImmediate(material);
        }
    }
}
