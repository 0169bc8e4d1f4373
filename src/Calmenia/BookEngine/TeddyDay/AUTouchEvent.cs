using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	/* Contains touch events of any finger. */
	public class AUTouchEvent
	{
        #region Fields
		private int _fingerId;
		private Vector2 _pos;
		private TouchPhase _phase;
        #endregion // Field

        
        #region Constructor
		public AUTouchEvent (int fingerId, Vector2 pos, TouchPhase phase)
		{
			_fingerId = fingerId;
			_pos = pos;
			_phase = phase;
		}
        #endregion // Constructor
        
        
        #region Properties
		public int fingerId { get { return _fingerId; } }
		public Vector2 pos { get { return _pos; } }
		public TouchPhase phase { get { return _phase; } }
        #endregion // Properties

        
        #region Methods
		/* A layer will swallow a touch event if it returns true in OnLayerTouchBegan method. */
		public void MakeSwallowed ()
		{
			// Layers that see this event later in the same pass treat it as Canceled. Any that
			// track this finger drop it.
			_phase = TouchPhase.Canceled;
		}
        #endregion // Methods
	}
}
