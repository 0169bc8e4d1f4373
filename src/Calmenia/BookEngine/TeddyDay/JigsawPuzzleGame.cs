/*
 * Runs a drag-and-drop jigsaw on mouse button 0, with one active piece at a time. A press within
 * any piece's radius marks a hit and shows the active piece's glow; dragging then moves the active
 * piece, whichever piece was pressed. On release, a piece near its destination snaps into place,
 * and the first unfinished piece in list order becomes active. When none remain, the finish glow
 * is shown and input stops.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyDay
{
	public class JigsawPuzzleGame : MonoBehaviour
	{
		public List<JigsawPuzzleBlock> m_blocks = new List<JigsawPuzzleBlock>();
		
		public int m_start_block_index = 5;
		
		bool m_hit_any_jigsaw_piece = false;
		bool m_jigsaw_finished = false;
		bool m_jigsaw_in_play = false;
		
		JigsawPuzzleBlock m_current_jigsaw = null;
		
		void Awake()
		{
			// The default start index 5 needs at least six blocks in the list, or Awake throws.
			m_current_jigsaw = m_blocks[ m_start_block_index ];
			GameObject.Find("JigsawPuzzleFinishGlow").renderer.enabled = false;
		}
		
		void Update()
		{
			Vector3 m_mouse_pos;
			
			if (Input.GetMouseButtonDown(0)) 
			{		
				m_mouse_pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				m_hit_any_jigsaw_piece = false;
				
				if (!m_jigsaw_finished) 
				{
					foreach (JigsawPuzzleBlock block in m_blocks) 
					{
						Vector3 bpos = block.transform.localPosition;
						// Plain 2D distance, ignoring z.
						float dist = Mathf.Sqrt((bpos.x - m_mouse_pos.x)*(bpos.x - m_mouse_pos.x) + (bpos.y - m_mouse_pos.y)*(bpos.y - m_mouse_pos.y));
						
						if (dist <= block.m_radius) 
						{
							m_current_jigsaw.SetGlowVisible(true);
							m_jigsaw_in_play = true;
							m_hit_any_jigsaw_piece = true;
							
							// Leaving the loop early only saves work, because the hit flags are
							// already set.
							if (m_current_jigsaw == block)
							{
								return;
							}
						}
					}
				}
			}
			else if (Input.GetMouseButton(0)) 
			{		
				// GetMouseButton is also true on the press frame, but the else-if chain means
				// movement starts from the next frame.
				m_mouse_pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				if (m_hit_any_jigsaw_piece) 
				{
					m_current_jigsaw.SetGlowVisible(false);
					m_current_jigsaw.transform.localPosition = new Vector3(m_mouse_pos.x, m_mouse_pos.y, m_current_jigsaw.transform.localPosition.z);
				}
			}
			else if (Input.GetMouseButtonUp(0)) 
			{		
				m_mouse_pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				if (m_hit_any_jigsaw_piece) 
				{
					if (m_current_jigsaw.IsDone())
					{
						m_current_jigsaw.SetFinished();
						
						// Finished pieces sit exactly on their destination, so they pass IsDone
						// and are skipped; the first unfinished piece in list order comes next.
						foreach (JigsawPuzzleBlock block in m_blocks)
						{
							if (!block.IsDone())
							{
								// proceed to next block
								m_current_jigsaw = block;
								m_current_jigsaw.SetGlowVisible(true);
								return;
							}
						}
						// if we reach this point, the whole jigsaw has been completed
						m_current_jigsaw = null;
						// With m_jigsaw_finished set, later presses skip the hit test, so
						// m_hit_any_jigsaw_piece stays false and the null current piece is never
						// used.
						m_jigsaw_finished = true;
						m_jigsaw_in_play = false;

						GameObject.Find("JigsawPuzzleFinishGlow").renderer.enabled = true;
						GlowSprite gs = GameObject.Find("JigsawPuzzleFinishGlow").GetComponent<GlowSprite>();
						gs.StartAnimation();
					}
					else
					{
						// A miss leaves the piece where it was dropped and shows its glow again.
						m_current_jigsaw.SetGlowVisible(true);
					}
					
					m_hit_any_jigsaw_piece = false;
				}			
			} 
		}
	}
}
