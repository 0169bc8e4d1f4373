/*
 * One puzzle piece: it reports whether it lies near its destination, snaps there, and shows or
 * hides an optional pulsing glow.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	public class JigsawPuzzleBlock : MonoBehaviour
	{
		public GameObject m_glow_sprite;
		public GameObject m_sprite;
		public Vector3 m_destination = new Vector3();
		[SerializeField] bool m_has_glow = true;
		public float m_radius = 30f;
		
		public bool IsDone()
		{
			float dist = Vector2.Distance(new Vector2(transform.localPosition.x, transform.localPosition.y), new Vector2(m_destination.x, m_destination.y));
			Debug.Log("IsDone: " + dist);
			// Counts as done within half the radius in x and y: with the default 30, any distance
			// under 15 units qualifies. z is ignored.
			if (dist < m_radius / 2f) 
			{
				return true;
			}
			return false;
		}
		
		public bool hasGlow {
			get{
				return m_has_glow;
			}
			set {
				m_has_glow = value;
			}
		}
		
		public void SetFinished()
		{
			transform.localPosition = new Vector3(m_destination.x, m_destination.y, transform.localPosition.z);
		}
		
		public void SetGlowVisible(bool v)
		{
			// Blocks without a glow ignore this call; showing the glow restarts its pulse and
			// counts as user activity.
			if (m_has_glow) 
			{
				m_glow_sprite.SetActive(v);
				if (v) 
				{
					StartGlowing();
				}
			}
		}
		
		public void StartGlowing()
		{
			GlowSprite gs = m_glow_sprite.GetComponent<GlowSprite>();
			gs.StartAnimation();
			PageManager.Instance.OnUserActivity();
		}
	}
}
