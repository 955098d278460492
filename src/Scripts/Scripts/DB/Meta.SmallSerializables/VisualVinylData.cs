/*
 * Serializable vinyl decal settings: a texture plus translate, scale and skew vectors and a
 * rotation angle, with preset defaults.
 */
using System;
using ZalviRel;
using UnityEngine;

namespace DB.Meta.SmallSerializables
{
	[Serializable]
	[CustomType]
	public class VisualVinylData
	{
		public Texture texture;
		public Vector2 translate = new Vector2(-1f, -0.2f);
		public Vector2 scale = new Vector2(2f, 0.3f);
		public Vector2 skew = new Vector2(5f, 5f);
		public float angle = -5f;
    }
}
