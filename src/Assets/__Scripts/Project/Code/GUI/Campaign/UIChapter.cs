/*
 * Builds one campaign chapter's map: stages are grouped into map points, a line is generated from
 * a seed, pooled race points are placed along it, an overlay traces completed progress and a
 * background sprite is loaded. Prepare stores the chapter id and map context and clears the built
 * marker. Activate rebuilds only when the id differs from the last build, then shows the object.
 * InitLinePoints must run before point positions or the overlay are read, because both use its
 * index table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using DB.Meta;
using GlobalEventSystem;
using TMPro;
using UI.Helpers.Wrappers;
using UI.SmallComponents;
using UI.MetaPanels;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Utils;
using Utils.CustomEvents;

public class UIChapter : MonoBehaviour
{
	public int chapterId { get; private set; }

	[Header("Lines")]
	public Color completeLineColor = Color.green;
	public UILineRenderer mainLine;

	/// <summary>
	/// Progress overlay, cloned from mainLine on first use and reused afterwards.
	/// </summary>
	private UILineRenderer m_completeLine;
	public MapLineGenerator lineGenerator;

	/// <summary>
	/// Index into mainLine.Points for each map point.
	/// </summary>
	private int[] m_racePointIndexesInLine;
	/// <summary>
	/// Chapter id last built; -1 forces a rebuild on the next Activate.
	/// </summary>
	private int m_activatedChapterId = -1;


	[Space]
	public TextMeshProUGUI chapterName;
	public TextMeshProUGUI chapterNumber;
	public TextMeshProUGUI chapterCarClass;

	public Color fallbackFoneColor = Color.black;

	public Image mapFone;

	[Space]
	public Transform pointsRoot;

	public string loadPath = "UI/ChapterFones/";

	private UICampaignMapContext m_parentMapContext;

	#region Inits
	/// <summary>
	/// Regenerates the line, then spreads the map points over its points so the first sits on the
	/// first point and the last on the final one.
	/// </summary>
	private void InitLinePoints( int stagesCount , int seed )
	{
		Array.Resize( ref m_racePointIndexesInLine , stagesCount );

		lineGenerator.GenerateLine( seed );
		int pointsCount = mainLine.Points.Length;
		if ( pointsCount < stagesCount )
			Trace.LogErrorFormat( "To few points in line, need: {0} but exist: {1}" , stagesCount , mainLine.Points.Length,mainLine );

		// When there are no more line points than stages, map point i takes line point i, and any
		// extra map points pile onto the last line point.
		if ( pointsCount <= stagesCount )
		{
			for ( int i = 0 ; i < m_racePointIndexesInLine.Length ; i++ )
			{
				m_racePointIndexesInLine[ i ] = i < pointsCount ? i : ( pointsCount - 1 );
			}
		}
		else
		{
			// 10 line points and 4 stages give a step of 3.33 and indexes 0, 3, 6 and 10, with the
			// last one then replaced by 9.
			float distance = pointsCount / ( float )( stagesCount - 1 );

			float accumulate = 0.0f;
			m_racePointIndexesInLine[ 0 ] = 0;
			for ( int i = 1 ; i < m_racePointIndexesInLine.Length ; i++ )
			{
				accumulate += distance;
				m_racePointIndexesInLine[ i ] = ( int )accumulate;
			}

			// The accumulated value can reach pointsCount, which is past the end; pinning the last
			// entry keeps it in range and also puts a lone stage on the final point.
			m_racePointIndexesInLine[ m_racePointIndexesInLine.Length - 1 ] = pointsCount - 1;
		}
	}

	private Vector2 GetPointPosition( int stageIndex )
	{
		stageIndex = Mathf.Clamp( stageIndex, 0,m_racePointIndexesInLine.Length-1);
		int pointIndex = m_racePointIndexesInLine[stageIndex];
		return mainLine.Points[ pointIndex ];
	}

	#endregion //! Inits

	#region Activation and deactivation

	/// <summary>
	/// An empty name or a failed load logs an error and leaves no sprite, filling the background
	/// with fallbackFoneColor instead.
	/// </summary>
	private void InitChapterFone( RaceChainMetaMivatro chapterChain )
	{
		string musorFoneName = chapterChain.mapFoneName;
		if ( !String.IsNullOrEmpty( musorFoneName ) )
		{
			string path = loadPath + musorFoneName;
			var sprite = Resources.Load<Sprite>( path );
			if ( sprite != null )
			{
				mapFone.color = Color.white;
				mapFone.sprite = sprite;
				return;
			}
		}
		Trace.LogError( "Cannot load chapter fone: '" + musorFoneName + "' for: " + chapterChain.name );

		mapFone.sprite = null;
		mapFone.color = fallbackFoneColor;
	}

	private void InitCompleteLine( int lastCompletePointIndex )
	{
		if ( lastCompletePointIndex == -1 )
		{
			UIUtils.SetActive( m_completeLine , false );
			return;
		}
		if ( lastCompletePointIndex == -2 ) //all points complete
			lastCompletePointIndex = m_racePointIndexesInLine.Length - 1;

		// On first use, clones mainLine, turns off its shadow, applies the complete colour and
		// places the clone just after mainLine so it draws on top.
		if ( !m_completeLine )
		{
			m_completeLine = Instantiate( mainLine , mainLine.transform.parent , false );

			var shadow = m_completeLine.GetComponent<Shadow>( );
			if ( shadow != null )
				shadow.enabled = false;

			m_completeLine.color = completeLineColor;
			m_completeLine.transform.SetSiblingIndex( mainLine.transform.GetSiblingIndex( ) + 1 );
		}
		UIUtils.SetActive( m_completeLine , true );

		int pointInLineIndex = m_racePointIndexesInLine[lastCompletePointIndex];

		// Keeps mainLine's points up to the last complete point's line index, so line index 6
		// keeps 7 points.
		Vector2[] copy = mainLine.Points;
		Array.Resize(ref copy,pointInLineIndex + 1);

		m_completeLine.Points = copy;
		
	}

	#endregion

	/// <summary>
	/// A map point holds either one stage or a run of boss stages, and IsBoss is decided by whether
	/// bossStages is set.
	/// </summary>
	private class PointToStageLink
	{
		public StageMetaMivatro singleStage;
		public StageMetaMivatro[] bossStages;

		public bool IsBoss( ) { return bossStages != null; }
	}

	/// <summary>
	/// Collapses each run of consecutive stages that share a bossId other than -1 into one boss
	/// point. bossIds -1, -1, 7, 7, 7, -1 give four points, the third holding three stages; the
	/// same bossId after a gap starts a new point.
	/// </summary>
	private List<PointToStageLink> GetChapterPoints( List<StageMetaMivatro> stages )
	{
		var result = new List<PointToStageLink>( );

		for ( int i = 0 ; i < stages.Count ; i++ )
		{
			var stage = stages[i];
			if ( stage.bossId == -1 )
			{
				PointToStageLink link = new PointToStageLink( );
				result.Add( link );

				link.singleStage = stages[i];
				continue;
			}

			//boss 
			int bossId = stage.bossId;
			int bossStartIndex = i;

			int bossStagesCount = 0;
			while ( stages[i].bossId == bossId )
			{
				bossStagesCount++;
				i++;
				if ( i >= stages.Count )
					break;
			}
			// The while loop stops one past the run; stepping back lets the for loop's increment
			// land on the stage after it.
			i--;

			PointToStageLink linkU = new PointToStageLink( );
			result.Add( linkU );

			linkU.bossStages = new StageMetaMivatro[bossStagesCount];
			for ( int j = 0 ; j < bossStagesCount ; j++ )
			{
				linkU.bossStages[j] = stages[j + bossStartIndex];
			}
			continue;
		}
		return result;
	}

	public void Activate( )
	{
		if(m_activatedChapterId != chapterId )
		{
			m_activatedChapterId = chapterId;
			InitChapterContent( );
		}
		UIUtils.SetActive( this , true );
	}

	public void Deactivate( )
	{
		UIUtils.SetActive( this , false );
	}
	
	/// <summary>
	/// Clearing the marker makes the next Activate rebuild even when the chapter id is unchanged.
	/// </summary>
	public void Prepare( int chapterId , UICampaignMapContext campaignMap )
	{
		this.chapterId = chapterId;
		m_parentMapContext = campaignMap;
		name = "Chapter:" + chapterId;
		m_activatedChapterId = -1;
	}

	public void InitChapterContent( )
	{
		RaceChainMetaMivatro chapterChain = m_parentMapContext.chapterManager.FindChapterChain( chapterId );
		var chapterStages = m_parentMapContext.GetStages( chapterId );
		var stagesMetas = GetChapterPoints( chapterStages );

		// The line shape follows the hash of the chain name, or this object's hash when there is
		// no chain.
		int seed = chapterChain != null ? chapterChain.name.GetHashCode( ) : GetHashCode( );
		InitLinePoints( stagesMetas.Count , seed );
		if ( stagesMetas.Count > 9 )
		{
			Trace.LogError( "To many point in chapter(>9): " + chapterChain.name );
		}

		if ( chapterChain != null )
		{
			UIUtils.SetActive( chapterName , true );
			UIUtils.SetTextFromLocDB( chapterName , chapterChain.name );
			UIUtils.SetActive( chapterCarClass.transform.parent , true );
			UIUtils.SetText( chapterCarClass , ( ( int )chapterChain.maxCarClass ).ToString( ) );
			UIUtils.SetActive( chapterNumber.transform.parent , true );
			int chapterNum = CampaignsIds.ChapterIdToOrderInCampaign( chapterId , DI.DependencyInjector.Resolve<BaseModel>( ) );
			UIUtils.SetText( chapterNumber , chapterNum.ToString( ) );
		}
		else
		{
			UIUtils.SetActive( chapterName , false );
			UIUtils.SetActive( chapterCarClass.transform.parent , false );
			UIUtils.SetActive( chapterNumber.transform.parent , false );
		}
		
		// Ends at the last point before the first locked one: open, open, locked, open gives 1,
		// and a locked first point gives -1. The flag turns true at the first locked point and
		// freezes the index from then on.
		int lastCompletePointIndex = -1;
		bool isChapterEntirelyCompleted = false;
		for ( int i = 0 ; i < stagesMetas.Count ; i++ )
		{
			var chapterPoint = stagesMetas[i];

			UIRacePoint stagePoint = GetRacePointFromPool( chapterPoint.IsBoss() );
			stagePoint.SetPosition( GetPointPosition( i ) );
			if ( chapterPoint.IsBoss( ) )
				stagePoint.Link(this, chapterPoint.bossStages);
			else
				stagePoint.Link(this, chapterPoint.singleStage);

			stagePoint.SetAsEndPoint( i == 0 || i == ( stagesMetas.Count - 1 ) );

			if ( stagePoint.state == UIRacePoint.State.Locked )
			{
				isChapterEntirelyCompleted = true;
			}
			else 
				if ( !isChapterEntirelyCompleted )
					lastCompletePointIndex = i;
		}

		InitCompleteLine( lastCompletePointIndex );
		InitChapterFone(chapterChain);


		// The name's parent is shown only when the first point is not locked.
		bool isChapterCompleteEntirely = lastCompletePointIndex == -1;
		UIUtils.SetActive( chapterName.transform.parent , !isChapterCompleteEntirely );
	}

	private UIRacePoint GetRacePointFromPool(bool isBoss)
	{
		// worldPositionStays false keeps the pooled point's local values under pointsRoot.
		UIRacePoint p = m_parentMapContext.GetNextPointFromPool( isBoss );
		p.transform.SetParent( pointsRoot , false );
		return p;
	}

	public void OnClicked(UIRacePoint racePoint)
	{
		StageMetaWrapper stage = new StageMetaWrapper( racePoint.stage );
		stage.Select();

		GlobalEventSystem<StageSelectedEvent>.Raise( new StageSelectedEvent { stageMeta = stage } );
		
	}

	
}
