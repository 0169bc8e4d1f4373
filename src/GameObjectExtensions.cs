using UnityEngine;

/// <summary>
/// Places the reader's planes from book coordinates. The book page is 1024x768 design pixels in
/// landscape and 768x1024 in portrait, origin top-left, y down; it is fitted into the screen
/// keeping its aspect, and the bars left over are Border (top and bottom) and Border1 (left and
/// right), in screen pixels. Planes are the 10x10 unit plane mesh, so their x and z scale set
/// their width and height.
/// </summary>
public static class GameObjectExtensions {

	public static float Border;
	public static float Border1;

	/// <summary>False while a phase slide moves the planes; the phase text waits for it.</summary>
	public static bool textload = true;

	const float PLANE_SIZE = 10f;
	const float SLIDE_SECONDS = 0.5f;

	/// <summary>Screen pixels per design pixel; also sets the bars.</summary>
	static float Fit(string orientation)
	{
		float pageWidth = orientation == "portrait" ? 768f : 1024f;
		float pageHeight = orientation == "portrait" ? 1024f : 768f;
		float scale = Mathf.Min(Screen.width / pageWidth, Screen.height / pageHeight);
		Border1 = (Screen.width - pageWidth * scale) / 2f;
		Border = (Screen.height - pageHeight * scale) / 2f;
		return scale;
	}

	/// <summary>The world point of a design point (x, y) on the fitted page.</summary>
	static Vector3 ToWorld(float x, float y, float scale)
	{
		return Camera.main.ScreenToWorldPoint(new Vector3(Border1 + x * scale, Screen.height - Border - y * scale, 0f));
	}

	/// <summary>
	/// Sizes the plane to size (design pixels) and puts its top-left corner at position (x, y);
	/// position.z becomes its depth.
	/// </summary>
	public static void Posi(this GameObject go, Vector3 position, Vector2 size, string orientation)
	{
		float scale = Fit(orientation);
		Vector3 topLeft = ToWorld(position.x, position.y, scale);
		Vector3 bottomRight = ToWorld(position.x + size.x, position.y + size.y, scale);
		go.transform.position = new Vector3((topLeft.x + bottomRight.x) / 2f, (topLeft.y + bottomRight.y) / 2f, position.z);
		go.transform.localScale = new Vector3((bottomRight.x - topLeft.x) / PLANE_SIZE, 1f, (topLeft.y - bottomRight.y) / PLANE_SIZE);
	}

	/// <summary>Puts the object at the design point (x, y) without sizing it; position.z becomes its depth.</summary>
	public static void PosiOnly(this GameObject go, Vector3 position, string orientation)
	{
		Vector3 world = ToWorld(position.x, position.y, Fit(orientation));
		go.transform.position = new Vector3(world.x, world.y, position.z);
	}

	/// <summary>Moves the plane to the world offset (x, y), shifting its depth by zOffset.</summary>
	public static void PositionSetter(this GameObject go, Vector3 offset, float zOffset)
	{
		go.transform.position = new Vector3(offset.x, offset.y, go.transform.position.z + zOffset);
	}

	/// <summary>
	/// One frame of a phase slide between the two halves of a wide page, started from world x: a
	/// forward slide goes to -x, a backward one back to x. textload stays false until it arrives.
	/// </summary>
	public static void Animator(this GameObject go, float x, bool isForward)
	{
		float target = isForward ? -x : x;
		Vector3 p = go.transform.position;
		float step = 2f * Mathf.Abs(x) * Time.deltaTime / SLIDE_SECONDS;
		float newX = Mathf.Abs(target - p.x) <= step ? target : p.x + (target > p.x ? step : -step);
		go.transform.position = new Vector3(newX, p.y, p.z);
		textload = newX == target;
	}
}
