namespace Calmenia.BookEngine.TeddyDay{
	//here go all interfaces related to the GlowSprite class...  
	//for now its only one interface
	//when someone touches a layer and the layer is either the actual glowsprite or is dependant/attached to it
    public interface GlowSpriteListener{
		/// <summary>
		/// Receives the touched glow sprite and a float distance.
		/// </summary>
		void OnGlowSpriteTouched(GlowSprite glow, float dist);
    }
}
