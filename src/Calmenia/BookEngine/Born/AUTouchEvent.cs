/*
 * Immutable pair of a finger id and a position, built directly or copied from another event;
 * AUMovable treats pos as layer-local.
 */
namespace Calmenia.BookEngine.Born {
  using UnityEngine;

  public class AUTouchEvent {
    int _fingerId;
    Vector2 _pos;

    public AUTouchEvent(int fingerId, Vector2 pos) {
      _fingerId = fingerId;
      _pos      = pos;
    }

    public AUTouchEvent(AUTouchEvent evt) {
      _fingerId = evt.fingerId;
      _pos      = evt.pos;
    }

    public int fingerId {
      get { return _fingerId; }
    }

    public Vector2 pos {
      get { return _pos; }
    }
  }
}
