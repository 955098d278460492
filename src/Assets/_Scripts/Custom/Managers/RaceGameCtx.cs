/*
 * Holds one context per race. Create builds the instance, reads the stage's finish distance and
 * looks up the scene's race managers once, and Destroy drops those references. Other code reaches
 * the managers, the player car and the option flags through the static instance. The static
 * helpers return false or null when no race context exists. Race features are switched by a set of
 * option bits that starts with every bit below 24 set. Create must run while the managers are
 * loaded in the scene, because they are found only at that moment.
 */
using DB.Meta;
using System;
using UnityEngine;

public class RaceGameCtx
{
    // Public classes & datatypes

    [Flags]
    public enum Option
    {
        None                             = 0,
        CheckpointsScores                = 1 << 0,
        DriftScores                      = 1 << 1,
        Turn360Scores                    = 1 << 2,
        CheckpointsRepair                = 1 << 6,
        CarDamageScores                  = 1 << 8,
        PoliceScores                     = 1 << 9,
        Trick_SideCloseNoDriftScores     = 1 << 16,
        Trick_SideCloseDriftScores       = 1 << 17,
        AI_CopyFromPlayer                = 1 << 20,
        PoliceMode                       = 1 << 30,
        /// <summary>
        /// All covers bits 0 to 23 only, so PoliceMode at bit 30 is off in the default settings and
        /// has to be turned on through SetFlag.
        /// </summary>
        All                              = (1 << 24) - 1,
    }
    
    /// <summary>
    /// Being static, this outlives any single context; Init sets it back to true for each new race.
    /// </summary>
    public static bool isCarsStarted = true;

    private Option m_settings = Option.All;

    // Public properties

    public int playerCarId
    {
        // Returns -1 while no player car is set.
        get { return playerCar != null ? playerCar.meta.id : -1; }
    }

    public PlayerCar playerCar
    {
        get;
        private set;
    }

    public float levelLength
    {
        get;
        private set;
    }

    public float totalLevelLength
    {
        get;
        private set;
    }

    public LevelData levelData
    {
        get;
        private set;
    }

    public StageMetaMivatro stageMeta
    {
        get; private set;
    }

    public TrackBuilder trackBuilder
    {
        get;
        private set;
    }

    public CarsManager carsManager
    {
        get;
        private set;
    }

    public CarXAIManager aiManager
    {
        get;
        private set;
    }

    public BoostersManager boostersManager
    {
        get;
        private set;
    }

    public RaceManager raceManager
    {
        get;
        private set;
    }

    public CheckpointManager checkpointManager
    {
        get;
        private set;
    }

    public ContextOwner contextOwner
    {
        get;
        private set;
    }

    public CutsceneManager cutsceneManager
    {
        get;
        private set;
    }

    public SpeedMapCalculator speedMapCalculator
    {
        get;
        private set;
    }

    public ISpeedMap generalSpeedMap
    {
        get;
        private set;
    }

    public int numberOfCopsActivated;

    // Public static

    public static RaceGameCtx instance
    {
        get;
        private set;
    }

    // Public static methods

    public static void Create(ContextOwner contextOwner, DynamicModels.CurrentLevelData levelData)
    {
        // A second Create while an instance exists is ignored, so its arguments have no effect
        // until Destroy has run.
        if (instance == null)
        {
            instance = new RaceGameCtx();
            instance.Init(contextOwner, levelData);
        }
    }

    public static PlayerCar SafeGetPlayerCar()
    {
        return instance == null ? null : instance.playerCar;
    }

    public static void Destroy()
    {
        if (instance != null)
        {
            instance.Shutdown();
            instance = null;
        }
    }

    // Public methods

    public void SetFlag(Option type, bool isEnabled)
    {
        if (isEnabled)
        {
            m_settings |= type;
        }
        else
        {
            m_settings &= ~type;
        }
    }

    public bool HasFlag(Option type)
    {
        // True only when every bit of the mask is set, so a combined mask needs all of its
        // options, and None always passes.
        return (m_settings & type) == type;
    }

    public void SetPlayerCar(PlayerCar car)
    {
        // Assigning the same car again does nothing, and setting null keeps the previous
        // generalSpeedMap.
        if (playerCar != car)
        {
            playerCar = car;
            
            if (playerCar != null)
              generalSpeedMap = speedMapCalculator.GetSpeedMap(playerCar.baseCar);
        }
    }
    
    public static bool IsPlayerCar(RacerCar racerCar)
    {
        return instance != null && instance.playerCar != null && instance.playerCar.racerCar == racerCar;
    }

    public static bool IsCarFinished(RacerCar racerCar)
    {
        if (instance != null)
        {
            // Requires raceManager to have been found at Create; a car that raceManager does not
            // know counts as not finished.
            var info = instance.raceManager.GetRaceInfo(racerCar);
            return info != null && info.finished;
        }
        return false;
    }
    
    public static bool IsPoliceMode()
    {
        return instance != null && instance.HasFlag(Option.PoliceMode);
    }

    // Private methods

    private void Init(ContextOwner contextOwner, DynamicModels.CurrentLevelData levelData)
    {
        this.contextOwner = contextOwner;

        this.levelData = levelData.currentLevelData;
        this.stageMeta = levelData.stageMeta;

        // finishDistance is narrowed to float, and totalLevelLength adds a fixed 1250, so 3000
        // becomes 4250.
        this.levelLength = (float)levelData.stageMeta.finishDistance;
        this.totalLevelLength = this.levelLength + 1250;
        
        // Each Resolve yields null when no object of that type is loaded, and that property then
        // stays null for the whole race.
        trackBuilder = Resolve<TrackBuilder>();
        carsManager = Resolve<CarsManager>();
        aiManager = Resolve<CarXAIManager>();
        boostersManager = Resolve<BoostersManager>();
        raceManager = Resolve<RaceManager>();
        checkpointManager = Resolve<CheckpointManager>();
        cutsceneManager = Resolve<CutsceneManager>();
        speedMapCalculator = new SpeedMapCalculator();
        isCarsStarted = true;
    }
    
    private void Shutdown()
    {
        this.levelData = null;
        this.stageMeta = null;

        // playerCar, generalSpeedMap and checkpointManager are not reset here; they go away with
        // the instance when Destroy nulls it.
        trackBuilder = null;
        carsManager = null;
        aiManager = null;
        boostersManager = null;
        raceManager = null;
        this.contextOwner = null;
        cutsceneManager = null;
        
        speedMapCalculator.Clear();
        speedMapCalculator = null;
    }

    private T Resolve<T>() where T : MonoBehaviour
    {
        // FindObjectOfType returns one active loaded object of type T, or null, and searches the
        // whole scene, so here it runs only once per manager, at Create.
        return MonoBehaviour.FindObjectOfType<T>();
    }
}
