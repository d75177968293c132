/*
 * Turns tvOS remote touch-surface gestures and joystick buttons into dashboard actions each frame.
 * Update calls Process, which handles touch before buttons. One finger is tracked at a time, and
 * its movement is summed into totalDelta for the whole touch and into currentDelta since the last
 * Move. While the finger moves this produces Drag events and, for slow held movement, repeated
 * Move events. On release it produces either a Swipe for a quick long stroke or, when taps are
 * enabled, a tap. Buttons go through one ButtonPressTimer per KeyCode, pressed on key down and
 * released on key up, and named via buttonMapping.
 */
using Jalbelio.MHInput;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace Jalbelio.TVOS
{
    /// <summary>
    /// Controller for Dashboard, handling Input at the component level
    /// 通过继承DashboardControllerBase实现，将不同的输入和不同平台进行映射
    /// </summary>
    public class DashboardControllerTvOs : DashboardControllerBase
    {
        /// <summary>
        /// 不同平台不同按键映射关系
        /// </summary>
        protected Dictionary<KeyCode, string> buttonMapping = new Dictionary<KeyCode, string>
        {
            {KeyCode.M, "Magic"},
            {KeyCode.U, "Undo"},  //撤销
            {KeyCode.D, "Draw"},  //抽牌
            {KeyCode.Tab, "ToggleDebug"},  //切换Debug模式
            {KeyCode.JoystickButton14, "Submit"}, //确定
            { KeyCode.JoystickButton15, "PlayPause"},
            {KeyCode.JoystickButton0, "Menu"} //打开菜单
        };
        
        /// <summary>
        /// Holds one timer per key, created on that key's first press and reused afterwards; a
        /// release with no timer is logged and ignored.
        /// </summary>
        private Dictionary<KeyCode, ButtonPressTimer> buttonTimers = new Dictionary<KeyCode, ButtonPressTimer>();
        private bool enableTap;  //是否开启点击
        /// <summary>
        /// Compared with this frame's touch movement before a Drag and with the whole touch's
        /// movement for a tap, in screen pixels like Touch.deltaPosition.
        /// </summary>
        private float maxTapDistance = 10f;  //最大的点击距离
        private float maxTapTime = 0.2f;  //最大点击时间
        private float minLongClickTime = 1.25f;  //最小长按时间
        /// <summary>
        /// The per-axis distance currentDelta must reach before a Move; since currentDelta is
        /// cleared after each Move, every further Move needs another 100.
        /// </summary>
        private float minMoveDistance = 100f; //最小移动距离
        private float minDragDistance = 10f;  //最小拖拽距离
        private float minSwipeDistance = 250f;  //最小滑动距离
        /// <summary>
        /// Used both ways: a swipe must end within 0.4 s of the touch beginning, and a Move can
        /// fire only once the touch is older than 0.4 s.
        /// </summary>
        private float maxSwipeTime = 0.4f;  //最大滑动时间
        /// <summary>
        /// Divides currentDelta to form Drag's second argument; for example, a delta of (250, -50)
        /// becomes (0.5, -0.1).
        /// </summary>
        private float directionNormalizeValue = 500f;  //方向，归一化值
        private float buttonThrottleTime = 0.1f;  //按钮抖动时间

        private MoveDirection currentMoveDirection;  //当前的操作方向
        private int lastFingerId = -1;  //最后操作的指头
        private Touch currentTouch;  //触摸
        private float startTime;  //开始时间
        private Vector2 totalDelta;  //总的偏移
        private Vector2 currentDelta;  //当前偏移
        private bool sentMoveEvent;  //操作事件是否完成

        /// <summary>
        /// Update
        /// </summary>
        private void Update()
        {
            Process();
        }

        /// <summary>
        /// Update call，patten overridden by the active dashboard controller, e.g. KeyboardController监听KeyBoard，
        /// TVOS会监听TVRemote
        /// </summary>
        protected override bool ShouldActivate()
        {
            // Returns false unconditionally; Process is driven by this class's Update.
            return false;
        }

        /// <summary>
        /// Process Input - 进程输入
        /// </summary>
        protected override void Process()
        {
            ProcessTouch();  //处理触摸
            ProcessButtons(); //处理按钮
        }

        /// <summary>
        /// 处理触摸
        /// </summary>
        private void ProcessTouch()
        {
            // 获取触摸输入
            Touch[] surfaceTouches = Input.touches;

            // With zero touches nothing is processed, and the tracked finger, deltas and start
            // time carry over to the next frame.
            if (surfaceTouches == null || surfaceTouches.Length == 0)
            {
                return;
            }

            // lastFingerId is -1 before the first touch and after each ResetTouch, and then the
            // first touch in the array is adopted; otherwise the touch with the tracked finger id
            // is used.
            if (lastFingerId == -1)
            {
                lastFingerId = surfaceTouches[0].fingerId;
                currentTouch = surfaceTouches[0];
            }
            else
            {
                for (int i = 0; i < surfaceTouches.Length; ++i)
                {
                    if (surfaceTouches[i].fingerId == lastFingerId)
                    {
                        currentTouch = surfaceTouches[i];
                        break;
                    }
                }
            }

            switch (currentTouch.phase)
            {
                case TouchPhase.Began:
                    TouchStarted();  //开始触摸
                    break;

                case TouchPhase.Moved:
                // Stationary frames add zero delta but still run the time checks in TouchMoved. A
                // finger held still after passing 100 can therefore still trigger a Move once 0.4
                // s have passed.
                case TouchPhase.Stationary:
                    TouchMoved();  //触摸移动
                    break;

                case TouchPhase.Ended:  //触摸结束
                case TouchPhase.Canceled:  //触摸被取消
                    TouchEnded();
                    break;
            }
        }

        /// <summary>
        /// 触摸
        /// </summary>
        private void TouchStarted()
        {
            // Starting a touch clears the accumulators and sentMoveEvent and records the time that
            // both the Move and Swipe timing rules measure from.
            sentMoveEvent = false;
            startTime = Time.time;
            totalDelta = Vector2.zero;
            currentDelta = Vector2.zero;

            if (enableTap)
            {
                // With taps enabled, a press of Mouse0 is registered with Submit as its callback,
                // so the release sent by SendTap goes to the same timer.
                KeyDown(KeyCode.Mouse0, Submit);
            }
        }

        /// <summary>
        /// 触摸移动
        /// </summary>
        private void TouchMoved()
        {
            totalDelta += currentTouch.deltaPosition;
            currentDelta += currentTouch.deltaPosition;

            float x = Mathf.Abs(currentDelta.x);
            float y = Mathf.Abs(currentDelta.y);

            if (Mathf.Abs(totalDelta.x) > minDragDistance || Mathf.Abs(totalDelta.y) > minDragDistance)
            {
                // A drag needs the whole touch to have moved more than 10 on some axis and this
                // frame's step to be longer than 10; squared lengths are compared to avoid a
                // square root.
                if (currentTouch.deltaPosition.sqrMagnitude > maxTapDistance * maxTapDistance)
                {
                    Drag(currentDelta, currentDelta / directionNormalizeValue);
                }
            }

            if (x >= minMoveDistance || y >= minMoveDistance)
            {
                if (Time.time - startTime > maxSwipeTime)
                {
                    // Ties between the axes go to the horizontal branch, and Mathf.Sign returns 1
                    // for zero, so zero counts as positive. Example: currentDelta (-30, 120) on a
                    // touch 0.5 s old makes y dominant and positive, giving Move(Up).
                    if (x < y)
                    {
                        if (Mathf.Sign(currentDelta.y) < 0)
                        {
                            Move(MoveDirection.Down);
                        }
                        else
                        {
                            Move(MoveDirection.Up);
                        }
                    }
                    else
                    {
                        if (Mathf.Sign(currentDelta.x) < 0)
                        {
                            Move(MoveDirection.Left);
                        }
                        else
                        {
                            Move(MoveDirection.Right);
                        }
                    }

                    // Marks that a Move was sent so the release produces neither a swipe nor a
                    // tap, and clears currentDelta so the next Move needs a fresh 100.
                    sentMoveEvent = true;
                    currentDelta = Vector2.zero;
                }
            }
        }

        /// <summary>
        /// 触摸结束
        /// </summary>
        private void TouchEnded()
        {
            // A swipe takes priority; the tap is tried only when no swipe was sent.
            if(!SendSwipe())
            {
                SendTap();
            }

            ResetTouch();

        }

        /// <summary>
        /// 重置触摸
        /// </summary>
        private void ResetTouch()
        {
            // Setting -1 makes the next frame with touches adopt the first touch again; startTime
            // is left as is and set again when the next touch begins.
            lastFingerId = -1;
            totalDelta = Vector2.zero;
            currentDelta = Vector2.zero;
            sentMoveEvent = false;
        }

        /// <summary>
        /// 滑动
        /// </summary>
        /// <returns></returns>
        private bool SendSwipe()
        {
            float endTime = Time.time;

            if (endTime - startTime > maxSwipeTime)
            {
                return false;
            }

            if (sentMoveEvent)
            {
                return false;
            }

            // Example: totalDelta (300, -100) ending 0.3 s after the start with no Move sent gives
            // x of 300, which reaches 250. Since x is not less than y and is positive, the result
            // is Swipe(Right).
            float x = Mathf.Abs(totalDelta.x);
            float y = Mathf.Abs(totalDelta.y);

            if (x < minSwipeDistance && y < minSwipeDistance)
            {
                return false;
            }

            if (x < y)
            {
                if (Mathf.Sign(totalDelta.y) < 0)
                {
                    Swipe(MoveDirection.Down);
                }
                else
                {
                    Swipe(MoveDirection.Up);
                }
            }
            else
            {
                if (Mathf.Sign(totalDelta.x) < 0)
                {
                    Swipe(MoveDirection.Left);
                }
                else
                {
                    Swipe(MoveDirection.Right);
                }
            }

            return true;
        }

        /// <summary>
        /// 发送点击
        /// </summary>
        private void SendTap()
        {
            // Don't sent a tap if we already sent a move event
            if (sentMoveEvent || !enableTap)
            {
                return;
            }
            // Check we didn't move too far
            if (Mathf.Abs(totalDelta.x) < maxTapDistance && Mathf.Abs(totalDelta.y) < maxTapDistance)
            {
                // Reuse Key Up logic
                KeyUp(KeyCode.Mouse0);
            }
        }

        /// <summary>
        /// 处理按键
        /// </summary>
        private void ProcessButtons()
        {
            // Confirm => Select
            if (CheckKey(KeyCode.JoystickButton14))
            {
                // Submit fires on the frame the key is released, because CheckKey returns true
                // only then.
                Submit(ButtonState.OnRelease, "None");
            }

            // Option => Play pause
            CheckKey(KeyCode.JoystickButton15);

            // Start => Hamburger menu 
            if (CheckKey(KeyCode.JoystickButton0))
            {
                Cancel();
            }
        }

        /// <summary>
        /// 检查按键
        /// </summary>
        /// <returns></returns>
        private bool CheckKey(KeyCode kCode)
        {
            // Press and release are checked separately, so a press and a release in the same frame
            // both reach the timer, press first.
            if (Input.GetKeyDown(kCode))
            {
                KeyDown(kCode, ButtonEvent);
            }
            if (Input.GetKeyUp(kCode))
            {
                KeyUp(kCode);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 按下按键
        /// </summary>
        /// <param name="keyCode"></param>
        /// <param name="callback"></param>
        private void KeyDown(KeyCode keyCode, ButtonPressTimer.OnButtonEvent callback)
        {
            // Get the button name
            string buttonName = keyCode.ToString();
            // Keys without a mapping still work, using the KeyCode's own name and logging a
            // warning.
            if (buttonMapping.ContainsKey(keyCode))
            {
                buttonName = buttonMapping[keyCode];
            }
            else
            {
                Logger.Warn("Pressed button " + keyCode.ToString() + " but no mapping found");
            }

            if (!buttonTimers.ContainsKey(keyCode))
            {
                // The callback is fixed when the timer is created; later presses of the same key
                // with a different callback reuse the first one.
                buttonTimers.Add(keyCode, new ButtonPressTimer(buttonName, callback));

            }
            buttonTimers[keyCode].Pressed();
        }

        /// <summary>
        /// 按键抬起
        /// </summary>
        /// <param name="keyCode"></param>
        private void KeyUp(KeyCode keyCode)
        {
            if (!buttonTimers.ContainsKey(keyCode))
            {
                Logger.Warn("Received " + keyCode + " key up event but not key down!");
                return;
            }
            buttonTimers[keyCode].Released(maxTapTime, minLongClickTime, buttonThrottleTime);
        }

        /// <summary>
        /// 编辑器
        /// </summary>
        private void ProcessEditor()
        {
            // Movement
            // Arrow key mappings
            if (!IsAltDown() && Input.GetKeyUp(KeyCode.UpArrow))
            {
                Move(MoveDirection.Up);
            }

            if (!IsAltDown() && Input.GetKeyUp(KeyCode.DownArrow))
            {
                Move(MoveDirection.Down);
            }
            if (!IsAltDown() && Input.GetKeyUp(KeyCode.LeftArrow))
            {
                Move(MoveDirection.Left);
            }
            if (!IsAltDown() && Input.GetKeyUp(KeyCode.RightArrow))
            {
                Move(MoveDirection.Right);
            }
            // Alt + arrow swipe mappings
            if (IsAltDown() && Input.GetKeyUp(KeyCode.UpArrow))
            {
                Swipe(MoveDirection.Up);
            }
            if (IsAltDown() && Input.GetKeyUp(KeyCode.DownArrow))
            {
                Swipe(MoveDirection.Down);
            }
            if (IsAltDown() && Input.GetKeyUp(KeyCode.LeftArrow))
            {
                Swipe(MoveDirection.Left);
            }
            if (IsAltDown() && Input.GetKeyUp(KeyCode.RightArrow))
            {
                Swipe(MoveDirection.Right);
            }

            // Buttons
            // Submit
            if (Input.GetKeyUp(KeyCode.Return))
            {
                Submit(ButtonState.OnRelease, "None");
            }

            // Go Back
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                Cancel();
            }

            // Custom keys
            foreach (KeyCode keyCode in buttonMapping.Keys)
            {
                CheckKey(keyCode);
            }
        }

        private bool IsAltDown()
        {
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                return true;
            }
            return false;
        }
    }
}
