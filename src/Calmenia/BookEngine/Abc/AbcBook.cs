/*
 * Moves the book between its cover pose at the origin and its game pose 768 units up, with one
 * eased animation of BOOK_DURATION seconds stepped in Update.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// Slides the book between its cover and game poses, as AbcGameBg does for the background.
	/// </summary>
	public class AbcBook : MonoBehaviour
	{
		private const float BOOK_DURATION = 1.2f;
		private Vector2 coverPos = new Vector2(0, 0);
		private Vector2 gamePos = new Vector2(0, 768);

		private AUBasicAnim<Vector2> posAnim = new AUBasicAnim<Vector2>();

		public void MoveToGamePos()
		{
			MoveTo(gamePos);
		}

		public void MoveToCoverPos()
		{
			MoveTo(coverPos);
		}

		private void MoveTo(Vector2 pos)
		{
			posAnim.fromValue = transform.localPosition;
			posAnim.toValue = pos;
			posAnim.Play(true);
		}

		void Awake()
		{
			posAnim.AddTarget((Vector2 val) => {
				// Only x and y are animated; z is kept from the current position.
				transform.localPosition = new Vector3(val.x, val.y, transform.localPosition.z);
			});
			posAnim.duration = BOOK_DURATION;
			posAnim.easingFunc = AUBasicAnim.EaseInOut;
		}

		void Update()
		{
			posAnim.Update();
		}
	}
}
