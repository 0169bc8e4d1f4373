/*
 * Sample effect named "None" whose Sample step leaves both channel values unchanged.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born {
public class None : AUAudioSampleEffect {

	public None() {
	}
		
	public override string Name { 
		get { 
			return "None";
		} 
	}

	public override void Slider() {
	}
	
	public override void Block(int samplesblock) {
	}

	public override void Sample(ref float spl0, ref float spl1) {
		spl0 = spl0; 
		spl1 = spl1; 
	}


}
}
