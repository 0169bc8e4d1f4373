/*
 * Rebuilds hair strand meshes under a root object from a text asset. The first overload loads the
 * asset from the resource bundle and then calls the second, after which it invokes the callback
 * with null. The second overload clears the root's children and reads the text line by line, using
 * ParseHairInfo to split lines into strand headers, which carry a material and a width, and
 * points. Runs of points become strands, and each strand with at least two points is corrected,
 * measured and turned into a GameObject parented under the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	
	public partial class HairDataImporter
	{
		private static List<List<AUPathMesh.VertexData>> m_out_mesh = new List<List<AUPathMesh.VertexData>>();
		private static List<GameObject> m_out_gos = new List<GameObject>();
		
		public static void LoadHairData(CoroutineManager coroutine_manager, string hairdata_filename, GameObject root, List<Material> material, List<string> hair_style_names, List<List<AUPathMesh.VertexData>> out_mesh, List<GameObject> out_gos, Action<UnityEngine.Object> callback = null)
		{
			// The loaded object is cast with "as TextAsset", so a resource of another type arrives
			// as null.
			AUAssetLoader.LoadResources(coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, hairdata_filename, (UnityEngine.Object val) => {
				LoadHairData(val as TextAsset, root, material, hair_style_names, out_mesh, out_gos);
				if(callback != null) { callback(null); }
			});
		}
		
		public static void LoadHairData(TextAsset hair_data, GameObject root, List<Material> material, List<string> hair_style_names, List<List<AUPathMesh.VertexData>> out_mesh, List<GameObject> out_gos)
		{
			foreach(Transform child in root.transform)
			{
				if(child != null)
				{
					GameObject.Destroy(child.gameObject);
				}
			}
			StringReader reader = null;
			List<float> material_margin_w = new List<float> ();
			for(int i = 0; i < material.Count; i++)
			{
				// Half of each material's texture width is collected by material index and passed
				// to the parser for every line.
				material_margin_w.Add(material[i].mainTexture.width / 2f);
			}
			reader = new StringReader (hair_data.text);
			if (reader == null)
			{
				Debug.Log("hairdata_filename not found or not readable");
			}
			else
			{
				string line;
				bool dummy;
				int material_index = 0;
				Vector3 pos;
				float default_width = 1, w;
				int material_id;

				List<AUPathMesh.VertexData> mesh = new List<AUPathMesh.VertexData>();
				while ((line = reader.ReadLine()) != null)
				{
					// A recognised line is either a header (dummy is true), which starts a new
					// strand with its material id and width, or a point whose position lands in
					// pos.
					if (ParseHairInfo(line, hair_style_names, material_margin_w, out dummy, out material_id,  out pos, out w))
					{
						if(dummy)
						{
							// A strand of zero or one point is dropped, because a path needs at
							// least two vertices.
							if(mesh.Count >= 2)
							{
								out_mesh.Add (mesh);
							}
							mesh = new  List<AUPathMesh.VertexData>();
							material_index = material_id;
							default_width = w;
						}
						else
						{
							// Each point takes the width and material of the most recent header;
							// points that come before any header use width 1 and material 0.
							mesh.Add( new AUPathMesh.VertexData(pos,default_width,0,0,new Color32(255,255,255,255), material_index));
							
						}
					}
					else
					{
						// A line the parser rejects ends the current strand just as a header
						// would, but leaves the material and width unchanged.
						if(mesh.Count >=2)
						{
							out_mesh.Add (mesh);
						}
						mesh= new List<AUPathMesh.VertexData>();
					}
				}
				if(mesh.Count >=2)
				{
					out_mesh.Add(mesh);
				}
				
				for (int i = 0; i < out_mesh.Count; i++)
				{
					// The material for a strand comes from its first vertex, so every header's
					// material id must be a valid index into the material list.
					out_mesh[i] = AUPathMesh.CorrectInputData(out_mesh[i], 1, 1, 2, 625f);
					AUPathMesh.ComputeLengthRatio(out_mesh[i]);
					out_gos.Add (AUPathMesh.CreateMeshFromPath(out_mesh[i], 1, material[out_mesh[i][0]._material_index], null));
				}

				for(int i = 0; i < out_gos.Count; i++)
				{
					if (out_gos[i] != null)
					{
						out_gos[i].transform.parent = root.transform;
						// Depth grows with the root's child count, giving strands an offset of
						// -0.001, -0.002 and so on; Destroy is deferred to the end of the frame,
						// so children removed above are still counted here.
						out_gos[i].transform.localPosition = new Vector3(0, 0, root.transform.childCount * -0.001f);
						out_gos[i].name = "hair" + i.ToString();
					}
				}
			}
		}
	}
}
