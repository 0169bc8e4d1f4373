/*
 * Keeps an ordered list of AUAudioSampleEffect objects that callers can add to, remove from,
 * clear, reorder one step at a time and enumerate. Both the generic and the non-generic
 * enumerators come from the same list, so iteration follows list order.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born
{	
	public class AUAudioSampleEffectChain: IEnumerable, IEnumerable<AUAudioSampleEffect> 
	{    
		 /// <summary>
		 /// The list is public, so outside code can change it directly. Count, Contains, the moves
		 /// and enumeration all read this same list.
		 /// </summary>
		 public  List<AUAudioSampleEffect> effects;
		 public AUAudioSampleEffectChain()
		 {
		     effects = new List<AUAudioSampleEffect>();
		 }
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
		    return (System.Collections.IEnumerator) effects.GetEnumerator();
		}
		
		public void Add(AUAudioSampleEffect effect)
		{
			effects.Add(effect);
		}
		
		/// <summary>
		/// Moves an effect one place earlier by removing it and inserting it again. For [A,B,C],
		/// MoveUp(C) finds index 2, removes it to get [A,B], then inserts at 1 to give [A,C,B] and
		/// returns true. The first element returns false and stays put. IndexOf finds the first
		/// equal entry, so with duplicates only that one moves.
		/// </summary>
		public bool MoveUp(AUAudioSampleEffect effect)
		{
			int index = effects.IndexOf(effect);
			
			if (index == -1) {
				throw new System.ArgumentException("The specified effect is not part of this effect chain");
			}
			
			if (index > 0)
			{
				effects.RemoveAt(index);
				effects.Insert(index - 1, effect);
				return true;
			}
			else
				return false;
		}
		
		/// <summary>
		/// Mirror of MoveUp: the last element returns false. In both methods an effect that is not
		/// in the list throws ArgumentException.
		/// </summary>
		public bool MoveDown(AUAudioSampleEffect effect)
		{
			int index = effects.IndexOf(effect);
			
			if (index == -1) {
				throw new System.ArgumentException("The specified effect is not part of this effect chain");
			}
			
			if (index < Count-1)
			{
				effects.RemoveAt(index);
				effects.Insert((index + 1), effect);
				return true;
			}
			else
				return false;
		}
		
		public void Clear()
		{
			effects.Clear();
		}
		
		public bool Contains(AUAudioSampleEffect item)
		{
			return effects.Contains(item);
		}		
		
		public int Count
		{
			get { return effects.Count; }
		}
		
		public bool Remove(AUAudioSampleEffect effect)
		{
			return effects.Remove(effect);
		}
		
		public IEnumerator<AUAudioSampleEffect> GetEnumerator()
		{
			return (System.Collections.Generic.IEnumerator<AUAudioSampleEffect>) effects.GetEnumerator();
		}
	}
}
