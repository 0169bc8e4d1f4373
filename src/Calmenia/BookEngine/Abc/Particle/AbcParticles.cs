/*
 * Every 0.1 s, picks one of seven colours at random and sets it as the particle system's start
 * colour. Particles emitted after each change take the new colour, so a running emitter shows a
 * mix of hues.
 */
using System;
using UnityEngine;
using Random = System.Random;

namespace Calmenia.BookEngine.Abc.Particle
{
	public class AbcParticles : MonoBehaviour
	{
		private const float time = 0.1f;
		private float _timer;
		
		private void Start(){
		}
		
		private void Update()
		{
			_timer += Time.deltaTime;
			if (_timer > time)
			{
				// Subtracting the interval keeps the remainder instead of resetting to zero. A
				// 0.25 s frame leaves 0.15, so the next frame changes colour again. There is at
				// most one change per frame, even after a long frame.
				_timer -= time;

				var part = particleSystem;
                                                                                                                                                                
                            // The int overload of Range excludes its upper bound, so col is 0 to
                            // 6, each with a 1 in 7 chance.
                            var col = UnityEngine.Random.Range(0, 7);                                                            
                                switch (col)                                                                                         
                                {                                                                                                    
                                    case 0: part.startColor = new Color(0.95686275f, 0.03529412f, 0.03529412f); //red                
                                        break;                                                                                       
                                    case 1: part.startColor = new Color(0.95686275f, 0.4509804f, 0.17254902f); //orange               
                                        break;                                                                                       
                                    case 2: part.startColor = new Color(0.93333334f, 0.9254902f, 0.043137256f); //yellow              
                                        break;                                                                                       
                                    case 3: part.startColor = new Color(0.12156863f, 0.5137255f, 0.043137256f); //green               
                                        break;                                                                                       
                                    case 4: part.startColor = new Color(0.007843138f, 0.79607844f, 0.9098039f); //light blue           
                                        break;                                                                                       
                                    case 5: part.startColor = new Color(0.011764706f, 0.12156863f, 0.9098039f); //dark blue            
                                        break;                                                                                       
                                    case 6: part.startColor = new Color(0.59607846f, 0.043137256f, 0.96862745f); //purple              
                                        break;                                                                                       
                                    default: part.startColor = new Color(1f, 1f, 1f); //white                                            
                                        break;                                                                                       
                                }                                                                                                    
                                }                                                                                
			}
	}
}
