/*
 * Runs one tutorial step on screen. UpdateView receives a TutorialSequenceData, blocks the screen
 * and starts StartStep, which awaits an optional before-trigger, shows the step's text through
 * Refresh, then starts the step's trigger coroutine by method name. Refresh resolves the targets
 * named by the step and places arrows and hands on them. It then lets the step advance through one
 * of three paths: a full blocker with a Next button, a hole in a partial blocker that waits for a
 * tap on the target, or a trigger coroutine that polls static counters until the player performs
 * the gesture. Buttons and scroll views disabled along the way are recorded in static lists, and
 * every path ends in FinishStep or EnableEverything, which restore them and hand control back to
 * TutorialManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Save;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class TutorialView: BaseView
{
    /// <summary>
    /// Fully transparent; the hit blockers always use it, so they stop touches without drawing
    /// anything.
    /// </summary>
    private static readonly Color ALPHA_TOTAL = new Color(0f, 0f, 0f, 0f);

    /// <summary>
    /// Black at 35% alpha, the dimming tint applied to the visual frame, its hole and the full
    /// blocker when a step is shown grayed.
    /// </summary>
    private static readonly Color ALPHA_GRAYED= new Color(0f, 0f, 0f, 0.35f);

    //--------------------
    [SerializeField]
    private GameObject Hud;
    /// <summary>
    /// Text panel whose anchors, pivot, position and width are copied from the current step in
    /// Reset; most methods return early when it is missing or destroyed.
    /// </summary>
    [SerializeField]
    private RectTransform panel;
    [SerializeField]
    private Text TutoText;
    [SerializeField]
    private Button NextButton;
    [SerializeField]
    private Image FullBlocker;
    /// <summary>
    /// Input-blocking frame of four transparent images around Hole; SetPartialBlocker moves each
    /// piece to 5000 units plus half the target size from the hole centre, so the gap matches the
    /// target.
    /// </summary>
    [SerializeField]
    private GameObject PartialBlocker;
    [SerializeField]
    private Image BlockerTop;
    [SerializeField]
    private Image BlockerDown;
    [SerializeField]
    private Image BlockerLeft;
    [SerializeField]
    private Image BlockerRight;
    [SerializeField]
    private GameObject Hole;
    /// <summary>
    /// Drawn counterpart of PartialBlocker; its opening is a square 1.5 times the target's larger
    /// side, so the dimmed hole is wider than the tappable gap.
    /// </summary>
    [SerializeField]
    private GameObject VisualPartialBlocker;
    [SerializeField]
    private Image VisualBlockerTop;
    [SerializeField]
    private Image VisualBlockerDown;
    [SerializeField]
    private Image VisualBlockerLeft;
    [SerializeField]
    private Image VisualBlockerRight;
    [SerializeField]
    private Image VisualHole;
    /// <summary>
    /// Parent of the four arrows and hands; Update keeps it centred on the first target every frame
    /// while the step shows a marker, and the drag hints move it themselves.
    /// </summary>
    [SerializeField]
    private GameObject Marker;
    [SerializeField]
    private Image MarkerTop;
    [SerializeField]
    private Image MarkerDown;
    [SerializeField]
    private Image MarkerLeft;
    [SerializeField]
    private Image MarkerRight;
    [SerializeField]
    private Image HandTop;
    [SerializeField]
    private Image HandDown;
    [SerializeField]
    private Image HandLeft;
    [SerializeField]
    private Image HandRight;
    /// <summary>
    /// Clones of Marker for the second and later targets, rebuilt in Refresh with one slot per
    /// extra target, so slot i follows target i+1.
    /// </summary>
    [SerializeField]
    private GameObject[] OtherMarker;
    [SerializeField]
    private Button SkipButtonLeft;
    [SerializeField]
    private Button SkipButtonRight;
    /// <summary>
    /// End points of the looping drag hint; the Drag coroutines lerp Marker from here to DragEnd
    /// over half a second.
    /// </summary>
    [SerializeField]
    private Transform DragStart;
    [SerializeField]
    private Transform DragEnd;
    /// <summary>
    /// Shown only during DropMerryGoRound, where it is reparented under the tile mesh combiner at a
    /// fixed position and then returned to its own parent and hidden.
    /// </summary>
    [SerializeField]
    private GameObject MovingTiles;
    [SerializeField]
    private Image Bubble;
    [SerializeField]
    private VerticalLayoutGroup BubbleLayout;
    [SerializeField]
    private Image CharacterLeft;
    [SerializeField]
    private Image BubbleSpikeLeft;
    [SerializeField]
    private Image CharacterRight;
    [SerializeField]
    private Image BubbleSpikeRight;
    [SerializeField]
    private Image HandMove;
    [SerializeField]
    private Image HandZoom;
    [SerializeField]
    private Image HandRotate;
    //--------------------

    private WaitForSeconds waitFor0_1SecondsInstance = new WaitForSeconds(0.1f);

    /// <summary>
    /// Cached like the 0.1 second wait, so the looping hints and delays reuse one object instead of
    /// allocating a new WaitForSeconds on each pass.
    /// </summary>
    private WaitForSeconds waitFor0_5SecondsInstance = new WaitForSeconds(0.5f);

    /// <summary>
    /// -1 lets the step's flip flag choose the side; 1 forces the character to the right, and 0 or
    /// any other non-negative value forces the left layout. Update calls RefreshFlip every frame
    /// only while this is not -1.
    /// </summary>
    public int forceFlip = - 1;

    /// <summary>
    /// Step being shown, set by UpdateView. Most methods read it without a null check, so they need
    /// UpdateView to have run first.
    /// </summary>
    private TutorialSequenceData currentTuto;

    /// <summary>
    /// Index into currentTuto.text of the line on screen; Next increments it, and the step finishes
    /// once it reaches a missing or empty entry.
    /// </summary>
    private int currentTextIdx;

    /// <summary>
    /// Targets resolved by Refresh from the step's semicolon-separated spec. Element 0 drives the
    /// main marker, both blockers, the tap listener and the dialog check; the rest only get cloned
    /// markers.
    /// </summary>
    private GameObject[] pointOfInterest;

    /// <summary>
    /// Maps a tag to the last object made non-interactable under it, so EnableInteractableButtons
    /// can still reach a button whose object has since gone inactive and no longer turns up in a
    /// tag search.
    /// </summary>
    private Dictionary<string, GameObject> disabledGameObjects = new Dictionary<string, GameObject>();

    /// <summary>
    /// Handle to the running StartStep so TransitionOut can stop it; StartStep sets it back to null
    /// when it ends.
    /// </summary>
    private IEnumerator startStepCoroutine;

    /// <summary>
    /// The exact delegate added to the target's onClick, kept so NeedTapOnClick and
    /// EnableEverything can remove that same delegate.
    /// </summary>
    private UnityAction needTapButtonListener;

    private UnityAction<bool> needTapToggleListener;

    /// <summary>
    /// Original local position of each arrow, filled on first use by MarkerRestPosition.
    /// </summary>
    private readonly Dictionary<RectTransform, Vector3> markerRestPositions = new Dictionary<RectTransform, Vector3>();

    //--------------------

    void Update()
    {
        // Steps 1 to 6 of sequence 11 need the merry-go-round to stay upgradable; as soon as
        // CanUpgradeMerryGoRound turns false, the HUD is hidden and the tutorial view removed.
        if (currentTuto != null && currentTuto.sequence == 11 && currentTuto.step <= 6 && CanUpgradeMerryGoRound() == false)
        {
            Hud.SetActive(false);
            ViewManager.Instance.RemoveView(ViewEnum.TutorialView, null, false);
        }

        // Re-centres the marker and both blockers on the first target every frame, so they follow
        // it if its position changes; currentTuto must be set once targets exist.
        if (pointOfInterest != null && pointOfInterest.Length > 0 && currentTuto.marker)
        {
            Marker.GetComponent<RectTransform>().position = GetPointOfInterestPosition(0);
            PartialBlocker.GetComponent<RectTransform>().position = GetPointOfInterestPosition(0);
            VisualPartialBlocker.GetComponent<RectTransform>().position = GetPointOfInterestPosition(0);

                // Target 0 uses the main Marker, so OtherMarker[i] is moved to target i+1.
                for (int i = 0, j = OtherMarker.Length; i < j ; i++)
                {
                    GameObject MarkerIndexed = OtherMarker[i];
                    if (MarkerIndexed != null)
                    {
                        MarkerIndexed.GetComponent<RectTransform>().position = GetPointOfInterestPosition(i+1);
                    }
                }
        }

        // A non-negative forceFlip is re-applied every frame, overriding the step's own flip flag.
        if (this.forceFlip > - 1)
        {
            RefreshFlip();
        }

        // The tutorial HUD hides while another dialog covers the target and shows again once it
        // clears; sequence 11 step 5 is the one case that keeps it visible when covered.
        if (IsOtherDialogOver())
        {
            if (currentTuto == null || currentTuto.sequence != 11 || currentTuto.step != 5)
            {
                Hud.SetActive(false);
            }
        }
        else
        {
            Hud.SetActive(true);
        }
    }

    /// <summary>
    /// Returns the target's rect size minus 10 on each axis, e.g. a 200 by 80 button gives 190 by
    /// 70, or 100 by 100 when there is no target or it has no RectTransform. When the array is
    /// non-empty, index must be within it.
    /// </summary>
    public Vector2 GetPointOfInterestSize(int index)
    {
        if (pointOfInterest != null && pointOfInterest.Length > 0 && pointOfInterest[index] != null)
        {
            RectTransform PointfOfInterestRectTransform = pointOfInterest[index].GetComponent<RectTransform>();

            if (PointfOfInterestRectTransform != null)
            {
                return new Vector2(PointfOfInterestRectTransform.GetWidth() - 10f, PointfOfInterestRectTransform.GetHeight() - 10f);
            }
        }
        return new Vector2(100f, 100f);
    }

    /// <summary>
    /// Returns the world position of the target's rect centre rather than of its pivot, or the zero
    /// vector when there is no target.
    /// </summary>
    public Vector3 GetPointOfInterestPosition(int index)
    {
        if (pointOfInterest != null && pointOfInterest.Length > 0 && pointOfInterest[index] != null)
        {
            RectTransform PointfOfInterestRectTransform = pointOfInterest[index].GetComponent<RectTransform>();

            if (PointfOfInterestRectTransform != null)
            {
                // Offset from pivot to centre in rect units: a pivot of (0, 1) gives (0.5, -0.5),
                // so the result moves half a width right and half a height down, each scaled by
                // the root canvas scale factor.
                Vector2 Center = .5f * Vector2.one - PointfOfInterestRectTransform.pivot;
                float scaleFactor = base.transform.root.GetComponent<Canvas>().scaleFactor;
                return new Vector3(PointfOfInterestRectTransform.position.x + Center.x * PointfOfInterestRectTransform.GetWidth() * scaleFactor, PointfOfInterestRectTransform.position.y + Center.y * PointfOfInterestRectTransform.GetHeight() * scaleFactor, PointfOfInterestRectTransform.position.z);
            }
        }
        return new Vector3();
    }

    /// <summary>
    /// Null data is ignored and leaves the current step running.
    /// </summary>
    public override void UpdateView(object data)
    {
        if (data != null)
        {
            currentTuto = (TutorialSequenceData)data;

            // The popup sound plays only on the first step of a sequence.
            if (currentTuto.step == 1)
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
            }

            // Clears the previous step's overlay and blocks the whole screen before the delayed
            // StartStep runs, so nothing can be tapped in between.
            ResetBlock();
            startStepCoroutine = StartStep();
            CoroutineRunner.RunCoroutine(startStepCoroutine);
        }
    }

    //--------------------
    private IEnumerator StartStep()
    {
        // A 0.1 second delay comes before anything else; if the panel was destroyed in that time,
        // the step is dropped.
        yield return this.waitFor0_1SecondsInstance;

        if (!panel)
        {
            yield break;
        }

        // The main HUD is refreshed before any trigger runs, so the triggers and the target search
        // see its current state.
        TutorialManager.RefreshMainHud();

        // Before-triggers such as ShowMainHUD or OpenEntranceInfoPanel are awaited, so their view
        // changes are in place before Refresh looks for targets.
        yield return CoroutineRunner.RunCoroutine(RunTriggerBefore());

        // With no text at the current index, the step still starts its trigger and then finishes
        // at once, without showing anything.
        if(CanRunRefresh())
        {
            yield return CoroutineRunner.RunCoroutine(Refresh());
            // PostRefresh turns all input dispatch off, so it must come before RunTriggerAfter,
            // whose triggers switch back on only the gestures their step needs.
            PostRefresh();
            RunTriggerAfter();
        }
        else
        {
            PostRefresh();
            RunTriggerAfter();
            FinishStep(false);
        }

        startStepCoroutine = null;
    }

    //--------------------
    public void PostRefresh()
    {
        // Starts from no input at all; the step's trigger or FinishStep turns dispatch back on.
        InputSystem.DisableAllDispatch();

        if (pointOfInterest != null)
        {
            for (int i = 0, j = pointOfInterest.Length; i < j; i++)
            {
                if (pointOfInterest[i] != null)
                {
                    // Any scroll view above a target is frozen so the target cannot scroll away
                    // from its marker; it is listed for FinishStep and EnableEverything to
                    // re-enable.
                    ScrollRect parentScrollRect = pointOfInterest[i].transform.GetComponentInParent<ScrollRect>();
                    if (parentScrollRect != null)
                    {
                        parentScrollRect.enabled = false;
                        // The static list is created on first use and persists across steps until
                        // it is cleared.
                        if (TutorialView.scrollRectList == null)
                            TutorialView.scrollRectList = new List<ScrollRect>();
                        TutorialView.scrollRectList.Add(parentScrollRect);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only these four trigger ids run before the text, each awaited and then followed by 0.1
    /// seconds; any other id waits for RunTriggerAfter. The id doubles as the name of a coroutine
    /// method on this class, started through StartCoroutine with a string.
    /// </summary>
    public IEnumerator RunTriggerBefore()
    {
        if (currentTuto != null)
        {
            switch (currentTuto.triggerId)
            {
            case "ShowMainHUD":
                yield return StartCoroutine(currentTuto.triggerId);
                yield return this.waitFor0_1SecondsInstance;
                break;
            case "OpenEntranceInfoPanel":
                yield return StartCoroutine(currentTuto.triggerId);
                yield return this.waitFor0_1SecondsInstance;
                break;
            case "SelectLastSuperNode":
                yield return StartCoroutine(currentTuto.triggerId);
                yield return this.waitFor0_1SecondsInstance;
                break;
            case "OpenChallengeTab":
                yield return StartCoroutine(currentTuto.triggerId);
                yield return this.waitFor0_1SecondsInstance;
                break;
            default:
                break;
            }
        }
    }

    /// <summary>
    /// Starts the step's trigger by method name, skipping the three before-trigger ids listed here.
    /// The call is not awaited, so the waiting triggers keep polling in the background until they
    /// finish the step or are stopped.
    /// </summary>
    public void RunTriggerAfter()
    {
        if (currentTuto != null)
        {
            switch (currentTuto.triggerId)
            {
            case "ShowMainHUD":
                break;
            case "OpenEntranceInfoPanel":
                break;
            case "SelectLastSuperNode":
                break;
            default:
                if (!string.IsNullOrEmpty(currentTuto.triggerId))
                {
                    StartCoroutine(currentTuto.triggerId);
                }
                break;
            }
        }
    }

    private IEnumerator SkipNextVideoForLowDevices()
    {
        yield return null;
    }

    /// <summary>
    /// Listed as an action in Refresh, so no Next button or tap listener is added, and dispatch
    /// stays off.
    /// </summary>
    private IEnumerator TapCards()
    {
        // Manage Input
        InputSystem.DisableAllDispatch();

        yield return null;
    }

    /// <summary>
    /// Selects tab 1 of the first Mission found; nothing happens if there is none.
    /// </summary>
    private IEnumerator OpenChallengeTab()
    {
        Mission mission = FindObjectOfType<Mission>();
        if (mission)
        {
            mission.SelectTab(1);
        }
        yield return null;
    }

    private IEnumerator OpenCloseMissionBubble()
    {
        MissionManager.Instance.OpenCloseBubble();

        yield return null;
    }

    private IEnumerator CloseMissionBubble()
    {
        Mission mission = FindObjectOfType<Mission>();
        if (mission)
        {
            mission.CloseBubble();
        }
        yield return null;
    }

    /// <summary>
    /// Looping hint: allows only UI drag and screen drag input, disables every other button, then
    /// moves Marker from DragStart to DragEnd over 0.5 s, pauses 0.5 s and restarts. It never
    /// finishes the step; it ends when StopAllCoroutines in EnableEverything runs.
    /// </summary>
    private IEnumerator DragCoaster()
    {
        InputSystem.DisableAllDispatch();
        InputSystem.OnUiDragEnable = true;
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        DisableAllButtons();
        HandDown.enabled = true;

        float totalTime = .5f;
        float timeElapsed = 0;

        // On the last frame timeElapsed / totalTime can exceed 1; Vector3.Lerp clamps it, so the
        // marker stops exactly at DragEnd.
        while (timeElapsed < totalTime)
        {
            timeElapsed += Time.deltaTime;
            Marker.transform.position = Vector3.Lerp(DragStart.position, DragEnd.position, timeElapsed / totalTime);
            yield return null;
        }

        yield return this.waitFor0_5SecondsInstance;
        // Starts a fresh copy rather than looping, so each pass re-applies the input flags and
        // also disables any button that has appeared since.
        StartCoroutine(DragCoaster());
    }

    /// <summary>
    /// Releases the buttons the drag hint disabled, opens the park editor HUD and waits one frame,
    /// then disables everything again except the editor's confirm button.
    /// </summary>
    private IEnumerator DropCoaster()
    {
        EnableAllButtons();
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        InputSystem.OnPinchEnable = true;
        InputSystem.OnTwistEnable = true;
        EventSystem.Dispatch(GameStateEvent.OpenParkEditorHUDView);
        // The one-frame wait gives the dispatched HUD opening a frame before its buttons are
        // looked up by tag.
        yield return null;

        DisableAllButtons();
        GameObject confirm = GameObject.FindGameObjectWithTag("ParkEditorHUDView_ConfirmButton");
        if (confirm)
        {
            Button confirmButton = confirm.GetComponent<Button>();
            if (confirmButton)
            {
                // Only the component's enabled flag is restored here; the DisableCoasterButtons
                // call below passes confirm as false, so the confirm button also stays
                // interactable.
                confirmButton.enabled = true;
            }
        }

        // Confirm stays usable; validate with test, insert and remove-insert are greyed along with
        // rotate, cancel, sell and exit; removeNode keeps its default of false.
        DisableCoasterButtons(false, true, true, true);

        yield return null;
    }

    /// <summary>
    /// Same looping drag hint as DragCoaster.
    /// </summary>
    private IEnumerator DragBurger()
    {
        InputSystem.DisableAllDispatch();
        InputSystem.OnUiDragEnable = true;
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        DisableAllButtons();
        HandDown.enabled = true;

        float totalTime = .5f;
        float timeElapsed = 0;

        while (timeElapsed < totalTime)
        {
            timeElapsed += Time.deltaTime;
            Marker.transform.position = Vector3.Lerp(DragStart.position, DragEnd.position, timeElapsed / totalTime);
            yield return null;
        }

        yield return this.waitFor0_5SecondsInstance;
        StartCoroutine(DragBurger());
    }

    /// <summary>
    /// Same sequence as DropCoaster, leaving only the editor's confirm button usable.
    /// </summary>
    private IEnumerator DropBurger()
    {
        EnableAllButtons();
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        InputSystem.OnPinchEnable = true;
        InputSystem.OnTwistEnable = true;
        EventSystem.Dispatch(GameStateEvent.OpenParkEditorHUDView);
        yield return null;

        DisableAllButtons();
        GameObject confirm = GameObject.FindGameObjectWithTag("ParkEditorHUDView_ConfirmButton");
        if (confirm)
        {
            Button confirmButton = confirm.GetComponent<Button>();
            if (confirmButton)
            {
                confirmButton.enabled = true;
            }
        }
        DisableCoasterButtons(false, true, true, true);

        yield return null;
    }

    private IEnumerator DragToilet()
    {
        InputSystem.DisableAllDispatch();
        InputSystem.OnUiDragEnable = true;
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        DisableAllButtons();
        HandDown.enabled = true;

        float totalTime = .5f;
        float timeElapsed = 0;

        while (timeElapsed < totalTime)
        {
            timeElapsed += Time.deltaTime;
            // The start offset is multiplied by zero, so the hint starts at DragStart; the end is
            // shifted right by 30% of the camera's pixel width, e.g. 324 pixels on a 1080-wide
            // view.
            Marker.transform.position = Vector3.Lerp(DragStart.position + Vector3.right * 0.00f * Camera.main.pixelRect.width, DragEnd.position + Vector3.right * 0.30f * Camera.main.pixelRect.width, timeElapsed / totalTime);
            yield return null;
        }

        yield return this.waitFor0_5SecondsInstance;
        StartCoroutine(DragToilet());
    }

    /// <summary>
    /// Same sequence as DropCoaster, leaving only the editor's confirm button usable.
    /// </summary>
    private IEnumerator DropToilet()
    {
        EnableAllButtons();
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        InputSystem.OnPinchEnable = true;
        InputSystem.OnTwistEnable = true;
        EventSystem.Dispatch(GameStateEvent.OpenParkEditorHUDView);
        yield return null;

        DisableAllButtons();
        GameObject confirm = GameObject.FindGameObjectWithTag("ParkEditorHUDView_ConfirmButton");
        if (confirm)
        {
            Button confirmButton = confirm.GetComponent<Button>();
            if (confirmButton)
            {
                confirmButton.enabled = true;
            }
        }
        DisableCoasterButtons(false, true, true, true);

        yield return null;
    }

    /// <summary>
    /// Greys tagged editor buttons: rotate, cancel, sell and exit on every call, the rest per flag.
    /// Each call finds only objects that are currently active, so the waiting triggers repeat it
    /// every frame to catch buttons that appear later.
    /// </summary>
    private void DisableCoasterButtons(bool confirm = true, bool validate = true, bool insert = true, bool removeInsert = true, bool removeNode = false)
    {
        if (confirm)
        {
            DisableInteractableButtons("ParkEditorHUDView_ConfirmButton");
        }
        DisableInteractableButtons("ParkEditorHUDView_RotateButton");
        DisableInteractableButtons("ParkEditorHUDView_CancelButton");
        DisableInteractableButtons("ParkEditorHUDView_SellButton");
        DisableInteractableButtons("CoasterBuilderHUDView_ExitButton");
        if (validate)
        {
            DisableInteractableButtons("CoasterBuilderHUDView_ValidateButton");
            DisableInteractableButtons("CoasterBuilderHUDView_TestButton");
        }
        if (removeNode)
        {
            DisableInteractableButtons("CoasterBuilderHUDView_RemoveLastNode");
            DisableInteractableButtons("CoasterBuilderHUDView_RemoveNode");
        }
        if (insert)
        {
            DisableInteractableButtons("CoasterBuilderHUDView_AddSpecialInsertButton");
        }
        if (removeInsert)
        {
            DisableInteractableButtons("CoasterBuilderHUDView_RemoveSpecialInsertButton");
        }
    }

    private void EnableCoasterButtons()
    {
        EnableInteractableButtons("ParkEditorHUDView_CancelButton");
        EnableInteractableButtons("CoasterBuilderHUDView_ValidateButton");
        EnableInteractableButtons("CoasterBuilderHUDView_TestButton");
    }

    /// <summary>
    /// Keeps the Button component enabled but sets it non-interactable, so it shows its disabled
    /// state instead of just ignoring taps. Enabling it also undoes DisableAllButtons for that
    /// button, though it stays in buttonsList.
    /// </summary>
    private void DisableInteractableButtons(string s)
    {
        GameObject go = GameObject.FindGameObjectWithTag(s);
        if (go != null)
        {
            Button b = go.GetComponent<Button>();
            b.enabled = true;
            b.interactable = false;
            // The entry is overwritten on every call, so the map holds the latest object found
            // under each tag.
            if (disabledGameObjects.ContainsKey(s) == false)
                disabledGameObjects.Add(s, null);
            disabledGameObjects[s] = go;
        }
    }

    /// <summary>
    /// Falls back to the remembered object when the tag search fails, e.g. because the object is
    /// inactive; a tag that was never greyed and is not found is ignored. The object must carry a
    /// Button.
    /// </summary>
    private void EnableInteractableButtons(string s)
    {
        GameObject go = GameObject.FindGameObjectWithTag(s);
        if (go == null && disabledGameObjects.ContainsKey(s))
            go = disabledGameObjects[s];
        if (go != null)
        {
            Button b = go.GetComponent<Button>();
            b.enabled = true;
            b.interactable = true;
        }
    }

    /// <summary>
    /// Allows screen, drag, pinch and twist input, then every frame frees and re-disables all
    /// buttons, which picks up buttons created since, and greys every coaster control. The loop
    /// only exits when the current step's trigger changes, i.e. when UpdateView installs a step
    /// with another trigger id.
    /// </summary>
    private IEnumerator DragAddNode()
    {
        EnableAllButtons();
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        InputSystem.OnPinchEnable = true;
        InputSystem.OnTwistEnable = true;

        while (currentTuto != null && currentTuto.triggerId == "DragAddNode")
        {
            EnableAllButtons();
            DisableAllButtons();
            DisableCoasterButtons(true, true, true, true);
            yield return null;
        }
        yield return null;
    }

    private IEnumerator CloseTrack()
    {
        // Unlike the node steps, all input dispatch is on here; only buttons are restricted.
        EnableAllButtons();
        InputSystem.EnableAllDispatch();
        DisableAllButtons();
        // Removing the last node is allowed here, and DisableCoasterButtons below leaves removeNode
        // at its default false, so that button's interactable state is kept as it is.
        EnableInteractableButtons("CoasterBuilderHUDView_RemoveLastNode");

        while (currentTuto != null && currentTuto.triggerId == "CloseTrack")
        {
            // removeInsert false leaves the remove-insert button as it is, and the default
            // removeNode false leaves both remove-node buttons untouched, so the last node can
            // still be removed.
            DisableCoasterButtons(true, true, true, false);
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Same per-frame loop as DragAddNode, with tap input also enabled so a node can be picked; it
    /// runs until the trigger id is no longer SelectNode.
    /// </summary>
    private IEnumerator SelectNode()
    {
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        InputSystem.OnPinchEnable = true;
        InputSystem.OnTwistEnable = true;
        InputSystem.OnTapEnable = true;

        while (currentTuto != null && currentTuto.triggerId == "SelectNode")
        {
            EnableAllButtons();
            DisableAllButtons();
            DisableCoasterButtons(true, true, true, true);
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Same loop as SelectNode, kept alive by the UnselectNode trigger id.
    /// </summary>
    private IEnumerator UnselectNode()
    {
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        InputSystem.OnPinchEnable = true;
        InputSystem.OnTwistEnable = true;
        InputSystem.OnTapEnable = true;

        while (currentTuto != null && currentTuto.triggerId == "UnselectNode")
        {
            EnableAllButtons();
            DisableAllButtons();
            DisableCoasterButtons(true, true, true, true);
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Same loop as SelectNode, kept alive by the ChangeHeight trigger id.
    /// </summary>
    private IEnumerator ChangeHeight()
    {
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        InputSystem.OnPinchEnable = true;
        InputSystem.OnTwistEnable = true;
        InputSystem.OnTapEnable = true;

        while (currentTuto != null && currentTuto.triggerId == "ChangeHeight")
        {
            EnableAllButtons();
            DisableAllButtons();
            DisableCoasterButtons(true, true, true, true);
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Same loop as SelectNode, kept alive by the ChangeBanking trigger id.
    /// </summary>
    private IEnumerator ChangeBanking()
    {
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        InputSystem.OnPinchEnable = true;
        InputSystem.OnTwistEnable = true;
        InputSystem.OnTapEnable = true;

        while (currentTuto != null && currentTuto.triggerId == "ChangeBanking")
        {
            EnableAllButtons();
            DisableAllButtons();
            DisableCoasterButtons(true, true, true, true);
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Frees every button the tutorial disabled and makes the add-insert button interactable; input
    /// dispatch stays off as Refresh and PostRefresh left it, and the step is not an action, so it
    /// has a Next button.
    /// </summary>
    private IEnumerator InsertMenu()
    {
        EnableAllButtons();
        EnableInteractableButtons("CoasterBuilderHUDView_AddSpecialInsertButton");

        yield return null;
    }

    /// <summary>
    /// Turns all input on and disables the insert selection view's close button, so that view
    /// cannot be dismissed. Each frame the hand shows only while the selection view is not active,
    /// and the hint runs 12% of the camera pixel width left of DragStart and DragEnd, e.g. 230.4
    /// pixels on a 1920-wide view. It restarts itself every pass.
    /// </summary>
    private IEnumerator DragSpecialInsert()
    {
        InputSystem.EnableAllDispatch();

        GameObject go = GameObject.FindGameObjectWithTag("SpecialInsertSelectionView_CloseButton");
        if (go != null)
        {
            Button b = go.GetComponent<Button>();
            if (b != null)
            {
                b.enabled = false;
            }
        }

        float totalTime = .5f;
        float timeElapsed = 0;

        while (timeElapsed < totalTime)
        {
            HandDown.enabled = !ViewManager.Instance.IsActiveView(ViewEnum.SpecialInsertSelectionView);
            timeElapsed += Time.deltaTime;
            this.Marker.transform.position = Vector3.Lerp(this.DragStart.position - Vector3.right * 0.12f * Camera.main.pixelRect.width, this.DragEnd.position - Vector3.right * 0.12f * Camera.main.pixelRect.width, timeElapsed / totalTime);
            yield return null;
        }

        yield return this.waitFor0_5SecondsInstance;
        StartCoroutine(DragSpecialInsert());
    }

    /// <summary>
    /// Same looping drag hint as DragCoaster; the OnScreenInputOnUIEnable flag is simply set twice.
    /// </summary>
    private IEnumerator DragMerryGoRound()
    {
        InputSystem.DisableAllDispatch();
        InputSystem.OnUiDragEnable = true;
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        DisableAllButtons();
        HandDown.enabled = true;

        float totalTime = .5f;
        float timeElapsed = 0;

        while (timeElapsed < totalTime)
        {
            timeElapsed += Time.deltaTime;
            Marker.transform.position = Vector3.Lerp(DragStart.position, DragEnd.position, timeElapsed / totalTime);
            yield return null;
        }

        yield return this.waitFor0_5SecondsInstance;
        StartCoroutine(DragMerryGoRound());
    }

    /// <summary>
    /// Shows MovingTiles under the park tile combiner at x 20, waits one second, then polls every
    /// frame until the ride is dropped at (-25, 0, -275). It then puts MovingTiles back under its
    /// old parent, reopens the editor HUD and finishes the step itself.
    /// </summary>
    private IEnumerator DropMerryGoRound()
    {
        EnableAllButtons();
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        // Cleared first so a destination left from an earlier placement cannot end the wait at
        // once.
        LastDestinationPosition = Vector3.zero;
        Transform lastParent = MovingTiles.transform.parent;
        GameObject combiner = GameObject.FindGameObjectWithTag("ParkTileMeshCombiner");
        if (combiner)
        {
            MovingTiles.transform.SetParent(combiner.transform);
        }
        // Reparenting keeps the world transform, so scale and position are set explicitly
        // afterwards to place the tiles relative to the combiner.
        MovingTiles.transform.localScale = Vector3.one;
        MovingTiles.transform.position = new Vector3(20.0f, 0.0f, 0.0f);

        MovingTiles.SetActive(true);

        yield return new WaitForSeconds(1.0f);
        Vector3 needPosition = new Vector3(-25.0f, 0.0f, -275.0f);
        // Unity's Vector3 equality only tolerates a tiny difference, so the ride must be dropped
        // on exactly that position.
        while (LastDestinationPosition != needPosition)
        {
            yield return null;
        }

        MovingTiles.transform.SetParent(lastParent);
        MovingTiles.SetActive(false);
        EventSystem.Dispatch(GameStateEvent.OpenParkEditorHUDView);

        FinishStep();

        yield return null;
    }

    /// <summary>
    /// Locks the terraform close button, waits for the camera to focus on the merry-go-round, then
    /// every 0.5 s asks for a connection check until the ride reports it is connected to the
    /// entrance. Finally it unlocks the button and finishes the step.
    /// </summary>
    private IEnumerator ConnectMerryGoRound()
    {
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;

        GameObject close = GameObject.FindGameObjectWithTag("TerraformToolSelectionHUDView_CloseButton");
        if (close)
        {
            Button closeTerraformingButton = close.GetComponent<Button>();

            if (closeTerraformingButton)
            {
                closeTerraformingButton.interactable = false;
            }
        }

        yield return StartCoroutine(FocusMerryGoRound());

        ParkEntity merryGoRound = null;
        if (ParkManager.currentPark)
        {
            List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.FlatRide);
            for (int i = 0, n = parkEntities.Count; i < n; i++)
            {
                if (parkEntities[i].parkEntityData.identificationName == "Flat_MerryGoRound")
                {
                    merryGoRound = parkEntities[i];
                    break;
                }
            }
        }

        // A Flat_MerryGoRound must exist in the current park here, as merryGoRound is read without
        // a check.
        while (merryGoRound.ConnectedToEntrance == false)
        {
            yield return this.waitFor0_5SecondsInstance;
            EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
        }

        if (close)
        {
            Button closeTerraformingButton = close.GetComponent<Button>();

            if (closeTerraformingButton)
            {
                closeTerraformingButton.interactable = true;
            }
        }

        FinishStep();

        yield return null;
    }

    private IEnumerator TerraformingDragCamera()
    {
        // PRE-TERRAFORMING CHECK
        InputSystem.EnableAllDispatch();

        // The close, path and grass tools are locked during the wait and unlocked after the step
        // is reported finished; objects not found by tag are skipped in both phases.
        GameObject close = GameObject.FindGameObjectWithTag("TerraformToolSelectionHUDView_CloseButton");
        if (close)
        {
            Button closeTerraformingButton = close.GetComponent<Button>();

            if (closeTerraformingButton)
            {
                closeTerraformingButton.interactable = false;
            }
        }

        GameObject pathTerraforming = GameObject.FindGameObjectWithTag("TerraformToolSelectionHUDView_PathImage");
        if (pathTerraforming)
        {
            Toggle pathTerraformingButton = pathTerraforming.GetComponent<Toggle>();

            if (pathTerraformingButton)
            {
                pathTerraformingButton.interactable = false;
            }
        }

        GameObject grass = GameObject.FindGameObjectWithTag("TerraformToolSelectionHUDView_GrassImage");
        if (grass)
        {
            Toggle grassTerraformingButton = grass.GetComponent<Toggle>();

            if (grassTerraformingButton)
            {
                grassTerraformingButton.interactable = false;
            }
        }

        HandMove.enabled = true;

        TutorialView.needMoveCamera = 0;
        TutorialView.needRotateCamera = 0;
        TutorialView.needZoomCamera = 0;

        // Any one gesture is enough: the loop runs only while all three counters stay below 50, so
        // it ends when move, rotate or zoom reaches 50.
        while (TutorialView.needMoveCamera < 50 && TutorialView.needRotateCamera < 50 && TutorialView.needZoomCamera < 50)
        {
            yield return null;
        }

        FinishStep();

        if (close)
        {
            Button closeTerraformingButton = close.GetComponent<Button>();

            if (closeTerraformingButton)
            {
                closeTerraformingButton.interactable = true;
            }
        }

        if (pathTerraforming)
        {
            Toggle pathTerraformingButton = pathTerraforming.GetComponent<Toggle>();

            if (pathTerraformingButton)
            {
                pathTerraformingButton.interactable = true;
            }
        }

        if (grass)
        {
            Toggle grassTerraformingButton = grass.GetComponent<Toggle>();

            if (grassTerraformingButton)
            {
                grassTerraformingButton.interactable = true;
            }
        }

        yield return null;
    }

    private IEnumerator FillMerryGoRound()
    {
        FillMerryGoRoundNow();
        yield return null;
    }

    /// <summary>
    /// Finds the first flat ride named Flat_MerryGoRound and fills its collectable cash. It is
    /// static, so it needs no view instance, but the ride and its CollectableBrick must exist.
    /// </summary>
    public static void FillMerryGoRoundNow()
    {
        ParkEntity merryGoRound = null;
        if (ParkManager.currentPark)
        {
            List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.FlatRide);
            for (int i = 0, n = parkEntities.Count; i < n; i++)
            {
                if (parkEntities[i].parkEntityData.identificationName == "Flat_MerryGoRound")
                {
                    merryGoRound = parkEntities[i];
                    break;
                }
            }
        }

        CollectableBrick collectableBrick = merryGoRound.construction.GetBrick<CollectableBrick>();
        collectableBrick.FillCash();
    }

    /// <summary>
    /// Clears LastTapEntity, allows only taps and disables other buttons, then waits until the last
    /// tapped entity is the merry-go-round. With no such ride, both sides are null and the step
    /// finishes on the first check.
    /// </summary>
    private IEnumerator TapMerryGoRound()
    {
        TutorialView.LastTapEntity = null;
        InputSystem.DisableAllDispatch();
        InputSystem.OnTapEnable = true;
        DisableAllButtons();

        ParkEntity merryGoRound = null;
        if (ParkManager.currentPark)
        {
            List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.FlatRide);
            for (int i = 0, n = parkEntities.Count; i < n; i++)
            {
                if (parkEntities[i].parkEntityData.identificationName == "Flat_MerryGoRound")
                {
                    merryGoRound = parkEntities[i];
                    break;
                }
            }
        }

        while (TutorialView.LastTapEntity != merryGoRound)
        {
            yield return null;
        }

        EnableAllButtons();

        FinishStep();

        yield return null;
    }

    private IEnumerator UngrayHeader()
    {
        // Turns off the greyed-out state through ViewManager.SetGreyoutState.
        ViewManager.Instance.SetGreyoutState(false, false);
        yield return null;
    }
    //--------------------


    //--------------------
    private void DisableAllButtons()
    {
        if (TutorialView.buttonsList == null)
        {
            TutorialView.buttonsList = new List<UnityEngine.UI.Button>();
        }

        UnityEngine.UI.Button[] buttons = FindObjectsOfType<UnityEngine.UI.Button>();
        MainHUDView mainHUD = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
        UnityEngine.UI.Button settingsButton = (mainHUD != null) ? mainHUD.GetSettingsButton() : null;
        // The /ViewCanvas/OverlayEverything object must exist, as its transform is read without a
        // check.
        Transform ForOverlayHUDTransform = GameObject.Find("/ViewCanvas/OverlayEverything").transform;  // FOR OVERLAY HUD BUTTONS

        for (int i = 0, n = buttons.Length; i < n; i++)
        {
            if (buttons[i].transform.IsChildOf(this.transform) == false &&
                buttons[i].transform.IsChildOf(ForOverlayHUDTransform) == false &&
                buttons[i].enabled == true &&
                buttons[i] != settingsButton)
            {
                TutorialView.buttonsList.Add(buttons[i]);
                buttons[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// Dispatches CanUpgradeMerryGoRound whenever the condition holds, again on every call while it
    /// stays true.
    /// </summary>
    public static void CheckCanUpgradeMerryGoRound()
    {
        if (CanUpgradeMerryGoRound())
        {
            EventSystem.Dispatch(TutorialEvent.Tutorial, "CanUpgradeMerryGoRound");
        }
    }

    /// <summary>
    /// True only while sequence 11 is unfinished, the merry-go-round exists, its card is upgradable
    /// and the wallet holds its merge cost in soft currency; Update uses it to close sequence 11
    /// early.
    /// </summary>
    private static bool CanUpgradeMerryGoRound()
    {
        if (TutorialManager.Instance.IsSequenceCompleted(11) == false)
        {
            ParkEntity merryGoRound = null;
            if (ParkManager.currentPark)
            {
                List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.FlatRide);
                for (int i = 0, n = parkEntities.Count; i < n; i++)
                {
                    if (parkEntities[i].parkEntityData.identificationName == "Flat_MerryGoRound")
                    {
                        merryGoRound = parkEntities[i];
                        break;
                    }
                }
            }

            if (merryGoRound != null && merryGoRound.parkEntityData.GetCard().IsUpgradable())
            {
                int needSoftCurrency = merryGoRound.parkEntityData.GetCostToMerge();
                if (Wallet.Instance.HasEnoughSoftCurrency(needSoftCurrency, false))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Each check pairs a sequence with a trigger name: while the sequence is incomplete and the
    /// card is owned, the event is dispatched, on every call. Information pairs with sequence 4,
    /// maintenance with 5 and janitor with 24.
    /// </summary>
    public static void CheckReceiveInfoBooth()
    {
        if (TutorialManager.Instance.IsSequenceCompleted(4) == false)
        {
            Card card = CardInventory.Instance.GetOwnedCardById("Utilities_Information");

            if (card != null)
            {
                EventSystem.Dispatch(TutorialEvent.Tutorial, "ReceiveInfoBooth");
            }
        }
    }

    public static void CheckReceiveMechaBooth()
    {
        if (TutorialManager.Instance.IsSequenceCompleted(5) == false)
        {
            Card card = CardInventory.Instance.GetOwnedCardById("Utilities_Maintenance");

            if (card != null)
            {
                EventSystem.Dispatch(TutorialEvent.Tutorial, "ReceiveMechaBooth");
            }
        }
    }

    public static void CheckReceiveJanitorBooth()
    {
        if (TutorialManager.Instance.IsSequenceCompleted(24) == false)
        {
            Card card = CardInventory.Instance.GetOwnedCardById("Utilities_Janitor");

            if (card != null)
            {
                EventSystem.Dispatch(TutorialEvent.Tutorial, "ReceiveJanitorBooth");
            }
        }
    }

    /// <summary>
    /// Sequence 9 trigger: fires when any shop pack priced in the Ticket currency is affordable
    /// with hard currency; the loop stops at the first such pack.
    /// </summary>
    public static void CheckOnEnoughTicket()
    {
        if (TutorialManager.Instance.IsSequenceCompleted(9) == false)
        {
            ShopPack good = null;
            for (int i = 0, n = Shop.shopPackDatabase.Count; i < n ; i++)
            {
                if (Shop.shopPackDatabase[i].priceType == CurrencyTypeEnum.Ticket && Wallet.Instance.HasEnoughHardCurrency(Shop.shopPackDatabase[i].price, false))
                {
                    good = Shop.shopPackDatabase[i];
                    break;
                }
            }

            if (good != null)
            {
                EventSystem.Dispatch(TutorialEvent.Tutorial, "OnEnoughTicketForPack");
            }
        }
    }

    /// <summary>
    /// Sequence 7 trigger: fires when any ParkExpansion in the scene is purchasable.
    /// </summary>
    public static void CheckLevelUpForParkExpansion()
    {
        if (TutorialManager.Instance.IsSequenceCompleted(7) == false)
        {
            ParkExpansion purchasable = null;
            ParkExpansion[] parkExpansions = GameObject.FindObjectsOfType<ParkExpansion>();
            for (int i = 0, n = parkExpansions.Length; i < n; i++)
            {
                if (parkExpansions[i].IsPurchasable())
                {
                    purchasable = parkExpansions[i];
                    break;
                }
            }

            if (purchasable != null)
            {
                EventSystem.Dispatch(TutorialEvent.Tutorial, "LevelUpForParkExpansion");
            }
        }
    }

    /// <summary>
    /// Sequence 8 trigger, held back while the pack ceremony lock is set or once step 5 of sequence
    /// 8 is finished. Level 6 or more is enough alone; levels 4 and 5 also need IsOwnedCardsOfPack
    /// to report Pack_Tutorial_07.
    /// </summary>
    public static void CheckLevelUpForCoaster()
    {
        if (TutorialManager.Instance.IsSequenceCompleted(8) == false)
        {
            if (MainHUDView.triggerOpenPackCeremonyLock == false)
            {
                if (TutorialManager.Instance.IsStepFinised(8, 5) == false)
                {
                    if (Account.Instance.PlayerLevel >= 6 ||
                        (Account.Instance.PlayerLevel >= 4 && CardInventory.Instance.IsOwnedCardsOfPack("Pack_Tutorial_07")))
                    {
                        EventSystem.Dispatch(TutorialEvent.Tutorial, "LevelUpForCoaster");                    
                    }
                }
            }
        }
    }

    /// <summary>
    /// Re-enables every listed button that still exists and empties the list; destroyed buttons
    /// fail Unity's null check and are skipped. Buttons disabled by other code are not touched,
    /// since only listed ones are restored.
    /// </summary>
    private void EnableAllButtons()
    {
        if (TutorialView.buttonsList != null)
        {
            for (int i = 0, n = TutorialView.buttonsList.Count; i < n; i++)
            {
                if (TutorialView.buttonsList[i])
                {
                    TutorialView.buttonsList[i].enabled = true;
                }
            }
            TutorialView.buttonsList.Clear();
        }
    }

    /// <summary>
    /// Acts only when the entity info view is open: it closes it, restores the full main HUD with
    /// wallet and resource views, and returns to the normal game state.
    /// </summary>
    private IEnumerator CloseParkEntityInfoView()
    {
        if (ViewManager.Instance.IsActiveView(ViewEnum.ParkEntityInfoView))
        {
            ViewManager.Instance.RemoveView(ViewEnum.ParkEntityInfoView, null, false);
            ViewManager.Instance.UpdateView(ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToFullView);
            ViewManager.Instance.AddView(ViewEnum.PlayerWalletView);
            ViewManager.Instance.AddView(ViewEnum.PlayerResourceView);
            EventSystem.Dispatch(GameStateEvent.NormalGameState);
        }
        yield return null;
    }

    /// <summary>
    /// Same as CloseParkEntityInfoView for the selection view, without changing the main HUD
    /// layout.
    /// </summary>
    private IEnumerator CloseParkEntitySelectionView()
    {
        if (ViewManager.Instance.IsActiveView(ViewEnum.ParkEntitySelectionView))
        {
            ViewManager.Instance.RemoveView(ViewEnum.ParkEntitySelectionView, null, false);
            ViewManager.Instance.AddView(ViewEnum.PlayerWalletView);
            ViewManager.Instance.AddView(ViewEnum.PlayerResourceView);
            EventSystem.Dispatch(GameStateEvent.NormalGameState);
        }
        yield return null;
    }

    /// <summary>
    /// Removes every panel a step might have left open, closes the mission bubble and brings back
    /// the main HUD, wallet and resources. As a before-trigger it is awaited, so Refresh searches
    /// for targets in the restored HUD.
    /// </summary>
    private IEnumerator ShowMainHUD()
    {
        ViewManager.Instance.RemoveView(ViewEnum.ParkEntityInfoView, null, false);
        ViewManager.Instance.RemoveView(ViewEnum.ParkEntitySelectionView, null, false);
        ViewManager.Instance.RemoveView(ViewEnum.ParkExpansionDialog, null, false);
        ViewManager.Instance.RemoveView(ViewEnum.ParkEntrancePaidOptionsView, null, false);
        ViewManager.Instance.RemoveView(ViewEnum.StaffSkillDisplayView, null, false);
        ViewManager.Instance.RemoveView(ViewEnum.StaffManagementView, null, false);
        ViewManager.Instance.RemoveView(ViewEnum.InfoPanelView, null, false);
        ViewManager.Instance.RemoveView(ViewEnum.CrudGridSelection, null, false);
        ViewManager.Instance.RemoveView(ViewEnum.CrudSingleSelectionView, null, false);

        Mission mission = FindObjectOfType<Mission>();
        if (mission)
        {
            mission.CloseBubble();
        }

        ViewManager.Instance.AddView(ViewEnum.MainHUDView);
        ViewManager.Instance.AddView(ViewEnum.PlayerWalletView);
        ViewManager.Instance.AddView(ViewEnum.PlayerResourceView);
        EventSystem.Dispatch(GameStateEvent.NormalGameState);

        yield return null;
    }

    /// <summary>
    /// Allows screen input and drag only, and greys the editor's cancel button;
    /// EnableCoasterButtons inside EnableEverything later makes it interactable again. The trigger
    /// ends right away and counts as an action, so no Next button is shown.
    /// </summary>
    private IEnumerator PropPlacement()
    {
        // PROP PLACEMENT CHECK
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;

        GameObject cancel = GameObject.FindGameObjectWithTag("ParkEditorHUDView_CancelButton");
        if (cancel)
        {
            Button cancelButton = cancel.GetComponent<Button>();

            if (cancelButton)
            {
                cancelButton.interactable = false;
            }
        }   

        yield return null;
    }

    private IEnumerator CloseMainHudView()
    {
        // Switches the main HUD to its empty layout through UpdateView instead of removing it.
        ViewManager.Instance.UpdateView(ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToEmptyView);

        yield return null;
    }
    
    private IEnumerator CloseInfoPanel()
    {
        if (ViewManager.Instance.IsActiveView(ViewEnum.InfoPanelView))
        {
            ViewManager.Instance.RemoveView(ViewEnum.InfoPanelView, null, false);
        }
        yield return null;
    }

    private IEnumerator SelectPeepCount()
    {
        // Presses the first peep count bubble found, if any.
        NumberPeepsUIBubble bubble = FindObjectOfType<NumberPeepsUIBubble>();
        if (bubble != null)
        {
            bubble.UI_BubblePressed();
        }

        yield return null;
    }

    private IEnumerator SelectParkValue()
    {
        ParkValueUIBubble bubble = FindObjectOfType<ParkValueUIBubble>();
        if (bubble != null)
        {
            bubble.UI_BubblePressed();
        }

        yield return null;
    }
        
    /// <summary>
    /// Only hold input is dispatched. The step finishes on the first frame LastHoldEntity is
    /// non-null, so any held entity counts.
    /// </summary>
    private IEnumerator HoldProp()
    {
        InputSystem.DisableAllDispatch();
        InputSystem.OnHoldEnable = true;
        TutorialView.LastHoldEntity = null;

        while (TutorialView.LastHoldEntity == null)
        {
            yield return null;
        }

        FinishStep();
        yield return null;
    }
    
    /// <summary>
    /// Allows drag input only and disables other buttons; it finishes once needMoveCamera climbs
    /// from 0 to 50.
    /// </summary>
    private IEnumerator MoveCamera()
    {
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;

        DisableAllButtons();
        HandMove.enabled = true;

        TutorialView.needMoveCamera = 0;

        while (TutorialView.needMoveCamera < 50)
        {
            yield return null;
        }

        FinishStep();
        yield return null;
    }

    /// <summary>
    /// Adds pinch to the drag input and waits for needZoomCamera to reach 50; unlike MoveCamera, it
    /// leaves buttons alone.
    /// </summary>
    private IEnumerator ZoomCamera()
    {
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        InputSystem.OnPinchEnable = true;

        HandZoom.enabled = true;

        TutorialView.needZoomCamera = 0;

        while (TutorialView.needZoomCamera < 50)
        {
            yield return null;
        }

        FinishStep();

        yield return null;
    }

    /// <summary>
    /// Adds twist input and waits for needRotateCamera to reach 50, then releases any buttons still
    /// listed, such as those MoveCamera disabled.
    /// </summary>
    private IEnumerator RotateCamera()
    {
        InputSystem.DisableAllDispatch();
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        InputSystem.OnPinchEnable = true;
        InputSystem.OnTwistEnable = true;

        HandRotate.enabled = true;

        TutorialView.needRotateCamera = 0;

        while (TutorialView.needRotateCamera < 50)
        {
            yield return null;
        }

        EnableAllButtons();
        FinishStep();

        yield return null;
    }

    private IEnumerator ResetCamera()
    {
        // Points the park camera at ground point (0, -260) at zoom 13 and rotation 0; as in the
        // focus methods, SetDestPos takes world x and z as a Vector2.
        ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
        parkCamera.SetDestPos(new Vector2(0.0f, -260f));
        parkCamera.SetZoomDist(13.0f);
        parkCamera.SetRotationPos(0.0f);
        yield return null;
    }

    /// <summary>
    /// Waits for the mission bubble to close, then aims the camera at the merry-go-round's x and z;
    /// if the ride is absent, the camera does not move.
    /// </summary>
    private IEnumerator FocusMerryGoRound()
    {
        yield return StartCoroutine(CloseMissionBubble());
        ParkEntity merryGoRound = null;
        if (ParkManager.currentPark)
        {
            List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.FlatRide);
            for (int i = 0, n = parkEntities.Count; i < n; i++)
            {
                if (parkEntities[i].parkEntityData.identificationName == "Flat_MerryGoRound")
                {
                    merryGoRound = parkEntities[i];
                    break;
                }
            }
        }

        if (merryGoRound != null)
        {
            ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
            parkCamera.SetDestPos(new Vector2(merryGoRound.gameObject.transform.position.x, merryGoRound.gameObject.transform.position.z));
            parkCamera.SetZoomDist(13.0f);
            parkCamera.SetRotationPos(0.0f);
        }

        yield return null;
    }

    /// <summary>
    /// Picks the first flat ride whose BreakableBrick reports broken; rides without that brick are
    /// skipped, and with no broken ride the camera does not move.
    /// </summary>
    private IEnumerator FocusBrokenRide()
    {
        yield return StartCoroutine(CloseMissionBubble());
        ParkEntity brokenRide = null;
        if (ParkManager.currentPark)
        {
            List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.FlatRide);
            for (int i = 0, n = parkEntities.Count; i < n; i++)
            {
                BreakableBrick breakableBrick = parkEntities[i].construction.GetBrick<BreakableBrick>();
                if (breakableBrick != null && breakableBrick.IsBroken == true)
                {
                    brokenRide = parkEntities[i];
                    break;
                }
            }
        }

        if (brokenRide != null)
        {
            ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
            parkCamera.SetDestPos(new Vector2(brokenRide.gameObject.transform.position.x, brokenRide.gameObject.transform.position.z));
            parkCamera.SetZoomDist(13.0f);
            parkCamera.SetRotationPos(0.0f);
        }

        yield return null;
    }

    private IEnumerator FocusParkExpansion()
    {
        yield return StartCoroutine(CloseMissionBubble());

        yield return StartCoroutine(CloseParkEntitySelectionView());

        ParkExpansion parkExpansion = null;
        ParkExpansion[] parkExpansions = FindObjectsOfType<ParkExpansion>();

        for (int i = 0, n = parkExpansions.Length; i < n; i++)
        {
            // When no expansion is purchasable, the loop ends on the last element, so the camera
            // still aims at that one; with none in the scene it does not move.
            parkExpansion = parkExpansions[i];
            if (parkExpansion.IsPurchasable())
            {
                break;
            }
        }

        if (parkExpansion != null)
        {
            ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
            parkCamera.SetDestPos(new Vector2(parkExpansion.transform.position.x, parkExpansion.transform.position.z));
            parkCamera.SetZoomDist(13.0f);
            parkCamera.SetRotationPos(0.0f);
        }

        yield return null;
    }

    /// <summary>
    /// Waits for FocusTrain to finish before opening the station marker bubbles.
    /// </summary>
    private IEnumerator FocusOpenTrain()
    {
        yield return StartCoroutine(FocusTrain());
        TrainStationIconMarkerManager.Instance.OpenIconMarkerBubbles();
        yield return null;
    }

    /// <summary>
    /// Dismisses the thought bubbles if their view is open, then aims the camera at the train
    /// station landmark at zoom 30, wider than the 13 used for single rides.
    /// </summary>
    private IEnumerator FocusTrain()
    {
        yield return StartCoroutine(CloseMissionBubble());

        if (ViewManager.Instance.IsActiveView(ViewEnum.ThoughtBubblesDisplayView))
        {
            PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
        }

        TrainStationLandmark trainLandmark = GameObject.FindObjectOfType(typeof(TrainStationLandmark)) as TrainStationLandmark;
        if (trainLandmark != null)
        {
            ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
            parkCamera.SetDestPos(new Vector2(trainLandmark.transform.position.x, trainLandmark.transform.position.z));
            parkCamera.SetZoomDist(30);
            parkCamera.SetRotationPos(0.0f);
        }

        yield return null;
    }

    private IEnumerator HeatMapSelect()
    {
        // The step's point-of-interest string is used directly as a tag here and must name an
        // active object with a Toggle.
        GameObject.FindGameObjectWithTag(this.currentTuto.pointOfInterest).GetComponent<Toggle>().isOn = true;
        yield return null;
    }

    /// <summary>
    /// Finishes the step at once when Pack_Tutorial_07 is already owned; otherwise the step waits
    /// for its Next button.
    /// </summary>
    private IEnumerator IfNotOwnNeededCards()
    {
        if (CardInventory.Instance.IsOwnedCardsOfPack("Pack_Tutorial_07"))
        {
            FinishStep();
        }
        yield return null;
    }

    /// <summary>
    /// Both branches grant the coaster's placing cost. When the pack is already owned,
    /// GivePackTutorial07 starts no ceremony, so FinishOpenPack is dispatched a frame later to move
    /// the tutorial on.
    /// </summary>
    private IEnumerator Give_Pack_Tutorial_07()
    {
        if (CardInventory.Instance.IsOwnedCardsOfPack("Pack_Tutorial_07") == false)
        {
            GivePackTutorial07();
        }
        else
        {
            GivePackTutorial07();
            CoroutineRunner.RunCoroutine(ForceNextStepFinishOpenPack());
        }
        yield return null;
    }

    public IEnumerator ForceNextStepFinishOpenPack()
    {
        yield return null; // delay one frame to make sure everything is dispatched correctly
        EventSystem.Dispatch(TutorialEvent.Tutorial, "FinishOpenPack");
    }

    /// <summary>
    /// Credits soft currency equal to the Wooden_BYO placing cost, then, only if the pack is not
    /// yet owned, generates, opens and runs the ceremony for Pack_Tutorial_07. Each call credits
    /// the cost again.
    /// </summary>
    public static void GivePackTutorial07()
    {
        // The cast requires the Wooden_BYO entry to be BaseCoasterData.
        int coasterCost = ((BaseCoasterData)CardDatabase.AllCardDictionary["Wooden_BYO"]).placingCost;
        Wallet.Instance.AddSoftCurrency(coasterCost);

        if (CardInventory.Instance.IsOwnedCardsOfPack("Pack_Tutorial_07") == false)
        {
            CardPack cardPack = new CardPack();
            cardPack.Generate(CardPack.GetCardPackOfPackId("Pack_Tutorial_07"));

            cardPack.OpenPack();
            CardInventory.Instance.StartOpenPackCeremony(cardPack);
        }
    }

    /// <summary>
    /// Turns all input on, frees the remove buttons and zeroes the three coaster counters. It then
    /// waits for at least two changes, at least one being an angle or height change: two height
    /// edits end it, but three changes with neither counter raised do not.
    /// </summary>
    private IEnumerator Wait2Manip()
    {
        InputSystem.EnableAllDispatch();

        EnableInteractableButtons("CoasterBuilderHUDView_RemoveLastNode");
        EnableInteractableButtons("CoasterBuilderHUDView_RemoveNode");
        EnableInteractableButtons("CoasterBuilderHUDView_RemoveSpecialInsertButton");

        TutorialView.coasterChangeCounter = 0;
        TutorialView.coasterChangeNodeAngle = 0;
        TutorialView.coasterChangeNodeHeight = 0;

        while (TutorialView.coasterChangeCounter <= 1 || (TutorialView.coasterChangeNodeAngle <= 0 && TutorialView.coasterChangeNodeHeight <= 0))
        {
            // Repeated every frame because only active buttons are found; remove-insert is left as
            // it is.
            DisableCoasterButtons(true, true, true, false);
            yield return null;
        }
        
        FinishStep();

        yield return null;
    }

    /// <summary>
    /// Waits until coasterInsertMenu becomes non-zero, keeping the hand and marker on the
    /// add-insert button while it is interactable and active, and hiding the hand otherwise.
    /// </summary>
    private IEnumerator WaitInsertMenu()
    {
        InputSystem.EnableAllDispatch();

        if (lastNodeSelected == false)
        {
            EnableInteractableButtons("CoasterBuilderHUDView_AddSpecialInsertButton");
        }

        TutorialView.coasterInsertMenu = 0;

        const float d = .5f;

        // Rest position taken before any offset, so the lift below is always measured from it.
        Vector3 posMarker = MarkerDown.GetComponent<RectTransform>().localPosition;
        MarkerDown.GetComponent<MovingFeedback>().enabled = false;
        while (TutorialView.coasterInsertMenu == 0)
        {
            DisableCoasterButtons(true, true, false, false);

            GameObject go = GameObject.FindGameObjectWithTag("CoasterBuilderHUDView_AddSpecialInsertButton");
            if (go != null && go.GetComponent<Button>().interactable == true && go.activeInHierarchy == true)
            {
                HandDown.enabled = true;
                if (MarkerDown.GetComponent<MovingFeedback>().enabled == false)
                {
                    // While the feedback animation is off, MarkerDown is lifted by half the button
                    // height less 10, e.g. 40 units for a 90-high button. The animation is then
                    // switched on and is not switched off again in this loop, so the lift is
                    // applied only once.
                    MarkerDown.GetComponent<RectTransform>().localPosition = posMarker + Vector3.up * d * (go.GetComponent<RectTransform>().GetHeight() - 10.0f);
                }
                MarkerDown.GetComponent<MovingFeedback>().enabled = true;

                RectTransform rt = go.GetComponent<RectTransform>();
                // Same pivot-to-centre calculation as GetPointOfInterestPosition, applied to the
                // button itself.
                Vector2 center = .5f * Vector2.one - rt.pivot;
                float factor = base.transform.root.GetComponent<Canvas>().scaleFactor;
                Vector3 position = new Vector3(rt.position.x + center.x * rt.GetWidth() * factor, rt.position.y + center.y * rt.GetHeight() * factor, rt.position.z);
                this.Marker.GetComponent<RectTransform>().position = position;
            }
            else
            {
                HandDown.enabled = false;
            }

            yield return null;
        }
        
        FinishStep();

        yield return null;
    }

    /// <summary>
    /// Waits until test, validate or exit is pressed. Each frame it picks what to point at in this
    /// order: validate if usable; otherwise the exit button when the track is still open; otherwise
    /// test; otherwise the length readout when the coaster is too long. It points at buttons with
    /// the hand and at other targets with the marker only, and swaps the bubble text to the step of
    /// sequence 8 that matches the target.
    /// </summary>
    private IEnumerator WaitTestCoaster()
    {
        InputSystem.EnableAllDispatch();

        EnableInteractableButtons("CoasterBuilderHUDView_TestButton");
        EnableInteractableButtons("CoasterBuilderHUDView_ValidateButton");

        TutorialView.coasterTestCoaster = 0;
        TutorialView.coasterValidateCoaster = 0;
        TutorialView.coasterExitCoaster = 0;

        const float d = .5f;

        Vector3 posMarker = MarkerDown.GetComponent<RectTransform>().localPosition;
        MarkerDown.GetComponent<MovingFeedback>().enabled = false;

        // A test, a validate or an exit press ends the wait.
        while (TutorialView.coasterTestCoaster == 0 && TutorialView.coasterValidateCoaster == 0 && TutorialView.coasterExitCoaster == 0)
        {
            // With every flag false, only rotate, cancel, sell and the tagged exit button are
            // greyed; test and validate are then made interactable again explicitly.
            DisableCoasterButtons(false, false, false, false);
            EnableInteractableButtons("CoasterBuilderHUDView_TestButton");
            EnableInteractableButtons("CoasterBuilderHUDView_ValidateButton");

            GameObject go = GameObject.FindGameObjectWithTag("CoasterBuilderHUDView_ValidateButton");
            if (go == null || go.GetComponent<Button>().interactable == false || go.activeInHierarchy == false)
            {
                if (TutorialView.coasterTrackIsClosed == false)
                {
                    // The exit mode button has no tag and is reached by a fixed hierarchy path;
                    // the checks below recognise it by name.
                    go = GameObject.Find("/ViewCanvas/Main/CoasterBuilderHUDView(Clone)/HUDElements/CoasterEditHUD/Buttons Panel/Buttons/ExitModeButton");
                }
            }
            if (go == null || go.name != "ExitModeButton")
            {
                if (go == null || go.GetComponent<Button>().interactable == false || go.activeInHierarchy == false)
                {
                    go = GameObject.FindGameObjectWithTag("CoasterBuilderHUDView_TestButton");
                }
                if (go == null || go.GetComponent<Button>().interactable == false || go.activeInHierarchy == false)
                {
                    if (TutorialView.coasterTooLongCoaster == true)
                    {
                        go = GameObject.FindGameObjectWithTag("CoasterBuilderHUDView_CoasterLength");
                    }
                }
            }

            if (go != null && go.activeInHierarchy == true)
            {
                // Targets without a Button, such as the length readout, pass this check, and the
                // exit button passes even when it is not interactable.
                if (go.GetComponent<Button>() == null || go.GetComponent<Button>().interactable == true || go.name == "ExitModeButton")
                {
                    GameObject goToUnderline = go;
                    if (goToUnderline.name == "ExitModeButton")
                    {
                        // For the exit case, the marker goes to the track completion text instead
                        // when that exists; as a non-button it gets the marker but no hand.
                        GameObject go2 = GameObject.Find("/ViewCanvas/Main/CoasterBuilderHUDView(Clone)/HUDElements/CoasterEditHUD/TrackCompletionInfo/TextBar/CompletionText");
                        if (go2)
                        {
                            goToUnderline = go2;
                        }
                    }

                    // A button target gets the animated hand, while any other target gets the
                    // still marker.
                    if (goToUnderline.GetComponent<Button>() == null)
                    {
                        HandDown.enabled = false;
                        MarkerDown.enabled = true;
                    }
                    else
                    {
                        HandDown.enabled = true;
                        MarkerDown.enabled = false;
                    }

                    if (MarkerDown.GetComponent<MovingFeedback>().enabled == false)
                    {
                        MarkerDown.GetComponent<RectTransform>().localPosition = posMarker + Vector3.up * d * (goToUnderline.GetComponent<RectTransform>().GetHeight() - 10.0f);
                    }
                    if (goToUnderline.GetComponent<Button>() != null)
                    {
                        MarkerDown.GetComponent<MovingFeedback>().enabled = true;
                    }
                    RectTransform rt = goToUnderline.GetComponent<RectTransform>();
                    Vector2 center = .5f * Vector2.one - rt.pivot;
                    float factor = base.transform.root.GetComponent<Canvas>().scaleFactor;
                    Vector3 position = new Vector3(rt.position.x + center.x * rt.GetWidth() * factor, rt.position.y + center.y * rt.GetHeight() * factor, rt.position.z);
                    this.Marker.GetComponent<RectTransform>().position = position;
                }
                else
                {
                    HandDown.enabled = false;
                    MarkerDown.enabled = false;
                }
            }
            else
            {
                HandDown.enabled = false;
                MarkerDown.enabled = false;
            }

            if (go != null)
            {
                if (go.tag == "CoasterBuilderHUDView_ValidateButton")
                {
                    // Text comes from sequence 8 at offsets from the current step: +3 for
                    // validate, +2 for exit, +1 for the length readout, and the current step for
                    // test or when nothing is found. On step 10, for example, the validate text
                    // comes from step 13, which must exist with a first line.
                    TutorialSequenceData tuto = TutorialManager.GetTutorial(8, currentTuto.step + 3);
                    TutoText.text = Localization.Instance.GetLocalizedString(tuto.text[0]);
                }
                else if (go.name == "ExitModeButton")
                {
                    TutorialSequenceData tuto = TutorialManager.GetTutorial(8, currentTuto.step + 2);
                    TutoText.text = Localization.Instance.GetLocalizedString(tuto.text[0]);
                }
                else if (go.tag == "CoasterBuilderHUDView_TestButton")
                {
                    TutorialSequenceData tuto = TutorialManager.GetTutorial(8, currentTuto.step);
                    TutoText.text = Localization.Instance.GetLocalizedString(tuto.text[0]);
                }
                else if (go.tag == "CoasterBuilderHUDView_CoasterLength")
                {
                    TutorialSequenceData tuto = TutorialManager.GetTutorial(8, currentTuto.step + 1);
                    TutoText.text = Localization.Instance.GetLocalizedString(tuto.text[0]);
                }
            }
            else
            {
                TutorialSequenceData tuto = TutorialManager.GetTutorial(8, currentTuto.step);
                TutoText.text = Localization.Instance.GetLocalizedString(tuto.text[0]);
            }

            yield return null;
        }

        // Releases the listed buttons before handing over, since this step's end leads back into
        // the builder.
        EnableAllButtons();
        
        FinishStep();

        yield return null;
    }

    private IEnumerator ChangePrice()
    {
        // Cuts the hole around the first target and dims around it; SetPartialBlocker does nothing
        // unless the step has partialBlockPanel set.
        SetPartialBlocker();
        SetBlockerColor(ALPHA_GRAYED);

        yield return null;
    }

    //--------------------
    private IEnumerator OpenEntranceInfoPanel()
    {
        // Runs before the text: closes the info panel, centres the camera on the park entrance at
        // zoom 13 and opens the entrance info panel, all before Refresh searches for targets.
        ViewManager.Instance.RemoveView(ViewEnum.InfoPanelView, null, false);

        ParkEntrance parkEntrance = null;
        if (ParkManager.currentPark)
        {
            parkEntrance = ParkManager.currentPark.GetParkEntrance();
        }

        if (parkEntrance != null)
        {
            ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
            parkCamera.SetDestPos(new Vector2(parkEntrance.gameObject.transform.position.x, parkEntrance.gameObject.transform.position.z));
            parkCamera.SetZoomDist(13.0f);
            parkCamera.SetRotationPos(0.0f);
        }

        ParkEditor.OpenParkEntranceInfoPanel();

        yield return null;
    }
    //--------------------

    //--------------------
    private IEnumerator SelectLastSuperNode()
    {
        // As a before-trigger it is awaited with a 0.1 second pause, so the node is selected
        // before the targets are searched.
        EventSystem.Dispatch(CoasterBuildingEvent.SelectLastSuperNode);

        yield return null;
    }

    private IEnumerator DeselectSuperNode()
    {
        EventSystem.Dispatch(CoasterBuildingEvent.DeselectSuperNode);

        yield return null;
    }
    //--------------------
    public void ResetBlock()
    {
        // Clears every overlay element, then raises the full blocker and cuts input.
        this.Reset();
        this.ApplyFullBlocker();
    }

    //--------------------
    public void ResetBlockGrayed()
    {
        // Same as ResetBlock, then tints the visual blockers and full blocker grey.
        Reset();
        ApplyFullBlocker();
        SetBlockerColor(ALPHA_GRAYED);
    }
    //--------------------
    private void Reset()
    {
        // Hides every overlay element: text, Next button, blockers, arrows, hands, moving tiles,
        // bubble, character, skip and gesture hints. It also lays out the panel from the current
        // step's anchor, pivot and position. Arrow and hand objects stay active with their images
        // and MovingFeedback turned off; later code only switches those components.
        if (!panel)
        {
            return;
        }

        // ----------
        if (panel)
        {
            if (currentTuto != null)
            {
                panel.anchorMin = new Vector2(currentTuto.panelAnchorHorizontal, currentTuto.panelAnchorVertical);
                panel.anchorMax = new Vector2(currentTuto.panelAnchorHorizontal, currentTuto.panelAnchorVertical);
                panel.pivot = new Vector2(currentTuto.panelPivotHorizontal, currentTuto.panelPivotVertical);
                panel.anchoredPosition = new Vector2(currentTuto.panelPositionHorizontal, currentTuto.panelPositionVertical);
                // A width of 0 or less keeps the panel's current width.
                if (currentTuto.panelWidth > 0f)
                {
                    panel.SetWidth(currentTuto.panelWidth);
                }
            }

            VerticalLayoutGroup VerticalLayoutGroup = panel.GetComponent<VerticalLayoutGroup>();
            VerticalLayoutGroup.padding = new RectOffset(0, VerticalLayoutGroup.padding.right, VerticalLayoutGroup.padding.top, VerticalLayoutGroup.padding.bottom);

            // currentTuto is read here without the earlier null check, so Reset needs a step set.
            // An anchor of exactly 0 or 1 aligns children left or right; anything in between
            // centres them.
            if (currentTuto.panelAnchorHorizontal == 0.0f)
            {
                VerticalLayoutGroup.childAlignment = TextAnchor.LowerLeft;
            }
            else if (currentTuto.panelAnchorHorizontal == 1.0f)
            {
                VerticalLayoutGroup.childAlignment = TextAnchor.LowerRight;
            }
            else
            {
                VerticalLayoutGroup.childAlignment = TextAnchor.LowerCenter;
            }
        }
        // ----------

        TutoText.enabled = false;

        NextButton.gameObject.SetActive(false);
        FullBlocker.gameObject.SetActive(false);

        PartialBlocker.SetActive(false);
        SetBlockerColor(ALPHA_TOTAL);

        VisualPartialBlocker.SetActive(false);

        MarkerTop.gameObject.SetActive(true);
        MarkerDown.gameObject.SetActive(true);
        MarkerLeft.gameObject.SetActive(true);
        MarkerRight.gameObject.SetActive(true);
        MarkerTop.enabled = false;
        MarkerDown.enabled = false;
        MarkerLeft.enabled = false;
        MarkerRight.enabled = false;
        MarkerTop.GetComponent<MovingFeedback>().enabled = false;
        MarkerDown.GetComponent<MovingFeedback>().enabled = false;
        MarkerLeft.GetComponent<MovingFeedback>().enabled = false;
        MarkerRight.GetComponent<MovingFeedback>().enabled = false;

        HandTop.gameObject.SetActive(true);
        HandDown.gameObject.SetActive(true);
        HandLeft.gameObject.SetActive(true);
        HandRight.gameObject.SetActive(true);
        HandTop.enabled = false;
        HandDown.enabled = false;
        HandLeft.enabled = false;
        HandRight.enabled = false;
        HandTop.GetComponent<MovingFeedback>().enabled = false;
        HandDown.GetComponent<MovingFeedback>().enabled = false;
        HandLeft.GetComponent<MovingFeedback>().enabled = false;
        HandRight.GetComponent<MovingFeedback>().enabled = false;

        MovingTiles.SetActive(false);

        Bubble.enabled = false;
        // Left padding 229 and right 59 match the left-character layout; RefreshFlip swaps them
        // for the right one.
        BubbleLayout.padding = new RectOffset(229, 59, BubbleLayout.padding.top, BubbleLayout.padding.bottom);
        CharacterLeft.enabled = false;
        BubbleSpikeLeft.enabled = false;
        CharacterRight.enabled = false;
        BubbleSpikeRight.enabled = false;
        SkipButtonLeft.gameObject.SetActive(false);
        SkipButtonRight.gameObject.SetActive(false);

        HandMove.enabled = false;
        HandZoom.enabled = false;
        HandRotate.enabled = false;
    }

    /// <summary>
    /// The four hit blockers stay transparent whatever the colour; only the visual frame, its hole
    /// and the full blocker take the tint.
    /// </summary>
    private void SetBlockerColor(Color color)
    {
        BlockerTop.color = ALPHA_TOTAL;
        BlockerDown.color = ALPHA_TOTAL;
        BlockerLeft.color = ALPHA_TOTAL;
        BlockerRight.color = ALPHA_TOTAL;
        VisualBlockerTop.color = color;
        VisualBlockerDown.color = color;
        VisualBlockerLeft.color = color;
        VisualBlockerRight.color = color;
        VisualHole.color = color;
        FullBlocker.color = color;
    }

    /// <summary>
    /// True when the current index is within the text array and that entry is non-empty; an empty
    /// entry ends the step even if later entries exist.
    /// </summary>
    private bool CanRunRefresh()
    {
        if(currentTuto.text.Length > currentTextIdx)
        {
            string text = currentTuto.text[currentTextIdx];
            if(!string.IsNullOrEmpty(text))
            {
                return true;
            }
        }

        return false;
    }

    private void RefreshFlip()
    {
        if (!panel)
        {
            return;
        }

        if (currentTuto != null)
        {
            // Right layout: character and spike on the right, bubble padding 59 left and 229
            // right, skip button on the left, and -150 left padding on the panel. The left layout
            // mirrors it with 0 padding. Skip buttons are switched only for skippable steps, since
            // Reset has hidden both.
            if (this.forceFlip == 1 || (this.forceFlip == -1 && currentTuto.flip))
            {
                if (panel)
                {
                    Bubble.enabled = true;
                    BubbleLayout.padding = new RectOffset(59, 229, BubbleLayout.padding.top, BubbleLayout.padding.bottom);
                    CharacterLeft.enabled = false;
                    BubbleSpikeLeft.enabled = false;
                    CharacterRight.enabled = true;
                    BubbleSpikeRight.enabled = true;
                    if (currentTuto.canSkip)
                    {
                        SkipButtonLeft.gameObject.SetActive(true);
                        SkipButtonRight.gameObject.SetActive(false);
                    }

                    VerticalLayoutGroup VerticalLayoutGroup = panel.GetComponent<VerticalLayoutGroup>();
                    VerticalLayoutGroup.padding = new RectOffset(-150, VerticalLayoutGroup.padding.right, VerticalLayoutGroup.padding.top, VerticalLayoutGroup.padding.bottom);
                }
            }
            else
            {
                if (panel)
                {
                    Bubble.enabled = true;
                    BubbleLayout.padding = new RectOffset(229, 59, BubbleLayout.padding.top, BubbleLayout.padding.bottom);
                    CharacterLeft.enabled = true;
                    BubbleSpikeLeft.enabled = true;
                    CharacterRight.enabled = false;
                    BubbleSpikeRight.enabled = false;
                    if (currentTuto.canSkip)
                    {
                        SkipButtonLeft.gameObject.SetActive(false);
                        SkipButtonRight.gameObject.SetActive(true);
                    }

                    VerticalLayoutGroup VerticalLayoutGroup = panel.GetComponent<VerticalLayoutGroup>();
                    VerticalLayoutGroup.padding = new RectOffset(0, VerticalLayoutGroup.padding.right, VerticalLayoutGroup.padding.top, VerticalLayoutGroup.padding.bottom);
                }
            }
        }
    }

    /// <summary>
    /// Shows the current text line. It first waits while another dialog is over, then resolves
    /// every target, retrying each frame until it is found and active. Finally it decides how the
    /// step advances: Next button with full blocker, a tap on the target through a hole, or an
    /// action trigger.
    /// </summary>
    private IEnumerator Refresh()
    {
        if (!panel)
        {
            yield break;
        }

        bool otherDialogOver = false;
        if (currentTuto != null)
        {
            // Only steps of these three sequence triggers wait for other dialogs and for the
            // overlay root before showing; while waiting, the overlay is hidden and buttons and
            // input are freed.
            if (currentTuto.sequenceTrigger == "GameStart" || currentTuto.sequenceTrigger == "BrokenRide" || currentTuto.sequenceTrigger == "OnEnoughTicketForPack")
            {
                GameObject overlayEverything = null;

                otherDialogOver = IsOtherDialogOver();
                overlayEverything = GameObject.Find("/ViewCanvas/OverlayEverything");

                while (otherDialogOver || overlayEverything == null)
                {
                    if (otherDialogOver || overlayEverything == null)
                    {
                        Reset();
                        FullBlocker.gameObject.SetActive(false);
                        EnableAllButtons();
                        InputSystem.EnableAllDispatch();
                        yield return null;
                    }
                    otherDialogOver = IsOtherDialogOver();
                    overlayEverything = GameObject.Find("/ViewCanvas/OverlayEverything");
                }
            }
        }

        string point = currentTuto.pointOfInterest;
        if (!string.IsNullOrEmpty(point))
        {
            // Each ';'-separated entry is resolved by form: '(name)' is a plain Find of the name,
            // an entry with '~' walks a '/' path picking the nth child of that name, one starting
            // with '/' is an absolute Find, and anything else is a tag. The checks run in that
            // order.
            string[] poi = currentTuto.pointOfInterest.Split(';');
            this.pointOfInterest = new GameObject[poi.Length];

            for (int i = 0, n = poi.Length; i < n; i++)
            {
                // Each target blocks until it is found, active in the hierarchy and not covered by
                // another dialog; the lookup is redone from the spec on every pass.
                while (this.pointOfInterest[i] == null || this.pointOfInterest[i].activeSelf == false || this.pointOfInterest[i].activeInHierarchy == false || otherDialogOver)
                {
                    if (poi[i].StartsWith("("))
                    {
                        this.pointOfInterest[i] = GameObject.Find(poi[i].TrimStart('(').TrimEnd(')'));
                    }
                    else if (poi[i].Contains("~"))
                    {
                        this.pointOfInterest[i] = null;
                        string[] paths = poi[i].Split('/');
                        for (int j = 0, m = paths.Length; j < m; j++)
                        {
                            if (paths[j] != string.Empty)
                            {
                                // With 'ViewCanvas/Main/Row~3', ViewCanvas is found from the root,
                                // then the first child named Main, then the third child named Row.
                                // The first segment ignores any count, and when no child matches,
                                // the target stays at the parent found so far.
                                string[] tokens = paths[j].Split('~');
                                string childName = tokens[0];
                                int childNo = 1;
                                if (tokens.Length > 1)
                                {
                                    childNo = Int32.Parse(tokens[1]);
                                }
                                
                                if (this.pointOfInterest[i] == null)
                                {
                                    this.pointOfInterest[i] = GameObject.Find("/" + childName);
                                }
                                else
                                {
                                    int counter = 0;
                                    for (int k = 0, r = this.pointOfInterest[i].transform.childCount; k < r; k++)
                                    {
                                        if (this.pointOfInterest[i].transform.GetChild(k).name == childName)
                                        {
                                            counter++;
                                            if (counter == childNo)
                                            {
                                                this.pointOfInterest[i] = this.pointOfInterest[i].transform.GetChild(k).gameObject;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (poi[i].StartsWith("/"))
                    {
                        this.pointOfInterest[i] = GameObject.Find(poi[i]);
                    }
                    else
                    {
                        this.pointOfInterest[i] = GameObject.FindGameObjectWithTag(poi[i]);
                    }
                    otherDialogOver = IsOtherDialogOver();

                    if (this.pointOfInterest[i] == null || this.pointOfInterest[i].activeSelf == false || this.pointOfInterest[i].activeInHierarchy == false || otherDialogOver)
                    {
                        // The view can be destroyed while this waits; the coroutine then stops.
                        if (!panel)
                        {
                            yield break;
                        }

                        Reset();
                        if(panel)
                        {
                            FullBlocker.gameObject.SetActive(false);
                            EnableAllButtons();
                            InputSystem.EnableAllDispatch();
                        }
                        yield return null;
                    }
                }
            }
        }

        // Clears whatever the waiting loops left before laying out the final state.
        this.Reset();

        this.RefreshFlip();

        // Blocks everything before deciding which way the step advances; needFullBlocker records
        // whether the blocker stays.
        this.ApplyFullBlocker();
        bool needFullBlocker = false;

        TutoText.text = Localization.Instance.GetLocalizedString(currentTuto.text[currentTextIdx]);
        TutoText.enabled = true;

        bool haveAction = false;
        bool actionShown = false;

        // A following non-empty line makes this one read-only: it gets a Next button even if the
        // step has a trigger. Triggers only count as the action on the last line.
        bool hasNextText = (currentTuto.text.Length > currentTextIdx + 1) && !string.IsNullOrEmpty(currentTuto.text[currentTextIdx + 1]);

        if (!hasNextText)
        {
            // These triggers are the step's action, so no Next button or tap listener is added for
            // them.
            switch (currentTuto.triggerId)
            {
            case "DragMerryGoRound":
            case "DragCoaster":
            case "DragBurger":
            case "DragToilet":
            case "DragSpecialInsert":
            case "DropMerryGoRound":
            case "ConnectMerryGoRound":
            case "TapMerryGoRound":
            case "TapCards":
            case "PropPlacement":
            case "HoldProp":
            case "MoveCamera":
            case "ZoomCamera":
            case "RotateCamera":
            case "TerraformingDragCamera":
            case "DropCoaster":
            case "DropBurger":
            case "DropToilet":
            case "DragAddNode":
            case "CloseTrack":
            case "SelectNode":
            case "UnselectNode":
            case "ChangeHeight":
            case "ChangeBanking":
            case "Wait2Manip":
            case "WaitInsertMenu":
            case "WaitTestCoaster":
            case "ChangePrice":
                haveAction = true;
                actionShown = true;
                break;
            default:
                break;
            }
        }

        if (hasNextText && haveAction == false)
        {
            this.ApplyFullBlocker();
            needFullBlocker = true;
            NextButton.gameObject.SetActive(true);
            haveAction = true;
            actionShown = true;
        }

        // A grayed step dims the screen around the opening.
        if (currentTuto.grayedBlockPanel)
        {
            SetBlockerColor(ALPHA_GRAYED);
            actionShown = true;
        }

        if (!string.IsNullOrEmpty(point) && pointOfInterest != null)
        {
            // Clones from the previous step are destroyed and the array resized to one slot per
            // extra target; a single target gives a zero-length array.
            for (int i = 0, n = OtherMarker.Length; i < n; i++)
            {
                Destroy(OtherMarker[i]);
            }

            OtherMarker = new GameObject[pointOfInterest.Length -1];
            for (int i = 0, n = pointOfInterest.Length; i < n; i++)
            {
                Vector2 size = GetPointOfInterestSize(i);
                float width = size.x;
                float height = GetPointOfInterestSize(i).y;

                // Target 0 gets one of the four arrows, or the matching hand when the step has a
                // partial blocker without a full one. Each further target gets a clone of the
                // whole Marker at its own position, taken after target 0's arrow is set, so the
                // clone carries that arrow.
                if (currentTuto.marker)
                {
                    if (i == 0)
                    {
                        this.Marker.GetComponent<RectTransform>().position = GetPointOfInterestPosition(i);
                    }

                    // 'Up' places nothing, not even clones for extra targets; any value other than
                    // the four named ones uses the top arrow.
                    switch (currentTuto.markerAngle)
                    {
                    case "Up":
                        break;
                    case "Left":
                        if (i > 0)
                        {
                            GameObject MarkerParent = Instantiate(this.Marker);						
                            // Assigning the parent keeps the world transform, so the scale is set
                            // back to one afterwards.
                            MarkerParent.transform.parent = this.Marker.transform.parent;
                            MarkerParent.GetComponent<RectTransform>().localScale = Vector3.one;
                            MarkerParent.GetComponent<RectTransform>().position = GetPointOfInterestPosition(i);
                            OtherMarker[i-1] = MarkerParent;
                        }
                        else
                        {
                            if (currentTuto.partialBlockPanel && !currentTuto.fullBlockPanel)
                            {
                                this.HandLeft.enabled = true;
                                this.HandLeft.GetComponent<MovingFeedback>().enabled = true;
                            }
                            else
                            {
                                this.MarkerLeft.enabled = true;
                            }
                            RectTransform rt = MarkerLeft.GetComponent<RectTransform>();
                            // Offset from the rest position by half the target width, e.g. 95
                            // units for a 200-wide rect trimmed to 190.
                            rt.localPosition = MarkerRestPosition(rt) + Vector3.right * 0.5f * width;
                        }
                        break;
                    case "Right":
                        if (i > 0)
                        {
                            GameObject MarkerParent = Instantiate(this.Marker);						
                            MarkerParent.transform.parent = this.Marker.transform.parent;
                            MarkerParent.GetComponent<RectTransform>().localScale = Vector3.one;
                            MarkerParent.GetComponent<RectTransform>().position = GetPointOfInterestPosition(i);
                            OtherMarker[i-1] = MarkerParent;
                        }
                        else
                        {
                            if (currentTuto.partialBlockPanel && !currentTuto.fullBlockPanel)
                            {
                                this.HandRight.enabled = true;
                                this.HandRight.GetComponent<MovingFeedback>().enabled = true;
                            }
                            else
                            {
                                this.MarkerRight.enabled = true;
                            }
                            RectTransform rt = MarkerRight.GetComponent<RectTransform>();
                            rt.localPosition = MarkerRestPosition(rt) - Vector3.right * 0.5f * width;
                        }
                        break;
                    case "Down":
                        if (i > 0)
                        {
                            GameObject MarkerParent = Instantiate(this.Marker);						
                            MarkerParent.transform.parent = this.Marker.transform.parent;
                            MarkerParent.GetComponent<RectTransform>().localScale = Vector3.one;
                            MarkerParent.GetComponent<RectTransform>().position = GetPointOfInterestPosition(i);
                            OtherMarker[i-1] = MarkerParent;
                        }
                        else
                        {
                            if (currentTuto.partialBlockPanel && !currentTuto.fullBlockPanel)
                            {
                                this.HandDown.enabled = true;
                                this.HandDown.GetComponent<MovingFeedback>().enabled = true;
                            }
                            else
                            {
                                this.MarkerDown.enabled = true;
                            }
                            RectTransform rt = MarkerDown.GetComponent<RectTransform>();
                            // Raised by half the trimmed height, e.g. 35 units for an 80-high rect
                            // trimmed to 70.
                            rt.localPosition = MarkerRestPosition(rt) + Vector3.up * 0.5f * height;
                        }
                        break;
                    default:
                        if (i > 0)
                        {
                            GameObject MarkerParent = Instantiate(this.Marker);						
                            MarkerParent.transform.parent = this.Marker.transform.parent;
                            MarkerParent.GetComponent<RectTransform>().localScale = Vector3.one;
                            MarkerParent.GetComponent<RectTransform>().position = GetPointOfInterestPosition(i);
                            OtherMarker[i-1] = MarkerParent;
                        }
                        else
                        {
                            if(currentTuto.partialBlockPanel && !currentTuto.fullBlockPanel)
                            {
                                this.HandTop.enabled = true;
                                this.HandTop.GetComponent<MovingFeedback>().enabled = true;
                            }
                            else
                            {
                                this.MarkerTop.enabled = true;
                            }
                            RectTransform rt = MarkerTop.GetComponent<RectTransform>();
                            rt.localPosition = MarkerRestPosition(rt) - Vector3.up * 0.5f * height;
                        }
                        break;
                    }

                    // Any marker step counts as shown, 'Up' included.
                    actionShown = true;
                }
            }

            // Applies only when no Next button or action trigger was chosen: the hole is cut
            // around target 0, and when no full blocker is requested, a tap on that target
            // advances the text.
            if (currentTuto.partialBlockPanel && !haveAction)
            {
                if(actionShown)
                {
                    this.SetPartialBlocker();

                    if (currentTuto.partialBlockPanel && !currentTuto.fullBlockPanel)
                    {
                        haveAction = true;
                        this.NeedTap();
                    }
                }
            }
        }

        // Fallback when nothing else advances the step: full blocker and Next button. A step
        // asking for both blockers keeps the full blocker but makes it transparent.
        if (haveAction == false)
        {
            this.ApplyFullBlocker();
            needFullBlocker = true;
            NextButton.gameObject.SetActive(true);
            haveAction = true;
            actionShown = true;
            if (currentTuto.partialBlockPanel && currentTuto.fullBlockPanel)
            {
                this.FullBlocker.color = ALPHA_TOTAL;
            }
        }

        if (actionShown == false)
        {
            SetBlockerColor(ALPHA_GRAYED);
            actionShown = true;
        }

        // Unless a Next button was added, the full blocker is hidden again, leaving input to the
        // dispatch flags and the disabled buttons.
        if (needFullBlocker == false)
        {
            FullBlocker.gameObject.SetActive(false);
        }

        yield return null;
    }

    /// <summary>
    /// Builds the hole from target 0: the hit blockers leave a gap of its trimmed size, the visual
    /// blockers a square 1.5 times the larger side. A 190 by 70 target gives a 190 by 70 gap and a
    /// 285-unit square.
    /// </summary>
    private void SetPartialBlocker()
    {
        if (currentTuto.partialBlockPanel)
        {
            float width;
            float height;
            Vector2 size = GetPointOfInterestSize(0);
            width = size.x;
            height = GetPointOfInterestSize(0).y;

            PartialBlocker.GetComponent<RectTransform>().position = GetPointOfInterestPosition(0);

            PartialBlocker.SetActive(true);

            RectTransform rt;
            rt = BlockerTop.GetComponent<RectTransform>();
            rt.localPosition = new Vector3(rt.localPosition.x, 5000f + height / 2.0f, rt.localPosition.z);
            rt = BlockerDown.GetComponent<RectTransform>();
            rt.localPosition = new Vector3(rt.localPosition.x, -5000f - height / 2.0f, rt.localPosition.z);
            rt = BlockerLeft.GetComponent<RectTransform>();
            rt.localPosition = new Vector3(-5000f - width / 2.0f, rt.localPosition.y, rt.localPosition.z);
            // Left and right pieces take the hole's height, while top and bottom are only moved
            // vertically.
            rt.SetHeight(height);
            rt = BlockerRight.GetComponent<RectTransform>();
            rt.localPosition = new Vector3(5000f + width / 2.0f, rt.localPosition.y, rt.localPosition.z);
            rt.SetHeight(height);

            rt = Hole.GetComponent<RectTransform>();
            rt.SetWidth(width);
            rt.SetHeight(height);

            float targetFrameSize = Mathf.Max(1.5f * width, 1.5f * height);
            VisualPartialBlocker.GetComponent<RectTransform>().position = GetPointOfInterestPosition(0);
            VisualPartialBlocker.SetActive(true);
            rt = VisualBlockerTop.GetComponent<RectTransform>();
            rt.localPosition = new Vector3(rt.localPosition.x, 5000f + targetFrameSize / 2.0f, rt.localPosition.z);
            rt = VisualBlockerDown.GetComponent<RectTransform>();
            rt.localPosition = new Vector3(rt.localPosition.x, -5000f - targetFrameSize / 2.0f, rt.localPosition.z);
            rt = VisualBlockerLeft.GetComponent<RectTransform>();
            rt.localPosition = new Vector3(-5000f - targetFrameSize / 2.0f, rt.localPosition.y, rt.localPosition.z);
            rt.SetHeight(targetFrameSize);
            rt = VisualBlockerRight.GetComponent<RectTransform>();
            rt.localPosition = new Vector3(5000f + targetFrameSize / 2.0f, rt.localPosition.y, rt.localPosition.z);
            rt.SetHeight(targetFrameSize);

            rt = this.VisualHole.GetComponent<RectTransform>();
            rt.SetWidth(targetFrameSize);
            rt.SetHeight(targetFrameSize);
        }
    }
    
    /// <summary>
    /// For a target with a partial blocker only, a dialog counts as over it when the top dialog
    /// layer (Dialog2 if it has children, else Dialog) is non-empty and the target is not inside
    /// it. Steps with a full blocker never report one. With no target, any open overlay counts,
    /// except on the DragSpecialInsert step, which ignores overlays. The Dialog2 root, and Dialog
    /// when Dialog2 is empty, must exist.
    /// </summary>
    public bool IsOtherDialogOver()
    {
        bool BlockSeuleUneVue = false;
        if (pointOfInterest != null && pointOfInterest.Length > 0 && pointOfInterest[0] != null)
        {
            if (currentTuto.partialBlockPanel && !currentTuto.fullBlockPanel)
            {
                GameObject Dialog2 = GameObject.Find("/ViewCanvas/Dialog2");
                if (Dialog2.transform.childCount != 0)
                {
                    if (pointOfInterest[0].transform.IsChildOf(Dialog2.transform) == false)
                    {
                        BlockSeuleUneVue = true;
                    }
                }
                else
                {
                    GameObject Dialog = GameObject.Find("/ViewCanvas/Dialog");
                    if (Dialog.transform.childCount != 0)
                    {
                        if (pointOfInterest[0].transform.IsChildOf(Dialog.transform) == false)
                        {
                            BlockSeuleUneVue = true;
                        }
                    }
                }
            }
        }
        else if (currentTuto != null && currentTuto.triggerId != "DragSpecialInsert")
        {
            BlockSeuleUneVue = ViewManager.Instance.IsOverlayOpen();
        }

        return BlockSeuleUneVue;
    }


    /// <summary>
    /// The listeners are kept in fields so they can be removed after a single tap. The target
    /// controls are static fields, so only the latest target is tracked.
    /// </summary>
    public void NeedTap()
    {
        // Listens on the nearest Button and Toggle at or above target 0, so a tap on a child image
        // still counts; a target with both gets both listeners.
        if (pointOfInterest != null && pointOfInterest.Length > 0 && pointOfInterest[0] != null)
        {
            needTapButton = pointOfInterest[0].GetComponentInParent<Button>();
            needTapToggle = pointOfInterest[0].GetComponentInParent<Toggle>();
            if (needTapButton != null)
            {
                needTapButtonListener = () => NeedTapOnClick();
                needTapButton.onClick.AddListener(needTapButtonListener);
            }
            if (needTapToggle != null)
            {
                needTapToggleListener = x => NeedTapOnClick(x);
                needTapToggle.onValueChanged.AddListener(needTapToggleListener);
            }
        }
    }

    /// <summary>
    /// An arrow's position before any target's offset, taken the first time it is placed, so the
    /// offset is not added again on each refresh.
    /// </summary>
    private Vector3 MarkerRestPosition(RectTransform rt)
    {
        if (!markerRestPositions.ContainsKey(rt))
        {
            markerRestPositions[rt] = rt.localPosition;
        }
        return markerRestPositions[rt];
    }

    /// <summary>
    /// Removes both listeners before advancing, so a tap moves on exactly one text line; the
    /// toggle's new value is ignored.
    /// </summary>
    public void NeedTapOnClick(bool isOn = true)
    {
        if (needTapButton != null && needTapButtonListener != null)
        {
            needTapButton.onClick.RemoveListener(needTapButtonListener);
        }
        if (needTapToggle != null && needTapToggleListener != null)
        {
            needTapToggle.onValueChanged.RemoveListener(needTapToggleListener);
        }
        Next();
    }

    //--------------------
    public void NextButtonClick()
    {
        // Advances first, then plays the click only when another step follows and no effect is
        // playing; after the last step, TransitionOut plays the close sound instead.
        this.Next();

        if (TutorialManager.GetTutorial(currentTuto.sequence, currentTuto.step + 1) != null && SoundManager.Instance.IsSoundFXPlaying() == false)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ButtonClick);
        }
    }

    public void Next()
    {
        // Moves to the next line: Refresh runs on this view if it has text, otherwise the step
        // finishes.
        currentTextIdx++;

        if(CanRunRefresh())
        {
            StartCoroutine(Refresh());
        }
        else
        {
            FinishStep();
        }
    }
    //--------------------
    public void SkipButtonClick()
    {
        // Only skippable steps open the confirm popup; the view loses focus until the popup calls
        // Skip or, when closed, CancelSkip. TransitionIn routes the back button here too.
        if (currentTuto != null && currentTuto.canSkip)
        {
            ViewLostFocus();
            GameDialog gameDialog = new GameDialog(ViewEnum.PopupGeneric, new GameDialogCallback(Skip));
            gameDialog.closeButtonCallback = new GameDialogCallback(CancelSkip);
            ViewManager.Instance.AddView(ViewEnum.PopupGeneric, gameDialog);
        }
    }

    private void CancelSkip(object data = null)
    {
        ViewGainedFocus();
    }

    public void Skip(object data)
    {
        FinishStep(true);
    }
    //--------------------
    private void EnableEverything()
    {
        // Undoes everything a step may have locked. It stops this view's coroutines, including the
        // looping hints and Refresh, hides the overlay, restores listed and coaster buttons,
        // removes tap listeners, turns all input on and re-enables frozen scroll views.
        this.StopAllCoroutines();
        this.Reset();
        FullBlocker.gameObject.SetActive(false);
        EnableAllButtons();
        EnableCoasterButtons();
        if (needTapButton != null && needTapButtonListener != null)
        {
            needTapButton.onClick.RemoveListener(needTapButtonListener);
        }
        if (needTapToggle != null && needTapToggleListener != null)
        {
            needTapToggle.onValueChanged.RemoveListener(needTapToggleListener);
        }
        InputSystem.EnableAllDispatch();
        if (TutorialView.scrollRectList != null)
        {
            for (int i = 0, n = TutorialView.scrollRectList.Count; i < n; i++)
            {
                if (TutorialView.scrollRectList[i] != null)
                {
                    ScrollRect parentScrollRect = TutorialView.scrollRectList[i];
                    if (parentScrollRect != null)
                    {
                        parentScrollRect.enabled = true;
                    }
                }
            }
            TutorialView.scrollRectList.Clear();
        }
        // The add-insert button stays greyed while the last node is selected.
        if (lastNodeSelected == false)
        {
            EnableInteractableButtons("CoasterBuilderHUDView_AddSpecialInsertButton");
        }
        EnableInteractableButtons("TerraformToolSelectionHUDView_CloseButton");
    }

    public void FinishStep(bool skip = false)
    {
        // A skip tears everything down; a normal finish raises the full blocker but turns input
        // back on, leaving the scene covered until the next step.
        if (skip)
        {
            this.EnableEverything();
        }
        else
        {
            this.ApplyFullBlocker();
            InputSystem.EnableAllDispatch();
        }

        if (TutorialView.scrollRectList != null)
        {
            for (int i = 0, n = TutorialView.scrollRectList.Count; i < n; i++)
            {
                if (TutorialView.scrollRectList[i] != null)
                {
                    ScrollRect parentScrollRect = TutorialView.scrollRectList[i];
                    if (parentScrollRect != null)
                    {
                        parentScrollRect.enabled = true;
                    }
                }
            }
            TutorialView.scrollRectList.Clear();
        }

        // Tells TransitionOut that a later close is a normal step end rather than the tutorial
        // being dismissed mid-step.
        this.isInView = false;

        // Hands over to the manager only after all local state is restored.
        TutorialManager.Instance.FinishStep(skip);
    }

    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        // Marks a step as showing, takes focus from the main HUD and sends the back button to the
        // skip prompt.
        isInView = true;

        MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
        mainHUDView.ViewLostFocus();

        OnBackButtonPressed = SkipButtonClick;
        
        base.TransitionIn(onInComplete);
    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        MainHUDView mainHUD = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
        mainHUD.ViewGainedFocus();

        // Closing mid-step stops StartStep and clears the manager's current sequence and step,
        // abandoning the tutorial. After a finished step, it only restores input and plays the
        // close sound when no next step exists.
        if (isInView)
        {
            if (startStepCoroutine != null)
            {
                CoroutineRunner.StopCoroutine(startStepCoroutine);
                startStepCoroutine = null;
            }

            EnableEverything();
            TutorialManager.currentSequence = 0;
            TutorialManager.Instance.currentTuto = null;
            TutorialManager.RefreshMainHud();
            UnregisterBackButtonAction();

            mainHUD.ViewGainedFocus();
        }
        else
        {
            EnableEverything();
            if (TutorialManager.GetTutorial(currentTuto.sequence, currentTuto.step + 1) == null)
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
            }
        }

        base.TransitionOut(onOutComplete);
    }

    //--------------------
    private void ApplyFullBlocker()
    {
        if (!panel)
        {
            return;
        }

        // At the tutorial's beginning, buttons are disabled one by one instead of showing the
        // blocker image.
        if (TutorialManager.Instance.IsBeginning())
        {
            DisableAllButtons();
        }
        else
        {
            FullBlocker.gameObject.SetActive(true);
        }

        // Input dispatch is cut except for steps whose trigger id contains Drag or Drop, as those
        // triggers set their own gesture flags.
        if (currentTuto == null || (currentTuto != null && currentTuto.triggerId.Contains("Drag") == false && currentTuto.triggerId.Contains("Drop") == false))
        {
            InputSystem.DisableAllDispatch();
        }
    }
}
