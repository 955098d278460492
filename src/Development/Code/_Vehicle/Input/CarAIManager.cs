/*
 * Drives the AI library behind CarXAIApi once per physics step. Init sets the library parameters
 * and pins three fixed-size buffers, and Shutdown frees those handles, so Init must come first and
 * Shutdown must come once after it. FixedUpdate gathers inputs from cars that have a valid track
 * position. It then adds obstacles from the visible track items between the rearmost car and 100 m
 * past the frontmost car. Next it hands the pinned buffers to the library and applies each
 * returned output to the car found by uid. The component stays disabled from Awake until Init, so
 * steps never run against unpinned buffers.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public sealed class CarXAIManager : MonoBehaviour, DI.ITransientDependency
{
    int m_inputCount;
    int m_targetInputCount;
    int m_outputCount;

    /// <summary>
    /// Car inputs and obstacle inputs share these 160 slots. AddObstacles stops adding at that
    /// limit.
    /// </summary>
    CarXAIApi.CarInput[] m_inputBuffer = new CarXAIApi.CarInput[160];
    /// <summary>
    /// Filled only by cars whose aiAgent reports hasTargetInput.
    /// </summary>
    CarXAIApi.CarTargetInput[] m_targetInputBuffer = new CarXAIApi.CarTargetInput[16];
    CarXAIApi.CarOutput[] m_outputBuffer = new CarXAIApi.CarOutput[160];
    
    /// <summary>
    /// Built once and reused, so each step does not allocate a new closure.
    /// </summary>
    Action<BaseCar> m_cachedDelegate;
    /// <summary>
    /// Reset every step and widened to the smallest and largest distanceFromStart among the
    /// gathered cars.
    /// </summary>
    float m_minDist = float.MaxValue;
    float m_maxDist = float.MinValue;

    /// <summary>
    /// Pinned handles keep the arrays at fixed addresses while the library reads and writes them
    /// through AddrOfPinnedObject.
    /// </summary>
    GCHandle m_inputBufferGCHangle, m_targetInputBufferGCHangle, m_outputBufferGCHandle;

    static void SetBoolParam(CarXAIApi.ParamInt param, bool value)
    {
        CarXAIApi.SetParam(param, value ? 1 : 0);
    }

    static bool GetBoolParam(CarXAIApi.ParamInt param)
    {
        int result = 0;
        CarXAIApi.GetParam(param, out result);
        // Only a value of exactly 1 reads as true.
        return result == 1;
    }

    static void SetIntParam(CarXAIApi.ParamInt param, int value)
    {
        CarXAIApi.SetParam(param, value);
    }

    static int GetIntParam(CarXAIApi.ParamInt param)
    {
        int result = 0;
        CarXAIApi.GetParam(param, out result);
        return result;
    }

    public static bool copAngry
    {
        get { return GetBoolParam(CarXAIApi.ParamInt.CopAngry); }
        set { SetBoolParam(CarXAIApi.ParamInt.CopAngry, value); }
    }

    public static bool predict
    {
        get { return GetBoolParam(CarXAIApi.ParamInt.Predict); }
        set { SetBoolParam(CarXAIApi.ParamInt.Predict, value); }
    }

    public static bool tesselateRoute
    {
        get { return GetBoolParam(CarXAIApi.ParamInt.TesselateRoute); }
        set { SetBoolParam(CarXAIApi.ParamInt.TesselateRoute, value); }
    }

    public static bool playerAIOn
    {
        get { return GetBoolParam(CarXAIApi.ParamInt.PlayerAIOn); }
        set { SetBoolParam(CarXAIApi.ParamInt.PlayerAIOn, value); }
    }

    public static int maxTracePerAICop
    {
        get { return GetIntParam(CarXAIApi.ParamInt.MaxTracePerAICop); }
        set { SetIntParam(CarXAIApi.ParamInt.MaxTracePerAICop, value); }
    }

    public static int maxTracePerAIRacer
    {
        get { return GetIntParam(CarXAIApi.ParamInt.MaxTracePerAIRacer); }
        set { SetIntParam(CarXAIApi.ParamInt.MaxTracePerAIRacer, value); }
    }

    public static int maxTracePerAIUpdate
    {
        get { return GetIntParam(CarXAIApi.ParamInt.MaxTracePerAIUpdate); }
        set { SetIntParam(CarXAIApi.ParamInt.MaxTracePerAIUpdate, value); }
    }

    public static bool externalTarget
    {
        get { return GetBoolParam(CarXAIApi.ParamInt.ExternalTarget); }
        set { SetBoolParam(CarXAIApi.ParamInt.ExternalTarget, value); }
    }
    
    public void Init()
    {
        CarXAIApi.Init();
        maxTracePerAICop = 800;
        maxTracePerAIRacer = 800;
        // The per-update trace budget is derived from the per-agent limits: 800 * 3 + 800 * 5 =
        // 6400.
        maxTracePerAIUpdate = maxTracePerAICop * 3 + maxTracePerAIRacer * 5;
        playerAIOn = false;
        tesselateRoute = true;
        predict = true;
        copAngry = true;
        externalTarget = true;
        m_inputCount = 0;
        m_targetInputCount = 0;
        m_outputCount = 0;
        // The buffers are pinned before enabled is set, because FixedUpdate takes their addresses.
        m_inputBufferGCHangle = GCHandle.Alloc(m_inputBuffer, GCHandleType.Pinned);
        m_targetInputBufferGCHangle = GCHandle.Alloc(m_targetInputBuffer, GCHandleType.Pinned);
        m_outputBufferGCHandle = GCHandle.Alloc(m_outputBuffer, GCHandleType.Pinned);
        enabled = true;
    }

    public void Shutdown()
    {
        enabled = false;
        m_inputBufferGCHangle.Free();
        m_targetInputBufferGCHangle.Free();
        m_outputBufferGCHandle.Free();
        CarXAIApi.Shutdown();
    }

    public void ToggleAIDisplay()
    {

    }

    void Awake()
    {
        // Kept off until Init has pinned the buffers.
        enabled = false;
    }

    void FixedUpdate()
    {
        // Inside FixedUpdate, Unity returns the fixed timestep here.
        float dt = Time.deltaTime;
        // Counts are cleared before the early returns, so a skipped step leaves all buffers
        // logically empty.
        m_inputCount = m_targetInputCount = m_outputCount = 0;

        RaceGameCtx ctx = RaceGameCtx.instance;
        if (ctx == null)
        {
            return;
        }

        PlayerCar player = ctx.playerCar;
        if (player == null)
        {
            return;
        }

        var playerTrackItem = player.baseCar.positionOnTrack.trackItem.instance;
        float halfWidth = playerTrackItem.GetRoadWidth() * 0.5f - 0.5f; // пол ширины трассы с циферкой поправкой для того, чтобы на краю трассы можно было стоять
        // Uses only the player's current track item. For example, a road width of 10 gives the
        // range -4.5 to 4.5.
        CarXAIApi.SetRoadInfo(-halfWidth, halfWidth);

        CarsManager carsManager = ctx.carsManager;
        TrackBuilder trackBuilder = ctx.trackBuilder;
        m_minDist = float.MaxValue;
        m_maxDist = float.MinValue;

        // Cars without a valid position add neither an input nor a distance. When no car is valid,
        // the min and max keep their initial extremes.
        if(m_cachedDelegate == null)
            m_cachedDelegate = (BaseCar car) => { if(car.positionOnTrack.valid) { float dist = car.positionOnTrack.distanceFromStart; if (dist < m_minDist) { m_minDist = dist; } if (dist > m_maxDist) { m_maxDist = dist; } CarXAIApi.CarInput input = car.aiAgent.GetInput(); m_inputBuffer[m_inputCount++] = input; if (car.aiAgent.hasTargetInput) { CarXAIApi.CarTargetInput inputTarget = car.aiAgent.GetTargetInput(); m_targetInputBuffer[m_targetInputCount++] = inputTarget; } } };
        carsManager.ForAllCars(m_cachedDelegate);
    
        var firstItem = trackBuilder.GetNearestVisibleTrackItem(m_minDist);
        // When no visible item is found near the rearmost car, the range starts at the track's
        // first item.
        if (firstItem == null)
        {
            firstItem = trackBuilder.GetFirstTrackItem();
        }

        var lastItem = trackBuilder.GetNearestVisibleTrackItem(m_maxDist + 100f, firstItem); // прибавляем 100 метров чтобы AI мог видеть колизию на такой дистанции чтобы замедлится и избежать стаивания в пробке
        if (lastItem == null)
        {
            lastItem = trackBuilder.GetLastTrackItem();
        }

        var visibleTrackItems = trackBuilder.visibleItems;
        // The break after lastItem relies on visibleItems being ordered by distance from start.
        for(int i = 0, count = visibleTrackItems.count; i < count; i ++)
        {
            var item = visibleTrackItems[i];
            var itemPosOnTrack = item.data.distanceFromStart;
            if(itemPosOnTrack < firstItem.data.distanceFromStart)
            {
                continue;
            }

            if(itemPosOnTrack > lastItem.data.distanceFromStart)
            {
                break;
            }
            
            AddObstacles(item);
        }

        // Targets and inputs are passed as pinned addresses together with their counts. GetCars
        // writes results into the output buffer and returns how many it wrote.
        CarXAIApi.SetCarsTargets(m_targetInputBufferGCHangle.AddrOfPinnedObject(), m_targetInputCount);
        CarXAIApi.UpdateCars(m_inputBufferGCHangle.AddrOfPinnedObject(), m_inputCount, dt, false);
        m_outputCount = CarXAIApi.GetCars(m_outputBufferGCHandle.AddrOfPinnedObject());
        for(int i = 0, count = m_outputCount; i < count; i++)
        {
            CarXAIApi.CarOutput carOutput = m_outputBuffer[i];
            // Each output is matched back to its car by uid.
            BaseCar car = carsManager.FindCarByUID(carOutput.uid);
            car.aiAgent.ApplyOutput(carOutput);
        }
    }

    void AddObstacles(TrackBuilder.TrackItemInfo trackItem)
    {
        // Obstacles fill the input slots left over after the cars.
        AiObstacle[] obstacles = trackItem.instance.obstacles;
        if (obstacles == null || obstacles.Length == 0)
        {
            return;
        }

        for (int i = 0, count = obstacles.Length; i < count; i ++)
        {
            AiObstacle obstacle = obstacles[i];
            CarXAIApi.CarInput carInput = obstacle.aiAgent.GetInput();
            // The limit is checked after GetInput, so at capacity one more input is read and then
            // dropped, and the remaining obstacles are skipped.
            if (m_inputCount >= 160)
            {
                return;
            }
            m_inputBuffer[m_inputCount++] = carInput;
        }
    }
}
