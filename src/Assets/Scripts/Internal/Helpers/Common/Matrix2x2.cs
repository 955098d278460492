/*
 * A 2x2 matrix for 2D rotation, scale and skew, with angles given in degrees. Matrices compose
 * with *, and Transform applies the matrix to a point and then adds a translation. In lhs * rhs,
 * Transform applies rhs first.
 */
using UnityEngine;

public struct Matrix2x2
{
    public float m00;
    public float m01;
    public float m10;
    public float m11;

    /// <summary>
    /// For a point, x' = x·cos + y·sin and y' = -x·sin + y·cos. For example, 90 degrees maps (1,0)
    /// to (0,-1).
    /// </summary>
    public static Matrix2x2 GetRotationMatrix(float rotation)
    {
        float sin = Mathf.Sin(rotation * Mathf.Deg2Rad);
        float cos = Mathf.Cos(rotation * Mathf.Deg2Rad);
        Matrix2x2 result;
        result.m00 = cos;
        result.m01 = sin;
        result.m10 = -sin;
        result.m11 = cos;
        return result;
    }

    public static Matrix2x2 GetScaleMatrix(float x, float y)
    {
        Matrix2x2 result;
        result.m00 = x;
        result.m01 = 0;
        result.m10 = 0;
        result.m11 = y;
        return result;
    }

    /// <summary>
    /// Tangents of the angles become the off-diagonal terms. For example, x = 45 gives m01 = 1, so
    /// (0,1) maps to (1,1).
    /// </summary>
    public static Matrix2x2 GetSkewMatrix(float x, float y)
    {
        Matrix2x2 result;
        result.m00 = 1f;
        result.m01 = Mathf.Tan(x * Mathf.Deg2Rad);
        result.m10 = Mathf.Tan(y * Mathf.Deg2Rad);
        result.m11 = 1f;
        return result;
    }

    public Vector2 Transform(Vector2 p, float translateX, float translateY)
    {
        Vector2 result;
        result.x = p.x * m00 + p.y * m01 + translateX;
        result.y = p.x * m10 + p.y * m11 + translateY;
        return result;
    }

    #region operators
    /// <summary>
    /// Standard row-by-column product, so the result equals applying rhs first and then lhs.
    /// </summary>
    public static Matrix2x2 operator *(Matrix2x2 lhs, Matrix2x2 rhs)
    {
        Matrix2x2 result;
        result.m00 = (lhs.m00 * rhs.m00) + (lhs.m01 * rhs.m10);
        result.m01 = (lhs.m00 * rhs.m01) + (lhs.m01 * rhs.m11);
        result.m10 = (lhs.m10 * rhs.m00) + (lhs.m11 * rhs.m10);
        result.m11 = (lhs.m10 * rhs.m01) + (lhs.m11 * rhs.m11);
        return result;
    }
    #endregion
}
