/*
 * Moves a short chain of wagons around a closed track at runtime and estimates the ride's
 * statistics from the same data. SetComputer samples the spline once, one point per unit of track
 * length, into trackPoints, which are held in the train's local space. Update then advances the
 * first wagon's fractional index along that list each frame, places every wagon by interpolating
 * between neighbouring points, and hands the resulting speed state to PlaySounds. SweepCoasterOnce
 * reads the control points for heights, drops, air time and banking, then replays the Update speed
 * model on a fixed step to get speed and duration. SetComputer must run before Update or
 * SweepCoasterOnce reads trackPoints, and wagons must be assigned before Start.
 */
using UnityEngine;
using Dreamteck.Splines;
using System.Collections.Generic;
using System;
using Evrivik.RCTM;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;

public class Train : MonoBehaviour
{
    /// <summary>
    /// One sample of the track in the train's local space: a position, the forward direction used
    /// as LookRotation's forward, and the normal used as its up vector.
    /// </summary>
    public struct TrackPoint
    {
        public Vector3 position;
        public Vector3 orientation;
        public Vector3 normal;

        public TrackPoint(Vector3 position, Vector3 direction, Vector3 norm)
        {
            this.position = position;
            orientation = direction;
            normal = norm;
        }
    }

    /// <summary>
    /// Frame-to-frame state of the speed model, shared by Update, PlaySounds and Restart; the
    /// previous values let PlaySounds detect starts, stops and climbs.
    /// </summary>
    public struct SpeedVariables
    {
        public float currentHeight;
        public float previousHeight;
        public float currentPotentialEnergy;
        public float currentKineticEnergy;
        public float currentSpeed;
        public float previousSpeed;
    }

    /// <summary>
    /// Result of SweepCoasterOnce. completed stays false when the sweep returned early, the height
    /// fields are divided by potentialEnergyGain and rounded, and airTime and drops are counts.
    /// </summary>
    public struct TrackLayoutParameters
    {
        public bool completed;

        public float length;
        public float duration;
        public float minSpeed;
        public float maxSpeed;
        public float averageSpeed;
        public float minBanking;
        public float maxBanking;
        public float averageBanking;
        public int drops;
        public float airTime;
        public float minHeight;
        public float maxHeight;
        public float averageHeight;
    }

    /// <summary>
    /// Angle in degrees between world up and the scream source's forward above which the scream
    /// plays; anything over 90 faces downward, so 130 means at least 40 degrees below horizontal.
    /// </summary>
    private const float DROP_ANGLE_SOUND = 130;
    /// <summary>
    /// Speed at which the rail loop reaches full volume; the volume is the speed divided by this
    /// value.
    /// </summary>
    private const float MAX_SPEED_VOLUME = 30;
    /// <summary>
    /// Divisor that turns raw heights into the reported height values in SweepCoasterOnce.
    /// </summary>
    public const float potentialEnergyGain = 10f;
    public const float kineticEnergyGain = 1f;

    protected SplineComputer computer;
    protected GameObject parkEntity;

    /// <summary>
    /// Sized from the static MaxAmountOfWagons, which is initialised before instance fields. The
    /// wagon loops skip unassigned slots, but wagons[0] is used directly in several places and must
    /// be set.
    /// </summary>
    public GameObject[] wagons = new GameObject[MaxAmountOfWagons];

    /// <summary>
    /// Distance in track points between consecutive wagons. Wagon i starts at index (int)(spacing *
    /// i), so 4.5 gives 0, 4 and 9.
    /// </summary>
    public float spacing = 4.5f;
    /// <summary>
    /// Multipliers on the per-point height step of 20/6 in SweepCoasterOnce. Air time needs a rise
    /// of 10 over both neighbours, and a drop needs a fall of about 6.67 from the previous point.
    /// </summary>
    protected int MinDistanceForAir = 3;
    protected int MinDistanceForDrop = 2;

    /// <summary>
    /// Base speed in track points per second, added to the physics speed in both Update and the
    /// sweep. SetTrainParameters replaces this default with the value from the coaster database.
    /// </summary>
    private float MinSpeed = 10;

    protected float currentTime;

    protected double startPercent;

    protected bool paused;

    protected static int MaxAmountOfWagons = 3;

    /// <summary>
    /// Fractional index of the first wagon in trackPoints. The integer part picks the sample and
    /// the remainder interpolates toward the next one.
    /// </summary>
    public float wagonPos;

    public float deltaOffsetTolastUpdate;

    private SpeedVariables speedVariables;

    /// <summary>
    /// Filled by SetComputer at one point per unit of spline distance, so an index into this list
    /// is a distance along the track.
    /// </summary>
    protected List<TrackPoint> trackPoints = new List<TrackPoint>();

    private AudioSource railSound;
    private AudioSource screamSound;

    private float nextTime;

    /// <summary>
    /// Both sources are attached to the last wagon that is set, so wagons must be filled in before
    /// Start runs.
    /// </summary>
    private void Start()
    {
        GameObject lastWagon = Array.FindLast(wagons, w => w != null);
        railSound = SoundManager.Instance.AddSfxObject(true);
        railSound.transform.SetParent(lastWagon.transform);
        railSound.transform.localPosition = Vector3.zero;
        // Fully 3D sound with linear fall-off to silence at 100 units and no Doppler pitch shift;
        // only the rail source loops.
        railSound.spatialBlend = 1;
        railSound.rolloffMode = AudioRolloffMode.Linear;
        railSound.maxDistance = 100;
        railSound.dopplerLevel = 0f;
        railSound.loop = true;

        screamSound = SoundManager.Instance.AddSfxObject(true);
        screamSound.transform.SetParent(lastWagon.transform);
        screamSound.transform.localPosition = Vector3.zero;
        screamSound.spatialBlend = 1;
        screamSound.rolloffMode = AudioRolloffMode.Linear;
        screamSound.maxDistance = 100;
        screamSound.dopplerLevel = 0f;
    }

    /// <summary>
    /// Samples the spline into trackPoints and parks the wagons at their starting indices. Wagon
    /// 0's SplineFollower serves as a probe: it is moved to each whole distance and its result is
    /// converted into the train's local space. Every follower is then disabled, so Update alone
    /// positions the wagons.
    /// </summary>
    public void SetComputer(SplineComputer computer)
    {
        this.computer = computer;
        
        SplineFollower substitute = wagons[0].GetComponentInChildren<SplineFollower>();
        
        // Sampling covers distance 0 up to the whole part of this length. A length of 200.7 yields
        // 201 points: index 0 from Evaluate(0), and 1 to 200 from SetDistance.
        double totalLength = computer.CalculateLength(0, 1, 1, null);
        Matrix4x4 worldToLocalMatrix = transform.worldToLocalMatrix;

        if (substitute != null)
        {
            substitute.computer = computer;
            substitute.SetPercent(0);
            substitute.Restart();
            SplineResult firstPoint = computer.Evaluate(0, null);

            // Positions go through toVector4(1.0f) so that the matrix's translation applies.
            // Directions use Unity's implicit Vector3 to Vector4 conversion, whose w of 0 keeps
            // only rotation and scale.
            TrackPoint newTrackPoint = new TrackPoint(worldToLocalMatrix * (firstPoint.position.toVector4(1.0f)), worldToLocalMatrix * firstPoint.direction, worldToLocalMatrix * firstPoint.normal);
            // The list is appended to and never cleared here.
            trackPoints.Add(newTrackPoint);

            for (int i = 1; i <= totalLength; ++i)
            {
                substitute.SetDistance(i);
                TrackPoint newPoint = new TrackPoint(worldToLocalMatrix * (substitute.followResult.position.toVector4(1.0f)), worldToLocalMatrix * substitute.followResult.direction, worldToLocalMatrix * substitute.followResult.normal);
                trackPoints.Add(newPoint);
            }
        }

        substitute.SetPercent(0);
        substitute.Restart();
        startPercent = computer.Project(computer.GetPoint(1).position, 4, 0, 1);
        SplineResult backWagonPos = computer.Evaluate(startPercent, null);

        for (int i = 0; i < wagons.Length; i++)
        {
            if (wagons[i] != null)
            {
                var splineUser = wagons[i].GetComponentInChildren<SplineFollower>();
              
                if (splineUser != null)
                {
                    splineUser.computer = computer;
                   
                    // Turning off autoFollow and zeroing followSpeed keep the follower from moving
                    // the wagon on its own; the component is then disabled in every case.
                    if (totalLength != 0)
                    {
                        splineUser.autoFollow = false;
                        splineUser.updateMethod = SplineUser.UpdateMethod.Update;
                        splineUser.followSpeed = 0;
                    }
                    splineUser.enabled = false;
                }

                // trackPoints must reach index (int)(spacing * i) for every assigned wagon; Update
                // later overwrites these positions.
                wagons[i].transform.position = trackPoints[(int)(spacing * i)].position;

                if (i == 0)
                {
                    wagonPos = 0;
                }

                if (i == 0) // Only for the first wagon
                {
                    speedVariables.currentHeight = wagons[i].transform.position.y;
                    speedVariables.previousHeight = wagons[i].transform.position.y;
                }
            }
        }
    }

    /// <summary>
    /// Only the minimum speed is read from the limits entry for the given coaster type.
    /// </summary>
    public void SetTrainParameters(CoasterTypeEnum coasterType)
    {
        MinSpeed = CoasterDatabase.CoasterLimitationsDatabase[coasterType].minSpeed;
    }

    /// <summary>
    /// Destroys each assigned wagon and then the train's own GameObject; Unity completes the
    /// destruction at the end of the frame.
    /// </summary>
    public void Destroy()
    {
        for (int i = 0; i < wagons.Length; ++i)
        {
            if (wagons[i] != null)
            {
                Destroy(wagons[i].gameObject);
            }
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Clears the speed state before any other callback. currentTime is overwritten on every
    /// Update, including paused ones.
    /// </summary>
    public void Awake()
    {
        speedVariables.currentHeight = 0;
        speedVariables.previousHeight = 0;
        speedVariables.currentPotentialEnergy = 0;
        speedVariables.currentSpeed = 0;
        speedVariables.previousSpeed = 0;
        currentTime = Time.time;
    }

    /// <summary>
    /// Per-frame step of the speed model. Speed changes by minus the first wagon's height change
    /// this frame and never goes below zero. At speed 2, a rise of 3 drops the speed to 0, and a
    /// fall of 0.5 raises it to 2.5.
    /// </summary>
    public void Update()
    {
        if (computer == null) return;
        float current_time = Time.time;
        float dt = Time.deltaTime;
        currentTime = current_time;

        // While paused, nothing moves and the speed state is frozen.
        if (paused)
        {
            return;
        }

        speedVariables.previousHeight = speedVariables.currentHeight;
        speedVariables.currentHeight = wagons[0].transform.localPosition.y;
        Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;

        float deltapos = speedVariables.currentHeight - speedVariables.previousHeight;
        float newSpeed = speedVariables.currentSpeed - (deltapos / 1f);
        newSpeed = Math.Max(0, newSpeed);

        speedVariables.previousSpeed = speedVariables.currentSpeed;
        speedVariables.currentSpeed = newSpeed;

        for (int i = 0; i < wagons.Length; i++)
        {
            if (wagons[i] != null)
            {
                // Points advanced this frame: MinSpeed 10, speed 5 and dt 0.02 give 0.3.
                float dt_trainTick = (MinSpeed + speedVariables.currentSpeed) * dt;
                float unroundedWagonPos = wagonPos + spacing * i + dt_trainTick;
                int trackArrayIndex = (int)unroundedWagonPos;
                // For an index of 1 or more, x % floor(x) is the fractional part (12.3 % 12 =
                // 0.3). For index 0 the fraction is set to 0 instead of taking a float remainder
                // by zero, which would give NaN.
                float interpPercent = (trackArrayIndex != 0) ? (unroundedWagonPos % trackArrayIndex) : trackArrayIndex;
                if (i == 0)
                {
                    wagonPos = unroundedWagonPos;
                }
                // Wraps past the end of the closed track by one lap. With 200 points, 201.4
                // becomes index 1, and wagon 0's wagonPos is rebased to 1.4 so it stays within the
                // list.
                if (trackArrayIndex >= trackPoints.Count)
                {
                    trackArrayIndex -= trackPoints.Count;
                    if (i == 0)
                    {
                        wagonPos = trackArrayIndex + interpPercent;
                    }
                }
                // While wagon 0 is within the first ten points, the speed state is cleared every
                // frame, so the train leaves the start at MinSpeed alone.
                if (i == 0 && trackArrayIndex < 10)
                {
                    speedVariables.currentHeight = 0;
                    speedVariables.previousHeight = 0;
                    speedVariables.currentPotentialEnergy = 0;
                    speedVariables.currentSpeed = 0;
                }
                // The sample after the last one is index 0, so the segment that closes the loop
                // interpolates back to the first point.
                int nextTrackArrayIndex = (trackArrayIndex + 1 >= trackPoints.Count) ? trackArrayIndex + 1 - trackPoints.Count : trackArrayIndex + 1;

                // Samples are stored in local space and mapped back through the current
                // localToWorldMatrix, so moving or rotating the train object carries the whole
                // path with it.
                Vector3 positionalDelta = localToWorldMatrix * trackPoints[trackArrayIndex].position.toVector4(1);
                Vector3 currentNormal = localToWorldMatrix * trackPoints[trackArrayIndex].normal;
                Vector3 currentCurveVector = localToWorldMatrix * trackPoints[trackArrayIndex].orientation;

                Vector3 nextPositionalDelta = localToWorldMatrix * trackPoints[nextTrackArrayIndex].position.toVector4(1);
                Vector3 nextNormal = localToWorldMatrix * trackPoints[nextTrackArrayIndex].normal;
                Vector3 nextCurveVector = localToWorldMatrix * trackPoints[nextTrackArrayIndex].orientation;

                // Linear blend between the two samples by the fractional part. The rotation is
                // slerped by the same amount, so orientation turns smoothly between points.
                Vector3 masterPosition = positionalDelta + (nextPositionalDelta - positionalDelta) * interpPercent;

                Quaternion currentRotation = Quaternion.LookRotation(currentCurveVector, currentNormal);
                Quaternion nextRotation = Quaternion.LookRotation(nextCurveVector, nextNormal);
                Quaternion masterRotation = Quaternion.Slerp(currentRotation, nextRotation, interpPercent);

                wagons[i].transform.position = masterPosition;
                wagons[i].transform.rotation = masterRotation;
            }
        }

        PlaySounds();
    }

    /// <summary>
    /// Estimates ride statistics without moving the wagons. Heights, drops, air time and banking
    /// come from the spline's control points. Speed and duration come from stepping the Update
    /// speed model through trackPoints.
    /// </summary>
    public TrackLayoutParameters SweepCoasterOnce()
    {
        TrackLayoutParameters resultTrackParameters = new TrackLayoutParameters();

        resultTrackParameters.completed = false;

        if (computer == null)
        {
            return resultTrackParameters;
        }

        if (!computer.isClosed)
        {
            return resultTrackParameters;
        }

        var aPoints = computer.GetPoints();
        int pointsLength = aPoints.Length;
        // Track length in meters
        float totalDistance = computer.CalculateLength(0, 1, 1, null);

        // Height max and min in meters
        float minHeight = float.MaxValue;
        float maxHeight = float.MinValue;
        float averageHeight = 0.0f;

        int totalDrops = 0;
        int totalAirTime = 0;

        float minBanking = float.MaxValue;
        float maxBanking = float.MinValue;
        float averageBanking = 0f;

        bool inDrop = false;

        // Starts at CoasterEditor.NonEditableNodesIndex and stops before the last control point;
        // this bound also keeps the i + 1 neighbour read below in range.
        for (int i = CoasterEditor.NonEditableNodesIndex; i < pointsLength - 1; ++i)
        {
            var point = aPoints[i];
            var pointPos = point.position;

            averageHeight += pointPos.y;

            // Each point is tested against both the minimum and the maximum in the same pass.
            if (point.position.y < minHeight)
            {
                minHeight = pointPos.y;
            }
            if (point.position.y > maxHeight)
            {
                maxHeight = pointPos.y;
            }

            // The first point of the range has no predecessor inside it, so neighbour tests begin
            // with the next one.
            if (i > CoasterEditor.NonEditableNodesIndex)
            {
                // Since we can't measure exact speed or more advanced detection, we make the assumption 
                // that if the height between a previous and next points is more
                // than a specified value of speed between those points, we are seeing 
                // an intentional air time
                // In meters ~ speed between 2 points
                float speedMetersPerPoint = 20f / 6;
                Vector3 previousPointPos = aPoints[i - 1].position;
                Vector3 nextPointPos = aPoints[i + 1].position;

                // Needs both neighbours at least 10 lower (20/6 times 3) and the point below the
                // running maximum. Because maxHeight already includes this point, a point that
                // sets a new maximum never counts.
                if (pointPos.y > previousPointPos.y + speedMetersPerPoint * MinDistanceForAir
                    && pointPos.y > nextPointPos.y + speedMetersPerPoint * MinDistanceForAir && pointPos.y < maxHeight)
                {
                    totalAirTime++;
                }

                // inDrop remembers that a drop is under way, so a long descent counts once; it
                // clears when the track stops going down.
                if (!inDrop && pointPos.y + speedMetersPerPoint * MinDistanceForDrop < previousPointPos.y)
                {
                    totalDrops++;
                    inDrop = true;
                }
                else if (inDrop && previousPointPos.y <= pointPos.y)
                {
                    inDrop = false;
                }
            }

            // Banking is the absolute angle that CoasterTools reports between the point's normal
            // and the spline tangent at its position; the sum feeds the average.
            Vector3 tangent = CoasterTools.ComputeTangentVectorInPosition(computer, pointPos);
            float angleOfPoint = CoasterTools.ComputeAngleOfPoint(point.normal, tangent);
            float absAngle = Math.Abs(angleOfPoint);
            averageBanking += absAngle;

            if (Math.Abs(angleOfPoint) < minBanking)
            {
                minBanking = absAngle;
            }
            else if (Math.Abs(angleOfPoint) > maxBanking)
            {
                maxBanking = absAngle;
            }
        }

        // Remove 1 to count, because actually the first/last element is the same
        averageHeight /= pointsLength <= CoasterEditor.NonEditableNodesIndex + 1 ? (aPoints[0].position.y) : (pointsLength - 1 - CoasterEditor.NonEditableNodesIndex);

        averageBanking /= pointsLength <= CoasterEditor.NonEditableNodesIndex + 1 ? (0) : (pointsLength - 1 - CoasterEditor.NonEditableNodesIndex);

        // tickDt is the fixed step in seconds. The speed minimum and maximum start at opposite
        // extremes so the first sample replaces one of them.
        int trackArrayTestIndex = 0;
        int trackArrayTestLength = trackPoints.Count;
        float tickDt = 0.1f;

        // trackPoints must be non-empty here, so SetComputer must already have run.
        float currentHeightLoop = trackPoints[0].position.y;
        float previousHeightLoop = trackPoints[0].position.y;
        float currentTestSpeed = 0.0f;
        float previousTestSpeed = 0.0f;
        float averagedTestSpeed = 0.0f;
        float averagedMaxSpeed = float.MinValue;
        float averagedMinSpeed = float.MaxValue;

        float unroundedWagonPos = 0f;
        float previousWagonPos = 0f;

        float totalTestDuration = 0f;
        int iterations = 0;
        Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;

        // Runs the same speed model as Update on a fixed 0.1 step, from index 0 with no wrapping,
        // until the position passes the last point; the duration adds tickDt (0.1) for every step
        // after the first.
        while (trackArrayTestIndex < trackArrayTestLength)
        {
            previousWagonPos = unroundedWagonPos;
            int nextTrackArrayIndex = (trackArrayTestIndex + 1 >= trackPoints.Count) ? trackArrayTestIndex + 1 - trackPoints.Count : trackArrayTestIndex + 1;

            Vector3 positionalDelta = localToWorldMatrix * trackPoints[trackArrayTestIndex].position.toVector4(1);
            Vector3 nextPositionalDelta = localToWorldMatrix * trackPoints[nextTrackArrayIndex].position.toVector4(1);

            // The height change applied is the one recorded on the previous pass, before the
            // current point's height is stored, so the speed lags one step behind the point just
            // read.
            float trainHeightVariation = currentHeightLoop - previousHeightLoop;
            previousHeightLoop = currentHeightLoop;
            currentHeightLoop = positionalDelta.y;

            float newTestSpeed = currentTestSpeed - (trainHeightVariation / 1f);
            newTestSpeed = Math.Max(0, newTestSpeed);

            previousTestSpeed = currentTestSpeed;
            currentTestSpeed = newTestSpeed;

            if (unroundedWagonPos != 0)
            {
                totalTestDuration += tickDt;
            }

            iterations++;

            averagedTestSpeed += MinSpeed + newTestSpeed;

            if ((MinSpeed + newTestSpeed) < averagedMinSpeed)
            {
                averagedMinSpeed = MinSpeed + newTestSpeed;
            }
            else if ((MinSpeed + newTestSpeed) > averagedMaxSpeed)
            {
                averagedMaxSpeed = MinSpeed + newTestSpeed;
            }

            // The position advances by (MinSpeed + speed) * 0.1 per step, so MinSpeed must be
            // above zero for the loop to end. On flat track with the train at the world origin and
            // MinSpeed 10, each step moves one point: 200 points take 200 iterations and give a
            // duration of 19.9.
            float dt_trainTick = (MinSpeed + newTestSpeed) * tickDt;
            unroundedWagonPos = previousWagonPos + dt_trainTick;
            trackArrayTestIndex = (int)unroundedWagonPos;
        }

        if (iterations != 0)
        {
            averagedTestSpeed /= iterations;
        }

        resultTrackParameters.airTime = totalAirTime;
        resultTrackParameters.minBanking = minBanking;
        resultTrackParameters.maxBanking = maxBanking;
        resultTrackParameters.averageBanking = averageBanking;
        // Heights are reported in units of potentialEnergyGain and rounded, so a maximum of 47
        // becomes 5.
        resultTrackParameters.minHeight = Mathf.RoundToInt(minHeight / potentialEnergyGain);
        resultTrackParameters.maxHeight = Mathf.RoundToInt(maxHeight / potentialEnergyGain);
        resultTrackParameters.averageHeight = Mathf.RoundToInt(averageHeight / potentialEnergyGain);
        resultTrackParameters.minSpeed = averagedMinSpeed;
        resultTrackParameters.maxSpeed = averagedMaxSpeed;
        resultTrackParameters.averageSpeed = averagedTestSpeed;
        resultTrackParameters.drops = totalDrops;
        resultTrackParameters.duration = totalTestDuration;
        resultTrackParameters.length = totalDistance;

        resultTrackParameters.completed = true;
        return resultTrackParameters;

    }

    /// <summary>
    /// Drives the rail loop and the scream from changes in speed. Coming to rest stops the loop
    /// and, if the wagon was still rising, switches to the chain-lift clip. Starting to move picks
    /// a wooden or metallic friction clip from the first wagon's name. While moving, the volume
    /// follows the speed.
    /// </summary>
    private void PlaySounds()
    {
        if (speedVariables.currentSpeed == 0)
        {
            if (speedVariables.previousSpeed != 0)
            {
                railSound.Stop();
                // Volume is restored to full so the chain-lift clip does not keep the last
                // speed-based volume.
                railSound.volume = 1;

                if(speedVariables.currentHeight > speedVariables.previousHeight)
                {
                    railSound.clip = SoundManager.Instance.SoundBank.ChainLift;
                    railSound.Play();
                }
            }
        }
        else
        {
            if (speedVariables.previousSpeed == 0)
            {
                railSound.Stop();
                railSound.clip = wagons[0].name.Contains("Wood") ? SoundManager.Instance.SoundBank.WoodenFriction : SoundManager.Instance.SoundBank.MetallicFriction;
                railSound.Play();
            }
            else
            {
                // Speed 15 gives 0.5; AudioSource volume is clamped to 1, so speeds above 30 play
                // at full volume.
                railSound.volume = speedVariables.currentSpeed / MAX_SPEED_VOLUME;
            }

            // The scream source is a child of the last wagon, so its forward turns with that
            // wagon; a new scream starts only after the previous one has finished.
            if( Vector3.Angle(Vector3.up, screamSound.transform.forward) > DROP_ANGLE_SOUND
                && !screamSound.isPlaying)
            {
                screamSound.clip = SoundManager.Instance.SoundBank.Scream;
                screamSound.Play();
            }
        }
    }

    /// <summary>
    /// Puts every assigned wagon back at its starting sample in world space and clears the speed,
    /// matching the placement in SetComputer.
    /// </summary>
    protected void Restart()
    {
        Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;
        wagonPos = 0;
        for (int i = 0; i < wagons.Length; i++)
        {
            if (wagons[i] != null)
            {
                Vector3 positionalDelta = localToWorldMatrix * trackPoints[(int)(spacing * i)].position.toVector4(1);
                Vector3 currentNormal = localToWorldMatrix * trackPoints[(int)(spacing * i)].normal;
                Vector3 currentCurveVector = localToWorldMatrix * trackPoints[(int)(spacing * i)].orientation;

                Quaternion currentRotation = Quaternion.LookRotation(currentCurveVector, currentNormal);
                wagons[i].transform.position = positionalDelta;
                wagons[i].transform.rotation = currentRotation;
            }
        }

        speedVariables.currentHeight = wagons[0].transform.position.y;
        speedVariables.previousHeight = wagons[0].transform.position.y;
        speedVariables.currentPotentialEnergy = 0;
        speedVariables.currentSpeed = 0;
    }

    /// <summary>
    /// Restart runs only when the paused state actually changes, so repeated calls with the same
    /// value do not snap the train back. All mesh renderers below the train are hidden while
    /// paused.
    /// </summary>
    public void SetPaused(bool isPaused = true)
    {
        if (paused != isPaused)
        {
            Restart();
        }

        MeshRenderer[] renderers = gameObject.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer renderer in renderers)
        {
            renderer.enabled = !isPaused;
        }

        paused = isPaused;
    }

}
