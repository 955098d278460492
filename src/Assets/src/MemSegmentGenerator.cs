/*
 * Builds and caches runtime variants of track segment prefabs. Each variant starts as a clone of a
 * season's source segment, whose meshes, colliders, splines, connect point and gizmos are then
 * deformed for tilt, mirroring, vertical raise and turn. FindPrefab is the entry point: it returns
 * a cached variant keyed by name, type, mirror and tilt, or builds one by cloning the enabled
 * source segment, copying meshes, running the generator steps in a fixed order (tilt, mirror,
 * raise, turn), recalculating bounds and generating shared sub-prefabs. Every clone is parented
 * under the root object that Init creates, and Init also stores the radii and segment list, so it
 * must run before FindPrefab. Shared sub-prefabs go through the same steps via overloads that take
 * a null TrackItem, which skips item fields, the connect point and splines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MemSegmentGenerator : MonoBehaviour, ITrackItemProvider
{
	/// <summary>
	/// Cache entry for one generated segment; FindPrefab matches name, type, mirror and tiltAngle
	/// against these fields and returns prefab on a hit.
	/// </summary>
	class SegmentGenerationInfo
	{
		public String name;
		public LevelData.SegmentType type;
		public LevelData.MirrorType mirror;
		public int tiltAngle;
		public TrackItem prefab;
	}

	/// <summary>
	/// Cache entry for one generated shared object, matched in GetSharedPrefab by the source prefab
	/// plus type, mirror and tiltAngle.
	/// </summary>
	class SharedGenerationInfo
	{
		public GameObject sourcePrefab;
		public LevelData.SegmentType type;
		public LevelData.MirrorType mirror;
		public int tiltAngle;
		public TrackItemSharedObject prefab;
	}

	TrackSegmentList m_segmentList;
	/// <summary>
	/// Loaded once, on the first FindPrefab call, and kept afterwards, so later names are looked up
	/// only in that season.
	/// </summary>
	SeasonSegmentList m_currentSeason;
	/// <summary>
	/// Searched linearly on every FindPrefab call; 16 is only the initial capacity.
	/// </summary>
	List<SegmentGenerationInfo> m_generatedItems = new List<SegmentGenerationInfo>(16);
	List<SharedGenerationInfo> m_sharedItems = new List<SharedGenerationInfo>(16);
	/// <summary>
	/// Turn radii used by GenerateTurn for Turn1, Turn2 and Turn3 when the segment type is not a
	/// fixed-turn curve.
	/// </summary>
	float m_angle1Radius, m_angle2Radius, m_angle3Radius;
	/// <summary>
	/// Vertical radii picked by GenerateRaise: the first for U1/D1, the second for U2/D2.
	/// </summary>
	float m_verticalRadius, m_verticalRadius2;
	DB.Meta.SmallSerializables.AdvancedTrackSegmentsParams m_advParams;
	/// <summary>
	/// Parent of every generated clone, both segments and shared objects.
	/// </summary>
	GameObject m_root;

	public void Init(float angle1, float angle2, float angle3, float vertical, float vertical2, DB.Meta.SmallSerializables.AdvancedTrackSegmentsParams advParams)
	{
		m_angle1Radius = angle1;
		m_angle2Radius = angle2;
		m_angle3Radius = angle3;
		m_verticalRadius = vertical;
		m_verticalRadius2 = vertical2;
		m_advParams = advParams;
		m_segmentList = DI.DependencyInjector.Resolve<TrackSegmentList>();
		// Each Init call creates a new root object; items generated earlier stay under the
		// previous root.
		m_root = new GameObject("_GeneratedRootCache");
	}

	/// <summary>
	/// Geometry changes, and so copied meshes, are needed when any of turn, raise or tilt applies,
	/// or when the type is not below Advanced in enum order. Mirroring alone does not force a copy.
	/// </summary>
	static bool IsNeedCopyMeshes(TrackItem.TurnAngle angle, TrackItem.RaiseAngle raise, int tiltAngle, LevelData.SegmentType segmentType)
	{
		return angle != TrackItem.TurnAngle.None || raise != TrackItem.RaiseAngle.None || tiltAngle != 0 || !(segmentType < LevelData.SegmentType.Advanced);
	}

	public TrackItem FindPrefab(String name, LevelData.SegmentType type, LevelData.MirrorType mirror, int tiltAngle)
	{
		// Cache hit: returns the previously generated object without any mesh work.
		int count = m_generatedItems.Count;
		for (int i = 0; i < count; i++)
		{
			SegmentGenerationInfo g = m_generatedItems[i];
			if (g.name == name && g.type == type && g.mirror == mirror && g.tiltAngle == tiltAngle)
			{
				return g.prefab;
			}
		}

		if (m_currentSeason == null)
		{
			// The season is resolved from the first requested prefab name; later calls reuse it
			// even for other names.
			m_currentSeason = m_segmentList.LoadSeasonByPrefab(name);
		}
		TrackItemGenParams srcItem = null;
		if (m_currentSeason != null)
		{
			// Takes the first non-null, enabled segment whose name matches; disabled entries with
			// the same name are passed over.
			for (int i = 0, len = m_currentSeason.segments.Length; i < len; i++)
			{
				if (m_currentSeason.segments[i] != null && m_currentSeason.segments[i].name == name && m_currentSeason.segments[i].isEnabled)
				{
					srcItem = m_currentSeason.segments[i];
					break;
				}
			}
		}

		if (srcItem == null)
		{
			// Failures are not cached, so the same lookup and error repeat on every later call
			// with this name.
			Trace.LogError("Source item not found or not enabled: " + name);
			return null;
		}

		// The clone is activated before components are gathered, since GetComponentsInChildren
		// without includeInactive skips inactive objects.
		GameObject newTrackObj = Instantiate(srcItem.gameObject);
		m_root.AddChildResetPRS(newTrackObj);
		newTrackObj.SetActive(true);
		var newItem = newTrackObj.AddComponent<TrackItem>();
		newItem.CreateFromGenParams();
		newItem.segmentType = type;

		newItem.mirrorType = mirror;
		// The clone is named from the four key values (name_type_mirror_tilt), so variants of one
		// source are distinguishable in the hierarchy.
		newTrackObj.name = name + "_" + type + "_" + mirror + "_" + tiltAngle;

		// The entry is only added to the cache after generation finishes, so a failure before then
		// leaves no cache entry.
		SegmentGenerationInfo genInfo = new SegmentGenerationInfo() { name = name, mirror = mirror, type = type, tiltAngle = tiltAngle, prefab = newItem};

		bool mirrorX = false;
		bool mirrorZ = false;
		LevelData.MirrorTypeToValues(mirror, out mirrorX, out mirrorZ);


		TrackItem.TurnAngle turnAngle;
		TrackItem.TurnDirection direction;
		TrackItem.RaiseAngle raiseAngle;
		LevelData.SegmentTypeToValues(type, out turnAngle, out direction, out raiseAngle);

		bool copyMeshes = IsNeedCopyMeshes(turnAngle, raiseAngle, tiltAngle, type);
		// Always true, so when no full copy is needed the tree variant meshes are still instanced
		// before the trees are sorted.
		bool copyTreeMeshes = true;
		MeshFilter[] mfs = copyMeshes ? newTrackObj.GetComponentsInChildren<MeshFilter>() : null;
		MeshCollider[] cms = copyMeshes ? newTrackObj.GetComponentsInChildren<MeshCollider>() : null;
		TrackItemGenParams trackItemGenParams = newItem.trackItemGenParams;

		if (copyMeshes)
		{
			for (int i = 0, len = mfs.Length; i < len; i++)
			{
				MeshFilter mf = mfs[i];
				if (mf.sharedMesh == null)
				{
					Trace.LogError("mesh is null: " + mf.gameObject.GetFullPath());
					continue;
				}
				// Each mesh is instanced before being edited, so the deformations below change the
				// copy and not the mesh shared with the source segment. Colliders use sharedMesh
				// because that is the mesh MeshCollider exposes.
				Mesh myMesh = Instantiate(mf.sharedMesh);
				mf.mesh = myMesh;
			}
			for (int i = 0, len = cms.Length; i < len; i++)
			{
				MeshCollider mc = cms[i];
				if (mc.sharedMesh == null)
				{
					Trace.LogError("collider mesh is null: " + mc.gameObject.GetFullPath());
					continue;
				}
				Mesh myMesh = Instantiate(mc.sharedMesh);
				mc.sharedMesh = myMesh;
			}
		}
		else if (copyTreeMeshes)
		{
			// clone only tree meshes
			foreach (MeshRenderer vr in trackItemGenParams.treeVariants)
			{
				if (vr == null)
				{
					continue;
				}

				// Only filters under tree variants are instanced here; other meshes keep pointing
				// at the source assets.
				MeshFilter[] mfs2 = vr.GetComponentsInChildren<MeshFilter>();
				foreach (MeshFilter mf in mfs2)
				{
					if (mf.sharedMesh == null)
					{
						Trace.LogError("mesh is null: " + mf.gameObject.GetFullPath());
						continue;
					}
					Mesh myMesh = Instantiate(mf.sharedMesh);
					mf.mesh = myMesh;
				}
			}
		}

        // Grab metrics... need them for last generator step
		var metrics = newItem.GetTrackMetrics();
		// Both values are taken before any generator step, so shared objects are bent using the
		// segment's undeformed length. Example: a connect point 20 units ahead of the root in z
		// gives maxLen 20.
		float maxLen = (newItem.connectPoint.position - newItem.gameObject.transform.position).z;

		// The order matters: mirror reads the connect point after tilt, and raise and turn re-read
		// metrics from the partly deformed item.
		GenerateTilt(genInfo, tiltAngle, mirrorX, mirrorZ);
		GenerateMirrored(genInfo, mirrorX, mirrorZ);
		GenerateRaise(type, genInfo, raiseAngle);
		GenerateTurn(type, genInfo, turnAngle, direction, m_advParams);

		// Sort trees and finalize mesh (tree meshes are cloned only)

		foreach (MeshRenderer vr in trackItemGenParams.treeVariants)
		{
			if (vr == null)
			{
				continue;
			}

			MeshFilter[] treeFilters = vr.GetComponentsInChildren<MeshFilter>();
			// Sorting runs after all deformations so it sees the final tree geometry.
			SegmentTreeSorter.SortMeshForSegment(newItem, vr.gameObject, treeFilters);
			// recalculate bounds
			if (!copyMeshes && copyTreeMeshes)
			{
				for (int i = 0, len = treeFilters.Length; i < len; i++)
				{
					MeshFilter mf = treeFilters[i];
					if (mf.sharedMesh == null)
					{
						continue;
					}
					// mf.mesh is the instance created earlier in the tree-only path, so no new
					// copy is made here.
					SafeRecalculateBounds(mf.mesh);
					// UploadMeshData(true) marks the mesh no longer readable, so it has to come
					// after every vertex edit and bounds recalculation; later bend or tilt calls
					// skip such meshes.
					mf.mesh.UploadMeshData(true);
				}
			}
		}

		if (copyMeshes)
		{
			for (int i = 0, len = mfs.Length; i < len; i++)
			{
				MeshFilter mf = mfs[i];
				// Bounds must be recalculated because the bent vertices can extend well past the
				// source mesh's bounds.
				SafeRecalculateBounds(mf.sharedMesh);
				if (copyMeshes)
				{
					mf.mesh.UploadMeshData(true);
				}
			}
			for (int i = 0, len = cms.Length; i < len; i++)
			{
				MeshCollider mc = cms[i];
				SafeRecalculateBounds(mc.sharedMesh);
			}
		}

		// Shared prefabs are generated with the metrics and maxLen captured before the segment was
		// deformed.
		if (trackItemGenParams.sharedPrefabs != null)
		{
			foreach (GameObject srcPrefab in trackItemGenParams.sharedPrefabs)
			{
				CheckOrGenerateSharedItem(metrics, maxLen, type, mirror, tiltAngle, srcPrefab);
			}
		}

		newItem.OnGenerationFinished();
		// The finished template is kept inactive under the cache root; FindPrefab only hands out
		// the reference.
		newTrackObj.SetActive(false);
		// Only now does the entry become visible to later FindPrefab calls.
		m_generatedItems.Add(genInfo);
		TexturePreloader.PreloadObject(newTrackObj);
		ttGizmoRef[] tgs = newTrackObj.GetComponentsInChildren<ttGizmoRef>();
		for (int i = 0, len = tgs.Length; i < len; i++)
		{
			tgs[i].PreloadObject();
		}

		return genInfo.prefab;
	}

	/// <summary>
	/// Skips null meshes and meshes that are no longer readable, such as those already uploaded
	/// with UploadMeshData(true).
	/// </summary>
	static void SafeRecalculateBounds(Mesh mesh)
	{
		if(mesh == null || !mesh.isReadable )
			return;

		mesh.RecalculateBounds();
	}

	/// <summary>
	/// Linear search; returns null when no entry matches all four keys.
	/// </summary>
	public TrackItemSharedObject GetSharedPrefab(LevelData.SegmentType type, LevelData.MirrorType mirror, int tiltAngle, GameObject srcItemPrefab)
	{
		foreach (SharedGenerationInfo g in m_sharedItems)
		{
			if (g.sourcePrefab == srcItemPrefab && type == g.type && mirror == g.mirror && tiltAngle == g.tiltAngle)
			{
				return g.prefab;
			}
		}
		return null;
	}

	/// <summary>
	/// Generates at most one shared object per source prefab, type, mirror and tilt combination; a
	/// null source or an existing entry makes this a no-op.
	/// </summary>
	void CheckOrGenerateSharedItem(TrackSegmentMetrics metrics, float maxLen, LevelData.SegmentType type, LevelData.MirrorType mirror, int tiltAngle, GameObject srcItemPrefab)
	{
		if (srcItemPrefab == null)
		{
			// no such prefab
			return;
		}

		if (GetSharedPrefab(type, mirror, tiltAngle, srcItemPrefab) != null)
		{
			// already generated
			return;
		}

		// generate new shared

		SharedGenerationInfo genInfo = new SharedGenerationInfo() { mirror = mirror, type = type, sourcePrefab = srcItemPrefab, tiltAngle = tiltAngle};
		GameObject newTrackObj = Instantiate(srcItemPrefab);
		m_root.AddChildResetPRS(newTrackObj);
		// Uses this component's object name as the prefix; the final name, based on the source
		// prefab, is set after generation.
		newTrackObj.name = name + "_" + type + "_" + mirror + "_" + tiltAngle;

		// A straight, unmirrored, untilted variant needs no geometry, so the clone stays inactive
		// and is used as is.
		if (type == LevelData.SegmentType.Direct && mirror == LevelData.MirrorType.None && tiltAngle == 0)
		{
			// no need to generate meshes and all stuff. simple copy
			newTrackObj.SetActive(false);
			var copyItem = newTrackObj.AddComponent<TrackItemSharedObject>();
			copyItem.mirror = mirror;
			copyItem.type = type;
			copyItem.sourcePrefab = srcItemPrefab;
			copyItem.tiltAngle = tiltAngle;
			genInfo.prefab = copyItem;
		}
		else
		{
			// do need some transformations/duplication was applied
			// we need to duplicate mesh(es) and generate them

			newTrackObj.SetActive(true);

			{
				bool mirrorX = false;
				bool mirrorZ = false;
				LevelData.MirrorTypeToValues(mirror, out mirrorX, out mirrorZ);


				TrackItem.TurnAngle turnAngle;
				TrackItem.TurnDirection direction;
				TrackItem.RaiseAngle raiseAngle;

				LevelData.SegmentTypeToValues(type, out turnAngle, out direction, out raiseAngle);

				bool copyMeshes = IsNeedCopyMeshes(turnAngle, raiseAngle, tiltAngle, type);
				MeshFilter[] mfs = copyMeshes ? newTrackObj.GetComponentsInChildren<MeshFilter>() : null;
				MeshCollider[] cms = copyMeshes ? newTrackObj.GetComponentsInChildren<MeshCollider>() : null;

				if (copyMeshes)
				{
					for (int i = 0, len = mfs.Length; i < len; i++)
					{
						MeshFilter mf = mfs[i];
						if (mf.sharedMesh == null)
						{
							Trace.LogError("mesh is null: " + mf.gameObject.GetFullPath());
							continue;
						}
						Mesh myMesh = Instantiate(mf.sharedMesh);
						mf.mesh = myMesh;
					}
					for (int i = 0, len = cms.Length; i < len; i++)
					{
						MeshCollider mc = cms[i];
						if (mc.sharedMesh == null)
						{
							Trace.LogError("collider mesh is null: " + mc.gameObject.GetFullPath());
							continue;
						}
						Mesh myMesh = Instantiate(mc.sharedMesh);
						mc.sharedMesh = myMesh;
					}
				}

				// A null TrackItem makes each step skip item fields, the connect point and
				// splines. Tilt uses maxLen as the segment length here, not a spline length.
				GenerateTilt(null, newTrackObj, maxLen, tiltAngle, mirrorX, mirrorZ);
				GenerateMirrored(null, newTrackObj, maxLen, mirrorX, mirrorZ);
				GenerateRaise(type, null, newTrackObj, metrics, raiseAngle);
				// Metrics belong to the owning segment, so the shared object bends along the same
				// curve as the track it accompanies.
				GenerateTurn(type, null, newTrackObj, metrics, m_advParams, turnAngle, direction);

				if (copyMeshes)
				{
					for (int i = 0, len = mfs.Length; i < len; i++)
					{
						MeshFilter mf = mfs[i];
						SafeRecalculateBounds(mf.mesh);
						if (copyMeshes)
						{
							mf.mesh.UploadMeshData(true);
						}
					}
					for (int i = 0, len = cms.Length; i < len; i++)
					{
						MeshCollider mc = cms[i];
						SafeRecalculateBounds(mc.sharedMesh);
					}
				}
			}

			// Deactivated before the TrackItemSharedObject is added, matching the plain-copy
			// branch.
			newTrackObj.SetActive(false);
			var copyItem = newTrackObj.AddComponent<TrackItemSharedObject>();
			copyItem.mirror = mirror;
			copyItem.type = type;
			copyItem.tiltAngle = tiltAngle;
			copyItem.sourcePrefab = srcItemPrefab;
			genInfo.prefab = copyItem;

		}
		// Component.name renames the clone's GameObject, replacing the name given right after
		// instantiation.
		genInfo.prefab.name = srcItemPrefab.name + "_" + type + "_" + mirror + "_" + tiltAngle;
		m_sharedItems.Add(genInfo);
		TexturePreloader.PreloadObject(newTrackObj);
		ttGizmoRef[] tgs = newTrackObj.GetComponentsInChildren<ttGizmoRef>();
		for (int i2 = 0, len2 = tgs.Length; i2 < len2; i2++)
		{
			tgs[i2].PreloadObject();
		}
	}

	/// <summary>
	/// Uses the track spline's length as the tilt length, so the full tilt is reached where that
	/// length ends.
	/// </summary>
	void GenerateTilt(SegmentGenerationInfo item, int tiltAngle, bool mirrorX, bool mirrorZ)
	{
		if (tiltAngle == 0)
		{
			return;
		}

		TrackItem trackItem = item.prefab;
		GameObject trackObj = item.prefab.gameObject;

		float trackLength = trackItem.trackSpline.length;

		GenerateTilt(trackItem, trackObj, trackLength, tiltAngle, mirrorX, mirrorZ);
	}

	/// <summary>
	/// Any exception is logged and swallowed, so the object can be left partly tilted.
	/// </summary>
	void GenerateTilt(TrackItem trackItem, GameObject trackObj, float trackLength, int tiltAngle, bool mirrorX, bool mirrorZ)
	{
		if (tiltAngle == 0)
		{
			return;
		}

		try
		{
			if (trackItem != null)
			{
				trackItem.tiltAngle = tiltAngle;
			}

			var filters = trackObj.GetComponentsInChildren<MeshFilter>();
			// A Z-mirrored segment gets its tilt ramp reversed, growing from the far end back
			// towards the start.
			bool reverseTile = mirrorZ;
			foreach (var mf in filters)
			{
				TiltMesh(trackObj, mf.gameObject, mf.mesh, trackLength, tiltAngle, reverseTile);
			}

			var colliders = trackObj.GetComponentsInChildren<MeshCollider>();
			foreach (var mc in colliders)
			{
				TiltMesh(trackObj, mc.gameObject, mc.sharedMesh, trackLength, tiltAngle, reverseTile);
			}

			if (trackItem != null)
			{
				TrackSpline[] splines = trackObj.GetComponentsInChildren<TrackSpline>();
				// The connect point is never tilted in reverse; its sign is flipped instead, so a
				// mirrored segment still ends with the correct roll.
				TiltWorldPoint(trackObj, trackItem.connectPoint, trackLength, (mirrorZ ? -tiltAngle : tiltAngle), false);
				foreach (TrackSpline spline in splines)
				{
					TiltSpline(trackObj, spline, trackLength, tiltAngle, reverseTile);
				}
			}

			var gizmos = trackObj.GetComponentsInChildren<ttGizmoRef>();
			foreach (var gizmo in gizmos)
			{
				TiltWorldPoint(trackObj, gizmo.transform, trackLength, tiltAngle, reverseTile);
			}
		}
		catch (Exception e)
		{
			Trace.LogException(e);
		}
	}

	/// <summary>
	/// Metrics are read from the item as it is after tilt, mirror and raise.
	/// </summary>
	void GenerateTurn(LevelData.SegmentType type, SegmentGenerationInfo item, TrackItem.TurnAngle turnAngle, TrackItem.TurnDirection direction, DB.Meta.SmallSerializables.AdvancedTrackSegmentsParams advParams)
	{
		if (turnAngle == TrackItem.TurnAngle.None)
		{
			return;
		}

		TrackItem trackItem = item.prefab;
		GameObject trackObj = item.prefab.gameObject;
		var metrics = trackItem.GetTrackMetrics();

		GenerateTurn(type, trackItem, trackObj, metrics, advParams, turnAngle, direction);
	}

	void GenerateTurn(LevelData.SegmentType type, TrackItem trackItem, GameObject trackObj, TrackSegmentMetrics metrics, DB.Meta.SmallSerializables.AdvancedTrackSegmentsParams advParams, TrackItem.TurnAngle turnAngle, TrackItem.TurnDirection direction)
	{
		if (turnAngle == TrackItem.TurnAngle.None)
		{
			return;
		}

		try
		{
			float turnRadius = 0;
			float raiseAngle = 0f;
			float turnAngleDeg = 0;

			// Fixed-turn types take their end angle from the curve itself, evaluated at the end
			// (1f), instead of computing it from a radius.
			if (Curves.CurvesFactory.IsFixedTurnCurve(type))
			{
				Curves.ICurveFn curve = Curves.CurvesFactory.CreateCurve(type, metrics, advParams, 1f, 1f);
				turnAngleDeg = curve.GetConnectionAngleXZ(1f);
				turnRadius = -Curves.CurvesTransformHelper.AvgCurvatureRadius(metrics.length);
			}
			else
			{
				switch (turnAngle)
				{
					case TrackItem.TurnAngle.Turn1:
						turnRadius = m_angle1Radius;
						break;
					case TrackItem.TurnAngle.Turn2:
						turnRadius = m_angle2Radius;
						break;
					case TrackItem.TurnAngle.Turn3:
						turnRadius = m_angle3Radius;
						break;
					case TrackItem.TurnAngle.TurnA1:
						turnRadius = m_advParams.turn1Radius;
						raiseAngle = m_advParams.raise1AngleDeg;
						break;
					case TrackItem.TurnAngle.TurnA2:
						turnRadius = m_advParams.turn2Radius;
						raiseAngle = m_advParams.raise2AngleDeg;
						break;
					case TrackItem.TurnAngle.TurnA3:
						turnRadius = m_advParams.turn3Radius;
						raiseAngle = m_advParams.raise3AngleDeg;
						break;
					default:
						throw new Exception("Unknown radius: " + turnRadius);
				}
				// The end angle is the arc angle for the segment length over the radius. Example:
				// length 10, radius 20 gives atan2(10, 20) ≈ 26.57°.
				turnAngleDeg = Mathf.Atan2(metrics.length, turnRadius) * Mathf.Rad2Deg;
			}

			// Left negates the radius and Right negates the angle; None zeroes the angle, so only
			// a raise angle can still bend the geometry.
			switch (direction)
			{
				case TrackItem.TurnDirection.Left:
					turnRadius = -turnRadius;
					break;
				case TrackItem.TurnDirection.Right:
					turnAngleDeg = -turnAngleDeg;
					break;
				case TrackItem.TurnDirection.None:
					turnAngleDeg = 0;
					break;
			}

			// The computed values are stored on the item so runtime code sees the same radius and
			// angle that shaped the mesh.
			if (trackItem != null)
			{
				trackItem.turnRadius = turnRadius;
				trackItem.turnRadiusInv = 1f / turnRadius;
				trackItem.angle = turnAngle;
				trackItem.direction = direction;
				trackItem.turnAngleDeg = turnAngleDeg;
			}

			var filters = trackObj.GetComponentsInChildren<MeshFilter>();
			foreach (var mf in filters)
			{
				// mf.mesh is the copied instance; colliders below are edited through sharedMesh,
				// which was replaced with a copy in FindPrefab.
				BendMesh(type, trackObj, mf.gameObject, mf.mesh, metrics, advParams, turnAngleDeg, raiseAngle);
			}

			var colliders = trackObj.GetComponentsInChildren<MeshCollider>();
			foreach (var mc in colliders)
			{
				BendMesh(type, trackObj, mc.gameObject, mc.sharedMesh, metrics, advParams, turnAngleDeg, raiseAngle);
			}

			if (trackItem != null)
			{
				TrackSpline[] splines = trackObj.GetComponentsInChildren<TrackSpline>();
				// The connect point is bent like the geometry and rotated by the full turn angle,
				// so the next segment lines up with the bent end.
				BendWorldPoint(type, trackObj, trackItem.connectPoint, metrics, advParams, turnAngleDeg, raiseAngle);
				foreach (TrackSpline spline in splines)
				{
					BendSpline(type, trackObj, spline, metrics, advParams, turnAngleDeg, raiseAngle);
				}
			}

			var gizmos = trackObj.GetComponentsInChildren<ttGizmoRef>();
			foreach (var gizmo in gizmos)
			{
				BendWorldPoint(type, trackObj, gizmo.transform, metrics, advParams, turnAngleDeg, raiseAngle);
			}
		}
		catch (Exception e)
		{
			Trace.LogException(e);
		}
	}

	/// <summary>
	/// Metrics come from the item after tilt and mirror have been applied.
	/// </summary>
	void GenerateRaise(LevelData.SegmentType type, SegmentGenerationInfo item, TrackItem.RaiseAngle raise)
	{
		if (raise == TrackItem.RaiseAngle.None)
		{
			return;
		}

		TrackItem trackItem = item.prefab;
		GameObject trackObj = item.prefab.gameObject;
		var metrics = trackItem.GetTrackMetrics();

		GenerateRaise(type, trackItem, trackObj, metrics, raise);
	}

	void GenerateRaise(LevelData.SegmentType type, TrackItem trackItem, GameObject trackObj, TrackSegmentMetrics metrics, TrackItem.RaiseAngle raise)
	{
		if (raise == TrackItem.RaiseAngle.None)
		{
			return;
		}

		// RaiseA1, RaiseA2 and RaiseA3 leave the object untouched in this step.
		if (raise == TrackItem.RaiseAngle.RaiseA1)
		{
			return;
		}

		if (raise == TrackItem.RaiseAngle.RaiseA2)
		{
			return;
		}

		if (raise == TrackItem.RaiseAngle.RaiseA3)
		{
			return;
		}

		try
		{
			// A raised segment is stored as straight: turn angle and direction are cleared on the
			// item.
			if (trackItem != null)
			{
				trackItem.angle = TrackItem.TurnAngle.None;
				trackItem.direction = TrackItem.TurnDirection.None;
				trackItem.raise = raise;
			}

			// Types other than U1, D1, U2 and D2 leave the radius at 0, which makes atan2 return
			// 90° for any positive length.
			float verticalRadius = 0;
			switch (type)
			{
				case LevelData.SegmentType.U1:
				case LevelData.SegmentType.D1:
					verticalRadius = m_verticalRadius;
					break;
				case LevelData.SegmentType.U2:
				case LevelData.SegmentType.D2:
					verticalRadius = m_verticalRadius2;
					break;
			}

			// Example: length 10 with vertical radius 40 gives atan2(10, 40) ≈ 14.04°; a Lower
			// raise negates it.
			float angle = Mathf.Atan2(metrics.length, verticalRadius) * Mathf.Rad2Deg;
			switch (raise)
			{
				case TrackItem.RaiseAngle.Raise1:
				case TrackItem.RaiseAngle.Raise2:
					break;
				case TrackItem.RaiseAngle.Lower1:
				case TrackItem.RaiseAngle.Lower2:
					angle = -angle;
					break;
				default:
					throw new Exception("Unknown angle: " + raise);
			}

			if (angle == 0)
			{
				return;
			}

			var filters = trackObj.GetComponentsInChildren<MeshFilter>();
			foreach (var mf in filters)
			{
				// A zero XZ angle makes BendMesh take the pure vertical branch through
				// TransformUP.
				BendMesh(type, trackObj, mf.gameObject, mf.mesh, metrics, m_advParams, 0, angle);
			}

			var colliders = trackObj.GetComponentsInChildren<MeshCollider>();
			foreach (var mc in colliders)
			{
				BendMesh(type, trackObj, mc.gameObject, mc.sharedMesh, metrics, m_advParams, 0, angle);
			}

			if (trackItem != null)
			{
				TrackSpline[] splines = trackObj.GetComponentsInChildren<TrackSpline>();
				BendWorldPoint(type, trackObj, trackItem.connectPoint, metrics, m_advParams, 0, angle);
				foreach (TrackSpline spline in splines)
				{
					BendSpline(type, trackObj, spline, metrics, m_advParams, 0, angle);
				}
			}

			var gizmos = trackObj.GetComponentsInChildren<ttGizmoRef>();
			foreach (var gizmo in gizmos)
			{
				BendWorldPoint(type, trackObj, gizmo.transform, metrics, m_advParams, 0, angle);
			}
		}
		catch (Exception e)
		{
			Trace.LogException(e);
		}
	}

	/// <summary>
	/// Acts only when both flags are set; mirroring on a single axis returns without changes.
	/// </summary>
	void GenerateMirrored(SegmentGenerationInfo item, bool mirrorX, bool mirrorZ)
	{
		if (!mirrorX || !mirrorZ)
		{
			return;
		}

		var trackItem = item.prefab;
		var trackObj = trackItem.gameObject;
		// Measured after tilt, so maxLen reflects the tilted connect point.
		float maxLen = (trackItem.connectPoint.position - trackObj.transform.position).z;

		GenerateMirrored(trackItem, trackObj, maxLen, mirrorX, mirrorZ);
	}

	void GenerateMirrored(TrackItem trackItem, GameObject trackObj, float maxLen, bool mirrorX, bool mirrorZ)
	{
		if (!mirrorX || !mirrorZ)
		{
			return;
		}

		try
		{
			if (trackItem != null)
			{
				trackItem.mirrorX = mirrorX;
				trackItem.mirrorZ = mirrorZ;
			}

			Vector3 trackPos = trackObj.transform.position;

			if (trackItem != null)
			{
				Vector3 p = trackItem.connectPoint.localPosition;
				// The negated x is kept to shift the child splines below by the same amount.
				float newPx = -p.x;
				p.x = -p.x;
				trackItem.connectPoint.localPosition = p;

				TrackSpline[] splines = trackObj.GetComponentsInChildren<TrackSpline>();
				foreach (TrackSpline spline in splines)
				{
					// Every spline under the object is flipped in x and in z around maxLen.
					spline.FlipX();
					spline.FlipZ(maxLen);
					bool isLane = spline.GetComponent<TrackLane>() != null;
					if (!isLane)
					{
						// just reverse for direct non animated splines
						spline.Reverse();
					}
				}

				// After the flip, forward and inverse borders trade places, so their point arrays
				// are exchanged to keep each name on the matching side.
				SwapPoints(trackItem.fwdLeftBorder, trackItem.invRightBorder);
				SwapPoints(trackItem.fwdRightBorder, trackItem.invLeftBorder);

				// Lane pairs that are missing or lack a TrackSpline are skipped by the helper.
				SwapPoints(trackObj, "lane_f_1", "lane_r_1");
				SwapPoints(trackObj, "lane_f_2", "lane_r_2");
				SwapPoints(trackObj, "lane_f_3", "lane_r_3");
				SwapPoints(trackObj, "lane_f_4", "lane_r_4");

				// Only direct children are handled. A child spline is shifted in x, while any
				// other child is reflected about the segment middle and turned 180°. Example: with
				// maxLen 20, a child at (2, 0, 5) from the root moves to (-2, 0, 15).
				for (int i = 0; i < trackObj.transform.childCount; i++)
				{
					var childTr = trackObj.transform.GetChild(i);
					var childGo = childTr;
					// childGo is a Transform, compared directly with the connect point transform,
					// which was already mirrored above.
					if (childGo == trackItem.connectPoint)
					{
						continue;
					}
					var spline = childGo.GetComponent<TrackSpline>();
					if (spline != null)
					{
						Vector3[] points;
						spline.GetWorldPoints(out points);
						for (int j = 0; j < points.Length; j++)
						{
							points[j].x = points[j].x + newPx;
						}
						spline.SetWorldPoints(points);
						continue;
					}

					Transform tr = childGo.transform;
					Vector3 p2 = tr.position - trackPos;
					p2.x = -p2.x;
					p2.z = maxLen - p2.z;
					tr.position = p2 + trackPos;
					tr.Rotate(Vector3.up, 180, Space.World);
				}
			}

			// A gizmo that is also a direct child was turned 180° in the loop above, so this turn
			// cancels that rotation. Gizmos deeper in the hierarchy, or on shared objects, get
			// only this turn.
			var gizmos = trackObj.GetComponentsInChildren<ttGizmoRef>();
			foreach (var gizmo in gizmos)
			{
				if (!gizmo.enableDirectionMirroring)
				{
					gizmo.transform.Rotate(Vector3.up, -180, Space.World);
				}
			}
		}
		catch (Exception e)
		{
			Trace.LogException(e);
		}
	}

	/// <summary>
	/// Exchanges the full world point arrays of two splines; neither spline may be null.
	/// </summary>
	static void SwapPoints(TrackSpline s1, TrackSpline s2)
	{
		Vector3[] points1;
		s1.GetWorldPoints(out points1);

		Vector3[] points2;
		s2.GetWorldPoints(out points2);

		s1.SetWorldPoints(points2);
		s2.SetWorldPoints(points1);
	}

	/// <summary>
	/// Looks both splines up by child name and does nothing if either object or its TrackSpline is
	/// missing.
	/// </summary>
	static void SwapPoints(GameObject root, string s1name, string s2name)
	{
		GameObject s1Obj = root.FindChildWithName(s1name);
		GameObject s2Obj = root.FindChildWithName(s2name);
		TrackSpline s1 = s1Obj != null ? s1Obj.GetComponent<TrackSpline>() : null;
		TrackSpline s2 = s2Obj != null ? s2Obj.GetComponent<TrackSpline>() : null;
		if (s1 == null || s2 == null)
		{
			return;
		}

		Vector3[] points1;
		s1.GetWorldPoints(out points1);

		Vector3[] points2;
		s2.GetWorldPoints(out points2);

		s1.SetWorldPoints(points2);
		s2.SetWorldPoints(points1);
	}

	/// <summary>
	/// meshToLocalMtx is the exact inverse of meshToWorldMtx, so each vertex is mapped into the
	/// bend space, bent, and mapped back. With both angles zero, every vertex comes back unchanged.
	/// </summary>
	static void BendMesh(LevelData.SegmentType type, GameObject rootObject, GameObject gameObject, Mesh mesh, TrackSegmentMetrics metrics, DB.Meta.SmallSerializables.AdvancedTrackSegmentsParams advParams, float angleDegXZ, float angleDegY)
	{
	    // Non-readable meshes, for example ones already uploaded, cannot be edited and are left as
	    // they are.
	    if (!mesh.isReadable) return;
		Transform rootTransform = rootObject.transform;
		Transform trackTransform = (gameObject.transform);

		Matrix4x4 worldMtx = rootTransform.worldToLocalMatrix;
		Matrix4x4 localMtx = rootTransform.localToWorldMatrix;

		// Degrees to radians (π/180).
		float anglerad = 0.01745329251994329576923690768489f*angleDegXZ;
		float anglerad2 = 0.01745329251994329576923690768489f*angleDegY;

		Matrix4x4 meshToWorldMtx = trackTransform.localToWorldMatrix * worldMtx;
		Matrix4x4 meshToLocalMtx = localMtx * trackTransform.worldToLocalMatrix;



		Vector3[] vertices = mesh.vertices;
		Vector3[] normals = mesh.normals;
		// When the mesh has no normals the arrays differ in length; Vector3.up then stands in
		// during the transform and nothing is written back.
		bool hasNormals = vertices.Length == normals.Length;

		int end = vertices.Length;
		for (int i = 0; i < end; i++)
		{
			Vector3 p = vertices[i];
			Vector3 p2 = meshToWorldMtx.MultiplyPoint(p);
			Vector3 n = hasNormals ? meshToWorldMtx.MultiplyVector(normals[i]) : Vector3.up;
			// A turn takes priority and receives the raise angle too; TransformUP runs only when
			// there is no turn.
			if (anglerad != 0)
			{
				TransformLeft(type, p2, n, anglerad, anglerad2, metrics, advParams, out p2, out n);
			}
			else if (anglerad2 != 0)
			{
				TransformUP(p2, n, anglerad2, metrics.length, out p2, out n);
			}

			Vector3 p3 = meshToLocalMtx.MultiplyPoint(p2);
			vertices[i] = p3;
			if (hasNormals)
			{
				normals[i] = meshToLocalMtx.MultiplyVector(n);
			}
		}

		// mesh.vertices returns a copy, so the edited arrays must be assigned back for the change
		// to take effect.
		mesh.vertices = vertices;
		if (hasNormals)
		{
			mesh.normals = normals;
		}
	}

	/// <summary>
	/// The spline is re-tessellated for this segment type before bending, so the bent curve has
	/// enough points. Normals are not tracked.
	/// </summary>
	static void BendSpline(LevelData.SegmentType type, GameObject rootObject, TrackSpline spline, TrackSegmentMetrics metrics, DB.Meta.SmallSerializables.AdvancedTrackSegmentsParams advParams, float angleDegXZ, float angleDegY)
	{
		{
			Curves.SplinePointsTessellator.Tessellate(type, spline, metrics, advParams);
		}

		Transform rootTransform = rootObject.transform;
		Transform trackTransform = (spline.gameObject.transform);

		Matrix4x4 worldMtx = rootTransform.worldToLocalMatrix;
		Matrix4x4 localMtx = rootTransform.localToWorldMatrix;

		float anglerad = 0.01745329251994329576923690768489f * angleDegXZ;
		float anglerad2 = 0.01745329251994329576923690768489f * angleDegY;

		Matrix4x4 pointToWorldMtx = trackTransform.localToWorldMatrix * worldMtx;
		Matrix4x4 pointToLocalMtx = localMtx * trackTransform.worldToLocalMatrix;


		Vector3[] worldPoints;
		spline.GetWorldPoints(out worldPoints);

		int end = worldPoints.Length;
		for (int i = 0; i < end; i++)
		{
			Vector3 p = worldPoints[i];
			Vector3 p2 = pointToWorldMtx.MultiplyPoint(p);
			Vector3 n = Vector3.up;
			if (anglerad != 0)
			{
				TransformLeft(type, p2, n, anglerad, anglerad2, metrics, advParams, out p2, out n);
			}
			else if (anglerad2 != 0)
			{
				TransformUP(p2, n, anglerad2, metrics.length, out p2, out n);
			}
			Vector3 p3 = pointToLocalMtx.MultiplyPoint(p2);
			worldPoints[i] = p3;
		}
		spline.SetWorldPoints(worldPoints);
	}

	/// <summary>
	/// Bends a single transform in the root's space and rotates it by the share of the angle
	/// reached at its z. Example: z 5 on a length-10 segment with a 30° turn rotates it by -15°
	/// about up.
	/// </summary>
	static void BendWorldPoint(LevelData.SegmentType type, GameObject rootObject, Transform point, TrackSegmentMetrics metrics, DB.Meta.SmallSerializables.AdvancedTrackSegmentsParams advParams, float angleDegXZ, float angleDegY)
	{
		Transform rootTransform = rootObject.transform;

		Matrix4x4 worldMtx = rootTransform.worldToLocalMatrix;
		Matrix4x4 localMtx = rootTransform.localToWorldMatrix;

		float anglerad = 0.01745329251994329576923690768489f * angleDegXZ;
		float anglerad2 = 0.01745329251994329576923690768489f * angleDegY;

		Matrix4x4 toWorldMtx = worldMtx;
		Matrix4x4 toLocalMtx = localMtx;

		Vector3 p = toWorldMtx.MultiplyPoint(point.position);
		Vector3 n = Vector3.up;

		float cta = p.z / metrics.length;
		if (anglerad != 0)
		{
			TransformLeft(type, p, n, anglerad, anglerad2, metrics, advParams, out p, out n);
			point.rotation = Quaternion.AngleAxis(-angleDegXZ * cta, Vector3.up) * point.rotation;
		}
		else if (anglerad2 != 0)
		{
			TransformUP(p, n, anglerad2, metrics.length, out p, out n);
			point.rotation = Quaternion.AngleAxis(-angleDegY * cta, Vector3.right) * point.rotation;
		}

		Vector3 p2 = toLocalMtx.MultiplyPoint(p);
		point.position = p2;
	}

	/// <summary>
	/// Besides the vertices, the mesh object's own transform is tilted by the opposite angle,
	/// without reversal.
	/// </summary>
	static void TiltMesh(GameObject rootObject, GameObject gameObject, Mesh mesh, float maxLen, float tiltAngleDeg, bool reverseTilt)
	{
	    if (!mesh.isReadable) return;
		Transform rootTransform = rootObject.transform;
		Transform trackTransform = (gameObject.transform);

		Matrix4x4 worldMtx = rootTransform.worldToLocalMatrix;
		Matrix4x4 localMtx = rootTransform.localToWorldMatrix;

		float anglerad = 0.01745329251994329576923690768489f*tiltAngleDeg;

		Matrix4x4 meshToWorldMtx = trackTransform.localToWorldMatrix * worldMtx;
		Matrix4x4 meshToLocalMtx = localMtx * trackTransform.worldToLocalMatrix;


		Vector3[] vertices = mesh.vertices;
		Vector3[] normals = mesh.normals;

		bool hasNormals = vertices.Length == normals.Length;

		int end = vertices.Length;
		for (int i = 0; i < end; i++)
		{
			Vector3 p = vertices[i];
			Vector3 p2 = meshToWorldMtx.MultiplyPoint(p);
			Vector3 n = hasNormals ? meshToWorldMtx.MultiplyVector(normals[i]) : Vector3.up;

			TransformTilt(p2, n, anglerad, maxLen, reverseTilt, out p2, out n);

			Vector3 p3 = meshToLocalMtx.MultiplyPoint(p2);
			vertices[i] = p3;
			if (hasNormals)
			{
				normals[i] = meshToLocalMtx.MultiplyVector(n);
			}
		}

		mesh.vertices = vertices;
		if (hasNormals)
		{
			mesh.normals = normals;
		}

		// apply the same to inverted gizmo
		TiltWorldPoint(rootObject, gameObject.transform, maxLen, -tiltAngleDeg, false);
	}

	/// <summary>
	/// Applies the same z-proportional roll as TiltMesh to every spline point, using Vector3.up as
	/// a placeholder normal.
	/// </summary>
	static void TiltSpline(GameObject rootObject, TrackSpline spline, float maxLen, float tiltAngleDeg, bool reverseTilt)
	{
		Transform rootTransform = rootObject.transform;
		Transform trackTransform = (spline.gameObject.transform);

		Matrix4x4 worldMtx = rootTransform.worldToLocalMatrix;
		Matrix4x4 localMtx = rootTransform.localToWorldMatrix;

		float anglerad = 0.01745329251994329576923690768489f*tiltAngleDeg;

		Matrix4x4 pointToWorldMtx = trackTransform.localToWorldMatrix * worldMtx;
		Matrix4x4 pointToLocalMtx = localMtx * trackTransform.worldToLocalMatrix;
				
		Vector3[] worldPoints;
		spline.GetWorldPoints(out worldPoints);

		int end = worldPoints.Length;
		for (int i = 0; i < end; i++)
		{
			Vector3 p = worldPoints[i];
			Vector3 p2 = pointToWorldMtx.MultiplyPoint(p);
			Vector3 n = Vector3.up;
			TransformTilt(p2, n, anglerad, maxLen, reverseTilt, out p2, out n);
			Vector3 p3 = pointToLocalMtx.MultiplyPoint(p2);
			worldPoints[i] = p3;
		}
		spline.SetWorldPoints(worldPoints);
	}

	/// <summary>
	/// Rolls a transform about forward by the fraction of the tilt reached at its z (reversed when
	/// reverseTilt is set) and moves it to the tilted position. Example: z 5 of 20 with a 10° tilt
	/// rolls it by 2.5°.
	/// </summary>
	static void TiltWorldPoint(GameObject rootObject, Transform point, float maxLen, float tiltAngleDeg, bool reverseTilt)
	{
		Transform rootTransform = rootObject.transform;

		Matrix4x4 worldMtx = rootTransform.worldToLocalMatrix;
		Matrix4x4 localMtx = rootTransform.localToWorldMatrix;

		float anglerad = 0.01745329251994329576923690768489f*tiltAngleDeg;

		Matrix4x4 toWorldMtx = worldMtx;
		Matrix4x4 toLocalMtx = localMtx;

		Vector3 p = toWorldMtx.MultiplyPoint(point.position);
		Vector3 n = Vector3.up;

		float cta = reverseTilt ? (maxLen - p.z) / maxLen : p.z / maxLen;
		TransformTilt(p, n, anglerad, maxLen, reverseTilt, out p, out n);
		point.rotation = Quaternion.AngleAxis(tiltAngleDeg * cta, Vector3.forward) * point.rotation;

		Vector3 p2 = toLocalMtx.MultiplyPoint(p);
		point.position = p2;
	}

	/// <summary>
	/// The roll angle grows linearly from 0 at z = 0 to angXY at z = L, or the other way round when
	/// reversed. Example: angXY 0.2 rad, L 10, z 5 gives 0.1 rad.
	/// </summary>
	static void TransformTilt(Vector3 p, Vector3 n, float angXY, float L, bool reverseTilt, out  Vector3 p2, out Vector3 n2)
	{
		float f = reverseTilt ? angXY * (L - p.z) / L : angXY * p.z / L;
		float s = Mathf.Sin(f);
		float c = Mathf.Cos(f);

		p2 = p;
		Curves.CurvesTransformHelper.RotateXY(ref p2, s, c);

		n2 = n;
		Curves.CurvesTransformHelper.RotateXY(ref n2, s, c);
		n2.Normalize();
	}

	/// <summary>
	/// Uses the curve from CurvesFactory when one exists for the type, otherwise the circular-arc
	/// fallback.
	/// </summary>
	static void TransformLeft(LevelData.SegmentType type, Vector3 p, Vector3 n, float ang, float raise, TrackSegmentMetrics metrics, DB.Meta.SmallSerializables.AdvancedTrackSegmentsParams advParams, out  Vector3 p2, out Vector3 n2)
	{
		Curves.ICurveFn curve = Curves.CurvesFactory.CreateCurve(type, metrics, advParams, ang, raise);
		if (curve != null)
		{
			curve.Transform(p, n, out p2, out n2);
			return;
		}
		TransformLeftClassic( p, n, ang, metrics.length, out p2, out n2);
	}

	/// <summary>
	/// Unlike TransformLeft there is no fallback: the curve from the factory is used directly.
	/// </summary>
	static void TransformLeftUp(LevelData.SegmentType type, Vector3 p, Vector3 n, TrackSegmentMetrics metrics, DB.Meta.SmallSerializables.AdvancedTrackSegmentsParams advParams, float ang, float raise, out  Vector3 p2, out Vector3 n2)
	{
		Curves.ICurveFn curve = Curves.CurvesFactory.CreateCurve(type, metrics, advParams, ang, raise);
		curve.Transform(p, n, out p2, out n2);
	}
	
	/// <summary>
	/// Wraps the straight segment onto a circle of radius L/ang, with z turned into arc angle.
	/// Example: L 10, ang 0.5 gives R 20, so (0, 0, 10) maps to about (-2.45, 0, 9.59). Callers
	/// only reach this with a non-zero angle.
	/// </summary>
	static void TransformLeftClassic(Vector3 p, Vector3 n, float ang, float L, out  Vector3 p2, out Vector3 n2)
	{
		float R = L/ang;
		float f = ang*p.z/L;
		float s = Mathf.Sin(f);
		float c = Mathf.Cos(f);

		p2 = p;
		p2.x = (R+p.x) * c - R;
		p2.z = (R+p.x) * s;

		n2 = n;

		Curves.CurvesTransformHelper.RotateXZ(ref n2, s, c);
		n2.Normalize();
	}

	static void TransformUP(Vector3 p, Vector3 n, float ang, float L, out  Vector3 p2, out Vector3 n2)
	{
		// The angle is negated so that a positive angle lifts the far end. Example: L 10, ang 0.5
		// maps (0, 0, 10) to about (0, 2.45, 9.59).
		ang = -ang;
		float R = L/ang;
		float f = ang*p.z/L;
		float s = Mathf.Sin(f);
		float c = Mathf.Cos(f);

		p2 = p;
		p2.y = (R+p.y) * c - R;
		p2.z = (R+p.y) * s;

		n2 = n;

		Curves.CurvesTransformHelper.RotateYZ(ref n2, s, c);
		n2.Normalize();
	}

    /// <summary>
    /// m_currentSeason is set only inside FindPrefab, so an earlier FindPrefab call must have
    /// loaded a season before this is used.
    /// </summary>
    public TrackItem GetBackTrackPrefab()
    {
	    return FindPrefab(m_currentSeason.backTrackSegment.name, LevelData.SegmentType.Direct, LevelData.MirrorType.None, 0);
    }
}
