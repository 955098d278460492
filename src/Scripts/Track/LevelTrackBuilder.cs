/*
 * Generates a level track as a chain of prefab items. LevelBuilderCtx caches the level data's
 * prefabs and complex segments as weighted candidates. It keeps turn, raise and tilt state from
 * the items already placed, and uses that state to pick each next item. LevelTrackGenerator must
 * get Init before BuildTrack. It then asks the context for items until the level length is
 * covered, joins each one at the previous item's connect point, and shares one pool per prefab. It
 * adds back-track items in front of the start and finally numbers all items in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;



public class LevelBuilderCtx
{
	#region Fields

	int m_difficultyLevel = 0;
	float m_totalLength = 0;
	float m_totalSideAngleDeg = 0;
	int m_segmentItemIndex = -1;
	int m_turnBlockLen = 0;
	int m_turnChangeDistance = 0;
	float m_curOneSideAngle = 0;
	/// <summary>
	/// Turn direction of the last turning item; m_turnChangeDistance restarts when a turn in the
	/// other direction arrives.
	/// </summary>
	TrackItem.TurnDirection m_lastDirection = TrackItem.TurnDirection.Left;

	//angleDir aditive sign
	FastQueue<float> m_angleDirections;

	/// <summary>
	/// Number of items added since the last raise or lower item.
	/// </summary>
	int m_lastRaiseDistance = 0;

	/// <summary>
	/// Goes up by 5 for each raise item and down by 5 for each lower item.
	/// </summary>
	int roadVerticalDirection;
	TrackBuilderData m_staticData;
	ITrackItemProvider m_itemProvider;
	LevelData m_levelData;
	System.Random m_random;

	class ItemInfo
	{
		public string name;
		public LevelData.SegmentType type;
		public LevelData.MirrorType mirror;

		public TrackItem prefab;
		public TrackItem prefabTiltLeft;
		public TrackItem prefabTiltRight;
	}
	/// <summary>
	/// One weighted candidate: either a single prefab with a given segment type and mirroring, or a
	/// complex segment that holds several items.
	/// </summary>
	class AvalibleLevelItem
	{
		public LevelData.LevelItem item;
		public LevelData.SegmentType type;
		public ItemInfo[] items;

		/// <summary>
		/// Selection weight used by the cumulative random pick in SelectLevelItem.
		/// </summary>
		public float normalizedProb = 0;
	}

	AvalibleLevelItem m_currentSegment = null;
	int m_segmentItemRemainRepCount;
	/// <summary>
	/// Candidates with a positive weight. m_randomDirectItems keeps only those with no turn, plus
	/// every complex segment.
	/// </summary>
	List<AvalibleLevelItem> m_randomItems = new List<AvalibleLevelItem>(8);
	List<AvalibleLevelItem> m_randomDirectItems = new List<AvalibleLevelItem>(8);
	List<AvalibleLevelItem> m_allItems = new List<AvalibleLevelItem>(8);
	public float m_totalProb = 0;
	public float m_totalDirectProb = 0;

	/// <summary>
	/// An entry of the level's structure list: a complex segment that is forced once the built
	/// length reaches its distance.
	/// </summary>
	class SpecificSegment
	{
		public AvalibleLevelItem segment;
		public LevelData.SegmentInstance data;
		public bool isUsed = false;
	}
	List<SpecificSegment> m_specificSegments = new List<SpecificSegment>(8);
	#endregion

	#region Creation&Building
	public LevelBuilderCtx(TrackBuilderData staticData, ITrackItemProvider itemProvider, LevelData levelData, System.Random random)
	{
		m_staticData = staticData;
		m_angleDirections = new FastQueue<float>(m_staticData.maxOneSideAngleDetectLen);
		m_random = random;
		m_itemProvider = itemProvider;
		m_levelData = levelData;
		if (m_levelData.reversed)
			m_levelData.Reverse();

		// The cache depends on the level data as reversed just above, so it must be built after
		// that step.
		BuildLevelCache();
	}

	private void BuildLevelCache()
	{
		// Each prefab gets one candidate for each of the 33 segment types, and a second, mirrored
		// one per type when MirrorBoth is set.
		foreach (var levelItem in m_levelData.prefabs)
		{
			List<AvalibleLevelItem> actw = new List<AvalibleLevelItem>(25);
			AddPrefab(actw, levelItem, LevelData.SegmentType.Direct, levelItem.prob);
			AddPrefab(actw, levelItem, LevelData.SegmentType.L1, levelItem.@L1);
			AddPrefab(actw, levelItem, LevelData.SegmentType.R1, levelItem.R1);
			AddPrefab(actw, levelItem, LevelData.SegmentType.L2, levelItem.L2);
			AddPrefab(actw, levelItem, LevelData.SegmentType.R2, levelItem.R2);
			AddPrefab(actw, levelItem, LevelData.SegmentType.L3, levelItem.L3);
			AddPrefab(actw, levelItem, LevelData.SegmentType.R3, levelItem.R3);
			AddPrefab(actw, levelItem, LevelData.SegmentType.U1, levelItem.U1);
			AddPrefab(actw, levelItem, LevelData.SegmentType.U2, levelItem.U2);
			AddPrefab(actw, levelItem, LevelData.SegmentType.D1, levelItem.D1);
			AddPrefab(actw, levelItem, LevelData.SegmentType.D2, levelItem.D2);
			AddPrefab(actw, levelItem, LevelData.SegmentType.CL1, levelItem.CL1);
			AddPrefab(actw, levelItem, LevelData.SegmentType.CL2, levelItem.CL2);
			AddPrefab(actw, levelItem, LevelData.SegmentType.CR1, levelItem.CR1);
			AddPrefab(actw, levelItem, LevelData.SegmentType.CR2, levelItem.CR2);
			AddPrefab(actw, levelItem, LevelData.SegmentType.GL1, levelItem.GL1);
			AddPrefab(actw, levelItem, LevelData.SegmentType.GL2, levelItem.GL2);
			AddPrefab(actw, levelItem, LevelData.SegmentType.GR1, levelItem.GR1);
			AddPrefab(actw, levelItem, LevelData.SegmentType.GR2, levelItem.GR2);
			AddPrefab(actw, levelItem, LevelData.SegmentType.EL1, levelItem.EL1);
			AddPrefab(actw, levelItem, LevelData.SegmentType.ER1, levelItem.ER1);
			AddPrefab(actw, levelItem, LevelData.SegmentType.EL2, levelItem.EL2);
			AddPrefab(actw, levelItem, LevelData.SegmentType.ER2, levelItem.ER2);
			AddPrefab(actw, levelItem, LevelData.SegmentType.IL1, levelItem.IL1);
			AddPrefab(actw, levelItem, LevelData.SegmentType.IR1, levelItem.IR1);
			AddPrefab(actw, levelItem, LevelData.SegmentType.IL2, levelItem.IL2);
			AddPrefab(actw, levelItem, LevelData.SegmentType.IR2, levelItem.IR2);
			AddPrefab(actw, levelItem, LevelData.SegmentType.UL1, levelItem.UL1);
			AddPrefab(actw, levelItem, LevelData.SegmentType.UL2, levelItem.UL2);
			AddPrefab(actw, levelItem, LevelData.SegmentType.UL3, levelItem.UL3);
			AddPrefab(actw, levelItem, LevelData.SegmentType.UR1, levelItem.UR1);
			AddPrefab(actw, levelItem, LevelData.SegmentType.UR2, levelItem.UR2);
			AddPrefab(actw, levelItem, LevelData.SegmentType.UR3, levelItem.UR3);
			foreach (var item in actw)
			{
				// The weight is divided by the prefab's candidate count (33, or 66 with
				// mirroring). For example, a weight of 66 becomes 1 per candidate when mirrored.
				item.normalizedProb = item.normalizedProb / actw.Count;

				TrackItem.TurnAngle turnAngle;
				TrackItem.TurnDirection turnDirection;
				TrackItem.RaiseAngle raiseAngle;
				LevelData.SegmentTypeToValues(item.type, out turnAngle, out turnDirection, out raiseAngle);
				m_allItems.Add(item);

				if (item.normalizedProb > 0)
					m_randomItems.Add(item);

				// A candidate with no turn angle can still be picked while the turn limits in
				// SelectLevelItem are exceeded.
				if (item.normalizedProb > 0 && turnAngle == TrackItem.TurnAngle.None)
					m_randomDirectItems.Add(item);
			}
		}

		foreach (var segItem in m_levelData.segments)
		{
			List<ItemInfo> items = new List<ItemInfo>(8);
			foreach (var itm in segItem.items)
				items.Add(new ItemInfo() { name = itm.name, type = itm.type, mirror = itm.mirror });

			// Complex segment weights are not divided, and these segments go into both random
			// lists whatever their contents.
			var data = new AvalibleLevelItem()
			{
				item = segItem,
				type = LevelData.SegmentType.ComplexSegment,
				normalizedProb = segItem.prob,
				items = items.ToArray(),
			};
			m_allItems.Add(data);

			if (data.normalizedProb > 0)
				m_randomItems.Add(data);

			if (data.normalizedProb > 0)
				m_randomDirectItems.Add(data);
		}

		foreach (var structItem in m_levelData.structure)
		{
			// Structure entries are linked to complex segments by name; an entry with no matching
			// segment is dropped.
			var seg = m_allItems.Find(x => x.type == LevelData.SegmentType.ComplexSegment && x.item.name == structItem.name);
			if (seg == null)
				continue;

			m_specificSegments.Add(new SpecificSegment() { isUsed = false, data = structItem, segment = seg });
		}


		// These totals set the range of the random draw in SelectLevelItem, so they must cover
		// exactly the lists they sum.
		m_totalProb = 0;
		m_totalDirectProb = 0;

		foreach (var item in m_randomItems)
			m_totalProb += item.normalizedProb;

		foreach (var item in m_randomDirectItems)
			m_totalDirectProb += item.normalizedProb;
	}


	void AddPrefab(List<AvalibleLevelItem> items, LevelData.PrefabData levelItem, LevelData.SegmentType type, int prob)
	{
		AddSinglePrefab(items, levelItem, type, LevelData.MirrorType.None, prob);
		if (levelItem.MirrorBoth)
			AddSinglePrefab(items, levelItem, type, LevelData.MirrorType.Both, prob);
	}

	void AddSinglePrefab(List<AvalibleLevelItem> items, LevelData.PrefabData levelItem, LevelData.SegmentType type, LevelData.MirrorType mirror, int prob)
	{
		var item = new AvalibleLevelItem()
		{
			item = levelItem,
			type = type,
			normalizedProb = prob,
			items = new ItemInfo[]
			{
				new ItemInfo()
				{
					name = levelItem.name,
					type = type,
					mirror = mirror,
				},
			},
		};
		items.Add(item);
	}

	#endregion

	public int difficultyLevel
	{
		get { return m_difficultyLevel; }
	}

	public void OnNextSegmentAdded(GeneratedTrack.TrackItemData trackItemData)
	{
		// Trimming before the push keeps at most maxOneSideAngleDetectLen turn angles, the window
		// that GetTotalAngle sums.
		while (m_angleDirections.count > m_staticData.maxOneSideAngleDetectLen - 1)
			m_angleDirections.PopHead();

		TrackItem prefab = trackItemData.prefab;
		switch (prefab.raise)
		{
			case TrackItem.RaiseAngle.None:
				m_lastRaiseDistance++;
				break;
			case TrackItem.RaiseAngle.Raise1:
			case TrackItem.RaiseAngle.Raise2:
				m_lastRaiseDistance = 0;
				roadVerticalDirection += 5;
				break;
			case TrackItem.RaiseAngle.Lower2:
			case TrackItem.RaiseAngle.Lower1:
				m_lastRaiseDistance = 0;
				roadVerticalDirection -= 5;
				break;
			default:
				break;
		}

		switch (prefab.angle)
		{
			// A straight item ends the current run of turns, so the one-side angle and the turn
			// block length start again from zero.
			case TrackItem.TurnAngle.None:
				m_turnChangeDistance++;
				m_turnBlockLen = 0;
				m_curOneSideAngle = 0;
				m_angleDirections.PushTail(0);
				break;
			case TrackItem.TurnAngle.Turn1:
			case TrackItem.TurnAngle.TurnA1:
			case TrackItem.TurnAngle.Turn2:
			case TrackItem.TurnAngle.TurnA2:
			case TrackItem.TurnAngle.Turn3:
			case TrackItem.TurnAngle.TurnA3:

				m_turnBlockLen++;
				if (m_lastDirection != prefab.direction)
				{
					m_lastDirection = prefab.direction;
					m_turnChangeDistance = 0;
				}
				else
				{
					m_turnChangeDistance++;
				}

				m_curOneSideAngle += prefab.turnAngleDeg;
				m_angleDirections.PushTail(prefab.turnAngleDeg);

				break;
			default:
				break;
		}

		m_totalLength += prefab.trackSpline.length;

		Vector3 connectPointRotation = prefab.connectPoint.right;
		connectPointRotation = trackItemData.rotation * connectPointRotation;
		// Pitch of the item's end-right axis above the horizontal, in degrees (57.29578 converts
		// radians to degrees). It is overwritten on each item, not added up, and GetOrLoadPrefab
		// reads it to decide tilting.
		float num = Mathf.Atan2(connectPointRotation.y, new Vector3(connectPointRotation.x, 0, connectPointRotation.z).magnitude) * 57.29578f;

		m_totalSideAngleDeg = num;
	}

	float GetTotalAngle()
	{
		FastQueue<float>.Enumerator it = m_angleDirections.GetEnumerator();
		float result = 0;
		while (it.MoveNext())
			result += it.Current;

		return result;
	}
	#region item selection logic

	/// <summary>
	/// When a complex segment is chosen, the same call goes on into the segment branch and returns
	/// its first item. A null result ends BuildFrontTrack.
	/// </summary>
	public TrackItem GenerateNextItem()
	{
		TrackItem prefab = null;
		if (m_currentSegment == null)
		{
			//we dont have a Segment, so generate next
			var item = SelectLevelItem();
			if (item == null)
			{
				Trace.LogError("Cannot select next item for track - no items satisfying XML conditions!");
				return null;
			}

			if (item.type == LevelData.SegmentType.ComplexSegment)
			{
				//its a segment
				m_currentSegment = item;
				m_segmentItemIndex = -1;
			}
			else
			{
				//its a single segment
				prefab = item.items.Length > 0 ? GetOrLoadPrefab(item.items[0], false) : null;
			}
		}

		if (m_currentSegment != null)
		{
			//we have a segment Load it
			prefab = GenerateNextItemFromSegment();
		}

		if (prefab == null)
			return null;

		return prefab;
	}


	TrackItem GenerateNextItemFromSegment()
	{
		if (m_currentSegment == null)
			return null;

		var item = (LevelData.SegmentData)m_currentSegment.item;
		if (m_segmentItemRemainRepCount > 0)
		{
			//retur the prev

			m_segmentItemRemainRepCount--;
			// Repeats the current item; m_segmentItemIndex still points at it because it is only
			// advanced after the repeats are used up.
			return GetOrLoadPrefab(m_currentSegment.items[m_segmentItemIndex], true);
		}

		m_segmentItemIndex++;
		if (m_segmentItemIndex >= m_currentSegment.items.Length)
		{
			//generate from next segment
			return null;
		}

		TrackItem prefab = GetOrLoadPrefab(m_currentSegment.items[m_segmentItemIndex], true);
		var info = item.items[m_segmentItemIndex];
		if (info.maxrep > 0)
		{
			// Extra repeats: with minrep 2 and maxrep 4, diff is 3, Next returns 0 to 2, and the
			// result is 1 to 3 repeats, so the item appears 2 to 4 times.
			int diff = Mathf.Max(0, info.maxrep - info.minrep + 1);
			m_segmentItemRemainRepCount = Mathf.Max(0, m_random.Next(diff) + info.minrep - 1);
		}

		// The segment is released as soon as its last item is handed out, so the next call selects
		// a new candidate.
		if (m_segmentItemIndex >= m_currentSegment.items.Length - 1)
		{
			m_currentSegment = null;
			m_segmentItemIndex = -1;
			m_segmentItemRemainRepCount = 0;
		}

		return prefab;
	}

	AvalibleLevelItem SelectLevelItem()
	{
		// Entries are read in list order. The first unused entry whose distance is still ahead
		// stops the search, so later entries wait behind it.
		int specificSegmentsCount = m_specificSegments.Count;
		for (int i = 0; i < specificSegmentsCount; i++)
		{
			SpecificSegment item = m_specificSegments[i];
			if (item.isUsed)
				continue;

			if (item.data.distance <= m_totalLength)
			{
				item.isUsed = true;
				return item.segment;
			}

			//we found closest
			break;
		}

		// Turn limits: if the current one-side turn or the summed turn window reaches its maximum,
		// only the no-turn list is used.
		bool direct = true;
		if (direct)
		{
			//current angle permits
			if (Math.Abs(m_curOneSideAngle) >= m_staticData.maxSeqOneSideAngle)
			{
				direct = false;
			}
		}

		if (direct)
		{
			float total = GetTotalAngle();
			if (Math.Abs(total) >= m_staticData.maxOneSideAngle)
				direct = false;
		}

		List<AvalibleLevelItem> items = direct ? m_randomItems : m_randomDirectItems;
		float totalProb = direct ? m_totalProb : m_totalDirectProb;

		specificSegmentsCount = items.Count;
		if (specificSegmentsCount == 0)
			return null;

		// Cumulative weight pick. With weights 1 and 3, the total is 4 and a draw of 2.5 passes 1
		// and then stops at 4, so the second item is chosen. The last item is the fallback if
		// float rounding never reaches the draw.
		double rndProb = m_random.NextDouble() * totalProb;
		float curProb = 0f;
		for (int i = 0; i < specificSegmentsCount; i++)
		{
			var item = items[i];
			curProb += item.normalizedProb;
			if (curProb >= rndProb)
				return item;
		}

		return items[specificSegmentsCount - 1];
	}

	TrackItem GetOrLoadPrefab(ItemInfo item, bool isSegment)
	{
		if (item.type == LevelData.SegmentType.Direct)
		{
			//can be tilted prefab
			int tiltAngle = m_levelData.autoTiltAngleDeg;
			// Direct items are tilted once the side angle reaches 65% of autoTiltAngleDeg; for
			// example, 10 gives a limit of 6.5. An angle of exactly zero falls through to the
			// untilted prefab.
			if (Mathf.Abs(m_totalSideAngleDeg) >= tiltAngle * 0.65f)
			{
				//trying to tilt
				int tilt = item.mirror == LevelData.MirrorType.None ? tiltAngle : -tiltAngle;

				if (m_totalSideAngleDeg < 0)
				{
					if (item.prefabTiltLeft == null)
						item.prefabTiltLeft = (TrackItem)m_itemProvider.FindPrefab(item.name, item.type, item.mirror, tilt);
					return item.prefabTiltLeft;
				}
				else if (m_totalSideAngleDeg > 0)
				{
					if (item.prefabTiltRight == null)
						item.prefabTiltRight = (TrackItem)m_itemProvider.FindPrefab(item.name, item.type, item.mirror, -tilt);
					return item.prefabTiltRight;
				}
			}
		}

		if (item.prefab == null)
			item.prefab = (TrackItem)m_itemProvider.FindPrefab(item.name, item.type, item.mirror, 0);
		return item.prefab;
	}
	#endregion
}

public class LevelTrackGenerator
{
	TrackBuilderData m_staticData;
	System.Random m_random;
	ITrackItemProvider m_itemProvider;
	Dictionary<TrackItem, ItemPool<TrackItem>> m_prefab2pool;

	LevelData m_levelData;
	/// <summary>
	/// Kept only so it can be read back through the stageMeta property.
	/// </summary>
	DB.Meta.StageMetaMivatro m_stageMeta;

	public LevelTrackGenerator(LevelData levelData, DB.Meta.StageMetaMivatro stageMeta)
	{
		m_levelData = levelData;
		m_stageMeta = stageMeta;
	}

	public LevelData levelData
	{
		get { return m_levelData; }
	}

	public DB.Meta.StageMetaMivatro stageMeta
	{
		get { return m_stageMeta; }
	}

	public void Init(ITrackItemProvider itemProvider, TrackBuilderData staticData, System.Random random, Dictionary<TrackItem, ItemPool<TrackItem>> prefab2pool)
	{
		m_itemProvider = itemProvider;
		m_staticData = staticData;
		m_random = random;
		m_prefab2pool = prefab2pool;
	}

	#region Build

	/// <summary>
	/// The back track is added after the front, and indices are given out last, because inserting
	/// at the front shifts every item's position in the list.
	/// </summary>
	public void BuildTrack(GeneratedTrack track)
	{
		float t0 = Time.realtimeSinceStartup;
		BuildFrontTrack(track);
		BuildBackTrack(track);

		int cnt = track.track.Count;
		for (int i = 0; i < cnt; i++)
			track.track[i].index = i;

		float execTime = Time.realtimeSinceStartup - t0;
	}
	void BuildFrontTrack(GeneratedTrack track)
	{
		LevelBuilderCtx builderContext = new LevelBuilderCtx(m_staticData, m_itemProvider, m_levelData, m_random);

		float frontTrackLen = 0;
		// Stops when the summed segment lengths reach the level length or when the context has no
		// more items.
		while (frontTrackLen < RaceGameCtx.instance.totalLevelLength)
		{
			GeneratedTrack.TrackItemData prevData = track.track.Count > 0 ? track.track[track.track.Count - 1] : null;
			// The difficulty is read before GenerateNextItem, which adds no state itself; the
			// state changes only when CreateTrackItem passes the item on to the context.
			int difficulty = builderContext.difficultyLevel;
			TrackItem prefab = builderContext.GenerateNextItem();
			if (prefab != null)
			{
				Vector3 position;
				Quaternion rotation;
				GetConnectPointTM(prevData, out position, out rotation);
				GeneratedTrack.TrackItemData data = CreateTrackItem(prefab, difficulty, position, rotation, builderContext);
				track.track.Add(data);
				// The distance is the previous item's distance plus the spline length of that
				// item's pooled prefab; the first item starts at 0.
				data.distanceFromStart = prevData != null ? (prevData.distanceFromStart + prevData.pool.prefab.trackSpline.length) : 0;
				frontTrackLen += data.segmentLength;
			}
			else
			{
				int lane = prevData != null ? (prevData.prefab.laneCountOut) : 0;
				break;
			}
		}
	}

	void BuildBackTrack(GeneratedTrack track)
	{
		float backTrackLen = 0;

		TrackItem prefab = m_itemProvider.GetBackTrackPrefab();
		float totalLen = RaceGameCtx.instance.trackBuilder.backTrackLength;

		while (backTrackLen < totalLen)
		{
			// Each new back item is joined in front of the current first item, so the front track
			// must hold at least one item.
			GeneratedTrack.TrackItemData nextData = track.track[0];
			if (prefab != null)
			{
				// Back items use identity rotation and are shifted back by the prefab's connect
				// offset, so they end where the next item starts.
				Vector3 position = nextData.position - prefab.connectPoint.localPosition;
				Quaternion rotation = Quaternion.identity;
				GeneratedTrack.TrackItemData data = CreateTrackItem(prefab, 0, position, rotation, null);
				track.track.Insert(0, data);
				// startItemIndex keeps pointing at the first front item as items are put in front
				// of it.
				track.startItemIndex++;
				// Back items get negative distances that count down from the start of the front
				// track.
				data.distanceFromStart = nextData != null ? (nextData.distanceFromStart - data.segmentLength) : 0;
				backTrackLen += data.segmentLength;
			}
			else
			{
				int lane = nextData.prefab.laneCountIn;
				break;
			}
		}
	}
	GeneratedTrack.TrackItemData CreateTrackItem(TrackItem prefab, int difficulty, Vector3 position, Quaternion rotation, LevelBuilderCtx ctx)
	{
		GeneratedTrack.TrackItemData result = new GeneratedTrack.TrackItemData() { position = position, rotation = rotation, difficulty = difficulty };
		// Items built from the same prefab share one pool, kept in the dictionary passed to Init.
		if (!m_prefab2pool.ContainsKey(prefab))
		{
			result.pool = new ItemPool<TrackItem>(prefab, null);
			m_prefab2pool[prefab] = result.pool;
		}
		else
		{
			result.pool = m_prefab2pool[prefab];
		}

		// The back track passes no context, so its items do not change turn, raise or tilt state.
		if (ctx != null)
			ctx.OnNextSegmentAdded(result);

		return result;
	}

	void GetConnectPointTM(GeneratedTrack.TrackItemData data, out Vector3 position, out Quaternion rotation)
	{
		// The first item is placed at the origin with no rotation.
		if (data == null)
		{
			position = Vector3.zero;
			rotation = Quaternion.identity;
			return;
		}

		Transform connectPoint = data.prefab.connectPoint;
		// Scale is fixed at one, so the connect point's local offset is moved only by the item's
		// position and rotation.
		Matrix4x4 srcItemTM = Matrix4x4.TRS(data.position, data.rotation, Vector3.one);

		position = srcItemTM.MultiplyPoint(connectPoint.localPosition);
		rotation = data.rotation * connectPoint.localRotation;
	}

	#endregion
}
