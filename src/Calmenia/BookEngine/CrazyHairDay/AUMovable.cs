/*
 * Lets the user drag a layer with one or more fingers. Touch callbacks from the AULayer record
 * each finger's screen position by id. Whenever a finger is added or lifted, PrepareForMove stores
 * the fingers' average position in layer-local space. On every move, ProcessMove shifts the layer
 * so that local point sits under the fingers' current screen average. Horizontal or vertical
 * motion is locked by putting that axis of the layer center back after each shift.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
	[RequireComponent(typeof(AULayer))]
	public class AUMovable : MonoBehaviour, AUTouchListener {
		
	    protected AULayer _layer;
	    
	    /// <summary>
	    /// Screen positions keyed by finger id; kept in screen space so they stay valid while the
	    /// layer under them moves.
	    /// </summary>
	    private Dictionary<int, Vector2> _fingersScreenPos = new Dictionary<int, Vector2>();
	    
	    [SerializeField] bool _moveEnabled = true;
	    [SerializeField] bool _horizontalEnabled = true;
	    [SerializeField] bool _verticalEnabled = true;
	    
	    /// <summary>
	    /// Layer-local point that should stay under the fingers' centroid; recomputed whenever the
	    /// finger set changes so the layer does not jump when a finger is added or lifted.
	    /// </summary>
	    private Vector2 _initialFingersLocalCenter = Vector2.zero;
		// -------------------------------
		// accessor
		// -------------------------------
	    
	    protected bool moveEnabled
	    {
	        get{
	            return _moveEnabled;
	        }
	        set{
	            if(_moveEnabled == value) return;
	            _moveEnabled = value;
	            // Re-anchor on re-enable, since fingers are still recorded while moving is off and
	            // may have come or gone meanwhile.
	            if(_moveEnabled){
	                PrepareForMove();
				}
	        }
	    }
	    
	    protected bool horizontalEnabled
	    {
	        get{
	            return _horizontalEnabled;
	        }
	        set{
	            if(_horizontalEnabled == value) return;
	            _horizontalEnabled = value;
	            // Turning off both axes also turns off moving; while either axis is on, moving is
	            // enabled and the anchor refreshed.
	            if(_horizontalEnabled || _verticalEnabled){
	                moveEnabled = true;
	                PrepareForMove();
	            }else{
	                moveEnabled = false;
	            }
	        }
	    }
	    
	    protected bool verticalEnabled
	    {
	        get{
	            return _verticalEnabled;
	        }
	        set{
	            if(_verticalEnabled == value) return;
	            _verticalEnabled = value;
	            if(_horizontalEnabled || _verticalEnabled){
	                moveEnabled = true;
	                PrepareForMove();
	            }else{
	                moveEnabled = false;
	            }
	        }
	    }
	    
	    // -------------------------------
	    // AUTouchListener interface
	    // -------------------------------
	    
	    public virtual bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
	    {
	        if(!enabled) return false;
	        
	        // Dictionary.Add throws if this finger id is already tracked.
	        _fingersScreenPos.Add(evt.fingerId, _layer.LocalToScreen(evt.pos));
	        
	        _layer.parent.MoveChildLayerToTop(_layer);
	        
	        PrepareForMove();
	        
	        return false;
	    }
	    
	    public virtual bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
	    {
	        if(!enabled) return false;
	        
	        // Moves from fingers this component never recorded, such as ones that began while it
	        // was disabled, are ignored.
	        if(!_fingersScreenPos.ContainsKey(evt.fingerId)) return false;
	        
	        _fingersScreenPos[evt.fingerId] = _layer.LocalToScreen(evt.pos);
	        
	        ProcessMove();
	        
	        return false;
	    }
	    
	    public virtual bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
	    {
	        if(!enabled) return false;
	        
	        if(!_fingersScreenPos.ContainsKey(evt.fingerId)) return false;
	        
	        _fingersScreenPos.Remove(evt.fingerId);
	        
	        // With a finger gone the centroid shifts, so the anchor is recomputed from the
	        // remaining fingers.
	        PrepareForMove();
	        
	        return false;
	    }
	    
	    public virtual void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
	    {
	        // A canceled touch is handled exactly like a lifted finger.
	        OnLayerTouchEnded(layer, evt);
	    }
	    // -------------------------------
	    // MonoBehaviour
	    // -------------------------------
	    
	    protected virtual void Start()
	    {
	        _layer = GetComponent<AULayer>();
	        // Touch callbacks only arrive after this registration, and _layer is assigned just
	        // before it.
	        _layer.AddListener( this );
	    }
	    
	    protected virtual void OnDisable()
	    {
	        _fingersScreenPos.Clear();
	    }
	    
	    private void PrepareForMove()
	    {
	        if(!_moveEnabled) return;
	        
	        Vector2 fingersLocalCenter = Vector2.zero;
	        foreach(KeyValuePair<int, Vector2> finger in _fingersScreenPos)
	        {
	            fingersLocalCenter += _layer.ScreenToLocal(finger.Value);
	        }
	        // Example: fingers at local (0,0) and (10,4) give an anchor of (5,2).
	        _initialFingersLocalCenter = fingersLocalCenter / (float)_fingersScreenPos.Count;
	    }
	    
	    private void ProcessMove()
	    {
	        if(!_moveEnabled) return;
	        
	        Vector2 currentFingersScreenCenter = Vector2.zero;
	        foreach(KeyValuePair<int, Vector2> finger in _fingersScreenPos)
	        {
	            currentFingersScreenCenter += finger.Value;
	        }
	        currentFingersScreenCenter /= (float)_fingersScreenPos.Count;
	        
	        // The center before the shift is kept so a locked axis can be put back afterwards.
	        Vector2 currentCenter = _layer.center;
	        MatchLayerLocalScreen(
	            _initialFingersLocalCenter,
	            currentFingersScreenCenter
	        );
	        
	        if(!horizontalEnabled)
	        {
	            _layer.center = new Vector2(currentCenter.x,  _layer.center.y);
	        }
	        
	        if(!verticalEnabled)
	        {
	            _layer.center = new Vector2(_layer.center.x,  currentCenter.y);
	        }
	    }
	    
	    private void MatchLayerLocalScreen(Vector2 local, Vector2 screen)
	    {
	        // Adds the screen offset between the target point and where the local anchor now
	        // appears; e.g. anchor shown at (120,80) and fingers at (150,80) move the layer 30
	        // units right.
	        _layer.screenPosition += (screen - _layer.LocalToScreen(local));
	    }
	}
}
