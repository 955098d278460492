/*
 * Builds StartPosition values for the player and rivals from track distances and lane fractions.
 * Each request picks a distance from start and a fraction across the road. GenerateStartPosition
 * then resolves the nearest visible track item, samples its basis there and interpolates between
 * the item's left and right border offsets. Distances and lane fractions come from the global
 * start-position parameters read at construction. Rivals are spaced by a fixed increment or by
 * per-rival data, and lanes cycle by index.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class StartPositionGenerator
{
    // --------------------------------------------------------------------------------
    // Data 
    // --------------------------------------------------------------------------------

    private float m_playerDistanceFromStart = 0f;
    private TrackBuilder m_trackBuilder = null;
    
    /// <summary>
    /// Fractions across the road, with 0 at the left border and 1 at the right; the constructor
    /// overwrites these defaults.
    /// </summary>
    private float m_leftNormalizedX = 0.25f;
    private float m_middleNormalizedX = 0.5f;
    private float m_rightNormalizedX = 0.75f;
    private float m_distanceIncrease = 15f;

    // --------------------------------------------------------------------------------
    // Creation
    // --------------------------------------------------------------------------------

    public StartPositionGenerator(TrackBuilder trackBuilder) 
    {
        m_trackBuilder = trackBuilder;
        
        // The global parameters instance must exist at construction time.
        DB.Globals.GlobalParams.StartPositionsParams startPositionsParams = DB.Globals.GlobalParams.instance.startPositionsParams;
        m_playerDistanceFromStart = startPositionsParams.playerDistanceFromStart;
        m_leftNormalizedX = startPositionsParams.leftNormalizedX;
        m_middleNormalizedX = startPositionsParams.middleNormalizedX;
        m_rightNormalizedX = startPositionsParams.rightNormalizedX;
        m_distanceIncrease = startPositionsParams.distanceIncrease;
    }

    // --------------------------------------------------------------------------------
    // Public methods 
    // --------------------------------------------------------------------------------

    public StartPosition GeneratePlayerStartPosition()
    {
        return GenerateStartPosition(m_playerDistanceFromStart, m_middleNormalizedX);
    }
    
    public StartPosition GeneratePlayerStartPosition(bool runAtStart, int lanesCount = 3)
    {
        // With two lanes, the player takes the right fraction instead of the middle one.
        float middleNormalizedX = lanesCount == 2 ? m_rightNormalizedX :  m_middleNormalizedX;
        return GenerateStartPosition(m_playerDistanceFromStart, middleNormalizedX, runAtStart);
    }
    
    public StartPosition GenerateRivalStartPosition()
    {
        // A single rival, placed one increment ahead of the player in the middle lane.
        return GenerateStartPosition(m_playerDistanceFromStart + m_distanceIncrease, m_middleNormalizedX);
    }

    public StartPosition[] GenerateRivalStartPositionForPolice(List<DB.Meta.SmallSerializables.PoliceModeRivalData> rivalDataList)
    {
        int rivalsCount = rivalDataList.Count;
        StartPosition[] startPositions = new StartPosition[rivalsCount];

        for (int i = 0; i < rivalsCount; ++i)
        {
            float normalizedX = GetNormalizedX(i);
            int startingDistance = rivalDataList[i].startingDistance;

            // Rivals with no positive starting distance start level with the player. They are
            // placed at random in the left or right lane instead of the indexed lane.
            if (startingDistance <= 0)
            {
                normalizedX = UnityEngine.Random.value < 0.5f ? m_leftNormalizedX : m_rightNormalizedX;
            }

            startPositions[i] = GenerateStartPosition(m_playerDistanceFromStart + startingDistance, normalizedX); 
        }

        return startPositions;
    }
    
    public StartPosition[] GenerateRivalStartPositionForDrag(int rivalsCount, int lanesCount)
    {
        StartPosition[] startPositions = new StartPosition[rivalsCount];
        for (int i = 0; i < rivalsCount; ++i)
        {
            // Drag rivals all start at distance 0, standing still, spread across lanes by index.
            startPositions[i] = GenerateStartPosition(0f, GetNormalizedX(i, lanesCount), false);
        }

        return startPositions;
    }
    
    public StartPosition[] GenerateRivalsStartPositions(int rivalsCount)
    {
        StartPosition[] startPositions = new StartPosition[rivalsCount];

        float distanceFromStart = m_playerDistanceFromStart;
        for (int i = 0; i < rivalsCount; ++i)
        {
            // The distance grows before placing, so the first rival is already one increment
            // ahead. With player 10 and increment 15, rivals sit at 25, 40 and 55 in the left,
            // right and middle lanes.
            distanceFromStart += m_distanceIncrease;
            startPositions[i] = GenerateStartPosition(distanceFromStart, GetNormalizedX(i));
        }

        return startPositions;
    }
    
    // --------------------------------------------------------------------------------
    // Private methods 
    // --------------------------------------------------------------------------------

    private StartPosition GenerateStartPosition(float distanceFromStart, float normalizedX, bool runAtStart = true)
    {
        TrackBuilder.TrackItemInfo trackItemInfo = m_trackBuilder.GetNearestVisibleTrackItem(distanceFromStart);
        // Offset inside the found item, which is the form GetBasisVectors expects.
        float diffInDist = distanceFromStart - trackItemInfo.data.distanceFromStart;

        Vector3 basisOrigin, basisNormal, basisFront, basisRight;
        trackItemInfo.instance.GetBasisVectors(diffInDist, out basisOrigin, out basisNormal, out basisFront, out basisRight);

        // The road's lateral extent comes from point 0 of each border, whatever the distance
        // within the item.
        float fwdLeftBorderX = trackItemInfo.instance.fwdLeftBorder.GetLocalPoint(0).x; 
        float fwdRightBorderX = trackItemInfo.instance.fwdRightBorder.GetLocalPoint(0).x;

        // The position is the basis origin shifted along basisRight by the interpolated border
        // offset; e.g. borders at -6 and 6 with fraction 0.25 give -3. The rotation faces
        // basisFront with basisNormal as up.
        StartPosition sp = new StartPosition()
        {
            position = basisOrigin + basisRight * Mathf.Lerp(fwdLeftBorderX, fwdRightBorderX, normalizedX),
            rotation = Quaternion.LookRotation(basisFront, basisNormal),
            runAtStart = runAtStart,
            distanceFromStart = distanceFromStart
        };

        return sp;
    }

    private float GetNormalizedX(int i, int lanesCount)
    {
        if (lanesCount == 2)
        {
            // Two lanes alternate between fractions 0.25 and 0.75, the centres of two equal
            // halves, regardless of the configured fractions.
            float step = 1f / lanesCount;
            float halfStep = step / 2f;
            int index = i % lanesCount;
            return halfStep + index * step;
        }

        // Any other lane count uses the three-lane cycle.
        return GetNormalizedX(i);
    }
    
    private float GetNormalizedX(int i)
    {
        // Cycles by index: 0 is left, 1 is right, 2 is middle, then the pattern repeats.
        int n = (i + 1) % 3;
        return n == 0 ? m_middleNormalizedX : (n == 1 ? m_leftNormalizedX : m_rightNormalizedX);
    }
}
