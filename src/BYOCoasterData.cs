using System;

/// <summary>
/// A build-your-own coaster: the player lays its track in the coaster editor.
/// </summary>
[Serializable]
public class BYOCoasterData : BaseCoasterData
{
}
