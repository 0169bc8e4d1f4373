namespace Calmenia.BookEngine.ChalkBox{
	//here go all interfaces related to the GlowSprite class...  
	//for now its only one interface
	//when someone touches a layer and the layer is either the actual glowsprite or is dependant/attached to it
    public interface GlowSpriteListener{
		/// <summary>
		/// Receives the glow sprite and a float distance for the touch.
		/// </summary>
		void OnGlowSpriteTouched(GlowSprite glow, float dist);
    }
}
