/*
 * Reveals groups of scene objects one after another. CreateDisplayer turns each element into a
 * displayer and finds children of the named root object whose names contain any of the element's
 * name fragments. It then either hides those objects' renderers or stops their animations.
 * Display, run as a coroutine, waits for each group's delay in turn and then shows or plays that
 * group. Groups run in list order, so each delay counts from the previous group's reveal.
 */
namespace Calmenia.BookEngine.Born
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using UnityEngine;

	using Calmenia.BookEngine.Facade;

	public class BornIncrementalDisplayer {
		/// <summary>
		/// Describes one group: the name fragments to match, the delay before the group appears,
		/// whether to play animations instead of enabling renderers, and the root object whose
		/// direct children are searched.
		/// </summary>
		public class BornIncrementalDisplayerElement {
			public string[] m_names;
			public string m_root_go_name = "Background";
			public float m_delay_time;
			public bool m_is_animation;
			public AUAnimations.AnimationType m_animation_type = AUAnimations.AnimationType.Loop;

			public BornIncrementalDisplayerElement(string[] names, float delay_time, bool is_animation, AUAnimations.AnimationType type = AUAnimations.AnimationType.Loop, string root_go_name = "Background")
			{
				m_names = names;
				m_delay_time = delay_time;
				m_is_animation = is_animation;
				m_animation_type = type;
				m_root_go_name = root_go_name;
			}
		}

		public List<GameObject> m_gos;
		public float m_delay_time;
		public bool m_is_animation;
		public AUAnimations.AnimationType m_animation_type = AUAnimations.AnimationType.Loop;

		public BornIncrementalDisplayer() 
		{
			m_gos = new List<GameObject>();
			m_delay_time = 0.1f;
			m_is_animation = false;
			m_animation_type = AUAnimations.AnimationType.Loop;
		}

		public BornIncrementalDisplayer(float delay = 0.5f, bool is_animation = false, AUAnimations.AnimationType type = AUAnimations.AnimationType.Loop) 
		{
			m_gos = new List<GameObject>();
			m_delay_time = delay;
			m_is_animation = is_animation;
			m_animation_type = type ;
		}

		public static IEnumerator Display(List<BornIncrementalDisplayer> disp) {
			foreach (BornIncrementalDisplayer one_disp in disp) {
				yield return new WaitForSeconds(one_disp.m_delay_time);

				foreach (GameObject go in one_disp.m_gos)  {
					// An object destroyed during the wait compares equal to null in Unity and is
					// skipped.
					if (go != null)  {
						if (!one_disp.m_is_animation) {
							go.renderer.enabled = true;
						} else {
							go.GetComponent<AUAnimations>().PlayDefault(one_disp.m_animation_type);
						}
					}
				}
			}
		}
		
		public static List<BornIncrementalDisplayer> CreateDisplayer(List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> elements) 
		{
			List<BornIncrementalDisplayer> disps = new List<BornIncrementalDisplayer>();
			foreach (BornIncrementalDisplayer.BornIncrementalDisplayerElement e in elements) {
				BornIncrementalDisplayer disp = new BornIncrementalDisplayer(e.m_delay_time, e.m_is_animation, e.m_animation_type);
				disps.Add(disp);
			}
			
			// Index q ties each element to the displayer created from it above, so both lists line
			// up by position.
			for (int q = 0; q < elements.Count; ++q) {
				GameObject root_go = GameObject.Find(elements[q].m_root_go_name);
				foreach (Transform t in root_go.transform) {
					for (int r = 0; r < elements[q].m_names.Length; ++r) {
						// This is a substring match. An object that matches several fragments is
						// added once per matching fragment.
						if (t.gameObject.name.Contains(elements[q].m_names[r])) {
							if (elements[q].m_is_animation) {
								AUAnimations anim = t.gameObject.GetComponent<AUAnimations>();
								if (anim != null) {
									// This stops the animation from starting by itself, so Display
									// controls when it plays.
									anim.playDefaultAtBegin = false;
									anim.StopAllAnims();
									disps[q].m_gos.Add(t.gameObject);
								}
							} else {
								if (t.gameObject.renderer != null) {
									t.gameObject.renderer.enabled = false;
									disps[q].m_gos.Add(t.gameObject);
								}
							}
						}
					}
				}
			}
			
			return disps;
		}
	}
}
