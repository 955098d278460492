/*
 * Serializable inclusive ranges, one with int bounds and one with float bounds. The constructors
 * and most queries call Normalize first, which swaps min and max when they are reversed, so bounds
 * set directly on the fields still work.
 */
using System;
using UnityEngine;

[Serializable]
public struct Range
{
    public int    min;
    public int    max;

    public Range( int from, int to )
    {
        this.min = from;
        this.max = to;
        Normalize();
    }

    /// <summary>
    /// True only when both bounds are 0.
    /// </summary>
    public bool isZero => this.min == 0 && this.min == this.max;

    public void Normalize()
    {
        if( this.min > this.max )
        {
            var tmp  = this.min;
            this.min = this.max;
            this.max = tmp;
        }
    }

    public bool IsInRange( int x )
    {
        Normalize();
        return x >= this.min && x <= this.max;
    }

    public int GetRandom()
    {
        Normalize();
        // Unity's int Random.Range excludes its upper bound, so the +1 makes max reachable:
        // Range(1,3) yields 1, 2 or 3.
        return UnityEngine.Random.Range( this.min, this.max + 1 );
    }

    public int GetRandom( System.Random random )
    {
        Normalize();
        // System.Random.Next also excludes its upper bound, hence the same +1.
        return random.Next( this.min, this.max + 1 );
    }
}

[Serializable]
public struct RangeF
{
    public float min;
    public float max;

    public RangeF( float from, float to )
    {
        this.min = from;
        this.max = to;
        Normalize();
    }

    public bool isZero => this.min == 0.0f && this.min == this.max;

    public void Normalize()
    {
        if( this.min > this.max )
        {
            var tmp  = this.min;
            this.min = this.max;
            this.max = tmp;
        }
    }

    public bool IsInRange( float x )
    {
        Normalize();
        return x >= this.min && x <= this.max;
    }

    public float GetRandom()
    {
        Normalize();
        return UnityEngine.Random.Range( this.min, this.max );
    }

    public float GetRandom( System.Random random )
    {
        Normalize();
        // NextDouble lies in [0,1), so the result lies in [min, max).
        return (float)( random.NextDouble() * ( this.max - this.min ) + this.min );
    }

    public float GetSize()
    {
        return this.max - this.min;
    }

    /// <summary>
    /// Widens the range to cover value: [2 .. 5] after Add(7) becomes [2 .. 7].
    /// </summary>
    public void Add( float value )
    {
        if( value < this.min ) this.min = value;
        if( value > this.max ) this.max = value;
    }

    public float Lerp( float t )
    {
        Normalize();
        // Mathf.Lerp clamps t to [0,1], so results stay within the bounds.
        return Mathf.Lerp( this.min, this.max, t );
    }

    public override string ToString()
    {
        return $"[{this.min} .. {this.max}]";
    }
}
