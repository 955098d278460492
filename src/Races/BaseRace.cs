/*
 * Shared lifecycle for every race mode. OnInit takes the global RaceGameCtx and sets its option
 * flags, then resolves the model and booster services. It then spawns the player, preloads
 * traffic, spawns rivals and traffic, and finally builds the checkpoint list. OnStart installs the
 * race as the player's control modifier; OnEnd removes it and copies the player's finish time into
 * RaceScores. Cleanup tears down in reverse spawn order: traffic, rivals, then player. Subclasses
 * shape a race through virtual hooks for options, start positions, checkpoints and post-spawn
 * setup, and must implement checkpoint handling.
 */
using System.Collections.Generic;
using PelvaLix.InputControl;
using DB.Globals;
using DB.Meta;
using DB.Meta.SmallSerializables;
using Utils.CustomEvents;
using DynamicModels;

namespace Races
{
	public abstract class BaseRace : ICarControlModifier
	{
		public enum EndRaceReason
		{
			Finish,
			TimeEnd,
			Knockout
		}

		RaceManager m_raceManager = null;
		protected RaceGameCtx m_ctx = null;
		protected DB.BaseModel m_baseModel = null;
		protected BoostersManager m_boosters = null;
		protected DB.Meta.StageMetaMivatro m_stageMeta = null;
		protected StartPositionGenerator m_startPositionGenerator;
		protected PlayerCar m_playerCar = null;

		/// <summary>
		/// Filled by OnInit from CreateCheckPoints, so it is null until OnInit has run.
		/// </summary>
		public List<CheckPointInfo> checkPoints { get; private set; }
		public int totalCheckPointsCount { get; private set; }

		public abstract void OnCheckpointCarReached( RacerCarRaceInfo raceInfo );

		protected BaseRace( RaceManager raceManager, StageMetaMivatro stageMeta )
		{
			m_raceManager = raceManager;
			m_stageMeta = stageMeta;
		}

		public int stageId
		{
			get { return m_stageMeta.id; }
		}

		public RaceManager raceManager
		{
			get { return m_raceManager; }
		}

		public virtual RaceCarControlType endRacePlayerCarControlType
		{
			get { return RaceCarControlType.AsRival; }
		}

		public virtual RaceCarControlType endRaceRivalCarControlType
		{
			get { return RaceCarControlType.BrakeAndTurnOffControl; }
		}

		protected virtual void EndRaceForOneCar( RacerCar racerCar )
		{
			m_raceManager.EndRaceForOneCar( racerCar );
		}

		/// <summary>
		/// The default layout is just a start at distance ratio 0 and a finish at 1, so
		/// totalCheckPointsCount becomes 2.
		/// </summary>
		public virtual List<CheckPointInfo> CreateCheckPoints()
		{
			return new List<CheckPointInfo>()
			{
				new CheckPointInfo()
				{
					distanceRatio = 0f
				},
				new CheckPointInfo()
				{
					distanceRatio = 1f
				},
			};
		}

		public virtual void OnInit( DB.Meta.StageMetaMivatro stageMeta )
		{
			m_ctx = RaceGameCtx.instance;
			// Clears every option, then turns on the mode's options; PoliceMode is set false last,
			// so it stays off even when GetRaceOptions returns All.
			m_ctx.SetFlag( RaceGameCtx.Option.All, false );
			m_ctx.SetFlag( GetRaceOptions(), true );
			m_ctx.SetFlag( RaceGameCtx.Option.PoliceMode, false );

			m_baseModel = DI.DependencyInjector.Resolve<DB.BaseModel>();
			m_boosters = DI.DependencyInjector.Resolve<BoostersManager>();
			m_startPositionGenerator = new StartPositionGenerator( m_ctx.trackBuilder );

			// Spawning must follow the assignments above, since the spawn helpers use m_ctx,
			// m_boosters and m_startPositionGenerator; checkpoints are built only after the cars
			// exist.
			SpawnPlayer();
			PreloadTraffic();
			SpawnRivals();
			SpawnTraffic();

			checkPoints = CreateCheckPoints();
			totalCheckPointsCount = checkPoints.Count;
		}

		public virtual void Cleanup()
		{
			DestroyTraffic();
			DestroyRivals();
			DestroyPlayer();
		}

		public virtual void OnStart()
		{
			// Registers this race so the player's inputs can pass through PlayerCarControlModify;
			// OnEnd unregisters it by passing null.
			PlayerCarControl.SetCarControlModifier( this );
		}

		public virtual void OnEnd()
		{
			PlayerCarControl.SetCarControlModifier( null );

			RacerCarRaceInfo playerCarRaceInfo = raceManager.GetPlayerCarRaceInfo();
			RaceScores raceScores = DynamicModelManager.Get<RaceScores>();
			// RaceScores may be absent and finishTime is nullable, so the time is written only
			// when both exist; an unfinished player leaves timeSpent untouched.
			if ( raceScores != null )
			{
				if ( playerCarRaceInfo.finishTime != null )
					raceScores.raceSummary.timeSpent = playerCarRaceInfo.finishTime.Value;
			}
		}

		public virtual void OnUpdate()
		{
		}

		public virtual void OnFixedUpdate()
		{
		}

		/// <summary>
		/// The default enables every option; subclasses narrow it.
		/// </summary>
		protected virtual RaceGameCtx.Option GetRaceOptions()
		{
			return RaceGameCtx.Option.All;
		}

		protected virtual StartPosition GetPlayerStartPosition()
		{
			return m_startPositionGenerator.GeneratePlayerStartPosition();
		}

		protected virtual StartPosition[] GetRivalsStartPositions()
		{
			// Empty by default, so the base race passes no rival positions to SpawnRivalCars.
			return new StartPosition[0];
		}

		protected virtual void OnSpawnPlayer()
		{
		}

		private int GetRaceCarId()
		{
			var raceSelectedCarId = CarSelection.raceSelectedCarId;
			var carClassAcceptance = m_stageMeta.carClassAcceptance;
			// On a hardcoded-car stage with no selection (-1), the stage's own car is used;
			// otherwise the selection is returned unchanged, so -1 can still come back on other
			// stages.
			if ( carClassAcceptance == DB.Enums.CarClassAcceptance.HardcodedCar && raceSelectedCarId == -1 )
			{
				raceSelectedCarId = m_stageMeta.hardcodedCarId;
			}
			
			return raceSelectedCarId;
		}

		private void SpawnPlayer()
		{
			// Always spawn with default params.
			PlayerCarAdvancedSpawnParams advSpawnParams = null;

			int raceCarId = GetRaceCarId();
			// Police mode is decided by the runtime type of the race, not by a flag.
			bool isPoliceCar = this is PoliceRace;
			m_playerCar = m_ctx.carsManager.SpawnPlayerCar( raceCarId, GetPlayerStartPosition(), advSpawnParams, isPoliceCar );
			m_boosters.ApplyBoostersIfAny();
			// The camera follows the player only if a CameraSwitch instance exists.
			if ( CameraSwitch.instance )
				CameraSwitch.instance.target = m_playerCar.baseCar;

			// Runs last, so overrides can rely on m_playerCar being set and boosters already
			// applied.
			OnSpawnPlayer();
		}

		private void DestroyPlayer()
		{
			if ( CameraSwitch.instance )
				CameraSwitch.instance.target = null;
			
			// Despawning is skipped when carsManager tests false, but SetPlayerCar(null) still
			// runs, so the context always drops its player reference.
			if ( m_ctx.carsManager )
				m_ctx.carsManager.DespawnPlayerCar();

			m_ctx.SetPlayerCar( null );
		}

		private void SpawnRivals()
		{
			m_ctx.carsManager.SpawnRivalCars( m_stageMeta, GetRivalsStartPositions() );
			// After rivals spawn, every racer car the cars manager holds is registered with the
			// RaceManager.
			m_ctx.carsManager.ForRacerCars( (RacerCar racerCar) =>
			{
				m_raceManager.AddRacer( racerCar );
			});
		}

		private void DestroyRivals()
		{
			if ( m_ctx.carsManager )
			{
				// Racers are removed from the RaceManager before the rival cars are despawned.
				m_ctx.carsManager.ForRacerCars( (RacerCar racerCar) =>
				{
					m_raceManager.RemoveRacer( racerCar );
				} );

				m_ctx.carsManager.DespawnAllRivalCars();
			}
		}

		private void PreloadTraffic()
		{
			m_ctx.carsManager.PreloadTraffic();
		}

		private void SpawnTraffic()
		{
			m_ctx.carsManager.SpawnTraffic( m_ctx.levelData, m_stageMeta );
		}

		private void DestroyTraffic()
		{
			if ( m_ctx.carsManager )
				m_ctx.carsManager.ClearTraffic( true );
		}

#region ICarControlModifier
	    public virtual void PlayerCarControlModify( ref IControlScheme controlScheme, ref float steering, ref float acceleration, ref float brake, ref float handbrake, ref bool activateNitro )
	    {
	        // Any brake input cuts nitro; the null check covers a missing control scheme.
	        if ( brake > 0f && controlScheme != null )
	            controlScheme.DeactivateNitro();
	    }
#endregion
	}
}
