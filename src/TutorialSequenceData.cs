using System;

/// <summary>
/// A row of the TutorialSequences table: one step of a tutorial sequence. sequenceTrigger is the
/// tutorial event that shows the step (on step 1, the one that starts the sequence; a later step
/// with the same trigger follows its previous step at once). triggerId names the TutorialView
/// coroutine the step runs, text holds the localization keys shown one after the other, and
/// pointOfInterest the objects the step points at. A panel width of 0 or less leaves the bubble
/// as it is.
/// </summary>
[Serializable]
public class TutorialSequenceData
{
	public int sequence;
	public int step;
	public string sequenceTrigger = string.Empty;
	public string triggerId = string.Empty;
	public string[] text = new string[0];
	public string pointOfInterest = string.Empty;
	public bool marker;
	public string markerAngle = string.Empty;
	public bool canSkip;
	public bool partialBlockPanel;
	public bool fullBlockPanel;
	public bool grayedBlockPanel;
	public bool flip;
	public float panelAnchorHorizontal;
	public float panelAnchorVertical;
	public float panelPivotHorizontal;
	public float panelPivotVertical;
	public float panelPositionHorizontal;
	public float panelPositionVertical;
	public float panelWidth;
}
