/*
 * Touch callback giving the touched glow sprite and a float distance.
 */
namespace Calmenia.BookEngine.Born
{
	public interface GlowSpriteListener
	{
		void OnGlowSpriteTouched (GlowSprite glow, float dist);
	}
}
