using System;

/// <summary>
/// A coaster that comes with a ready-made layout.
/// </summary>
[Serializable]
public class BlueprintCoasterData : BaseCoasterData
{
}
