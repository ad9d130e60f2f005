/*
 * Static flags and counters that the tutorial step coroutines in TutorialView reset when a step
 * starts and then poll every frame until they reach a target. Examples are a camera gesture
 * counter reaching 50, or the last tapped entity matching the merry-go-round. Being static, they
 * are shared by every instance and keep their values across steps and views.
 */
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
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

public partial class TutorialView: BaseView
{
    public static Vector3 LastDestinationPosition = new Vector3();

    public static ParkEntity LastTapEntity = null;

    public static bool IsPlacementValid = false;

    public static ParkEntity LastHoldEntity = null;

    /// <summary>
    /// Reset to 0 by the camera steps, which finish once it reaches 50; TerraformingDragCamera
    /// finishes when any one of the three camera counters reaches 50.
    /// </summary>
    public static int needMoveCamera = 0;

    public static int needZoomCamera = 0;

    public static int needRotateCamera = 0;

    public static List<ScrollRect> scrollRectList = null;

    public static List<Button> buttonsList = null;

    public static int coasterChangeCounter = 0;

    public static int coasterChangeNodeAngle = 0;

    public static int coasterChangeNodeHeight = 0;

    public static int coasterInsertMenu = 0;

    /// <summary>
    /// When true, the add-insert button is left greyed both by WaitInsertMenu and by
    /// EnableEverything.
    /// </summary>
    public static bool lastNodeSelected = false;

    public static int coasterValidateCoaster = 0;

    public static int coasterTestCoaster = 0;

    public static bool coasterTooLongCoaster = false;

    public static bool coasterTrackIsClosed = false;

    public static int coasterExitCoaster = 0;
	
    public static Button needTapButton = null;

    public static Toggle needTapToggle = null;

    /// <summary>
    /// Set true in TransitionIn and false in FinishStep; TransitionOut reads it to tell a normal
    /// step end from the whole tutorial being closed mid-step.
    /// </summary>
    public bool isInView;

    //--------------------
}
