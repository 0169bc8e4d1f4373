/*
 * Turns a left-button press and release into either a tap or a four-way flick, and also reports
 * two simultaneous touches and right-button releases. GetFlick must be called every frame: it
 * stores the press point on the button-down frame and classifies the button-up frame against that
 * point, keeping the distance in objflickdist.
 */
using UnityEngine;

public class FlickControl
{
    public enum FlickType
    {
        //タップ
        Touchd,
        //左
        Left,
        //右
        Right,
        //上
        Up,
        //下
        Down,
        //ダブルタップ
        DoubleTap,
        //右クリック
        RightButtonClick,
        //なし
        None,
    };

    /// <summary>
    /// Holds the touches captured by the latest GetFlick call; it is null until GetFlick first
    /// runs.
    /// </summary>
    protected Touch[] touch;

    public Vector2 touchStartPos;
    protected Vector2 touchEndPos;

    public float objflickdist;

    public FlickControl()
    {
        SetMultiTouchSupport(false);
        Initialize();
    }

    public FlickControl(bool multiTouchSupport)
    {
        SetMultiTouchSupport(multiTouchSupport);
        Initialize();
    }

    void Initialize()
    {
        touchStartPos = Vector2.zero;
        touchEndPos = Vector2.zero;
    }

    /// <summary>
    /// Sets Unity's global Input.multiTouchEnabled, so the setting applies to the whole
    /// application, not just this instance.
    /// </summary>
    public void SetMultiTouchSupport(bool b)
    {
        Input.multiTouchEnabled = b;
    }

    public bool GetMultiTouchSupport()
    {
        return Input.multiTouchEnabled;
    }

    public Touch[] GetTouches()
    {
        return touch;
    }

    public FlickType GetFlick()
    {
        touch = Input.touches;
        // Two touches at once return DoubleTap before any mouse check, so a press or release in
        // that same frame is neither recorded nor classified.
        if ((touch.Length > 0) && (Input.touchCount == 2))
            return FlickType.DoubleTap;
        if (Input.GetMouseButtonDown(0))
            StartFlick(Input.mousePosition);

        // A press and release in the same frame measure zero distance and so give Touchd.
        if (Input.GetMouseButtonUp(0))
            return GetFlickType(Input.mousePosition);
        if (Input.GetMouseButtonUp(1))
            return FlickType.RightButtonClick;

        return FlickType.None;
    }

    void StartFlick(Vector2 p)
    {
        touchStartPos = p;
    }
    /// <summary>
    /// Reads touch[0], so it needs a prior GetFlick call that captured at least one touch.
    /// </summary>
    bool IsTouchEnded()
    {
        if (touch[0].phase == TouchPhase.Ended || touch[0].phase == TouchPhase.Canceled)
        {
            return true;
        }
        return false;
    }

    FlickType GetFlickType(Vector2 p)
    {
        FlickType ret = FlickType.None;
        touchEndPos = p;
        float diffX = touchEndPos.x - touchStartPos.x;
        float diffY = touchEndPos.y - touchStartPos.y;
        float absDiffX = Mathf.Abs(diffX);
        float absDiffY = Mathf.Abs(diffY);

        objflickdist = Mathf.Max(absDiffX, absDiffY);
        // A move of more than 60 pixels along the longer axis is a flick, and anything up to and
        // including 60 is a tap. From (100,100) to (180,120) the moves are 80 and 20, so the
        // result is Right.
        if (Mathf.Max(absDiffX, absDiffY) > 60)
        {
            // When both axes moved equally, the vertical branch decides.
            if (absDiffX > absDiffY)
            {
                //Xが移動距離の長い場合
                if (diffX > 0)
                {
                    ret = FlickType.Right;
                }
                else
                {
                    ret = FlickType.Left;
                }
            }
            else
            {
                //Yが移動距離の長い場合
                if (diffY < 0)
                {
                    // Mouse y grows upward, so a negative diffY means a downward move.
                    ret = FlickType.Down;
                }
                else
                {
                    ret = FlickType.Up;
                }
            }

        }
        else
        {
            //タップ
            ret = FlickType.Touchd;

        }

        return ret;
    }
}
