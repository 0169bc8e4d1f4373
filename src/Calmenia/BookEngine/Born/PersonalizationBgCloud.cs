/*
 * Scrolls a cloud texture sideways by moving the mesh's UV x coordinates by 0.1 units per second
 * every frame.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
		public class PersonalizationBgCloud : MonoBehaviour
		{
			Mesh _mesh ;
			float _scrollSpeed = 0.1f;
		
			void Start()
			{
				_mesh = transform.GetComponent<MeshFilter>().mesh;
			}
		
			void Update() 
			{
				Vector2[] uvs = _mesh.uv;
		
				uvs[0] = new Vector2((uvs[0].x + (_scrollSpeed*Time.deltaTime)) % 1f, (uvs[0].y));
				// Only uvs[0] wraps modulo 1; the others are rebuilt from it, so the quad always
				// spans one texture width.
				uvs[1] = new Vector2(uvs[0].x + 1f, uvs[1].y);
				uvs[2] = new Vector2(uvs[0].x, uvs[2].y);
				uvs[3] = new Vector2(uvs[1].x, uvs[3].y);
		
				_mesh.uv = uvs;
			}
		}
}
