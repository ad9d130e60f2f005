using System;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using UnityEngine;

/// <summary>
/// Runs the tutorial sequences of the TutorialSequences table. A tutorial event whose text is the
/// trigger of a sequence's first step starts that sequence (once it is completed, never again);
/// each step opens TutorialView with its row. A step ends through FinishStep (the view's Next or
/// Skip, or the game when the player did what the step asked); the next step follows at once, or
/// when its own trigger event comes. The {name, value} events and the input the player gives write
/// the TutorialView counters that the steps poll.
/// </summary>
public class TutorialManager : IEventObserver
{
	private const string SEQUENCES_TABLE = "TutorialSequences";

	/// <summary>
	/// The running sequence, 0 when none runs.
	/// </summary>
	public static int currentSequence = 0;

	private static TutorialManager instance;
	private static List<TutorialSequenceData> sequences;

	/// <summary>
	/// The step on screen, or null between steps.
	/// </summary>
	public TutorialSequenceData currentTuto;

	public bool isLoaded;

	private readonly List<int> completedSequences = new List<int>();
	private readonly List<string> finishedSteps = new List<string>();

	/// <summary>
	/// The next step of the running sequence while it waits for its trigger.
	/// </summary>
	private TutorialSequenceData waitingStep;

	public static TutorialManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new TutorialManager();
			}
			return instance;
		}
	}

	private TutorialManager()
	{
		EventSystem.Register(this, typeof(TutorialEvent), typeof(CoasterBuildingEvent));
	}

	public List<int> CompletedSequences
	{
		get { return completedSequences; }
	}

	public List<string> FinishedSteps
	{
		get { return finishedSteps; }
	}

	public bool IsInSequence
	{
		get { return currentSequence != 0; }
	}

	public bool IsInStep
	{
		get { return currentSequence != 0 && currentTuto != null; }
	}

	#region Load and save

	public void Load()
	{
		completedSequences.Clear();
		finishedSteps.Clear();
		TutorialSaveData data = TutorialSaveData.LoadSaveData();
		if (data != null)
		{
			if (data.completedSequences != null)
			{
				completedSequences.AddRange(data.completedSequences);
			}
			if (data.finishedSteps != null)
			{
				finishedSteps.AddRange(data.finishedSteps);
			}
		}
		currentSequence = 0;
		currentTuto = null;
		waitingStep = null;
		InputSystem.onDrag += OnDrag;
		InputSystem.onPinch += OnPinch;
		InputSystem.onTwist += OnTwist;
		isLoaded = true;
	}

	private void Save()
	{
		if (isLoaded)
		{
			TutorialSaveData.CreateSaveDataObject(this).Save();
		}
	}

	public void Dispose()
	{
		EventSystem.Unregister(this, typeof(TutorialEvent), typeof(CoasterBuildingEvent));
		InputSystem.onDrag -= OnDrag;
		InputSystem.onPinch -= OnPinch;
		InputSystem.onTwist -= OnTwist;
		currentSequence = 0;
		instance = null;
	}

	/// <summary>
	/// Read from the save, for before the tutorial is loaded.
	/// </summary>
	public static bool IsSequence1Completed()
	{
		if (instance != null && instance.isLoaded)
		{
			return instance.IsSequenceCompleted(1);
		}
		TutorialSaveData data = TutorialSaveData.LoadSaveData();
		return data != null && data.completedSequences != null && data.completedSequences.Contains(1);
	}

	#endregion

	#region Queries

	/// <summary>
	/// The step of that sequence, or null past its last step.
	/// </summary>
	public static TutorialSequenceData GetTutorial(int sequence, int step)
	{
		if (sequences == null)
		{
			sequences = GameDataManager.GetListFromDatabase<TutorialSequenceData>(SEQUENCES_TABLE) ?? new List<TutorialSequenceData>();
		}
		for (int i = 0; i < sequences.Count; i++)
		{
			if (sequences[i].sequence == sequence && sequences[i].step == step)
			{
				return sequences[i];
			}
		}
		return null;
	}

	public bool IsSequenceCompleted(int sequence)
	{
		return completedSequences.Contains(sequence);
	}

	public bool IsSequenceCompleted(TutorialSequenceEnum sequence)
	{
		return IsSequenceCompleted((int)sequence);
	}

	public bool IsStepFinised(int sequence, int step)
	{
		return IsSequenceCompleted(sequence) || finishedSteps.Contains(StepKey(sequence, step));
	}

	/// <summary>
	/// True until the first sequence is completed.
	/// </summary>
	public bool IsBeginning()
	{
		return !IsSequenceCompleted(1);
	}

	/// <summary>
	/// Has the HUD apply its layout again, which shows the buttons the tutorial allows.
	/// </summary>
	public static void RefreshMainHud()
	{
		if (ViewManager.Instance.IsActiveView(ViewID.MainHUDView))
		{
			ViewManager.Instance.UpdateView(ViewID.MainHUDView, MainHUDView.UpdateViewCommand.UpdateUI);
		}
	}

	#endregion

	#region Steps

	/// <summary>
	/// Ends the step on screen: skipping ends the whole sequence. Otherwise the next step follows,
	/// at once or on its trigger, and the sequence is completed after its last step. The rows
	/// after a WaitTestCoaster step only hold the texts that step shows, so it is the last step.
	/// </summary>
	public void FinishStep(bool skip = false)
	{
		TutorialSequenceData step = currentTuto;
		if (step == null || currentSequence == 0)
		{
			CloseView();
			return;
		}
		AddFinishedStep(step);
		TutorialSequenceData next = GetTutorial(step.sequence, step.step + 1);
		if (skip || next == null || step.triggerId == "WaitTestCoaster")
		{
			CompleteSequence(step.sequence);
			return;
		}
		if (string.IsNullOrEmpty(next.sequenceTrigger) || next.sequenceTrigger == step.sequenceTrigger)
		{
			ShowStep(next);
		}
		else
		{
			currentTuto = null;
			waitingStep = next;
			CloseView();
		}
		Save();
	}

	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (!isLoaded)
		{
			return;
		}
		if (gameEvent is CoasterBuildingEvent)
		{
			switch ((CoasterBuildingEvent)gameEvent)
			{
			case CoasterBuildingEvent.SwitchCoasterBuilderModeEditToRunTestMode:
				TutorialView.coasterTestCoaster++;
				break;
			case CoasterBuildingEvent.ExitCoasterBuilder:
				TutorialView.coasterValidateCoaster++;
				break;
			case CoasterBuildingEvent.ExitCoasterBuilderFromRunTestMode:
				TutorialView.coasterExitCoaster++;
				break;
			}
			return;
		}
		if (!(gameEvent is TutorialEvent))
		{
			return;
		}
		object[] values = data as object[];
		if (values != null && values.Length >= 2 && values[0] is string)
		{
			SetValue((string)values[0], values[1]);
			return;
		}
		string trigger = data as string;
		if (trigger != null)
		{
			OnTrigger(trigger);
		}
	}

	/// <summary>
	/// A trigger moves the running sequence on when its next step waits for it, or starts the
	/// first sequence it begins.
	/// </summary>
	private void OnTrigger(string trigger)
	{
		SetValue(trigger, null);
		if (currentSequence != 0)
		{
			TutorialSequenceData next = waitingStep;
			if (next == null && currentTuto != null)
			{
				next = GetTutorial(currentTuto.sequence, currentTuto.step + 1);
				if (next != null && (string.IsNullOrEmpty(next.sequenceTrigger) || next.sequenceTrigger == currentTuto.sequenceTrigger))
				{
					next = null;
				}
				else if (next != null && next.sequenceTrigger == trigger)
				{
					AddFinishedStep(currentTuto);
				}
			}
			if (next != null && next.sequenceTrigger == trigger)
			{
				waitingStep = null;
				ShowStep(next);
				Save();
			}
			return;
		}
		int sequence = FindSequenceStartedBy(trigger);
		if (sequence != 0)
		{
			StartSequence(sequence);
		}
	}

	private int FindSequenceStartedBy(string trigger)
	{
		if (sequences == null)
		{
			GetTutorial(0, 0);
		}
		int found = 0;
		for (int i = 0; i < sequences.Count; i++)
		{
			TutorialSequenceData row = sequences[i];
			if (row.step == 1 && row.sequenceTrigger == trigger && !IsSequenceCompleted(row.sequence) && (found == 0 || row.sequence < found))
			{
				found = row.sequence;
			}
		}
		return found;
	}

	private void StartSequence(int sequence)
	{
		TutorialSequenceData first = GetTutorial(sequence, 1);
		if (first == null)
		{
			return;
		}
		finishedSteps.RemoveAll(key => key.StartsWith(sequence + ":", StringComparison.Ordinal));
		currentSequence = sequence;
		waitingStep = null;
		ShowStep(first);
		RefreshMainHud();
	}

	/// <summary>
	/// Each step gets a view of its own: the previous step's view closes first.
	/// </summary>
	private void ShowStep(TutorialSequenceData step)
	{
		CloseView();
		currentSequence = step.sequence;
		currentTuto = step;
		ViewManager.Instance.AddView(ViewEnum.TutorialView, step);
	}

	private void CompleteSequence(int sequence)
	{
		if (!completedSequences.Contains(sequence))
		{
			completedSequences.Add(sequence);
		}
		finishedSteps.RemoveAll(key => key.StartsWith(sequence + ":", StringComparison.Ordinal));
		currentSequence = 0;
		currentTuto = null;
		waitingStep = null;
		Save();
		CloseView();
		RefreshMainHud();
	}

	/// <summary>
	/// Closes the view as a step's normal end, not as an abort.
	/// </summary>
	private static void CloseView()
	{
		TutorialView view = ViewManager.Instance.GetActiveView<TutorialView>(ViewEnum.TutorialView);
		if (view != null)
		{
			view.isInView = false;
			ViewManager.Instance.RemoveView(ViewEnum.TutorialView);
		}
	}

	private void AddFinishedStep(TutorialSequenceData step)
	{
		string key = StepKey(step.sequence, step.step);
		if (!finishedSteps.Contains(key))
		{
			finishedSteps.Add(key);
		}
	}

	private static string StepKey(int sequence, int step)
	{
		return sequence + ":" + step;
	}

	#endregion

	#region TutorialView counters

	/// <summary>
	/// Writes what the game reports into the TutorialView values the steps wait on.
	/// </summary>
	private static void SetValue(string name, object value)
	{
		int amount = value is int ? (int)value : 1;
		switch (name)
		{
		case "LastTapEntity":
			TutorialView.LastTapEntity = value as ParkEntity;
			break;
		case "LastHoldEntity":
			TutorialView.LastHoldEntity = value as ParkEntity;
			break;
		case "LastDestinationPosition":
			if (value is Vector3)
			{
				TutorialView.LastDestinationPosition = (Vector3)value;
			}
			break;
		case "IsPlacementValid":
			TutorialView.IsPlacementValid = value is bool && (bool)value;
			break;
		case "CoasterInsertMenu":
			TutorialView.coasterInsertMenu += amount;
			break;
		case "ChangeNodeAngle":
			TutorialView.coasterChangeNodeAngle += amount;
			TutorialView.coasterChangeCounter += amount;
			break;
		case "ChangeNodeHeight":
			TutorialView.coasterChangeNodeHeight += amount;
			TutorialView.coasterChangeCounter += amount;
			break;
		case "ChangeNodePosition":
			TutorialView.coasterChangeCounter += amount;
			break;
		case "TrackClosed":
			TutorialView.coasterTrackIsClosed = true;
			break;
		case "EditCoaster":
			TutorialView.coasterTrackIsClosed = false;
			TutorialView.lastNodeSelected = false;
			break;
		case "LastNodeSelected":
			TutorialView.lastNodeSelected = true;
			break;
		case "NodeSelected":
		case "NodeUnselected":
			TutorialView.lastNodeSelected = false;
			break;
		}
	}

	private void OnDrag(Vector2 previousPosition, Vector2 currentPosition)
	{
		if (IsInStep)
		{
			TutorialView.needMoveCamera++;
		}
	}

	private void OnPinch(float screenPinchRatio)
	{
		if (IsInStep)
		{
			TutorialView.needZoomCamera++;
		}
	}

	private void OnTwist(float angleChange)
	{
		if (IsInStep)
		{
			TutorialView.needRotateCamera++;
		}
	}

	#endregion
}
