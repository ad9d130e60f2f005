using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// This class handles all input device interactions with TCC.
/// </summary>
public class InputSystem
{
    /// <summary>
    /// A delegate signalling a screen input.
    /// </summary>
    public delegate void ScreenInputEventHandler(Vector2 inputPosition);

    /// <summary>
    /// A delegate signalling a screen input on UI.
    /// </summary>
    public delegate void ScreenInputOnUIEventHandler(GameObject target, Vector2 inputPosition);

    /// <summary>
    /// A delegate used by the input monitor for dispatching a screen input on UI.
    /// </summary>
    public delegate void UiScreenInputEventHandler(GameObject target, Vector2 inputPosition);

    /// <summary>
    /// A delegate signalling a tap event.
    /// </summary>
    public delegate void TapEventHandler(Vector2 tapPosition);

    /// <summary>
    /// A delegate signalling a hold event.
    /// </summary>
    public delegate void HoldEventHandler(Vector2 holdPosition);

    /// <summary>
    /// A delegate signalling a hold ended event.
    /// </summary>
    public delegate void HoldEndedEventHandler(Vector2 holdPosition);

    /// <summary>
    /// A delegate signalling a drag event.
    /// </summary>
    public delegate void DragEventHandler(Vector2 prevPosition, Vector2 currentPosition);

    /// <summary>
    /// A delegate signalling a pinch event.
    /// </summary>
    public delegate void PinchEventHandler(float screenPinchRatio);

    /// <summary>
    /// A delegate signalling a twist event.
    /// </summary>
    public delegate void TwistEventHandler(float angleChange);

    /// <summary>
    /// A delegate signalling a single touch event.
    /// </summary>
    public delegate void SingleTouchHandler();

    /// <summary>
    /// A delegate signalling a multi touch event.
    /// </summary>
    public delegate void MultiTouchEndedHandler();

    /// <summary>
    /// A delegate signalling a back button pressed event.
    /// </summary>
    public delegate void BackButtonPressedHandler();

    /// <summary>
    /// A constant defining the GameObject name containing the input monitoring MonoBehaviour.
    /// </summary>
    private const string INPUT_MONITOR_NAME = "InputSystem";

    /// <summary>
    /// Does enable input event dispatching.
    /// </summary>
    public static bool OnScreenInputEnable = true;

    /// <summary>
    /// Does enable input event dispatching.
    /// </summary>
    public static bool OnScreenInputOnUIEnable = true;

    /// <summary>
    /// Does enable tap event dispatching.
    /// </summary>
    public static bool OnTapEnable = true;

    /// <summary>
    /// Does enable hold event dispatching.
    /// </summary>
    public static bool OnHoldEnable = true;

    /// <summary>
    /// Does enable hold ended event dispatching.
    /// </summary>
    public static bool OnHoldEndedEnable = true;

    /// <summary>
    /// Does enable drag event dispatching.
    /// </summary>
    public static bool OnDragEnable = true;

    /// <summary>
    /// Does enable UI drag event dispatching.
    /// </summary>
    public static bool OnUiDragEnable = true;

    /// <summary>
    /// Does enable pinch event dispatching.
    /// </summary>
    public static bool OnPinchEnable = true;

    /// <summary>
    /// Does enable twist event dispatching.
    /// </summary>
    public static bool OnTwistEnable = true;

    /// <summary>
    /// Does disabled all the inputs.
    /// </summary>
    private static bool inputsDisabled;

    /// <summary>
    /// Holder for the behavior input monitoring MonoBehaviour.
    /// </summary>
    private static GameObject monitorParent;

    /// <summary>
    /// The MonoBehaviour which copntinously polls for player input.
    /// </summary>
    private static InputMonitor inputMonitor;

    /// <summary>
    /// An delegation reference to all methods accepting a screen input event.
    /// </summary>
    private static event ScreenInputEventHandler OnScreenInput;

    /// <summary>
    /// An delegation reference to all methods accepting a screen input on UI event.
    /// </summary>
    private static event ScreenInputOnUIEventHandler OnScreenInputOnUI;

    /// <summary>
    /// An delegation reference to all methods accepting a Tap event.
    /// </summary>
    private static event TapEventHandler OnTap;

    /// <summary>
    /// An delegation reference to all methods accepting a Hold event.
    /// </summary>
    private static event HoldEventHandler OnHold;

    /// <summary>
    /// An delegation reference to all methods accepting a Hold Ended event.
    /// </summary>
    private static event HoldEndedEventHandler OnHoldEnded;

    /// <summary>
    /// An delegation reference to all methods accepting a Drag event.
    /// </summary>
    private static event DragEventHandler OnDrag;

    /// <summary>
    /// An delegation reference to all methods accepting a UI Drag event.
    /// </summary>
    private static event DragEventHandler OnUiDrag;

    /// <summary>
    /// An delegation reference to all methods accepting a Pinch event.
    /// </summary>
    private static event PinchEventHandler OnPinch;

    /// <summary>
    /// An delegation reference to all methods accepting a Twist event.
    /// </summary>
    private static event TwistEventHandler OnTwist;

    /// <summary>
    /// An delegation reference to all methods accepting a Single Touch Ended event.
    /// </summary>
    private static event SingleTouchHandler OnSingleTouchEnded;

    /// <summary>
    /// An delegation reference to all methods accepting a UI Single Touch Ended event.
    /// </summary>
    private static event SingleTouchHandler OnUiSingleTouchEnded;

    /// <summary>
    /// An delegation reference to all methods accepting a MultiTouchEnded event.
    /// </summary>
    private static event MultiTouchEndedHandler OnMultiTouchEnded;

    /// <summary>
    /// An delegation reference to all methods accepting a Back event.
    /// </summary>
    private static event BackButtonPressedHandler OnBackButtonPressed;

    /// <summary>
    /// Delegate allowing access to add/remove a listener for input events.
    /// </summary>
    public static event ScreenInputEventHandler onScreenInput
    {
        add
        {
            // The first subscription to any event lazily creates the monitor GameObject. Removing
            // listeners never destroys it.
            InitializeInputMonitor();

            OnScreenInput += value;
        }
        remove
        {
            OnScreenInput -= value;
        }
    }

    /// <summary>
    /// Delegate allowing access to add/remove a listener for input on UI events.
    /// </summary>
    public static event ScreenInputOnUIEventHandler onScreenInputOnUI
    {
        add
        {
            InitializeInputMonitor();

            OnScreenInputOnUI += value;
        }
        remove
        {
            OnScreenInputOnUI -= value;
        }
    }

    /// <summary>
    /// Delegate allowing access to add/remove a listener for tap events.
    /// </summary>
    public static event TapEventHandler onTap
    {
        add
        {
            InitializeInputMonitor();

            OnTap += value;
        }
        remove
        {
            OnTap -= value;
        }
    }

    /// <summary>
    /// Delegate allowing access to add/remove a listener for hold events.
    /// </summary>
    public static event HoldEventHandler onHold
    {
        add
        {
            InitializeInputMonitor();

            OnHold += value;
        }
        remove
        {
            OnHold -= value;
        }
    }

    /// <summary>
    /// Delegate allowing access to add/remove a listener for hold ended events.
    /// </summary>
    public static event HoldEndedEventHandler onHoldEnded
    {
        add
        {
            InitializeInputMonitor();

            OnHoldEnded += value;
        }
        remove
        {
            OnHoldEnded -= value;
        }
    }

    /// <summary>
    /// Delegate allowing access to add/remove a listener for drag events.
    /// </summary>
    public static event DragEventHandler onDrag
    {
        add
        {
            InitializeInputMonitor();

            OnDrag += value;
        }
        remove
        {
            OnDrag -= value;
        }
    }

    /// <summary>
    /// Delegate allowing access to add/remove a listener for UI drag events.
    /// </summary>
    public static event DragEventHandler onUiDrag
    {
        add
        {
            InitializeInputMonitor();

            OnUiDrag += value;
        }
        remove
        {
            OnUiDrag -= value;
        }
    }

    /// <summary>
    /// Delegate allowing access to add/remove a listener for pinch events.
    /// </summary>
    public static event PinchEventHandler onPinch
    {
        add
        {
            InitializeInputMonitor();

            OnPinch += value;
        }
        remove
        {
            OnPinch -= value;
        }
    }

    /// <summary>
    /// Delegate allowing access to add/remove a listener for twist events.
    /// </summary>
    public static event TwistEventHandler onTwist
    {
        add
        {
            InitializeInputMonitor();

            OnTwist += value;
        }
        remove
        {
            OnTwist -= value;
        }
    }

    /// <summary>
    /// Delegate allowing access to add/remove a listener for single touch ended events.
    /// </summary>
    public static event SingleTouchHandler onSingleTouchEnded
    {
        add
        {
            InitializeInputMonitor();

            OnSingleTouchEnded += value;
        }
        remove
        {
            OnSingleTouchEnded -= value;
        }
    }

    /// <summary>
    /// Delegate allowing access to add/remove a listener for single UI touch ended events.
    /// </summary>
    public static event SingleTouchHandler onUiSingleTouchEnded
    {
        add
        {
            InitializeInputMonitor();

            OnUiSingleTouchEnded += value;
        }
        remove
        {
            OnUiSingleTouchEnded -= value;
        }
    }

    /// <summary>
    /// Delegate allowing access to add/remove a listener for multi touch ended events.
    /// </summary>
    public static event MultiTouchEndedHandler onMultiTouchEnded
    {
        add
        {
            InitializeInputMonitor();

            OnMultiTouchEnded += value;
        }
        remove
        {
            OnMultiTouchEnded -= value;
        }
    }

    /// <summary>
    /// Delegate allowing access to add/remove a listener for back button pressed events.
    /// </summary>
    public static event BackButtonPressedHandler onBackButtonPressed
    {
        add
        {
            InitializeInputMonitor();

            OnBackButtonPressed += value;
        }
        remove
        {
            OnBackButtonPressed -= value;
        }
    }

    /// <summary>
    /// Forces the input-started-on-UI state of the input monitor.
    /// </summary>
    public static void ForceInputStartedOnUI(bool value, Vector3 inputPosition)
    {
        // This needs the monitor to exist already, so a listener must have been added before this
        // call.
        inputMonitor.ForceInputStartedOnUI(value, inputPosition);
    }

    /// <summary>
    /// Initializes the input monitoring system and MonoBehaviour.
    /// </summary>
    private static void Initialize()
    {
        inputsDisabled = false;

        // If the monitor has been destroyed, the next subscription creates a new GameObject.
        // Unity's overloaded == treats a destroyed component as null.
        monitorParent = new GameObject(INPUT_MONITOR_NAME);
        inputMonitor = monitorParent.AddComponent<InputMonitor>();
        inputMonitor.name = INPUT_MONITOR_NAME;

        inputMonitor.Init(DispatchScreenInputEvent,
            DispatchScreenInputOnUIEvent,
            DispatchTapEvent,
            DispatchHoldEvent,
            DispatchHoldEndedEvent,
            DispatchDragEvent,
            DispatchUiDragEvent,
            DispatchPinchEvent,
            DispatchTwistEvent,
            DispatchSingleTouchEndedEvent,
            DispatchUiSingleTouchEndedEvent,
            DispatchMultiTouchEndedEvent,
            DispatchBackButtonPressedEvent);

        // The monitor survives scene loads, so subscriptions and gesture state persist across
        // scenes.
        Object.DontDestroyOnLoad(monitorParent);

        // This handler is added on each Initialize. If Initialize runs again, the handler is
        // registered twice; the second registration is harmless because it only sets the same flag
        // again.
        SceneManager.sceneLoaded += OnSceneLoadComplete;
    }

    /// <summary>
    /// Initialize the input monitor, if it is not initialized yet.
    /// </summary>
    private static void InitializeInputMonitor()
    {
        if (inputMonitor == null)
        {
            Initialize();
        }
    }

    /// <summary>
    /// Stops the input monitor from reading any input until EnableAllInputs is called.
    /// </summary>
    public static void DisableAllInputs()
    {
        // This stops the monitor's Update from reading input at all; it is reversed by
        // EnableAllInputs or by loading the scene named "Park".
        inputsDisabled = true;
    }

    /// <summary>
    /// Lets the input monitor read input again after DisableAllInputs.
    /// </summary>
    public static void EnableAllInputs()
    {
        inputsDisabled = false;
    }

    /// <summary>
    /// Returns all the Input event dispatching to a callback is disabled.
    /// </summary>
    public static bool InputsDisabled()
    {
        return inputsDisabled;
    }

    /// <summary>
    /// Internal callback triggered upon completion of a scene load
    /// </summary>
    private static void OnSceneLoadComplete(Scene scene, LoadSceneMode loadSceneMode)
    {
        // Only these two scene names change the disabled flag. Any other scene keeps whatever
        // state was in effect before it loaded.
        if (scene.name == "Park")
        {
            InputSystem.EnableAllInputs();
        }
        else if (scene.name == "menu")
        {
            InputSystem.DisableAllInputs();
        }
    }

    /// <summary>
    /// Toggles all the Input event dispatching to a callback.
    /// The input monitor is saving the inputs in the background but can`t replay once this is invoked.
    /// </summary>
    public static void EnableAllDispatch()
    {
        OnScreenInputEnable = true;
        OnScreenInputOnUIEnable = true;
        OnTapEnable = true;
        OnHoldEnable = true;
        OnHoldEndedEnable = true;
        OnDragEnable = true;
        OnUiDragEnable = true;
        OnPinchEnable = true;
        OnTwistEnable = true;
    }

    /// <summary>
    /// Toggles all the Input event dispatching to a callback.
    /// The input monitor is saving the inputs in the background but can`t replay once this is invoked.
    /// </summary>
    public static void DisableAllDispatch()
    {
        // This leaves inputsDisabled alone. Polling and gesture tracking continue, and only
        // delivery of the gated events stops.
        OnScreenInputEnable = false;
        OnScreenInputOnUIEnable = false;
        OnTapEnable = false;
        OnHoldEnable = false;
        OnHoldEndedEnable = false;
        OnDragEnable = false;
        OnUiDragEnable = false;
        OnPinchEnable = false;
        OnTwistEnable = false;
    }


    /// <summary>
    /// A dispatch method forwarding the Screen event to all registered listeners.
    /// </summary>
    private static void DispatchScreenInputEvent(Vector2 inputPosition)
    {
        // Each dispatch is gated by its per-event flag as well as the presence of listeners. The
        // single-touch-ended, multi-touch-ended and back events have no flag, so
        // DisableAllDispatch does not silence them.
        if (OnScreenInput != null && OnScreenInputEnable)
        {
            OnScreenInput(inputPosition);
        }
    }

    /// <summary>
    /// A dispatch method forwarding the Screen event on UI to all registered listeners.
    /// </summary>
    private static void DispatchScreenInputOnUIEvent(GameObject target, Vector2 inputPosition)
    {
        if (OnScreenInputOnUI != null && OnScreenInputOnUIEnable)
        {
            OnScreenInputOnUI(target, inputPosition);
        }
    }

    /// <summary>
    /// A dispatch method forwarding the Tap event to all registered listeners.
    /// </summary>
    private static void DispatchTapEvent(Vector2 tapPosition)
    {
        if (OnTap != null && OnTapEnable)
        {
            OnTap(tapPosition);
        }
    }

    /// <summary>
    /// A dispatch method forwarding the Hold event to all registered listeners.
    /// </summary>
    private static void DispatchHoldEvent(Vector2 holdPosition)
    {
        if (OnHold != null && OnHoldEnable)
        {
            OnHold(holdPosition);
        }
    }

    /// <summary>
    /// A dispatch method forwarding the Hold Ended event to all registered listeners.
    /// </summary>
    private static void DispatchHoldEndedEvent(Vector2 holdPosition)
    {
        if (OnHoldEnded != null && OnHoldEndedEnable)
        {
            OnHoldEnded(holdPosition);
        }
    }

    /// <summary>
    /// A dispatch method forwarding the Drag event to all registered listeners.
    /// </summary>
    private static void DispatchDragEvent(Vector2 previousDragPos, Vector2 currentDragPos)
    {
        if (OnDrag != null && OnDragEnable)
        {
            OnDrag(previousDragPos, currentDragPos);
        }
    }

    /// <summary>
    /// A dispatch method forwarding the UI Drag event to all registered listeners.
    /// </summary>
    private static void DispatchUiDragEvent(Vector2 previousDragPos, Vector2 currentDragPos)
    {
        if (OnUiDrag != null && OnUiDragEnable)
        {
            OnUiDrag(previousDragPos, currentDragPos);
        }
    }

    /// <summary>
    /// A dispatch method forwarding the Pinch event to all registered listeners.
    /// </summary>
    private static void DispatchPinchEvent(float screenPinchRatio)
    {
        if (OnPinch != null && OnPinchEnable)
        {
            OnPinch(screenPinchRatio);
        }
    }

    /// <summary>
    /// A dispatch method forwarding the Twist event to all registered listeners.
    /// </summary>
    private static void DispatchTwistEvent(float angleChange)
    {
        if (OnTwist != null && OnTwistEnable)
        {
            OnTwist(angleChange);
        }
    }

    /// <summary>
    /// A dispatch method forwarding the Single Touch Ended event to all registered listeners.
    /// </summary>
    private static void DispatchSingleTouchEndedEvent()
    {
        if (OnSingleTouchEnded != null)
        {
            OnSingleTouchEnded();
        }
    }

    /// <summary>
    /// A dispatch method forwarding the UI Single Touch Ended event to all registered listeners.
    /// </summary>
    private static void DispatchUiSingleTouchEndedEvent()
    {
        if (OnUiSingleTouchEnded != null)
        {
            OnUiSingleTouchEnded();
        }
    }

    /// <summary>
    /// A dispatch method forwarding the Multi Touch Ended event to all registered listeners.
    /// </summary>
    private static void DispatchMultiTouchEndedEvent()
    {
        if (OnMultiTouchEnded != null)
        {
            OnMultiTouchEnded();
        }
    }

    /// <summary>
    /// A dispatch method forwarding the Back Button Pressed event to all registered listeners.
    /// </summary>
    private static void DispatchBackButtonPressedEvent()
    {
        if (OnBackButtonPressed != null)
        {
            OnBackButtonPressed();
        }
    }

    /// <summary>
    /// This class continously monitors for player input and translates player device inputs to TCC inputs, by invoking the
    ///   appropriate delegate.
    /// </summary>
    private class InputMonitor : MonoBehaviour
    {
        /// <summary>
        /// Name of the back button
        /// </summary>
        private static readonly string BACK_BUTTON_NAME = "Cancel";

        /// <summary>
        /// The required threshold a drag input must exceed to be acknowledged as an actual drag.
        /// </summary>
        private const float DRAG_DISTANCE_THRESHOLD = 10;

        /// <summary>
        /// The required threshold a touch & hold input must exceed to be acknowledged as a hold.
        /// </summary>
        private const float HOLD_TIME_THRESHOLD = 0.5f;

        /// <summary>
        /// Width of the screen.
        /// </summary>
        private int screenWidth;

        /// <summary>
        /// Height of the screen.
        /// </summary>
        private int screenHeight;

        /// <summary>
        /// Dots-Per-Inches of the screen.
        /// </summary>
        private float dotsPerInches;

        /// <summary>
        /// The time the initial touch input occured.
        /// </summary>
        private float touchStartTime;

        /// <summary>
        /// The time a hold input occured.
        /// </summary>
        private float holdStartTime;

        /// <summary>
        /// Denotes if a hold input has started.
        /// </summary>
        private bool hasStartedHold;

        /// <summary>
        /// Denotes if a drag input has started.
        /// </summary>
        private bool hasStartedDrag;

        /// <summary>
        /// Denotes the position of the initial touch input.
        /// </summary>
        private Vector2 touchStartPos;

        /// <summary>
        /// Denotes the coordinate of the previous drag position.
        /// </summary>
        private Vector2 previousDragPos;

        /// <summary>
        /// Denotes the coordinate of the current drag position.
        /// </summary>
        private Vector2 currentDragPos;

        /// <summary>
        /// Denotes the position of the initial first finger's touch input.
        /// </summary>
        private Vector2 touchStartPos1;

        /// <summary>
        /// Denotes the coordinate of the previous drag position of the first finger.
        /// </summary>
        private Vector2 previousDragPos1;

        /// <summary>
        /// Denotes the coordinate of the current drag position of the first finger.
        /// </summary>
        private Vector2 currentDragPos1;

        /// <summary>
        /// Denotes the position of the initial second finger's touch input.
        /// </summary>
        private Vector2 touchStartPos2;

        /// <summary>
        /// Denotes the coordinate of the previous drag position of the second finger.
        /// </summary>
        private Vector2 previousDragPos2;

        /// <summary>
        /// Denotes the coordinate of the current drag position of the second finger.
        /// </summary>
        private Vector2 currentDragPos2;

        /// <summary>
        /// The difference vector between the two fungers when the Touch has started.
        /// </summary>
        private Vector2 touchStartDiffVector;

        /// <summary>
        /// Denotes if the input system detected a back button press
        /// </summary>
        private bool isBackButtonPressed;

        /// <summary>
        /// A delegate for dispatching Screen inputs.
        /// </summary>
        private ScreenInputEventHandler dispatchScreenInputEvent;

        /// <summary>
        /// A delegate for dispatching UI Screen inputs.
        /// </summary>
        private UiScreenInputEventHandler dispatchScreenInputOnUIEvent;

        /// <summary>
        /// A delegate for dispatching Tap inputs.
        /// </summary>
        private TapEventHandler dispatchTapEvent;

        /// <summary>
        /// A delegate for dispatching Hold inputs.
        /// </summary>
        private HoldEventHandler dispatchHoldEvent;

        /// <summary>
        /// A delegate for dispatching Hold Ended inputs.
        /// </summary>
        private HoldEndedEventHandler dispatchHoldEndedEvent;

        /// <summary>
        /// A delegate for dispatching Drag inputs.
        /// </summary>
        private DragEventHandler dispatchDragEvent;

        /// <summary>
        /// A delegate for dispatching UI Drag inputs.
        /// </summary>
        private DragEventHandler dispatchUiDragEvent;

        /// <summary>
        /// A delegate for dispatching Pinch inputs.
        /// </summary>
        private PinchEventHandler dispatchPinchEvent;

        /// <summary>
        /// A delegate for dispatching Twist inputs.
        /// </summary>
        private TwistEventHandler dispatchTwistEvent;

        /// <summary>
        /// A delegate for dispatching Single Touch Ended inputs.
        /// </summary>
        private SingleTouchHandler dispatchSingleTouchEndedEvent;

        /// <summary>
        /// A delegate for dispatching UI Single Touch Ended inputs.
        /// </summary>
        private SingleTouchHandler dispatchUiSingleTouchEndedEvent;

        /// <summary>
        /// A delegate for dispatching Multi Touch Ended inputs.
        /// </summary>
        private MultiTouchEndedHandler dispatchMultiTouchEndedEvent;

        /// <summary>
        /// A delegate for dispatching Back Button Pressed event.
        /// </summary>
        private BackButtonPressedHandler backButtonPressedEvent;

        /// <summary>
        /// Denotes if a drag input has started on top of a UI object.
        /// </summary>
        private bool inputStartedOnUI;

        /// <summary>
        /// Public function back for toggling back and forth the input on ui value
        /// </summary>
        public void ForceInputStartedOnUI(bool value , Vector2 inputPosition)
        {
            inputStartedOnUI = value;
            touchStartTime = Time.time;
            // Resetting the start time and positions together with the flag makes later tap, hold
            // and drag measurements count from the forced position, not from an older touch.
            touchStartPos = inputPosition;
            previousDragPos = touchStartPos;
            currentDragPos = touchStartPos;
        }

        /// <summary>
        /// Monobehavior. Initializes the object.
        /// </summary>
        public void Awake()
        {
            touchStartTime = Time.time;
            holdStartTime = Time.time;
            hasStartedHold = false;
            hasStartedDrag = false;
            touchStartPos = Vector2.zero;
            previousDragPos = Vector2.zero;
            currentDragPos = Vector2.zero;
            touchStartPos1 = Vector2.zero;
            previousDragPos1 = Vector2.zero;
            currentDragPos1 = Vector2.zero;
            touchStartPos2 = Vector2.zero;
            previousDragPos2 = Vector2.zero;
            currentDragPos2 = Vector2.zero;
            touchStartDiffVector = Vector2.zero;
            inputStartedOnUI = false;
            isBackButtonPressed = false;

            // Awake runs inside AddComponent, before InputSystem.Initialize calls Init with the
            // real dispatchers. This call leaves every dispatcher null and samples the screen size
            // early. Update must not run between the two calls, because it invokes the dispatchers
            // without null checks.
            Init(null, null, null, null, null, null, null, null, null, null, null, null, null);
        }

        /// <summary>
        /// Monobehavior. Invoked once per frame to detect player inputs.
        /// </summary>
        private void Update()
        {
            // While inputs are disabled nothing is read, including the back button and touch
            // phases. A touch that begins or ends during this time is never seen. The gesture
            // state (drag, hold, UI flag) can therefore be stale when inputs are enabled again.
            if (InputSystem.InputsDisabled())
            {
                return;
            }

            //player back button computer
            if (Input.GetButton(BACK_BUTTON_NAME))
            {
                if (!isBackButtonPressed)
                {
                    isBackButtonPressed = true;
                    // The dispatcher fires once on the press edge only. isBackButtonPressed holds
                    // it off until the button is released, so holding the button does not repeat
                    // the event every frame.
                    backButtonPressedEvent();
                }
            }
            else
            {
                isBackButtonPressed = false;
            }

            if (Input.touchCount == 1)
            {
                //Single touch input
                Touch touch = Input.GetTouch(0);
                Vector2 inputPosition = touch.position;

                if (touch.phase == TouchPhase.Began)
                {
                    hasStartedDrag = false;
                    GameObject touchTarget = IsPointerOverUIObject(inputPosition);

                    if (touchTarget != null)
                    {
                        inputStartedOnUI = true;
                        touchStartPos = inputPosition;
                        previousDragPos = touchStartPos;
                        currentDragPos = touchStartPos;
                        SingleTouchBehindOnUI(touchTarget, inputPosition);
                        // A touch that begins on UI returns immediately after recording its start
                        // position, so a later drag measures from this touch. Its end is still
                        // timed from the previous touch's start, so a UI tap is not usually also
                        // taken for a tap on the world.
                        return;
                    }
                    else
                    {
                        SingleTouchBegan(inputPosition);
                    }
                }
                else if (touch.phase == TouchPhase.Stationary)
                {
                    // Holds are suppressed for touches that began on UI. Moves are not: a
                    // UI-started touch still updates drag state and reports through the UI drag
                    // dispatcher instead.
                    if(inputStartedOnUI){
						return;
					}
                    SingleTouchStationary(inputPosition);
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    // Drag positions must be updated before the drag is dispatched, so listeners
                    // receive this frame's previous and current positions.
                    SingleTouchMoved(inputPosition);
                    if (hasStartedDrag)
                    {
                        if (inputStartedOnUI)
                        {
                            dispatchUiDragEvent(previousDragPos, currentDragPos);
                        }
                        else
                        {
                            dispatchDragEvent(previousDragPos, currentDragPos);
                        }
                    }
                }
                else if (touch.phase == TouchPhase.Ended)
                {
                    SingleTouchEnded(inputPosition);
                    if (inputStartedOnUI)
                    {
                        dispatchUiSingleTouchEndedEvent();
                    }
                    else
                    {
                        dispatchSingleTouchEndedEvent();
                    }

                    // The UI flag is cleared only after the end dispatch has used it to choose
                    // between the UI and world handler.
                    inputStartedOnUI = false;
                }
            }
            else if (Input.touchCount == 2)
            {
                //Multi touch input
                Touch touch1 = Input.GetTouch(0);
                Touch touch2 = Input.GetTouch(1);

                // Ended and Canceled take priority over Began, Stationary and Moved. When both
                // fingers end in the same frame, only the first branch runs, and the tap or end is
                // reported at the second finger's position.
                if (touch1.phase == TouchPhase.Ended || touch2.phase == TouchPhase.Ended ||
                    touch1.phase == TouchPhase.Canceled || touch2.phase == TouchPhase.Canceled)
                {
                    //A touch input has ended. Therefore, the multi touch should now end
                    if (touch1.phase == TouchPhase.Ended || touch1.phase == TouchPhase.Canceled)
                    {
                        // The remaining finger is checked against UI. This lets a gesture resume
                        // in the world if the finger left on screen is not over an interface
                        // element; if it is over one, the UI flag is kept.
                        if (IsPointerOverUIObject(touch2.position) == null)
                        {
                            inputStartedOnUI = false;
                        }
                        // One finger remains after this frame. Single-touch tracking is reset to
                        // its position in MultiTouchEnded so the leftover finger does not register
                        // a jump.
                        MultiTouchEnded(touch2.position);
                    }
                    else if (touch2.phase == TouchPhase.Ended || touch2.phase == TouchPhase.Canceled)
                    {
                        if (IsPointerOverUIObject(touch1.position) == null)
                        {
                            inputStartedOnUI = false;
                        }
                        MultiTouchEnded(touch1.position);
                    }
                }
                else if (touch1.phase == TouchPhase.Began || touch2.phase == TouchPhase.Began)
                {
                    //A touch input has begun. Multi touch potentially has begun if the other is still Began, Moved, or Stationary
                    if (IsPointerOverUIObject(touch1.position) != null || IsPointerOverUIObject(touch2.position) != null)
                    {
                        // If either finger is over UI, the whole two-finger gesture is treated as
                        // UI. No pinch or twist start is recorded, and later moves are ignored
                        // until a finger lifts.
                        inputStartedOnUI = true;
                    }
                    else
                    {
                        MultiTouchBegan(touch1.position, touch2.position);
                    }
                }
                else if (touch1.phase == TouchPhase.Stationary && touch2.phase == TouchPhase.Stationary)
                {
                    if (inputStartedOnUI) { return; }
                    MultiTouchStationary();
                }
                else if (touch1.phase == TouchPhase.Moved || touch2.phase == TouchPhase.Moved)
                {
                    if (inputStartedOnUI) { return; }
                    MultiTouchMoved(touch1.position, touch2.position);
                }
            }
        }

        /// <summary>
        /// Initializes the input monitor on a particular device.
        /// </summary>
        /// <param name="onScreenInputEvent">Method invoked to dispatch Screen input events.</param>
        /// <param name="onScreenInputOnUIEvent">Method invoked to dispatch Screen input OnUI events.</param>
        /// <param name="onTapEvent">Method invoked to dispatch Tap events.</param>
        /// <param name="onHoldEvent">Method invoked to dispatch Hold events.</param>
        /// <param name="onHoldEndedEvent">Method invoked to dispatch Hold Ended events.</param>
        /// <param name="onDragEvent">Method invoked to dispatch Drag events.</param>
        /// <param name="onUiDragEvent">Method invoked to dispatch UI Drag events.</param>
        /// <param name="onPinchEvent">Method invoked to dispatch Pinch events.</param>
        /// <param name="onTwistEvent">Method invoked to dispatch Twist events.</param>
        /// <param name="onSingleTouchEndedEvent">Method invoked to dispatch Single Touch ended events.</param>
        /// <param name="onUiSingleTouchEndedEvent">Method invoked to dispatch UI Single Touch Ended events.</param>
        /// <param name="onMultiTouchEndedEvent">Method invoked to dispatch Multi Touch Ended events.</param>
        /// <param name="onBackButtonPressedEvent">Method invoked to dispatch Back Button Press events.</param>
        public void Init(
            ScreenInputEventHandler onScreenInputEvent,
            UiScreenInputEventHandler onScreenInputOnUIEvent,
            TapEventHandler onTapEvent,
            HoldEventHandler onHoldEvent,
            HoldEndedEventHandler onHoldEndedEvent,
            DragEventHandler onDragEvent,
            DragEventHandler onUiDragEvent,
            PinchEventHandler onPinchEvent,
            TwistEventHandler onTwistEvent,
            SingleTouchHandler onSingleTouchEndedEvent,
            SingleTouchHandler onUiSingleTouchEndedEvent,
            MultiTouchEndedHandler onMultiTouchEndedEvent,
            BackButtonPressedHandler onBackButtonPressedEvent)
        {
            dispatchScreenInputEvent = onScreenInputEvent;
            dispatchScreenInputOnUIEvent = onScreenInputOnUIEvent;
            dispatchTapEvent = onTapEvent;
            dispatchHoldEvent = onHoldEvent;
            dispatchHoldEndedEvent = onHoldEndedEvent;
            dispatchDragEvent = onDragEvent;
            dispatchUiDragEvent = onUiDragEvent;
            dispatchPinchEvent = onPinchEvent;
            dispatchTwistEvent = onTwistEvent;
            dispatchSingleTouchEndedEvent = onSingleTouchEndedEvent;
            dispatchUiSingleTouchEndedEvent = onUiSingleTouchEndedEvent;
            dispatchMultiTouchEndedEvent = onMultiTouchEndedEvent;
            backButtonPressedEvent = onBackButtonPressedEvent;

            // Screen size is sampled only when Init runs. A rotation or resize afterwards is not
            // reflected in the pinch scaling or the simulated second touch.
            screenWidth = Screen.width;
            screenHeight = Screen.height;
            dotsPerInches = Screen.dpi;
        }

        /// <summary>
        /// Initializes the single touch input by resetting various variables and calls the appropriate dispatch method.
        /// </summary>
        /// <param name="inputPosition">The input position of the initial touch input.</param>
        private void SingleTouchBegan(Vector2 inputPosition)
        {
            touchStartTime = Time.time;
            touchStartPos = inputPosition;
            previousDragPos = touchStartPos;
            currentDragPos = touchStartPos;
            dispatchScreenInputEvent(inputPosition);
        }

        /// <summary>
        /// Dispatches a touch input that started on top of a UI object.
        /// </summary>
        /// <param name="target">The UI object under the touch input.</param>
        /// <param name="inputPosition">The input position of the initial touch input.</param>
        private void SingleTouchBehindOnUI(GameObject target, Vector2 inputPosition)
        {
            dispatchScreenInputOnUIEvent(target, inputPosition);
        }

        /// <summary>
        /// Stationary Single touch input by resetting various variables and calls the appropriate dispatch method if a 
        ///   hold input has not started.
        /// </summary>
        /// <param name="inputPosition">The input position of the initial touch input.</param>
        private void SingleTouchStationary(Vector2 inputPosition)
        {
            if (!hasStartedHold)
            {
                holdStartTime = Time.time;
            }

            // Hold fires on every stationary frame after the threshold, not just once. The hold
            // timer starts on the first stationary frame, not at touch start, so any Moved frame
            // restarts it.
            if (hasStartedHold && !hasStartedDrag && ((Time.time - holdStartTime) > HOLD_TIME_THRESHOLD))
            {
                dispatchHoldEvent(inputPosition);
            }

            hasStartedHold = true;
        }

        /// <summary>
        /// Moving Single touch input by resetting various variables and calls the appropriate dispatch method if a 
        ///   drag input has not started.
        /// </summary>
        /// <param name="inputPosition">The input position of the initial touch input.</param>
        private void SingleTouchMoved(Vector2 inputPosition)
        {
            previousDragPos = currentDragPos;
            currentDragPos = inputPosition;

            // Drag is measured from the touch start, not from the last frame, so slow creeping
            // moves still start a drag once they total over 10 px. The drag stays started until
            // the touch ends.
            if (!hasStartedDrag && (Vector2.Distance(currentDragPos, touchStartPos) > DRAG_DISTANCE_THRESHOLD))
            {
                hasStartedDrag = true;
            }

            // Any movement cancels a pending hold, so the next stationary frame starts a new hold
            // timer.
            hasStartedHold = false;
        }

        /// <summary>
        /// Ending Single touch input by resetting various variables and calls the appropriate dispatch method if a 
        ///   tap input or hold ended input has not started.
        /// </summary>
        /// <param name="inputPosition">The input position of the initial touch input.</param>
        private void SingleTouchEnded(Vector2 inputPosition)
        {
            // The tap window is strict less-than and the hold-ended window strict greater-than. A
            // touch lasting exactly HOLD_TIME_THRESHOLD reports neither. A touch that became a
            // drag reports neither, at any length.
            if (!hasStartedDrag && ((Time.time - touchStartTime) < HOLD_TIME_THRESHOLD))
            {
                dispatchTapEvent(inputPosition);
            }
            else if (!hasStartedDrag && ((Time.time - touchStartTime) > HOLD_TIME_THRESHOLD))
            {
                dispatchHoldEndedEvent(inputPosition);
            }

            // Drag and hold flags are reset here so the next touch starts clean. The drag
            // positions collapse onto the end point.
            hasStartedHold = false;
            hasStartedDrag = false;
            currentDragPos = inputPosition;
            previousDragPos = currentDragPos;
        }

        /// <summary>
        /// Initializes the multi touch input by resetting various variables and calls the appropriate dispatch method.
        /// </summary>
        /// <param name="position1">The input position of the initial first finger's touch input.</param>
        /// <param name="position2">The input position of the initial second finger's touch input.</param>
        private void MultiTouchBegan(Vector2 position1, Vector2 position2)
        {
            touchStartTime = Time.time;
            touchStartPos1 = position1;
            touchStartPos2 = position2;
            touchStartDiffVector = touchStartPos2 - touchStartPos1;
            currentDragPos1 = position1;
            currentDragPos2 = position2;
            previousDragPos1 = currentDragPos1;
            previousDragPos2 = currentDragPos2;
        }

        /// <summary>
        /// Stationary Multi touch input by resetting various variables and calls the appropriate dispatch method if a 
        ///   hold input has not started.
        /// </summary>
        private void MultiTouchStationary()
        {
            if (!hasStartedHold)
            {
                holdStartTime = Time.time;
            }

            hasStartedHold = true;
        }

        /// <summary>
        /// Moving Multi touch input by resetting various variables and calls the appropriate dispatch method.
        /// </summary>
        /// <param name="position1">The input position of the initial first finger's touch input.</param>
        /// <param name="position2">The input position of the initial second finger's touch input.</param>
        private void MultiTouchMoved(Vector2 position1, Vector2 position2)
        {
            previousDragPos1 = currentDragPos1;
            currentDragPos1 = position1;
            previousDragPos2 = currentDragPos2;
            currentDragPos2 = position2;

            Vector2 diffVector = (currentDragPos2 - currentDragPos1);
            // This is measured from the previous frame's positions, not from the touch start, so
            // each pinch event carries an incremental change rather than a total.
            float previousDistance = Vector2.Distance(previousDragPos1, previousDragPos2);
            float pinchRatio = diffVector.magnitude - previousDistance;
            // Pinch is the change in finger separation since the previous moved frame, divided by
            // the screen height, so it is independent of resolution. Example: 300 px apart growing
            // to 330 px on a 1080 px high screen gives 30 / 1080, about 0.028. Closing the fingers
            // gives a negative value.
            dispatchPinchEvent(pinchRatio / screenHeight);

            Vector2 prevDifVector = previousDragPos2 - previousDragPos1;
            Vector3 swipeCross = Vector3.Cross(prevDifVector, diffVector);
            // Normalizing only needs to keep the sign of z. The cross of two vectors lying in the
            // XY plane has only a z component, so after normalizing z is +1, -1 or 0.
            swipeCross.Normalize();
            // Signed twist angle: Vector2.Angle is unsigned (0..180), so it is multiplied by the
            // sign carried in the z of the cross product of the previous and current finger
            // vectors. Counter-clockwise turns give a positive change and clockwise turns a
            // negative one. If the vectors are parallel the cross product is zero, and the twist
            // is 0.
            dispatchTwistEvent(Vector2.Angle(diffVector, prevDifVector) * swipeCross.z);
            hasStartedHold = false;
            // Marking the drag as started stops MultiTouchEnded from reporting a tap after a pinch
            // or twist.
            hasStartedDrag = true;
        }

        /// <summary>
        /// Ending Multi touch input by resetting various variables and calls the appropriate dispatch method if a 
        ///   tap input has not started.
        /// </summary>
        /// <param name="position">The input position of the second initial touch input.</param>
        private void MultiTouchEnded(Vector2 position)
        {
            // A two-finger tap is reported only if no pinch or twist happened and the gesture was
            // shorter than the hold threshold. It is measured from MultiTouchBegan, or from the
            // last single-touch start if the gesture began on UI.
            if (!hasStartedDrag && ((Time.time - touchStartTime) < HOLD_TIME_THRESHOLD))
            {
                dispatchTapEvent(position);
            }

            // Every finger track and the single-touch track collapse onto the remaining position.
            // The first Moved frame after this then starts from a zero-length delta instead of a
            // jump.
            currentDragPos1 = position;
            previousDragPos1 = currentDragPos1;
            touchStartPos1 = currentDragPos1;
            currentDragPos2 = position;
            previousDragPos2 = currentDragPos2;
            touchStartPos2 = currentDragPos2;
            touchStartDiffVector = Vector2.zero;
            currentDragPos = position;
            previousDragPos = currentDragPos;
            touchStartPos = currentDragPos;
            hasStartedHold = false;
            // Unlike tap, this end event is always dispatched, whatever happened during the
            // gesture.
            dispatchMultiTouchEndedEvent();
        }

        /// <summary>
        /// Multi touch simluation on the computer device (With Editor Support, mouse inputs are used as multi touch inpput).
        ///   This produces an offset input position determined with the calling input position.
        /// </summary>
        /// <param name="inputPosition">The input position of the device input.</param>
        /// <returns>The offset input position of the device input.</returns>
        private Vector2 SimulatedSecondTouch(Vector2 inputPosition)
        {
            Vector2 screenDims = new Vector2(screenWidth, screenHeight);
            // The simulated second touch mirrors the input through the screen centre. Example: on
            // a 1920x1080 screen, (500, 200) gives (1420, 880).
            Vector2 secondaryInput = screenDims - inputPosition;
            return secondaryInput;
        }

        /// <summary>
        /// Returns null when the given position belongs to a screen region with no UI elements.
        /// Returns the gameobject that belongs to the given position on screen.
        /// </summary>
        private GameObject IsPointerOverUIObject(Vector2 inputPosition)
        {
            // EventSystem.current must exist in the scene, otherwise these lines throw.
            PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = new Vector2(inputPosition.x, inputPosition.y);
            List<RaycastResult> results = new List<RaycastResult>();

            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

            if (results.Count > 0)
            {
                // RaycastAll sorts its hits, so the first one is the topmost UI element under the
                // point. Returns null when nothing was hit.
                return results[0].gameObject;
            }
            else
            {
                return null;
            }
        }

    }
}
