/*
 * Copies touch state once per frame into a fixed array of eight TOUCH slots and derives a
 * one-finger drag and a two-finger pinch from it, all read through static accessors on the single
 * surviving instance. Each Update marks every slot Canceled and then copies the live touches in.
 * It then asks an optional validation delegate, which receives the touches, count, mouse position
 * and click phase by reference, so it can rewrite them or veto the frame. Drag and pinch update
 * only when the delegate allows it and LOCK_INPUT is off. Touch positions returned to callers
 * include an adjustable offset.
 */
using UnityEngine;

namespace Game {
  /// <summary>
  /// Mutable per-slot copy of a touch; the same objects are reused every frame.
  /// </summary>
  public class TOUCH {
    public TouchPhase phase;
    public Vector2 position;

    public TOUCH() {
    }
  }

  [ScriptOrder(-90)]
  public class INPUT : MonoBehaviour  {

    public delegate bool InputValidationDelegate(ref TOUCH[] touches, ref int touchCount, ref Vector2 mousePos, ref TouchPhase mouseClickPhase);
    public static InputValidationDelegate InputValidationFunction;

    public static bool LOCK_INPUT = false;

    private static INPUT instance;

    /// <summary>
    /// Touches are copied by index into this many slots, so the live touch count must stay at eight
    /// or below.
    /// </summary>
    private static int MAX_NUM_TOUCHES = 8;

    private int touchCount;
    private Vector2 dragValue;
    private Vector2 oldTouchPos0 = new Vector2();
    private Vector2 oldTouchPos1 = new Vector2();
    private Vector2 oldTouchPos2 = new Vector2();
    private Vector2 offsetTouchPosition;
    /// <summary>
    /// Ratio of the current finger distance to the previous one; 1 means no pinch.
    /// </summary>
    private float pinchValue = 1.0f;
    private Vector2 mousePosition = Vector2.zero;
    /// <summary>
    /// Left mouse button state expressed as a touch phase; it stays Canceled while the button is
    /// idle.
    /// </summary>
    private TouchPhase mouseClickPhase = TouchPhase.Canceled;
    private TOUCH[] touches = new TOUCH[MAX_NUM_TOUCHES];

    void Start() {
      Init();
    }

    void Init() {
      // A second INPUT removes only its own component, so the statics keep pointing at the first
      // one.
      if (instance != null) {
        Destroy(this);
        return;
      }

      instance = this;
      offsetTouchPosition = Vector2.zero;

      // Slots exist only after this runs; static accessors called earlier find instance null.
      for (int q = 0;q < MAX_NUM_TOUCHES; q++) {
        touches[q] = new TOUCH();
      }

    }

    void Update() {

      // Slots with no live touch stay Canceled this frame, which is how MousePosition knows to
      // skip them.
      foreach (TOUCH touch in touches) {
        if (touch != null)
          touch.phase = TouchPhase.Canceled;
      }

      touchCount = Input.touchCount;

      for (int iter = 0; iter < touchCount; ++iter) {
        Touch t = Input.GetTouch(iter);
        touches[iter].position = t.position;
        touches[iter].phase = t.phase;
      }

      // The validator runs before the lock is checked, so it still sees every frame while input is
      // locked.
      if (ValidateInput() == true && !LOCK_INPUT) {
        UpdateInput();
      }
    }

    bool ValidateInput() {
      if (InputValidationFunction != null)
        return InputValidationFunction(ref touches, ref touchCount, ref mousePosition, ref mouseClickPhase);

      return true;
    }

    /// <summary>
    /// Ended is tested last, so it wins in a frame where the button is both pressed and released.
    /// </summary>
    void UpdateMouseInput() { // LEFT MOUSE BUTTON
      mousePosition = Input.mousePosition;

      mouseClickPhase = TouchPhase.Canceled;

      if (Input.GetMouseButtonDown(0) == true)
        mouseClickPhase = TouchPhase.Began;

      if (Input.GetMouseButton(0) == true && Input.GetMouseButtonDown(0) == false)
        mouseClickPhase = TouchPhase.Moved;

      if (Input.GetMouseButtonUp(0) == true)
        mouseClickPhase = TouchPhase.Ended;
    }

    void UpdateInput() {
      // Began records only the start point. Moved sets drag to the movement since the previous
      // frame; for example, moving from (100,200) to (110,195) gives (10,-5).
      if (touchCount >= 1) { // ONE TOUCH (or LEFT MOUSE BUTTON)
        TOUCH touch0 = touches[0];

        switch (touch0.phase) {
          case TouchPhase.Began:
            oldTouchPos0 = touch0.position;
            break;

          case TouchPhase.Moved:
            dragValue = touch0.position - oldTouchPos0;
            oldTouchPos0 = touch0.position;
            break;

          case TouchPhase.Stationary:
          case TouchPhase.Ended:
            dragValue = Vector2.zero;
            break;
        }
      }

      if (touchCount == 2) { // TWO TOUCHES - PINCH
        TOUCH touch0 = touches[0];
        TOUCH touch1 = touches[1];

        // Lifting either finger resets pinch to neutral 1.
        if (touch0.phase == TouchPhase.Ended || touch0.phase == TouchPhase.Canceled || touch1.phase == TouchPhase.Ended || touch1.phase == TouchPhase.Canceled) {
          pinchValue = 1.0f;
        } else {

        // When the second finger begins, both current positions become the baseline for the pinch
        // ratio.
        switch (touch1.phase) {
          case TouchPhase.Began:
            oldTouchPos1 = touch0.position;
            oldTouchPos2 = touch1.position;
            break;

          // With neither finger moving, the baseline is refreshed and the pinch is reported as
          // neutral.
          case TouchPhase.Stationary:
            if (touch0.phase != TouchPhase.Moved) {
              oldTouchPos1 = touch0.position;
              oldTouchPos2 = touch1.position;
              pinchValue = 1.0f;
            } else {
              UpdatePinch(touch0, touch1);
            }
            break;

          case TouchPhase.Moved:
            UpdatePinch(touch0, touch1);
            break;
        }

      }
      }
    }


    /// <summary>
    /// Returns 1 when both fingers move the same way on an axis, treating that as a pan. Otherwise
    /// it returns the ratio of finger distances; for example, fingers 100 apart that are now 150
    /// apart give 1.5. The baseline moves each call, so the value is a per-frame ratio.
    /// </summary>
    private void UpdatePinch(TOUCH touch0, TOUCH touch1) {
      Vector2 t0 = touch0.position;
      Vector2 t1 = touch1.position;

      Vector2 curPos = t1 - t0;
      Vector2 oldPos = oldTouchPos2 - oldTouchPos1;
      
      Vector2 diffX = new Vector2(t0.x - oldTouchPos1.x, t1.x - oldTouchPos2.x);
      Vector2 diffY = new Vector2(t0.y - oldTouchPos1.y, t1.y - oldTouchPos2.y);

      // A positive product means both fingers moved in the same direction on that axis.
      if (diffX.x*diffX.y > 0 || diffY.x*diffY.y > 0) {
        pinchValue = 1.0f;
      } else {
        float touchesCurPosDifference = curPos.magnitude;
        float touchesPrevPosDifference = oldPos.magnitude;

        pinchValue = touchesCurPosDifference / touchesPrevPosDifference;
      }

      oldTouchPos1 = touch0.position;
      oldTouchPos2 = touch1.position;
    }

    public static int TouchCount() {
      return instance.touchCount;
    }

    /// <summary>
    /// Averages all non-Canceled slots and adds the offset; for example, touches at (0,0) and
    /// (100,50) give (50,25) plus offset. With no touches, the result is the offset alone.
    /// </summary>
    public static Vector2 MousePosition() {
      Vector2 touchNotCanceledPosition = Vector2.zero;
      int count = 0;

      for (int q = 0;q < instance.touches.Length; q++) {
        if ( instance.touches[q].phase != TouchPhase.Canceled) {
          count++;
          touchNotCanceledPosition += instance.touches[q].position;
        }
      }

      if (count > 0) {
        touchNotCanceledPosition /= count;
      }

      return touchNotCanceledPosition + instance.offsetTouchPosition;
    }

    public static Vector2 MousePositionWithoutOffset() {
      return MousePosition() - INPUT.GetOffsetTouch();
    }

    public static void SetOffsetTouch(Vector2 offsetTouch) {
      instance.offsetTouchPosition = offsetTouch;
    }

    public static Vector2 GetOffsetTouch() {
      return instance.offsetTouchPosition;
    }

    public static float GetPinchValue() {
      return instance.pinchValue;
    }

    public static Vector2 GetDragValue() {
      return instance.dragValue;
    }

    /// <summary>
    /// Returns the shared slot object itself, which the next Update overwrites.
    /// </summary>
    public static TOUCH GetTouch(int i) {
      return instance.touches[i];
    }

    public static Vector2 GetTouchPosition(int i) {
      return instance.touches[i].position + instance.offsetTouchPosition;
    }

    /// <summary>
    /// Looks at slot 0 only.
    /// </summary>
    public static bool GetTouchUp() {
      return instance.touches[0].phase == TouchPhase.Ended;
    }

    public static bool GetTouchDown() {
      return instance.touches[0].phase == TouchPhase.Began;
    }

    public static bool IsTouching() {
      return instance.touchCount > 0;
    }

    public static void SetValidationFunction(InputValidationDelegate func) {
      InputValidationFunction = func;
    }

  }

}
