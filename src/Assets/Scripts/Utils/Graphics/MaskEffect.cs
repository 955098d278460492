using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Writes each vertex position, normalized to the mask rect, into uv1, and renders with a material
/// copy that has MASK_EFFECT enabled and the mask texture set.
/// </summary>
[ExecuteInEditMode]
public class UIMaskEffect : BaseMeshEffect, IMaterialModifier
{
	private const string MaskTexPropertyName = "_MaskTex";

	public RectTransform MMaskRectTransform
	{
		get { return m_maskRectTransform; }
		set {
			m_maskRectTransform = value;
			// uv1 depends on the mask rect, so the mesh must be rebuilt.
			graphic.SetVerticesDirty();
		}
	}

	public Texture maskTexture
	{
		get { return m_maskTexture; }
		set
		{
			m_maskTexture = value;
			// This only updates an existing copy; SetMaterialDirty makes GetModifiedMaterial run
			// and create one if needed.
			SetupMaskSprite();
			graphic.SetMaterialDirty();
		}
	}

	[SerializeField]
	private RectTransform m_maskRectTransform;

	[SerializeField]
	private Texture m_maskTexture;

	private int m_maskTexPropertyID;
	private Material m_lastBaseMaterial;
	private Material m_modifiedMaterial;

	private const string MaskEffectKeyword = "MASK_EFFECT";

	protected UIMaskEffect()
	{
	}

	/// <summary>
	/// Called by Unity when enabled.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		// Must be set before SetupMaskSprite uses it.
		m_maskTexPropertyID = Shader.PropertyToID(MaskTexPropertyName);

		graphic.SetVerticesDirty();
		graphic.SetMaterialDirty();
	}

	/// <summary>
	/// Called by Unity when disabled.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();

		if (m_modifiedMaterial != null)
		{
			// The destroyed copy compares equal to null, so the next GetModifiedMaterial builds a
			// fresh one.
			DestroyImmediate(m_modifiedMaterial);
		}

		graphic.SetVerticesDirty();
		graphic.SetMaterialDirty();
	}

	private void Update()
	{
		// Rebuilt every frame because the mask rect can move without notifying this graphic.
		graphic.SetVerticesDirty();
	}

	/// <summary>
	/// Modifies the UIVertex stream and adds additional data in the UV1 channel to output the normalized clip rect space position of the vertex.
	/// </summary>
	/// <param name="vh">Mutable vertex stream and assembler.</param>
	public override void ModifyMesh(VertexHelper vh)
	{
		if (!IsActive() || m_maskRectTransform == null || m_maskTexture == null)
		{
			return;
		}

		// Get the clip rect in the clip RectTransform's local space.
		var clipRect = m_maskRectTransform.rect;

		UIVertex vert = new UIVertex();
		for (int i = 0; i < vh.currentVertCount; i++)
		{
			vh.PopulateUIVertex(ref vert, i);

			// Peform the clip transformations in local space.
			var localPos = m_maskRectTransform.InverseTransformPoint(graphic.rectTransform.TransformPoint(vert.position));

			// Normalize the UV coordinates based on the clip rect.
			var normalizedClipSpacePos = new Vector2(localPos.x, localPos.y);
			// For a rect at x -50 with width 100, local x 0 becomes 0.5. A zero width or height
			// gives infinite or NaN coordinates.
			normalizedClipSpacePos.x -= clipRect.x;
			normalizedClipSpacePos.y -= clipRect.y;

			normalizedClipSpacePos.x /= clipRect.width;
			normalizedClipSpacePos.y /= clipRect.height;

			vh.PopulateUIVertex(ref vert, i);
			vert.uv1 = normalizedClipSpacePos;
			vh.SetUIVertex(vert, i);
		}
	}

	/// <summary>
	/// Returns a modified material for rendering.
	/// </summary>
	/// <param name="baseMaterial">Base material to set as a parent. Usually the type specific stencil pass will be applied and override any parent modifications.</param>
	/// <returns>Returns a new material with any alterations needed placed onto the base material.</returns>
	public Material GetModifiedMaterial(Material baseMaterial)
	{
		if (!IsActive() || m_maskTexture == null)
		{
			return baseMaterial;
		}

		// A new copy is needed when the base material changes or the copy was destroyed on
		// disable.
		if (m_lastBaseMaterial != baseMaterial || m_modifiedMaterial == null)
		{
			// Destroy the old generated material if any exists.
			DestroyImmediate(m_modifiedMaterial);

			// Setup a new material based on the custom parent material and indexed shader ID's.
			m_modifiedMaterial = Instantiate(baseMaterial);
			m_modifiedMaterial.EnableKeyword(MaskEffectKeyword);

			// A fresh copy must get the mask texture, since the setter only updates an existing
			// copy.
			SetupMaskSprite();

			// Update the generated and last cached parent material that was used when rendering.
			m_lastBaseMaterial = baseMaterial;
		}

		return m_modifiedMaterial;
	}

	private void SetupMaskSprite()
	{
		if (m_modifiedMaterial != null)
			m_modifiedMaterial.SetTexture(m_maskTexPropertyID, m_maskTexture);
	}
}
