using System;

/// <summary>
/// A card that is part of a coaster rather than an entity of its own: base sets, chains and
/// brakes, trains, special inserts and modifiers.
/// </summary>
[Serializable]
public class BaseCoasterPartData : BaseCardData
{
}
