using System;
using Evrivik.RCTM.SaveManager;

/// <summary>
/// The saved challenge: which one the player has seen, where it stands, and whether its start
/// has been announced.
/// </summary>
[Serializable]
public class ChallengeSaveData : SaveData<ChallengeManager, ChallengeSaveData>
{
	public string challengeId = string.Empty;
	public ChallengeManager.ChallengeState state;
	public bool announced;

	protected override void FillSaveDataObject(ChallengeManager owner)
	{
		challengeId = owner.CurrentChallengeId ?? string.Empty;
		state = owner.CurrentChallengeState;
		announced = owner.Announced;
	}
}
