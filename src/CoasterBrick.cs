/*
 * Keeps a roller coaster's five headline stats (excitement, intensity, nausea, storage, max
 * capacity) as cached totals and recomputes them when their inputs change. Each total is the base
 * value from baseCoasterData plus a bonus sum; excitement, intensity and nausea also add a layout
 * part scored from track measurements. Special inserts feed the excitement, intensity and nausea
 * bonuses, but only when UpdateBonusStats re-sums them. Station and train modifiers adjust the
 * storage and capacity bonuses step by step as they are swapped. Save loading writes the totals
 * directly and touches none of their inputs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// A coaster brick holds its special inserts, optional station and train modifier cards, the train
/// object and the stat totals the getters return; the inputs to each total live in separate fields
/// so a total can be rebuilt on its own.
/// </summary>
public class CoasterBrick : Brick
{
    /// <summary>
    /// Last layout measurements passed to ComputeLayoutDependantStats, or a fresh instance after
    /// ResetLayoutDependantStats; GetCoasterLength reads its length.
    /// </summary>
    public Train.TrackLayoutParameters TrackLayoutParameters;
    /// <summary>
    /// Duplicates are allowed, and GetSpecialInsertPlacingNumber counts entries by
    /// identificationName; adding or removing entries changes no total until UpdateBonusStats runs.
    /// </summary>
    private List<CoasterSpecialInsertData> specialInserts = new List<CoasterSpecialInsertData>();

    /// <summary>
    /// A struct field, so it starts with all three values at zero and is changed in place; until
    /// ComputeLayoutDependantStats runs, the layout adds nothing to the totals.
    /// </summary>
    protected CoasterBrick.LayoutDependantStats layoutDependantStats;

    /// <summary>
    /// Cache filled on first use of StationVisuals; read only through that property so the lookup
    /// and initialization happen first.
    /// </summary>
    private CoasterStationVisuals stationVisuals;

    public ParkEntity entity;

    public BaseCoasterData baseCoasterData;

    public GameObject coasterStationGameObject;

    private Train trainObject;

    /// <summary>
    /// Null means no modifier is attached; the Has*Modifier checks, the bonus sums and
    /// GetTrainIDToUse all branch on that.
    /// </summary>
    private CoasterTrainModifierData coasterTrainModifierData;
    private CoasterStationModifierData coasterStationModifierData;

    /// <summary>
    /// Bonus sums: the first three come only from special inserts, storage only from the station
    /// modifier and capacity only from the train modifier.
    /// </summary>
    private int excitementTotalBonus;
    private int intensityTotalBonus;
    private int nauseaTotalBonus;
    private int storageTotalBonus;
    private int maxCapacityTotalBonus;

    /// <summary>
    /// Cached totals returned by the public stat getters; they change only through the SetTotal*
    /// helpers, CopyForPresim or LoadDatafromSaveData.
    /// </summary>
    private int totalExcitement;
    private int totalIntensity;
    private int totalNausea;
    private int totalStorage;
    private int totalMaxCapacity;

    public CoasterBrick(ParkEntityConstruction construction, ParkEntity entity, BaseCoasterData baseCoasterData) : base(construction)
    {
        this.entity = entity;
        this.baseCoasterData = baseCoasterData;
    }

    /// <summary>
    /// Copying takes over the entity, base data and the same specialInserts list object, so inserts
    /// later added through either brick appear in both; totals, bonuses, modifiers and layout stats
    /// start at their defaults here, and CopyForPresim carries the totals across.
    /// </summary>
    public CoasterBrick(CoasterBrick brick) : base(brick.entity.construction)
    {
        this.entity = brick.entity;
        this.baseCoasterData = brick.baseCoasterData;
        this.specialInserts = brick.specialInserts;
    }

    /// <summary>
    /// On first access it finds the CoasterStationVisuals under the entity's visual components and
    /// initializes it with the coaster type; later accesses reuse that instance.
    /// </summary>
    private CoasterStationVisuals StationVisuals
    {
        get
        {
            if (stationVisuals == null)
            {
                stationVisuals = entity.visualComponentsParent.GetComponentInChildren<CoasterStationVisuals>();
                stationVisuals.InitializeValues(baseCoasterData.coasterType);
            }
            return stationVisuals;
        }
    }

    /// <summary>
    /// For example, a special-insert bonus of 3, base excitement 10 and layout excitement 2 give a
    /// total of 15; intensity and nausea follow the same sum.
    /// </summary>
    private void SetTotalExcitement()
    {
        totalExcitement = excitementTotalBonus + baseCoasterData.Excitement + layoutDependantStats.excitement;
    }

    private void SetTotalIntensity()
    {
        totalIntensity = intensityTotalBonus + baseCoasterData.Intensity + layoutDependantStats.intensity;
    }

    private void SetTotalNausea()
    {
        totalNausea = nauseaTotalBonus + baseCoasterData.Nausea + layoutDependantStats.nausea;
    }

    /// <summary>
    /// Storage and capacity have no layout part: only the modifier bonus plus the base value.
    /// </summary>
    private void SetTotalStorage()
    {
        totalStorage = storageTotalBonus + baseCoasterData.Storage;
    }

    private void SetTotalCapacity()
    {
        totalMaxCapacity = maxCapacityTotalBonus + baseCoasterData.MaxCapacity;
    }

    /// <summary>
    /// Copies only the five cached totals; bonuses, layout stats and modifiers stay as they are on
    /// this brick, so any later SetTotal* call here rebuilds the totals from this brick's own
    /// inputs and overwrites the copied values.
    /// </summary>
    public void CopyForPresim(CoasterBrick coasterBrick)
    {
        totalExcitement = coasterBrick.totalExcitement;
        totalIntensity = coasterBrick.totalIntensity;
        totalNausea = coasterBrick.totalNausea;
        totalStorage = coasterBrick.totalStorage;
        totalMaxCapacity = coasterBrick.totalMaxCapacity;
    }

    public int Excitement { get { return totalExcitement; } }
    public int Intensity { get { return totalIntensity; } }
    public int Nausea { get { return totalNausea; } }
    /// <summary>
    /// Length bonus, max length and durability come straight from the base data and get no bonuses.
    /// </summary>
    public int LengthBonus { get { return baseCoasterData.LengthBonus; } }
    public int MaxLength { get { return baseCoasterData.MaxLength; } }
    public int Storage { get { return totalStorage; } }
    public int MaxCapacity { get { return totalMaxCapacity; } }
    public int Durability { get { return baseCoasterData.Durability; } }

    /// <summary>
    /// These six getters expose the inputs behind the totals separately, so the special-insert and
    /// layout contributions can be read apart from the base value.
    /// </summary>
    public int ExcitementSpecialInsertBonus { get { return excitementTotalBonus; } }

    public int IntensitySpecialInsertBonus { get { return intensityTotalBonus; } }

    public int NauseaSpecialInsertBonus { get { return nauseaTotalBonus; } }

    public int ExcitementLayoutBonus { get { return layoutDependantStats.excitement; } }

    public int IntensityLayoutBonus { get { return layoutDependantStats.intensity; } }

    public int NauseaLayoutBonus { get { return layoutDependantStats.nausea; } }

    /// <summary>
    /// Each saved value is used only when it is above zero; zero or a negative value falls back to
    /// the plain base stat, with no bonus or layout part. For example, saved excitement 0 with base
    /// 10 gives a total of 10. Bonus fields and layout stats are not touched, so a later SetTotal*
    /// call replaces these loaded totals.
    /// </summary>
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
        var csD = new CoasterSaveData(peSaveData);
        csD.Load();

        if (csD.excitement > 0)
        {
            totalExcitement = csD.excitement;
        }
        else
        {
            totalExcitement = baseCoasterData.Excitement;
        }

        if (csD.intensity > 0)
        {
            totalIntensity = csD.intensity;
        }
        else
        {
            totalIntensity = baseCoasterData.Intensity;
        }

        if (csD.nausea > 0)
        {
            totalNausea = csD.nausea;
        }
        else
        {
            totalNausea = baseCoasterData.Nausea;
        }

        if (csD.maxCapacity > 0)
        {
            totalMaxCapacity = csD.maxCapacity;
        }
        else
        {
            totalMaxCapacity = baseCoasterData.MaxCapacity;
        }

        if (csD.storage > 0)
        {
            totalStorage = csD.storage;
        }
        else
        {
            totalStorage = baseCoasterData.Storage;
        }
    }

    /// <summary>
    /// Destroys any train already held before storing the new one; passing null destroys the
    /// current train and leaves none.
    /// </summary>
    public void SetCoasterTrain(Train coasterTrain)
    {
        if (trainObject != null)
            trainObject.Destroy();
        trainObject = coasterTrain;
    }

    /// <summary>
    /// Does nothing when no train has been set.
    /// </summary>
    public void SetTrainPaused(bool isPaused = true)
    {
        if (trainObject != null)
            trainObject.SetPaused(isPaused);
    }

    public CoasterStationData GetCoasterStationData()
    {
        return baseCoasterData.GetCoasterStationData();
    }

    /// <summary>
    /// Counts list entries whose identificationName matches exactly; for example, two entries named
    /// like the argument plus one other give 2.
    /// </summary>
    public int GetSpecialInsertPlacingNumber(CoasterSpecialInsertData specialInsertData)
    {
        var number = 0;
        for (int i = 0; i < this.specialInserts.Count; i++)
        {
            if (this.specialInserts[i].identificationName == specialInsertData.identificationName)
            {
                number++;
            }
        }

        return number;
    }

    /// <summary>
    /// Appends without a duplicate check and without recomputing any bonus.
    /// </summary>
    public void AddSpecialInsert(CoasterSpecialInsertData specialInsertData)
    {
        this.specialInserts.Add(specialInsertData);
    }

    /// <summary>
    /// Removes the first entry equal to the argument and does nothing if it is absent; totals stay
    /// unchanged until UpdateBonusStats.
    /// </summary>
    public void RemoveSpecialInsert(CoasterSpecialInsertData specialInsertData)
    {
        if (this.specialInserts.Contains(specialInsertData) == true)
        {
            this.specialInserts.Remove(specialInsertData);
        }
    }

    /// <summary>
    /// Culture-sensitive comparison by name (string.Compare). Only the first match is removed, and the loop stops there
    /// because removing shifts the later indexes.
    /// </summary>
    public void RemoveSpecialInsert(string specialInsertId)
    {
        for (int i = 0; i < this.specialInserts.Count; i++)
        {
            if (string.Compare(this.specialInserts[i].identificationName, specialInsertId) == 0)
            {
                this.specialInserts.Remove(this.specialInserts[i]);
                break;
            }
        }
    }

    public CoasterStationModifierData GetCoasterStationModifierData()
    {
        return coasterStationModifierData;
    }

    public CoasterTrainModifierData GetCoasterTrainModifierData()
    {
        return coasterTrainModifierData;
    }

    /// <summary>
    /// Rebuilds all five totals from the current bonus and layout fields without re-summing the
    /// bonuses; use UpdateBonusStats when inserts or modifier levels have changed.
    /// </summary>
    public void SetTotalStats()
    {
        SetTotalExcitement();
        SetTotalIntensity();
        SetTotalNausea();
        SetTotalStorage();
        SetTotalCapacity();
    }

    /// <summary>
    /// Rebuilds every bonus from scratch, so the result does not depend on earlier incremental
    /// changes made by adding or removing modifiers. Each insert is asked for its three bonuses at
    /// its current level, and the modifiers give storage and capacity at their card's level only
    /// when their getter returns true. For example, two inserts giving excitement 2 and 3 produce
    /// excitementTotalBonus 5. The totals are refreshed at the end.
    /// </summary>
    public void UpdateBonusStats()
    {
        excitementTotalBonus = 0;
        intensityTotalBonus = 0;
        nauseaTotalBonus = 0;
        storageTotalBonus = 0;
        maxCapacityTotalBonus = 0;

        for (int i = 0; i < this.specialInserts.Count; i++)
        {
            CoasterSpecialInsertData specialInsert = this.specialInserts[i];
            int specialInsertLevel = specialInsert.GetLevel();
            // Reused for all three out calls; each call must assign it, so every add uses that
            // call's own value.
            int bonus = 0;
            specialInsert.Excitement(specialInsertLevel, out bonus);
            excitementTotalBonus += bonus;

            specialInsert.Intensity(specialInsertLevel, out bonus);
            intensityTotalBonus += bonus;

            specialInsert.Nausea(specialInsertLevel, out bonus);
            nauseaTotalBonus += bonus;
        }

        // A modifier whose GetBonusStorage returns false adds nothing.
        if (coasterStationModifierData != null)
        {
            int storage;
            if (coasterStationModifierData.GetBonusStorage(coasterStationModifierData.GetCard().Level, out storage))
            {
                storageTotalBonus += storage;
            }
        }

        if (coasterTrainModifierData != null)
        {
            int maxCapacity;
            if (coasterTrainModifierData.GetBonusMaxCapacity(coasterTrainModifierData.GetCard().Level, out maxCapacity))
            {
                maxCapacityTotalBonus += maxCapacity;
            }
        }

        SetTotalExcitement();
        SetTotalIntensity();
        SetTotalNausea();
        SetTotalStorage();
        SetTotalCapacity();
    }

    /// <summary>
    /// Skipped when the entity has no game object; the effect is played by the ParkEntityComponent
    /// found on it.
    /// </summary>
    public void PlayCloseTrackVFX()
    {
        if (entity.gameObject != null)
        {
            entity.gameObject.GetComponent<ParkEntityComponent>().PlayTrackCloseVFX();
        }
    }

    #region Coaster Modifier

    public bool HasStationModifier()
    {
        return (coasterStationModifierData != null);
    }

    public bool HasTrainModifier()
    {
        return (coasterTrainModifierData != null);
    }

    /// <summary>
    /// Takes an object so that plain station data or null can mean "remove the modifier", while a
    /// CoasterStationModifierData means "switch to it". Returns true only when something changed:
    /// false if there is nothing to remove, if the same instance is already attached, or if the
    /// argument is of any other type.
    /// </summary>
    public bool ChangeStationModifier(object stationData)
    {
        if (stationData is CoasterStationData || stationData == null)
        {
            if (coasterStationModifierData == null)
                return false;

            this.RemoveStationModifier();
            return true;
        }
        else if (stationData is CoasterStationModifierData)
        {
            CoasterStationModifierData newStationModifierData = (CoasterStationModifierData)stationData;

            if (this.coasterStationModifierData == newStationModifierData)
                return false;

            // The old modifier must be removed first, because AddStationModifier does nothing
            // while a modifier is still attached.
            this.RemoveStationModifier();
            this.AddStationModifier(newStationModifierData);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Subtracts the storage bonus for the card's current level, refreshes total storage, then
    /// clears the field and switches the station back to its basic visuals.
    /// </summary>
    private void RemoveStationModifier()
    {
        if (coasterStationModifierData != null)
        {
            int storage;
            if (coasterStationModifierData.GetBonusStorage(coasterStationModifierData.GetCard().Level, out storage))
            {
                storageTotalBonus -= storage;
                SetTotalStorage();
            }

            coasterStationModifierData = null;
            StationVisuals.ChangeToBasicStationVisuals();
        }
    }

    /// <summary>
    /// The parameter shares the field's name, so this. picks the field. It acts only when no
    /// modifier is attached: it adds the storage bonus, switches the visuals to the modifier's
    /// identificationName and sends a Place mission event with a count of 1.
    /// </summary>
    private void AddStationModifier(CoasterStationModifierData coasterStationModifierData)
    {
        if (this.coasterStationModifierData == null)
        {
            this.coasterStationModifierData = coasterStationModifierData;

            int storage;
            if (this.coasterStationModifierData.GetBonusStorage(this.coasterStationModifierData.GetCard().Level, out storage))
            {
                storageTotalBonus += storage;
                SetTotalStorage();
            }

            StationVisuals.ChangeStationVisuals(this.coasterStationModifierData.identificationName);
            coasterStationModifierData.DispatchMissionEvent(MissionActionEnum.Place, 1);
        }
    }

    /// <summary>
    /// Same switch rules as ChangeStationModifier, but for train data; train changes alter capacity
    /// only and touch no visuals.
    /// </summary>
    public bool ChangeTrainModifier(object trainData)
    {
        if (trainData is CoasterTrainData || trainData == null)
        {
            if (coasterTrainModifierData == null)
                return false;

            this.RemoveTrainModifier();
            return true;
        }
        else if (trainData is CoasterTrainModifierData)
        {
            CoasterTrainModifierData newTrainModifierData = (CoasterTrainModifierData)trainData;

            if (this.coasterTrainModifierData == newTrainModifierData)
                return false;

            this.RemoveTrainModifier();
            this.AddTrainModifier(newTrainModifierData);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Subtracts the capacity bonus for the card's current level and refreshes total capacity
    /// before clearing the field.
    /// </summary>
    private void RemoveTrainModifier()
    {
        if (coasterTrainModifierData != null)
        {
            int maxCapacity;
            if (coasterTrainModifierData.GetBonusMaxCapacity(coasterTrainModifierData.GetCard().Level, out maxCapacity))
            {
                maxCapacityTotalBonus -= maxCapacity;
                SetTotalCapacity();
            }

            coasterTrainModifierData = null;
        }
    }

    /// <summary>
    /// Acts only when no train modifier is attached: it adds the capacity bonus for the card's
    /// level, then sends a Place mission event with a count of 1.
    /// </summary>
    private void AddTrainModifier(CoasterTrainModifierData coasterTrainModifierData)
    {
        if (this.coasterTrainModifierData == null)
        {
            this.coasterTrainModifierData = coasterTrainModifierData;

            int maxCapacity;
            if (this.coasterTrainModifierData.GetBonusMaxCapacity(coasterTrainModifierData.GetCard().Level, out maxCapacity))
            {
                maxCapacityTotalBonus += maxCapacity;
                SetTotalCapacity();
            }

            coasterTrainModifierData.DispatchMissionEvent(MissionActionEnum.Place, 1);
        }
    }

    /// <summary>
    /// A null or empty name clears the field directly, without changing storageTotalBonus, and
    /// restores the basic visuals. Otherwise the card is looked up, and a card of any other type
    /// leaves everything unchanged.
    /// </summary>
    public void LoadStationModifier(string identificationName)
    {
        if (identificationName == null || identificationName == string.Empty)
        {
            coasterStationModifierData = null;
            StationVisuals.ChangeToBasicStationVisuals();
            return;
        }

        var data = CardDatabase.GetCardByIdentificationName(identificationName);

        if (data is CoasterStationModifierData)
        {
            this.coasterStationModifierData = (CoasterStationModifierData)data;
            // The field is already set to this instance, so ChangeStationModifier sees the same
            // modifier and returns false: no storage bonus is added and no Place event is sent.
            // The visuals are set on the next line, and the storage bonus enters on the next
            // UpdateBonusStats.
            ChangeStationModifier(this.coasterStationModifierData);
            StationVisuals.ChangeStationVisuals(this.coasterStationModifierData.identificationName);
        }
    }

    /// <summary>
    /// A null or empty name clears the field without changing maxCapacityTotalBonus. Otherwise a
    /// train modifier card goes through ChangeTrainModifier, so any old modifier is removed, the
    /// capacity bonus is added and a Place event is sent.
    /// </summary>
    public void LoadTrainModifier(string identificationName)
    {
        if (identificationName == null || identificationName == string.Empty)
        {
            coasterTrainModifierData = null;
            return;
        }

        var data = CardDatabase.GetCardByIdentificationName(identificationName);

        if (data is CoasterTrainModifierData)
        {
            this.ChangeTrainModifier(data);
        }
    }

    /// <summary>
    /// The modifier's identificationName takes priority; without one, the base coaster's default
    /// train data supplies the ID.
    /// </summary>
    public string GetTrainIDToUse()
    {
        if (coasterTrainModifierData == null)
            return baseCoasterData.GetCoasterTrainData().identificationName;

        return coasterTrainModifierData.identificationName;
    }

    #endregion

    #region LayoutDependantStats

    /// <summary>
    /// Replaces the layout parameters, zeroes the layout stats and refreshes only the three totals
    /// that have a layout part; storage and capacity are left alone.
    /// </summary>
    public void ResetLayoutDependantStats()
    {
        TrackLayoutParameters = new Train.TrackLayoutParameters();

        this.layoutDependantStats.excitement = 0;
        this.layoutDependantStats.intensity = 0;
        this.layoutDependantStats.nausea = 0;

        SetTotalExcitement();
        SetTotalIntensity();
        SetTotalNausea();
    }

    /// <summary>
    /// Sums each insert's inversion value instead of counting entries, so an insert with inversion
    /// 2 adds two and one with 0 adds none.
    /// </summary>
    public int GetNumberOfInversions()
    {
        var count = this.specialInserts.Count;
        var inversions = 0;
        for (var i = 0; i < count; i++)
        {
            inversions += this.specialInserts[i].inversion;
        }
        return inversions;
    }

    public int GetNumberOfSpecialInserts()
    {
        return this.specialInserts.Count;
    }

    /// <summary>
    /// Scores the layout against per-coaster-type targets. The EIN table entries at indexes 0, 1
    /// and 2 hold the excitement, intensity and nausea points for each band. Each of eight
    /// measurements falls into an under, on or over band around its target, and that band's points
    /// are added to all three layout stats.
    /// </summary>
    public void ComputeLayoutDependantStats(Train.TrackLayoutParameters param)
    {
        this.TrackLayoutParameters = param;

        var limitations = CoasterDatabase.CoasterLimitationsDatabase[baseCoasterData.coasterType];
        var excitement = CoasterDatabase.CoasterEINValues[0];
        var intensity = CoasterDatabase.CoasterEINValues[1];
        var nausea = CoasterDatabase.CoasterEINValues[2];

        this.layoutDependantStats.excitement = 0;
        this.layoutDependantStats.intensity = 0;
        this.layoutDependantStats.nausea = 0;

        // On this early return the layout stats are already zeroed, but the totals are not
        // recomputed, so they keep their old layout part until a SetTotal* call.
        if (param.completed == false)
            return;

        // Inversions come from the special inserts rather than from param.
        var inversions = GetNumberOfInversions();

        // Length
        if (param.length < limitations.targetLength - limitations.lengthThreshold)
        {
            // Under means strictly below target minus threshold, over means strictly above target
            // plus threshold, and both bounds count as on-target. For example, target 100 with
            // threshold 20 puts 79.9 under, 80 to 120 on, and 120.5 over. The same rule applies to
            // every measurement below.
            this.layoutDependantStats.excitement += excitement.underAverageLength;
            this.layoutDependantStats.intensity += intensity.underAverageLength;
            this.layoutDependantStats.nausea += nausea.underAverageLength;
        }
        else if (param.length > limitations.targetLength + limitations.lengthThreshold)
        {
            this.layoutDependantStats.excitement += excitement.overAverageLength;
            this.layoutDependantStats.intensity += intensity.overAverageLength;
            this.layoutDependantStats.nausea += nausea.overAverageLength;
        }
        else
        {
            this.layoutDependantStats.excitement += excitement.onAverageLength;
            this.layoutDependantStats.intensity += intensity.onAverageLength;
            this.layoutDependantStats.nausea += nausea.onAverageLength;
        }

        // AirTime
        if (param.airTime < limitations.targetAirTime - limitations.airTimeThreshold)
        {
            this.layoutDependantStats.excitement += excitement.underAverageAirTime;
            this.layoutDependantStats.intensity += intensity.underAverageAirTime;
            this.layoutDependantStats.nausea += nausea.underAverageAirTime;
        }
        else if (param.airTime > limitations.targetAirTime + limitations.airTimeThreshold)
        {
            this.layoutDependantStats.excitement += excitement.overAverageAirTime;
            this.layoutDependantStats.intensity += intensity.overAverageAirTime;
            this.layoutDependantStats.nausea += nausea.overAverageAirTime;
        }
        else
        {
            this.layoutDependantStats.excitement += excitement.onAverageAirTime;
            this.layoutDependantStats.intensity += intensity.onAverageAirTime;
            this.layoutDependantStats.nausea += nausea.onAverageAirTime;
        }

        // Drops
        if (param.drops < limitations.targetDrop - limitations.dropThreshold)
        {
            // Drops use the same three bands, with targetDrop and dropThreshold.
            this.layoutDependantStats.excitement += excitement.underAverageDrop;
            this.layoutDependantStats.intensity += intensity.underAverageDrop;
            this.layoutDependantStats.nausea += nausea.underAverageDrop;
        }
        else if (param.drops > limitations.targetDrop + limitations.dropThreshold)
        {
            this.layoutDependantStats.excitement += excitement.overAverageDrop;
            this.layoutDependantStats.intensity += intensity.overAverageDrop;
            this.layoutDependantStats.nausea += nausea.overAverageDrop;
        }
        else
        {
            this.layoutDependantStats.excitement += excitement.onAverageDrop;
            this.layoutDependantStats.intensity += intensity.onAverageDrop;
            this.layoutDependantStats.nausea += nausea.onAverageDrop;
        }

        // Inversions
        if (inversions < limitations.targetInversion - limitations.inversionThreshold)
        {
            // Compared as an integer sum; for example, target 3 with threshold 1 puts 1 under, 2
            // to 4 on, and 5 over.
            this.layoutDependantStats.excitement += excitement.underAverageInversion;
            this.layoutDependantStats.intensity += intensity.underAverageInversion;
            this.layoutDependantStats.nausea += nausea.underAverageInversion;
        }
        else if (inversions > limitations.targetInversion + limitations.inversionThreshold)
        {
            this.layoutDependantStats.excitement += excitement.overAverageInversion;
            this.layoutDependantStats.intensity += intensity.overAverageInversion;
            this.layoutDependantStats.nausea += nausea.overAverageInversion;
        }
        else
        {
            this.layoutDependantStats.excitement += excitement.onAverageInversion;
            this.layoutDependantStats.intensity += intensity.onAverageInversion;
            this.layoutDependantStats.nausea += nausea.onAverageInversion;
        }

        // Average Banking
        if (param.averageBanking < limitations.targetBank - limitations.bankThreshold)
        {
            // Banking uses the averaged value in param against targetBank and bankThreshold.
            this.layoutDependantStats.excitement += excitement.underAverageBank;
            this.layoutDependantStats.intensity += intensity.underAverageBank;
            this.layoutDependantStats.nausea += nausea.underAverageBank;
        }
        else if (param.averageBanking > limitations.targetBank + limitations.bankThreshold)
        {
            this.layoutDependantStats.excitement += excitement.overAverageBank;
            this.layoutDependantStats.intensity += intensity.overAverageBank;
            this.layoutDependantStats.nausea += nausea.overAverageBank;
        }
        else
        {
            this.layoutDependantStats.excitement += excitement.onAverageBank;
            this.layoutDependantStats.intensity += intensity.onAverageBank;
            this.layoutDependantStats.nausea += nausea.onAverageBank;
        }

        // Average height
        if (param.averageHeight < limitations.targetHeight - limitations.heightThreshold)
        {
            this.layoutDependantStats.excitement += excitement.underAverageHeight;
            this.layoutDependantStats.intensity += intensity.underAverageHeight;
            this.layoutDependantStats.nausea += nausea.underAverageHeight;
        }
        else if (param.averageHeight > limitations.targetHeight + limitations.heightThreshold)
        {
            this.layoutDependantStats.excitement += excitement.overAverageHeight;
            this.layoutDependantStats.intensity += intensity.overAverageHeight;
            this.layoutDependantStats.nausea += nausea.overAverageHeight;
        }
        else
        {
            this.layoutDependantStats.excitement += excitement.onAverageHeight;
            this.layoutDependantStats.intensity += intensity.onAverageHeight;
            this.layoutDependantStats.nausea += nausea.onAverageHeight;
        }

        // Speed
        if (param.averageSpeed < limitations.targetSpeed - limitations.speedThreshold)
        {
            this.layoutDependantStats.excitement += excitement.underAverageSpeed;
            this.layoutDependantStats.intensity += intensity.underAverageSpeed;
            this.layoutDependantStats.nausea += nausea.underAverageSpeed;
        }
        else if (param.averageSpeed > limitations.targetSpeed + limitations.speedThreshold)
        {
            this.layoutDependantStats.excitement += excitement.overAverageSpeed;
            this.layoutDependantStats.intensity += intensity.overAverageSpeed;
            this.layoutDependantStats.nausea += nausea.overAverageSpeed;
        }
        else
        {
            this.layoutDependantStats.excitement += excitement.onAverageSpeed;
            this.layoutDependantStats.intensity += intensity.onAverageSpeed;
            this.layoutDependantStats.nausea += nausea.onAverageSpeed;
        }

        // Duration

        if (param.duration < limitations.targetDuration - limitations.durationThreshold)
        {
            // Duration is the last of the eight measurements; its band's points are added to the
            // sums built up above.
            this.layoutDependantStats.excitement += excitement.underAverageDuration;
            this.layoutDependantStats.intensity += intensity.underAverageDuration;
            this.layoutDependantStats.nausea += nausea.underAverageDuration;
        }
        else if (param.duration > limitations.targetDuration + limitations.durationThreshold)
        {
            this.layoutDependantStats.excitement += excitement.overAverageDuration;
            this.layoutDependantStats.intensity += intensity.overAverageDuration;
            this.layoutDependantStats.nausea += nausea.overAverageDuration;
        }
        else
        {
            this.layoutDependantStats.excitement += excitement.onAverageDuration;
            this.layoutDependantStats.intensity += intensity.onAverageDuration;
            this.layoutDependantStats.nausea += nausea.onAverageDuration;
        }

        // Only the three totals with a layout part are refreshed; storage and capacity do not
        // depend on the layout.
        SetTotalExcitement();
        SetTotalIntensity();
        SetTotalNausea();
    }

    /// <summary>
    /// Rounds the stored length up to a whole number; for example, 45.2 gives 46.
    /// </summary>
    public int GetCoasterLength()
    {
        return Mathf.CeilToInt(this.TrackLayoutParameters.length);
    }
    #endregion

    #region Coaster Color
    /// <summary>
    /// Nullable, so each color can be left unset instead of holding a default value.
    /// </summary>
    public Color? TrackSpineColor;
    public Color? TrackRailColor;
    public Color? SupportColor;
    public Color? StationColor;
    #endregion

    #region Stats

    /// <summary>
    /// Value type, read and changed directly through the layoutDependantStats field; a copy taken
    /// into a local variable would not write back.
    /// </summary>
    protected struct LayoutDependantStats
    {
        public int excitement;
        public int intensity;
        public int nausea;
    }

    #endregion

}
