/*
 * Builds and maintains one textured quad for an AULayer. The quad has four vertices placed around
 * the layer's anchor, two triangles, normals facing -Z, a white vertex colour carrying the layer's
 * world opacity, and full-texture UVs. Setting Size rebuilds the mesh, setting texture builds a
 * fresh material, and OnAnchorChanged moves the existing vertices to fit the layer's size. At play
 * time the component works on per-instance mesh and material copies and destroys each one when it
 * is replaced or the component is destroyed; in the editor it uses the shared assets and destroys
 * nothing.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
    [ExecuteInEditMode]
    [RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
    [AddComponentMenu("Calmenia/AU Plane")]
    public class AUPlane : MonoBehaviour {
        [SerializeField]
        private Texture _tex;
        [SerializeField]
        private Vector2 _size;
        private AULayer _layer;
        private MeshFilter _meshFilter;
        private MeshRenderer _meshRenderer;

        //********************* Properties *********************//

        public Texture texture {
            get { return _tex; }
            set {
                _tex = value;
                CreateMaterial(value);
            }
        }

        /// <summary>
        /// These getters cache components lazily; Unity's overloaded bool test treats a destroyed
        /// component as missing, so in that case the component is fetched again.
        /// </summary>
        private AULayer layer {
            get {
                if (_layer) return _layer;
                else return _layer = GetComponent<AULayer>();
            }
        }
        private MeshFilter meshFilter {
            get {
                if (_meshFilter) return _meshFilter;
                else return _meshFilter = GetComponent<MeshFilter>();
            }
        }
        private MeshRenderer meshRenderer {
            get {
                if (_meshRenderer) return _meshRenderer;
                else return _meshRenderer = GetComponent<MeshRenderer>();
            }
        }
        private Mesh mesh {
            get {
                // At play time an instance mesh with no vertices is reported as null, so Awake
                // treats an empty mesh as missing and builds one.
                if (Application.isPlaying) {
                    if ((meshFilter.mesh.vertices.Length > 0))
                        return meshFilter.mesh;
                    return null;
                } else
                    return meshFilter.sharedMesh;
            }
            set {
                if (!Application.isPlaying) {
                    meshFilter.sharedMesh = value;
                } else {
                    meshFilter.mesh = value;
                }
            }
        }
        private Material material {
            get {
                // The editor path uses the shared material, while play time uses the renderer's
                // per-instance material.
                if (!Application.isPlaying)
                    return meshRenderer.sharedMaterial;
                else
                    return meshRenderer.material;
            }
            set {
                if (!Application.isPlaying)
                    meshRenderer.sharedMaterial = value;
                else
                    meshRenderer.material = value;
            }
        }
        public Vector2 Size {
            get { return _size; }
            set {
                _size = value;
                CreateMesh(_size);
            }
        }
        public void OnAnchorChanged() {
            // Refits the vertices to layer.size, not to _size, and leaves the triangles, colours
            // and UVs untouched.
            UpdateVertices(layer.size);
        }

        private void Awake() {
            // CreateMesh returns early when _size is not positive on both axes, so a zero-sized
            // plane stays without a mesh.
            if (!mesh) {
                CreateMissingMesh();
            }
        }

        private void OnDestroy() {
            DestroyCurrentMesh();
            DestroyCurrentMaterial();
        }

        private void CreateMissingMesh() {
            CreateMesh(_size);
        }

        public void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, bool rotated = false) {
            Vector2[] uvs = new Vector2[4];
            // The vertex order is top-left, top-right, bottom-left, bottom-right. Unrotated,
            // UpdateUVs(0,0,1,1) gives the top-left corner (0,1) and the bottom-right corner
            // (1,0); rotated, the corners receive their UVs a quarter turn round, so the top-left
            // gets (xEnd,yEnd).
            if (rotated) {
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

            if (mesh)
                mesh.uv = uvs;
            else
                Debug.LogError("Can not update UVs because there is no mesh");
        }

        private void UpdateVertices(Vector2 newSize) {
            Vector3[] vertices = new Vector3[4];
            // Uses the same corner layout as CreateMesh; with a Center anchor and size (4,2), the
            // corners land at x = ±2 and y = ±1.
            AULayer.Anchor anchor = layer.anchor;
            switch (anchor) {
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
                case AULayer.Anchor.TopRight:
                    vertices[0] = new Vector3(-newSize.x, 0, 0);
                    vertices[1] = new Vector3(0, 0, 0);
                    vertices[2] = new Vector3(-newSize.x, -newSize.y, 0);
                    vertices[3] = new Vector3(0, -newSize.y, 0);
                    break;
            }

            if (mesh) {
                mesh.vertices = vertices;
                // Bounds are recalculated before the layer is notified, so the layer sees the new
                // extent.
                mesh.RecalculateBounds();
                layer.OnVerticesUpdate();
            }
        }

        private void CreateMesh(Vector2 textureSize) {
            // The guard checks the stored _size; both callers pass _size, so it agrees with the
            // argument.
            if (_size.x <= 0 || _size.y <= 0)
                return;

            Vector3[] vertices = new Vector3[4];
            AULayer.Anchor anchor = layer.anchor;
            switch (anchor) {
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
                case AULayer.Anchor.TopRight:
                    vertices[0] = new Vector3(-textureSize.x, 0, 0);
                    vertices[1] = new Vector3(0, 0, 0);
                    vertices[2] = new Vector3(-textureSize.x, -textureSize.y, 0);
                    vertices[3] = new Vector3(0, -textureSize.y, 0);
                    break;
            }

            // The two triangles are (top-left, top-right, bottom-left) and (bottom-left,
            // top-right, bottom-right), sharing the diagonal from vertex 1 to vertex 2.
            int[] tri = { 0, 1, 2, 2, 1, 3 };
            Vector3[] normals = new Vector3[4];
            Vector3 forward = new Vector3(0, 0, -1);
            normals[0] = forward;
            normals[1] = forward;
            normals[2] = forward;
            normals[3] = forward;

            Color[] colors = new Color[4];
            Color c = Color.white;
            // Opacity is baked into the vertex alpha when the mesh is built, so later opacity
            // changes need a rebuild or other code to show.
            c.a = layer.worldOpacity;
            colors[0] = c;
            colors[1] = c;
            colors[2] = c;
            colors[3] = c;

            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.triangles = tri;
            mesh.normals = normals;
            mesh.colors = colors;
            // At play time the old mesh is destroyed before the new one is assigned, because the mesh getter
            // returns whichever mesh is currently assigned.
            DestroyCurrentMesh();
            this.mesh = mesh;
            // Resets the UVs to cover the whole texture, undoing any earlier sub-rectangle.
            UpdateUVs(0f, 0f, 1f, 1f, false);
        }

        private void CreateMaterial(Texture tex) {
            // The material is named after the texture, or given an empty name when there is no
            // texture.
            Material material = new Material(Shader.Find("ex2D/Alpha Blended"));
            material.name = tex ? tex.name : string.Empty;
            material.color = Color.white;
            material.SetTexture("_MainTex", tex);
            // The previous material is destroyed first, because the material getter returns
            // whichever material is currently assigned.
            DestroyCurrentMaterial();
            this.material = material;
            // The renderer is switched on once a material is assigned.
            meshRenderer.enabled = true;
        }

        private void DestroyCurrentMesh() {
            // Only play-time copies are destroyed; in the editor the shared mesh and material
            // assets are left alone.
            if (Application.isPlaying && mesh) {
                DestroyImmediate(mesh);
            }
        }

        private void DestroyCurrentMaterial() {
            if (Application.isPlaying && material) {
                DestroyImmediate(material);
            }
        }
    }
}
