using System;
using System.Collections.Generic;
using Dreamteck.Splines;
using UnityEngine;

/// <summary>
/// The save of one built coaster: its track (spline points, closed or not), its special inserts,
/// its modifiers and its ratings. Each coaster has its own save, named after the coaster card and
/// the entity's instance number.
/// </summary>
[Serializable]
public class CoasterSaveData
{
    /// <summary>
    /// Null for a coaster saved before the points were kept.
    /// </summary>
    public SplinePoint[] splinePoints;
    public bool closedTrack;
    public SpecialtyPieceSaveData[] specialtyPieces = new SpecialtyPieceSaveData[0];
    public string coasterStationModifierDataIDName = string.Empty;
    public string coasterTrainModifierDataIDName = string.Empty;

    public int excitement;
    public int intensity;
    public int nausea;
    public int maxCapacity;
    public int storage;

    /// <summary>
    /// The save's name, also the key prefix of its cloud save packets.
    /// </summary>
    public string SAVE_PATH { get; private set; }

    public CoasterSaveData(ParkEntity coasterEntity)
    {
        SAVE_PATH = GetSavePath(coasterEntity.parkEntityData.identificationName, coasterEntity.instanceNumber);
    }

    public CoasterSaveData(ParkEntitySaveData parkEntitySaveData)
    {
        SAVE_PATH = GetSavePath(parkEntitySaveData.identificationName, parkEntitySaveData.instanceNumber);
    }

    private static string GetSavePath(string identificationName, int instanceNumber)
    {
        return "CoasterSaveData_" + identificationName + "_" + instanceNumber + Evrivik.RCTM.SaveManager.SaveManager.SAVE_EXTENSION;
    }

    /// <summary>
    /// Reads the stored save over this object's fields; with no save they stay as they are.
    /// </summary>
    public void Load()
    {
        string json = Evrivik.RCTM.SaveManager.SaveManager.LoadBySaveDataName(SAVE_PATH);
        if (string.IsNullOrEmpty(json))
        {
            return;
        }

        try
        {
            JsonUtility.FromJsonOverwrite(json, this);
            // A save written without points reads back as an empty array: treat it as none.
            if (splinePoints != null && splinePoints.Length == 0)
            {
                splinePoints = null;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Unreadable coaster save " + SAVE_PATH + ": " + e.Message);
        }
    }

    /// <summary>
    /// Fills the fields from the built coaster: the track's spline, the pieces' container, and the
    /// coaster brick's modifiers and ratings.
    /// </summary>
    public void FillSaveDataObject(ParkEntity coasterEntity)
    {
        SplineComputer spline = coasterEntity.gameObject != null ? coasterEntity.gameObject.GetComponentInChildren<SplineComputer>() : null;
        if (spline != null)
        {
            splinePoints = spline.GetPoints();
            closedTrack = spline.isClosed;
        }

        List<SpecialtyPieceSaveData> pieces = new List<SpecialtyPieceSaveData>();
        SpecialtyPiecesContainer container = coasterEntity.visualComponentsParent != null ? coasterEntity.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>() : null;
        if (container != null && container.Pieces != null)
        {
            for (int i = 0; i < container.Pieces.Count; i++)
            {
                SpecialtyPiece piece = container.Pieces[i];
                CoasterSpecialInsertData pieceData = piece.GetSpecialtyPieceData();
                if (pieceData == null)
                {
                    continue;
                }

                SpecialtyPieceSaveData saved = new SpecialtyPieceSaveData();
                saved.identificationName = pieceData.identificationName;
                saved.startIndex = piece.StartIndex;
                saved.endIndex = piece.EndIndex;
                pieces.Add(saved);
            }
        }
        specialtyPieces = pieces.ToArray();

        CoasterBrick brick = coasterEntity.construction != null ? coasterEntity.construction.GetBrick<CoasterBrick>() : null;
        if (brick != null)
        {
            CoasterStationModifierData stationModifier = brick.GetCoasterStationModifierData();
            CoasterTrainModifierData trainModifier = brick.GetCoasterTrainModifierData();
            coasterStationModifierDataIDName = stationModifier != null ? stationModifier.identificationName : string.Empty;
            coasterTrainModifierDataIDName = trainModifier != null ? trainModifier.identificationName : string.Empty;

            excitement = brick.Excitement;
            intensity = brick.Intensity;
            nausea = brick.Nausea;
            maxCapacity = brick.MaxCapacity;
            storage = brick.Storage;
        }
    }

    /// <summary>
    /// Writes the save if it changed.
    /// </summary>
    public void Save()
    {
        Evrivik.RCTM.SaveManager.SaveManager.SaveBySaveDataName(SAVE_PATH, JsonUtility.ToJson(this), false);
    }

    /// <summary>
    /// Clears the fields and deletes the stored save (the coaster was removed).
    /// </summary>
    public void ResetSaveData()
    {
        splinePoints = null;
        closedTrack = false;
        specialtyPieces = new SpecialtyPieceSaveData[0];
        coasterStationModifierDataIDName = string.Empty;
        coasterTrainModifierDataIDName = string.Empty;
        excitement = 0;
        intensity = 0;
        nausea = 0;
        maxCapacity = 0;
        storage = 0;

        Evrivik.RCTM.SaveManager.SaveManager.DeleteBySaveDataName(SAVE_PATH);
    }
}
