/*
 * Holds the game's tunable settings as one object tree. Each group of related values lives in a
 * nested serializable class, and the outer class keeps one instance of each, created by field
 * initializers. The constructor publishes itself through the static instance property, so code
 * reaching GlobalParams.instance sees the most recently constructed object. Fields with an
 * initializer keep that default until other values are assigned; the rest start at zero, false or
 * null. Only two members compute anything: raceMaxSuccessPosition picks a limit from the last race
 * type, and TrickParams.GetInfo picks per-trick settings.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace DB.Globals
{
	public class GlobalParams
	{
		/// <summary>
		/// Set only by the constructor, so it stays null until a GlobalParams exists, and each new
		/// construction replaces the previous value.
		/// </summary>
		public static GlobalParams instance 
		{ 
			get; 
			private set; 
		}

		/// <summary>
		/// Field initializers run before the constructor body, so every group below already exists
		/// when the constructor publishes the instance.
		/// </summary>
		public GeneralParams       general                 = new GeneralParams       ();
		public RatingParams        rating                  = new RatingParams        ();
		public AdsParams           ads                     = new AdsParams           ();
		public SpecialOffersParams specOffers              = new SpecialOffersParams ();
		public CompensatorParams   compensator             = new CompensatorParams   ();
		public PushNotesParams     pushNotes               = new PushNotesParams     ();
		public ScoreParams         finishScores            = new ScoreParams         ();
		public TimeParams          timeParams              = new TimeParams          ();
		public CarParams           car                     = new CarParams           ();
		public TrickParams         tricks                  = new TrickParams         ();
		public FuelParams          fuelParams              = new FuelParams          ();
		public DebugParams         debugParams             = new DebugParams         ();
		public TutorsParams        tutorialParams          = new TutorsParams        ();
		public NitroParams         nitroParams             = new NitroParams         ();
		public NitroZoomParams     nitroZoomParams         = new NitroZoomParams     ();
		public CopsParams          copsParams              = new CopsParams          ();
		public RivalsParams        rivalsParams            = new RivalsParams        ();
		public ResetParams         resetParams             = new ResetParams         ();
		public ExternalPluginsParams externalPluginsParams = new ExternalPluginsParams();
		public Coins               coins                   = new Coins               ();
		public StartPositionsParams startPositionsParams	= new StartPositionsParams();
		public TrafficSpawnParams  trafficSpawnParams		= new TrafficSpawnParams  ();
		public BoxColliderScalingParams  boxScalingParams	= new BoxColliderScalingParams  ();
		public RubberBandingParams rubberBandingParams		= new RubberBandingParams ();
		public GachaParams         gachaParams              = new GachaParams         ();
		public SpecialRacesParams  specialRacesParams       = new SpecialRacesParams  ();
		public PoliceModeParams    policeModeParams         = new PoliceModeParams    ();
		public SteerNoiseParams    steerNoiseParams         = new SteerNoiseParams    ();
		public RaceCountDownParams raceCountDownParams      = new RaceCountDownParams ();
		public SurvivalParams      survivalParams           = new SurvivalParams      ();
		public FreeRaceParams      freeRaceParams           = new FreeRaceParams      ();
		public SalesParams         salesParams              = new SalesParams         ();

		public GlobalParams()
		{
			instance = this;
		}

		[Serializable] public class CoinsTimeReward
		{
			public float maxTime;
			public int   coins;
		}

		[Serializable] public class SpecialOffersParams
		{
			/// <summary>
			/// 8 * 60 = 480 minutes here, and 1 * 60 = 60 minutes for the hide time below; writing
			/// the products keeps the hour counts visible.
			/// </summary>
			public int   bannerRestartTimeMinutes = 8 * 60;
			public int   bannerHideTimeMinutes = 1 * 60;
			public int   timedOfferReturnGlobalTimerDays = 2;			
		}

		[Serializable] public class PushNotesParams
		{
			public bool  useTitles;
			public float timeScale = 1f;
			public int   instantSpecOffersNotesDelaySec = 60;
		}

		[Serializable] public class CompensatorParams
		{
			public bool  enabled   = true;
			/// <summary>
			/// Symmetric default range of -40 to 40 around zero.
			/// </summary>
			public float coeffMinValue = -40;
			public float coeffMaxValue = 40;
			public int   numRestartsEqalsFail = 3;
		}

		[Serializable] public class AdsParams
		{
			/// <summary>
			/// One row of skipFunctionTable, pairing a time value with a cost.
			/// </summary>
			[Serializable] public struct SkipNode
			{
				public int time;
				public int cost;
			}

			public int    admobAthWin             = 1;
			public int    admobBthWin             = 4;
			public int    admobCthWin             = 5;
			public bool   admobResetOnRefuel      = true;
			/// <summary>
			/// Same default value as GeneralParams.monoRaceUnlockStageId.
			/// </summary>
			public int    admobStageIdWithAds     = 500006;
			public float  upgradeSkipTimeSec      = 0;
			public float  deliverySkipTimeSec     = 0;
			public float  goldSkipUpdatePeriod    = 0;
			/// <summary>
			/// 7 * 24 = 168 hours.
			/// </summary>
			public float  noAdsDurationHoursAfterPurchase    = 7*24;
			public bool   admobSkipForVIP         = false;
			/// <summary>
			/// Starts as an empty array rather than null, so code can loop over it or read Length
			/// without a null check; XmlArray makes the XML serializer write it as one element that
			/// wraps its items.
			/// </summary>
			[XmlArray] public SkipNode[] skipFunctionTable = new SkipNode[0];
		}

		[Serializable] public class RatingParams
		{
			public float maxTimeMod = 20.0f;
			public float maxTrafficDensityMod = 0.1f;
			public float rivalRatingDifference = 0.33f;
			public int   minHelpStageDifference = 20;
			public int   rubberTargetCurveModStep = 4;
			public int   rubberTargetCurveMaxMod = 300;
		}

		[Serializable] public class GeneralParams
		{
			/// <summary>
			/// No initializer, so both bounds of this range start at 0.
			/// </summary>
			public int   monoRaceDifficultyRangeMin;
			public int   monoRaceDifficultyRangeMax;
			public bool consaiderLocalVerify = false;
			public bool skipVerifyException = false;
			public int coinsToGoldFactor = 100;
			public int loginToServerPeriod = 10;
			public float carSellCostPercent = 0.4f;
			/// <summary>
			/// 5 * 1000 = 5000.
			/// </summary>
			public int startingCreditsNumber = 5*1000;
			public int startingGoldNumber = 5;
			public float collisionShakeStrength = 2;
			public float collisionShakeDecay = 0.9f;
			public float collisionShakeRandomness = 1;
			public float farmingStageFinishRewardRatio = 0.2f;
			public float stageLoseRewardRatio = 0.1f;
			public float carRadarSwitchOffDistance = 5;
			public float carRadarClampFactor = 0.85f;
			public float carRadarFOVFactor = 2;
			public float carRadarOverlapOffset = 10;
			public int carRadarNearDistance = 25;
			public int carRadarNearDistancePrecision = 5;
			public int carRadarFarDistance = 100;
			public int carRadarFarDistancePrecision = 10;
			public int careerRaceMaxSuccessPosition = 1;
			public int xRaceMaxSuccessPosition = 1;
			public int monoRaceMaxSuccessPosition = 1;
			public float defaultSteeringSensitivity = 2.5f;
			public float defaultSteeringLinearity = 1;
			public float steerFactor = 1;
			public int targetFrameRate = 60;
			public int ownedCarDrawingCompensation = 50000;
			public int mechanicsDefaultCount = 1;
			public float racePointMissDistance = 5;
			public int prizeForRacePoint = 10;
			public int soundFXPriority = 64;
			public int xRaceUnlockStageId = 500011;
			public int monoRaceUnlockStageId = 500006;
			public int randomRaceUnlockStageId = 500004;
			public int survivalRaceUnlockStageId = 500009;

			/// <summary>
			/// Computed rather than stored. Every read checks the static
			/// RaceContextData.lastRaceType, so the result follows whatever race type was set last.
			/// XRace and MonoRace map to their own fields, while RandomRace and any value not
			/// listed fall back to careerRaceMaxSuccessPosition.
			/// </summary>
			public int raceMaxSuccessPosition
			{
				get
				{
					switch (RaceContextData.lastRaceType)
					{
						case DB.Meta.RaceType.XRace:
							return xRaceMaxSuccessPosition;
						case DB.Meta.RaceType.MonoRace:
							return monoRaceMaxSuccessPosition;

						case DB.Meta.RaceType.RandomRace:
						default:
							return careerRaceMaxSuccessPosition;
					}
				}
			}
		}

		[Serializable] public class NitroParams
		{
			public float maxTorque = 0.0f;
			public float revLimiter = 0.0f;
			public float maxClutchTorque = 0.0f;
			public float frictionMultiplier = 0.0f;
			public float spendSpeed = 0.0f;
			public float nitroMax = 0.0f;
			public float recoverySpeed = 10.0f;
			public float baseDriftRewardNitro = 10.0f;
			public float oppositeDriftK = 2.0f;
			public float minimumRatioToActivate = 0.5f;
			public float accelPerSec = 10;
			public int maxComboCount = 5;
		}

		/// <summary>
		/// The external and internal camera settings use matching default values pair by pair.
		/// </summary>
		[Serializable] public class NitroZoomParams
		{
			public float extCamZoomOutSmoothTime = 2;
			public float extCamZoomInSmoothTime = 0.5f;
			public float extCamZoomMax = 2;
			public float extCamShakeStrength = 1;
			public float intCamZoomOutSmoothTime = 2;
			public float intCamZoomInSmoothTime = 0.5f;
			public float intCamZoomMax = 2;
			public float intCamShakeStrength = 1;
		}

		[Serializable] public class ResetParams
		{
			/// <summary>
			/// These first four have no initializer and start at 0.
			/// </summary>
			public float standMaxSpeedKPH;
			public float resetSpeedKPH;
			public float laneMaxDistance;
			public float fallMaxDistance;
			public float backTraverseDistance = 10;
			public float forwardOffset = 10;
			public float standTimeSec          = 2.0f;
			public float upsideDownTimeSec     = 5.0f;
			public float upsideDownShowButtonRatio = 0.4f;
			public float upsideDownAbsoluteAngleForward = 70.0f;
			public float upsideDownAbsoluteAngleSide = 70.0f;
			public float upsideDownMaxAngularMagnitudeForResetTimer = 1.0f;
			public float arsyVersyMinSpeedKPH  = 30f;
			public float arsyVersyMinAngle     = 135.0f;
			public float speedThresholdTestHiKPH = 100f;
			public float speedThresholdTestLoKPH = 40f;
			public float speedThresholdTestTime = 0.3f;
			public float speedThresholdExitTime = 2f;
			public float slowMoveTime = 2f;
			public float slowMoveSpeedKPH = 20;
			public float delaySec = 1.5f;
			public float respawnSuggestionSec = 2.0f;
		}

		[Serializable] public class TimeParams
		{
			/// <summary>
			/// This is an integer, unlike the float timings below, and it defaults to 0.
			/// </summary>
			public int   firstCheckpointTimeBias;
			public float endGameWinTimeSec                = 3.0f;
			public float failedGameTimeSec                = 5.0f;
			public float changeDriftDirTime               = 2.0f;
			public float hurryUpTimeSec                   = 5.0f;
			public float turn360RewardSec                 = 5.0f;
			public float policeBreakAwayRewardSec         = 3.0f;
			public float smallCollisionPenaltySec         = 0.2f;
			public float bigCollisionPenaltySec           = 0.5f;
			public float basePolicePenaltyK               = 1.0f;
			public float eachPolicePenaltyAddK            = 0.1f;
			public float oppositeCollisionPenaltyK        = 2.0f;
			public float collisionNoTricksTime            = 1.0f;
			public float cleanRideTouchInvulnerabilitySec = 1.0f;
		}

		/// <summary>
		/// Each stat has a min and max pair, and in every pair the min default is below the max
		/// default, e.g. minZeroToHundred 2 against maxZeroToHundred 30.
		/// </summary>
		[Serializable] public class CarParams
		{
			public float maxTopSpeed       = 300.0f;
			public float maxZeroToHundred  = 30.0f;
			public float maxHorsePower     = 500.0f;
			public float maxSideAccel      = 10.0f;
			public float minTopSpeed       = 100.0f;
			public float minZeroToHundred  = 2.0f;
			public float minHorsePower     = 100.0f;
			public float minSideAccel      = 0.6f;
			public float standingStartRPMDownScale = 0.9f;
		}

		/// <summary>
		/// These are the per-trick settings handed out by TrickParams.GetInfo. comboRewardMult and
		/// comboRewardMaxMult both default to 2.
		/// </summary>
		[Serializable] public class TrickInfo
		{
			public float minTrickTimeSec    = 0.5f;
			public float baseRewardNitro    = 0.3f;
			public float comboRewardMult    = 2.0f;
			public float comboRewardMaxMult = 2.0f;
			public int   comboStepsMax      = 3;	
		}

		[Serializable] public class TrickParams
		{
			public float sideSensorWidth    = 1.5f;
			public float sideSensorLength   = 5f;
			public float fwdSensorWidth     = 1.5f;
			public float fwdSensorLength    = 2f;
			public float backSensorWidth    = 1.5f;
			public float backSensorLength   = 2f;
			public float minSpeedKPH        = 80.0f;
			public float completedTrickTime = 1.0f;
			public float trickComboTime     = 1.0f;
			public float oppositeTrickK     = 2.0f;
			public float withDriftTrickK    = 2.0f;

			/// <summary>
			/// GetInfo maps the SideClose and SlipStream trick types to these two instances.
			/// </summary>
			public TrickInfo trickSideClose  = new TrickInfo();
			public TrickInfo trickSlipStream = new TrickInfo();

			/// <summary>
			/// For SideClose and SlipStream it returns the stored instance, so changing the result
			/// changes the stored settings. Any other type gets a new object on each call, with the
			/// reward values and minTrickTimeSec set to 0; comboStepsMax keeps its default of 3.
			/// </summary>
			public TrickInfo GetInfo(TrickDetector.TrickType type)
			{
				switch (type)
				{
					case TrickDetector.TrickType.SideClose:
					  return trickSideClose;
					
					case TrickDetector.TrickType.SlipStream:
					  return trickSlipStream;

					default:
					  return new TrickInfo { baseRewardNitro = 0, comboRewardMaxMult = 0, comboRewardMult = 0, minTrickTimeSec = 0 };
				}
			}
		}

		[Serializable] public class FuelParams
		{
			/// <summary>
			/// Only fuelForRace has a non-zero default; the per-mode costs below start at 0.
			/// </summary>
			public int fuelForRace        = 1;
			public int fuelForXRace;
			public int fuelForMonoRace;
			public int fuelForRandomRace;
            public int fuelForFreeRace;
			public int maxAllowedCurFuel  = 400;
			public int initialFuelMaxSize = 10;
            /// <summary>
            /// A const is static and not part of each instance, so field serialization does not
            /// carry it. Its value matches the default of initialFuelMaxSize.
            /// </summary>
            public const int DEFAULT_MAX_FUEL = 10;
            public float restoreFuelMinutes = 10;
		}

		[Serializable] public class ScoreParams
		{
			/// <summary>
			/// The medal times and bonuses have no initializer and start at 0; only the last three
			/// fields have defaults.
			/// </summary>
			public int goldRaceTime;
			public int silverRaceTime;
			public int bronzeRaceTime;
			public int timeBonus;
			public int cleanRideBonus;
			public int overtakesBonus;
			public int driftBonus;
			public int oneSecondReward = 100;
			public int roundRewardUpTo = 10;
			public int roundExpUpTo    = 5;
		}

		[Serializable] public class DebugParams
		{
			/// <summary>
			/// No default, so this string starts as null.
			/// </summary>
			public string skipTutorialsBefore;
			public bool skipTutorials = true;
			public bool tutorsAnimationsOn = true;
		}

		[Serializable] public class TutorsParams
		{
			public int tutorialRaceChainId;
			public int tutorialBuyCarId;
			public float inputSchemeTutorDelay;
			public float inputTutorDelay;
			public float nitroTutorDelay;
			public int boostersUnlockStageId;
			public int vipScoreBonus;
			public int vipPresentHoursNewPlayer = 12;
			public int vipPresentHoursOldPlayer = 24;
		}

		[Serializable] public class BoxColliderScalingParams
		{
			/// <summary>
			/// In both directions the maxSize threshold (20) is smaller than the minSize threshold
			/// (100).
			/// </summary>
			public float maxSizeThresholdDistanceBehind = 20f;
			public float minSizeThresholdDistanceBehind = 100f;
			public float maxSizeThresholdDistanceAhead = 20f;
			public float minSizeThresholdDistanceAhead = 100f;
		}

		[Serializable] public class ExternalPluginsParams
		{
			/// <summary>
			/// All three strings start as null, since this class assigns them nothing.
			/// </summary>
			public string twitterConsumerKey;
			public string twitterConsumerSecret;
			public string amplitudeApiKey;
		}

		[Serializable] public class CopsParams
		{
			public float powerUpMaxTorque = 2.5f;
			public float powerUpMaxTorqueRPM = 2.5f;
			public float powerUpMaxClutchTorque = 2.5f;
			public float powerUpRevLimiter = 2.5f;
			public float powerUpFrictionMultiplier = 1.2f;
			/// <summary>
			/// By default the activation distance (80) is below the deactivation distance (150),
			/// leaving a 70-unit band between them.
			/// </summary>
			public float pursuitActivateDistance = 80.0f;
			public float pursuitDeactivateDistance = 150.0f;
			public float copBlinkersRadius = 100;
			public bool allowFirstRivalAttack = true;

		}

		[Serializable] public class RivalsParams
		{
			/// <summary>
			/// Starts as null when not set.
			/// </summary>
			public string forceRivalsBehaviourModel;
			public float aiCopyRatioMultiplierStep = 0.08f;
			public float aiCopyRatioMultiplierStepMultiplier = 1.05f;
		}

		[Serializable] public class Coins
		{
			public float failRewardPercentage  = 0.2f;
			public float overtakePercentage    = 0.01f;
			public float driftPercentage       = 0.01f;
			public float cleanRidePercentage   = 0.2f;
			public float nitroPercentage       = 0.01f;
		}

		[Serializable] public class StartPositionsParams
		{
			public float playerDistanceFromStart;
			/// <summary>
			/// The three positions are spread evenly across 0 to 1: 0.25, 0.5 and 0.75.
			/// </summary>
			public float leftNormalizedX   = 0.25f;
			public float middleNormalizedX = 0.5f;
			public float rightNormalizedX  = 0.75f;
			public float distanceIncrease = 15;
		}

		[Serializable] public class TrafficSpawnParams
		{
			/// <summary>
			/// Each despawn distance is larger than its spawn distance by default: 400 against 350
			/// ahead, and 100 against 70 behind.
			/// </summary>
			public float frontSpawnDistance = 350;
			public float backSpawnDistance = 70;
			public float frontDespawnDistance = 400;
			public float backDespawnDistance = 100;
			public float startupSpawnMinRadius = 200;
			public int probabilitySpawnOnSameLane = 10;
			public float speedLimitMultiplier = 1;
			public bool useDensityLimit = false;
			public float limitMinDensity = 0f;
			public float limitMaxDensity = 0.2f;
			public bool limitNoramlizeOthers = false;
			/// <summary>
			/// These are percentages per free-lane count; only the two-lane value is non-zero by
			/// default.
			/// </summary>
			public int freeLanes2SpawnPercent = 10;
			public int freeLanes3SpawnPercent = 0;
			public int freeLanes4SpawnPercent = 0;
		}

		[Serializable] public class RubberBandingParams
		{
			/// <summary>
			/// The only field here without an initializer, so it starts at 0, below
			/// throttleFarDistance (70).
			/// </summary>
			public float throttleNearDistance;
			public float prediction                     = 2;
			public bool throttleCorrectionEnabled       = true;
			public bool nitroControlEnabled             = true;
			public float throttleScale                  = 0.5f;
			public float throttleMaxProgress            = 0.8f;
			public float throttleFarDistance            = 70f;
			public float nitroDistanceRangeMin          = 2;
			public float nitroDistanceRangeMax          = 5;
			public float nitroRatioRangeMin             = 0.3f;
			public float nitroRatioRangeMax             = 0.6f;
			public bool availableInPoliceMode           = true;
			public bool availableInDragMode             = false;

			/// <summary>
			/// Builds a new RangeF on every call from the current field values, so changes to the
			/// min or max fields show up in the next result.
			/// </summary>
			public RangeF GetNitroDistanceRange()
			{
				return new RangeF(nitroDistanceRangeMin, nitroDistanceRangeMax);
			}

			/// <summary>
			/// Works the same way for the ratio bounds, which default to 0.3 through 0.6.
			/// </summary>
			public RangeF GetNitroRatioRange()
			{
				return new RangeF(nitroRatioRangeMin, nitroRatioRangeMax);
			}
		}

		[Serializable] public class GachaParams
		{
			public string startingContainer = "container_starting";
		}

		[Serializable] public class SpecialRacesParams
		{
			public int randomRaceSectionStep = 10;
			public float replayRewardRatio = 0.1f;
			public int xRaceAttempts = 3;
			public int xRaceLockTime = 3600;
		}

		[Serializable] public class PoliceModeParams
		{
			/// <summary>
			/// Starts as false.
			/// </summary>
			public bool useOnlyPlayerDamage;
			public int carColorId = 3;
			public float damageScaleEnter = 1.0f;
			public float damageScaleStayContact = 0.05f;
			public float damageStayContactTimeout = 0.1f;
			public float damageScaleNonPlayerContact = 0.1f;
			/// <summary>
			/// Default window of 5 to 25.
			/// </summary>
			public float negotationRangeMinSeconds = 5f;
			public float negotationRangeMaxSeconds = 25f;
			public float effectsGainFactor = 4f;
		}

		[Serializable] public class SteerNoiseParams
		{
			public float minVelocity;
			public float maxVelocity = 500.0f;
			public float durationMax = 2.0f;
			public float strengthMax = 5.0f;
			public float roughnessMax = 2.0f;
		}

		[Serializable] public class RaceCountDownParams
		{
			/// <summary>
			/// No initializer, so the success window defaults to 0 through 0.2.
			/// </summary>
			public float successStartMinTime;
			public float successStartMaxTime = 0.2f;
			public float normalStartMaxTime = 1.2f;
			public float stepTime = 1;
			public float randomStartRangeTime = 2f;
			public float rivalsStartMinDelay = 0.2f;
			public float rivalsStartMaxDelay = 0.4f;
			public float playerFalseStartDelay = 0.5f;
		}

		[Serializable] public class SurvivalParams
		{
			public int stageRewardVIP = 1;
			public int chapterRewardVIP = 2;
		}

		[Serializable] public class FreeRaceParams
		{
			public float farmingRewardRatio = 0.1f;
			public float endRaceDelay = 3f;
			public float brakeWithoutFuel = 0.5f;
			public bool ghostRecordingEnabled = true;
			public float coinsPercentage = 0.2f;
			public int secondsForBuying = 10;
		}

		[Serializable] public class SalesParams
		{
			/// <summary>
			/// 24 * 60 * 60 = 86400, the number of seconds in a day.
			/// </summary>
			public int carPartsPackOfferTime = 24*60*60;
			public int carPartsPackDiscountPercent = 55;

			/// <summary>
			/// Each pack's rating bounds span 10 points: 45 to 55 and 96 to 106.
			/// </summary>
			public int carPartsPack3RatingMin = 45;
			public int carPartsPack3RatingMax = 55;
			public int carPartsPack4RatingMin = 96;
			public int carPartsPack4RatingMax = 106;

		}
	}
}
