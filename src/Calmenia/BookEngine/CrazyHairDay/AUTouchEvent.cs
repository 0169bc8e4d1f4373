/*
 * Immutable touch sample pairing a finger id with a position; the second constructor copies
 * another event. AUMovable reads pos as coordinates local to the touched layer.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class AUTouchEvent {
	    
	    private int _fingerId;
	    private Vector2 _pos;
	    
	    public AUTouchEvent(int fingerId, Vector2 pos){
	        _fingerId = fingerId;
	        _pos = pos;
	    }
	    
	    public AUTouchEvent(AUTouchEvent evt){
	        _fingerId = evt.fingerId;
	        _pos = evt.pos;
	    }
	    
	    // -------------------------------
	    // accessor
	    // -------------------------------
	    
	    public int fingerId{get{ return _fingerId; }}
	    public Vector2 pos{get{ return _pos; }}
	}
}
