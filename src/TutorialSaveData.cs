using System;
using System.Collections.Generic;
using Evrivik.RCTM.SaveManager;

/// <summary>
/// The saved tutorial: the sequences completed, and the steps finished ("sequence:step") of
/// those not yet completed.
/// </summary>
[Serializable]
public class TutorialSaveData : SaveData<TutorialManager, TutorialSaveData>
{
	public List<int> completedSequences = new List<int>();
	public List<string> finishedSteps = new List<string>();

	protected override void FillSaveDataObject(TutorialManager owner)
	{
		completedSequences = new List<int>(owner.CompletedSequences);
		finishedSteps = new List<string>(owner.FinishedSteps);
	}
}
