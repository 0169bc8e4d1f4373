// Part of the stand-in of the Unity engine: input read from what the Player feeds, nothing otherwise.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Device input as a phone gives it. The Player (or a test) feeds clicks, touches, keys, text and
    /// acceleration; each feed call queues one or more steps and <see cref="NextFrame"/> applies one
    /// step per frame. Finger 0 also drives the mouse, as Unity does on a touch screen.
    /// </summary>
    public static class Input
    {
        class Step
        {
            public readonly List<Touch> touches = new List<Touch>();
            public KeyCode keyDown, keyUp;
            public string text;
            public Vector3? acceleration;
        }

        static readonly List<Step> pending = new List<Step>();
        static Touch[] current = new Touch[0];
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static KeyCode keyDownNow, keyUpNow;
        static bool mouseHeld, mouseDown, mouseUp;
        static Vector3 mousePos, pressPos;
        static Vector3 accel;
        static AccelerationEvent[] accelEvents = new AccelerationEvent[0];

        /// <summary>Text fed for this frame (null when none); read by GUI text fields.</summary>
        internal static string FrameText { get; private set; }

        // ---- feeding (Player and tests) ----

        /// <summary>A tap at GUI point (x, y), origin top-left as GUI rects and the GUI dump use:
        /// finger 0 (and the mouse button) goes down in the next frame and up in the frame after.</summary>
        public static void FeedClick(float x, float y)
        {
            Vector2 p = new Vector2(x, Screen.height - y);
            FeedTouchStep(new Step(), TouchPhase.Began, p, 0);
            FeedTouchStep(new Step(), TouchPhase.Ended, p, 0);
        }

        /// <summary>One touch of a finger at screen position pos (origin bottom-left, as Touch.position).
        /// Touches of different fingers fed one after another land in the same frame. A finger that was
        /// fed Began or Moved stays down (Stationary) until it is fed Ended or Canceled.</summary>
        public static void FeedTouch(TouchPhase phase, Vector2 pos, int fingerId)
        {
            Step last = pending.Count > 0 ? pending[pending.Count - 1] : null;
            bool joins = last != null && last.touches.Count > 0 && last.touches.TrueForAll(t => t.fingerId != fingerId);
            FeedTouchStep(joins ? last : new Step(), phase, pos, fingerId);
        }

        /// <summary>Text typed in the next frame: the open TouchScreenKeyboard gets it (and is done the frame
        /// after), and the focused GUI text field (else the first one drawn) returns it.</summary>
        public static void FeedText(string text) { pending.Add(new Step { text = text ?? string.Empty }); }

        /// <summary>A key pressed in the next frame and released in the frame after (KeyCode.Escape is the
        /// phone's back key: it also cancels an open TouchScreenKeyboard).</summary>
        public static void FeedKey(KeyCode key)
        {
            pending.Add(new Step { keyDown = key });
            pending.Add(new Step { keyUp = key });
        }

        /// <summary>The accelerometer reads this from the next frame on (one AccelerationEvent in that frame).</summary>
        public static void FeedAcceleration(Vector3 acceleration) { pending.Add(new Step { acceleration = acceleration }); }

        static void FeedTouchStep(Step step, TouchPhase phase, Vector2 pos, int fingerId)
        {
            step.touches.Add(new Touch(fingerId, pos, new Vector2(0, 0), phase));
            if (!pending.Contains(step)) pending.Add(step);
        }

        // ---- frame ----

        internal static void NextFrame()
        {
            Step step = null;
            if (pending.Count > 0) { step = pending[0]; pending.RemoveAt(0); }
            TouchScreenKeyboard.Confirm();

            List<Touch> touches = new List<Touch>();
            foreach (Touch t in current)
                if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                    touches.Add(new Touch(t.fingerId, t.position, new Vector2(0, 0), TouchPhase.Stationary));
            if (step != null)
                foreach (Touch fed in step.touches)
                {
                    int i = touches.FindIndex(t => t.fingerId == fed.fingerId);
                    Vector2 delta = i < 0 ? new Vector2(0, 0) : new Vector2(fed.position.x - touches[i].position.x, fed.position.y - touches[i].position.y);
                    Touch now = new Touch(fed.fingerId, fed.position, delta, fed.phase);
                    if (i < 0) touches.Add(now); else touches[i] = now;
                }
            current = touches.ToArray();

            int f0 = touches.FindIndex(t => t.fingerId == 0);
            mouseDown = f0 >= 0 && touches[f0].phase == TouchPhase.Began;
            mouseUp = f0 >= 0 && (touches[f0].phase == TouchPhase.Ended || touches[f0].phase == TouchPhase.Canceled);
            mouseHeld = f0 >= 0 && !mouseUp;
            if (f0 >= 0) mousePos = new Vector3(touches[f0].position.x, touches[f0].position.y, 0);
            if (mouseDown) pressPos = mousePos;

            keyDownNow = step != null ? step.keyDown : KeyCode.None;
            keyUpNow = step != null ? step.keyUp : KeyCode.None;
            if (keyDownNow != KeyCode.None) held.Add(keyDownNow);
            if (keyUpNow != KeyCode.None) held.Remove(keyUpNow);
            if (keyDownNow == KeyCode.Escape) TouchScreenKeyboard.Cancel();

            FrameText = step != null ? step.text : null;
            if (FrameText != null) TouchScreenKeyboard.Type(FrameText);

            accelEvents = new AccelerationEvent[0];
            if (step != null && step.acceleration.HasValue)
            {
                accel = step.acceleration.Value;
                accelEvents = new[] { new AccelerationEvent(accel, Time.deltaTime) };
            }
        }

        /// <summary>The GUI points (origin top-left) where the mouse went up this frame and where it went down before.</summary>
        internal static bool GuiClick(out Vector2 point, out Vector2 pressPoint)
        {
            point = new Vector2(mousePos.x, Screen.height - mousePos.y);
            pressPoint = new Vector2(pressPos.x, Screen.height - pressPos.y);
            return mouseUp;
        }

        // ---- Unity's reading side ----

        public static Vector3 mousePosition { get { return mousePos; } }
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }

        public static Touch[] touches { get { return (Touch[])current.Clone(); } }
        public static int touchCount { get { return current.Length; } }
        public static Touch GetTouch(int index) { return current[index]; }
        public static bool multiTouchEnabled { get; set; } = true;

        public static Vector3 acceleration { get { return accel; } }
        public static AccelerationEvent[] accelerationEvents { get { return (AccelerationEvent[])accelEvents.Clone(); } }

        public static bool anyKey { get { return held.Count > 0 || mouseHeld; } }
        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && key == keyDownNow; }
        /// <summary>Key by Unity's name: "mouse 0", "space", "p", ...</summary>
        public static bool GetKeyDown(string name) { return KeyByName(name, true); }
        public static bool GetKeyUp(string name) { return KeyByName(name, false); }

        static bool KeyByName(string name, bool down)
        {
            if (name.StartsWith("mouse ", StringComparison.Ordinal))
                return down ? GetMouseButtonDown(int.Parse(name.Substring(6))) : GetMouseButtonUp(int.Parse(name.Substring(6)));
            KeyCode key;
            if (!Enum.TryParse(name.Replace(" ", string.Empty), true, out key)) throw new ArgumentException("Input Key named: " + name + " is unknown");
            return key != KeyCode.None && key == (down ? keyDownNow : keyUpNow);
        }

        /// <summary>No joystick or axis keys on the phone: every axis rests at 0.</summary>
        public static float GetAxis(string axisName) { return 0f; }
    }

    public struct Touch
    {
        internal Touch(int fingerId, Vector2 position, Vector2 deltaPosition, TouchPhase phase)
        {
            this.fingerId = fingerId; this.position = position; this.deltaPosition = deltaPosition; this.phase = phase;
        }
        public int fingerId { get; }
        public Vector2 position { get; }
        public Vector2 deltaPosition { get; }
        public TouchPhase phase { get; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct AccelerationEvent
    {
        internal AccelerationEvent(Vector3 acceleration, float deltaTime) { this.acceleration = acceleration; this.deltaTime = deltaTime; }
        public Vector3 acceleration { get; }
        public float deltaTime { get; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public enum TouchScreenKeyboardType { Default = 0, NumberPad = 4, NamePhonePad = 6 }

    /// <summary>The on-screen keyboard: one is open at a time; fed text is typed into it and confirmed the
    /// frame after, the back key cancels it.</summary>
    public class TouchScreenKeyboard
    {
        static TouchScreenKeyboard open, typed;

        public static bool hideInput { get; set; }
        public static bool visible { get { return open != null; } }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            TouchScreenKeyboard k = new TouchScreenKeyboard { text = text ?? string.Empty };
            k.active = true;
            return k;
        }

        public string text { get; set; }
        public bool done { get; private set; }
        public bool wasCanceled { get; private set; }
        public bool active
        {
            get { return open == this; }
            set { if (value) open = this; else if (open == this) open = null; }
        }

        internal static void Type(string text)
        {
            if (open == null) return;
            open.text = text;
            typed = open;
        }

        internal static void Confirm()
        {
            if (typed == null) return;
            typed.done = true;
            if (open == typed) open = null;
            typed = null;
        }

        internal static void Cancel()
        {
            if (open == null) return;
            open.wasCanceled = true;
            open = null;
        }
    }
}
