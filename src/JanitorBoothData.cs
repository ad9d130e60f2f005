/*
 * Declares nothing of its own: InfluenceablePEData supplies its per-level range in blocks.
 */
using System;

[Serializable]
public class JanitorBoothData : InfluenceablePEData
{
}
