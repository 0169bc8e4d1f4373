/*
 * Keeps a textured quad on this object's MeshFilter and MeshRenderer for an AULayer. Setting Size
 * rebuilds the whole mesh from _size and the layer's anchor. OnAnchorChanged rewrites only the
 * four vertex positions from layer.size, and UpdateUVs picks the texture region. Setting texture
 * builds a fresh alpha-blended material. The mesh and material accessors use the shared assets in
 * edit mode and per-object instances in play mode, and the destroy helpers act only in play mode,
 * so edit-mode assets are left in place when meshes or materials are replaced or the component is
 * destroyed.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	/// <summary>
	/// Represents the sprite that uses Unity's mesh rendering
	/// </summary>
	[AddComponentMenu("Calmenia/AU Plane")]
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	[ExecuteInEditMode]
	public class AUPlane : MonoBehaviour
	{
	    [SerializeField]
	    private Texture _tex;

	    [SerializeField]
	    private Vector2 _size;
	    
	    private AULayer _layer;
	    private MeshFilter _meshFilter;
	    private MeshRenderer _meshRenderer;
	    
	    // -------------------------------
	    // accessor
	    // -------------------------------
	    
	    public Texture texture
	    {
	        get{ return _tex; }
	        set{
	            _tex = value;
	            CreateMaterial( value );
	        }
	    }
	    
	    private AULayer layer
	    {
	        get{
	            // Lazy lookups: Unity's overloaded bool conversion treats a missing or destroyed
	            // component as false, so the cache is refilled from GetComponent.
	            return _layer ? _layer : _layer = GetComponent<AULayer>();
	        }
	    }
	    
	    private MeshFilter meshFilter
	    {
	        get{
	            return _meshFilter ? _meshFilter : _meshFilter  = GetComponent<MeshFilter>();
	        }
	    }
	    
	    private MeshRenderer meshRenderer
	    {
	        get{
	            return _meshRenderer ? _meshRenderer : _meshRenderer  = GetComponent<MeshRenderer>();
	        }
	    }
	    private Mesh mesh
	    {
	        get{
	            if (!Application.isPlaying) // sharedMesh is non destructive, so it can be use in edit-mode
	                return meshFilter.sharedMesh;
	            // In play mode meshFilter.mesh yields a per-object copy; a mesh with no vertices
	            // is reported as null so Awake builds a real one.
	            if (meshFilter.mesh.vertices.Length > 0)
	                return meshFilter.mesh;
	            return null;
	        }
	        set{
	            if (!Application.isPlaying) 
	                meshFilter.sharedMesh = value;
	            else 
	                meshFilter.mesh = value;
	        }
	    }

	    private Material material  
	    {
	        get {
	            if (!Application.isPlaying) // same as with mesh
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
			get { 
				return _size; 
			} 
			set { 
				_size = value; 
				CreateMesh(_size);
			} 
		}
		
		public void OnAnchorChanged()
		{
		    UpdateVertices( layer.size );
		}
		
	    // -------------------------------
	    // MonoBehaviour
	    // -------------------------------
		
		void Awake()
        {
            if(!mesh)
            {
                CreateMissingMesh();
            }
        }
        
        void OnDestroy()
        {
            DestroyCurrentMesh();
            DestroyCurrentMaterial();
        }
        
		// -------------------------------
	    // Mesh
	    // -------------------------------
        
        private void CreateMissingMesh()
        {
            CreateMesh(_size);
        }
        
		public void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, bool rotated)
		{
		    Vector2[] uv = new Vector2[4];
		    
		    // The rotated mapping turns the texture region a quarter turn: the top edge samples
		    // the region's right column, from (xEnd,yEnd) down to (xEnd,yStart).
		    if(rotated)
		    {
		        uv[0] = new Vector2(xEnd, yEnd); //top-left
	            uv[1] = new Vector2(xEnd, yStart); // top-right
	            uv[2] = new Vector2(xStart, yEnd); //bottom-left
	            uv[3] = new Vector2(xStart, yStart);
		    }
		    else
		    {
	            // The unrotated full texture (0,0,1,1) gives top-left (0,1), top-right (1,1),
	            // bottom-left (0,0) and bottom-right (1,0).
	            uv[0] = new Vector2(xStart, yEnd); //top-left
	            uv[1] = new Vector2(xEnd, yEnd); // top-right
	            uv[2] = new Vector2(xStart, yStart); //bottom-left
	            uv[3] = new Vector2(xEnd, yStart);
            }
		        
	        if(mesh){
	            mesh.uv = uv;
	        }else{
	            Debug.LogError("Can not update UVs because there is no mesh");
	        }
		}
	    
	    private void UpdateVertices(Vector2 newSize)
	    {
	        // Vertex order must match CreateMesh (top-left, top-right, bottom-left, bottom-right)
	        // because the triangles and UVs index into it.
	        Vector3[] vertices = new Vector3[4];
		    AULayer.Anchor anchor = layer.anchor;
		    switch(anchor)
		    {
		        case AULayer.Anchor.Center:
		            
		            // Example: size (100,50) centered gives corners from (-50,25) to (50,-25).
		            vertices[0] = new Vector3(-newSize.x/2.0f, newSize.y/2.0f, 0); //top-left
		            vertices[1] = new Vector3(newSize.x/2.0f, newSize.y/2.0f, 0); // top-right
		            vertices[2] = new Vector3(-newSize.x/2.0f, -newSize.y/2.0f, 0); //bottom-left
		            vertices[3] = new Vector3(newSize.x/2.0f, -newSize.y/2.0f, 0);
		            
		            break;
		            
	            case AULayer.Anchor.BottomLeft:
	                vertices[0] = new Vector3(0, newSize.y, 0); //top-left
		            vertices[1] = new Vector3(newSize.x, newSize.y, 0); // top-right
		            vertices[2] = new Vector3(0, 0, 0); //bottom-left
		            vertices[3] = new Vector3(newSize.x, 0, 0);
	                break;
	                
	            case AULayer.Anchor.TopLeft:
	                // TopLeft puts the origin at the top-left corner, so the quad extends into
	                // negative y.
	                vertices[0] = new Vector3(0, 0, 0); //top-left
		            vertices[1] = new Vector3(newSize.x, 0, 0); // top-right
		            vertices[2] = new Vector3(0, -newSize.y, 0); //bottom-left
		            vertices[3] = new Vector3(newSize.x, -newSize.y, 0);
	                break;
	                
		        // Any other anchor leaves all four vertices at the origin.
		        default:
		            break;
		    }
		    
		    if(mesh){
		        mesh.vertices = vertices;
		        mesh.RecalculateBounds();
		        
		        // The layer is told only when vertices were actually written.
		        layer.OnVerticesUpdate();
		    }
	    }
	    
	    private void CreateMesh(Vector2 textureSize)
	    {
	        
	        // Tests _size rather than the parameter; both callers pass _size.
	        if(_size.x <= 0 || _size.y <= 0) return;
	        
		    Vector3[] vertices = new Vector3[4];
		    AULayer.Anchor anchor = layer.anchor;
		    switch(anchor)
		    {
		        case AULayer.Anchor.Center:
		            
		            vertices[0] = new Vector3(-textureSize.x/2.0f, textureSize.y/2.0f, 0); //top-left
		            vertices[1] = new Vector3(textureSize.x/2.0f, textureSize.y/2.0f, 0); // top-right
		            vertices[2] = new Vector3(-textureSize.x/2.0f, -textureSize.y/2.0f, 0); //bottom-left
		            vertices[3] = new Vector3(textureSize.x/2.0f, -textureSize.y/2.0f, 0);
		            
		            break;
		            
	            case AULayer.Anchor.BottomLeft:
	                vertices[0] = new Vector3(0, textureSize.y, 0); //top-left
		            vertices[1] = new Vector3(textureSize.x, textureSize.y, 0); // top-right
		            vertices[2] = new Vector3(0, 0, 0); //bottom-left
		            vertices[3] = new Vector3(textureSize.x, 0, 0);
	                break;
	                
	            case AULayer.Anchor.TopLeft:
	                vertices[0] = new Vector3(0, 0, 0); //top-left
		            vertices[1] = new Vector3(textureSize.x, 0, 0); // top-right
		            vertices[2] = new Vector3(0, -textureSize.y, 0); //bottom-left
		            vertices[3] = new Vector3(textureSize.x, -textureSize.y, 0);
	                break;
	                
		        default:
		            break;

		    }
		    
		    // TopLeft
            // 0---1
            // |   |
            // 2---3
        
		    int[] indices           = new int[]{ 0, 1, 2, 2, 1, 3 };
		    // Triangles 0-1-2 and 2-1-3 wind clockwise seen from negative z, the side these
		    // normals point to.
		    var normal = new Vector3(0, 0, -1);
		    Vector3[] normals           = new Vector3[]{ normal, normal, normal, normal }; 
		    
		    var color = Color.white;
		    // Vertex alpha is taken from the layer's world opacity once, when the mesh is built.
		    color.a = layer.worldOpacity;
		    Color[] colors              = new Color[]{ color, color, color, color };
		    
		    Mesh m = new Mesh();
		    m.vertices = vertices;
		    m.triangles = indices;
		    m.normals = normals;
		    m.colors = colors;
		    
		    // The old mesh must be destroyed before the new one is assigned, or the destroy would
		    // hit the new mesh.
		    DestroyCurrentMesh();
			mesh = m;
			
			// New meshes start by showing the whole texture, unrotated.
			UpdateUVs(0, 0, 1, 1, false);
	    }
	    
	    private void CreateMaterial(Texture tex)
	    {
	        Material m = new Material( Shader.Find( "ex2D/Alpha Blended" ) );
		    // The material is named after its texture, or left unnamed when the texture is null.
		    m.name = tex ? tex.name : string.Empty;
		    m.color = Color.white;
		    m.SetTexture( "_MainTex", tex );
		    
		    DestroyCurrentMaterial();
		    material = m;
		    // The renderer is switched on whenever a texture is assigned, even a null one.
		    meshRenderer.enabled = true;	        
	    }
	    
	    void DestroyCurrentMesh()
	    {
	        if(Application.isPlaying && mesh){
	        	DestroyImmediate(mesh);
	    	}
	    }
	    void DestroyCurrentMaterial()
	    {
	        if (Application.isPlaying && material) DestroyImmediate(material);
	    }
	}
}
