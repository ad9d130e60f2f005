/*
 * Adds no fields; its range in blocks per card level comes from InfluenceablePEData.
 */
using System;

[Serializable]
public class InfoBoothData : InfluenceablePEData
{
}
