/*
 * Applies a car's visual customization: driver attachment and visibility, body paint, livery, a
 * flashing-light object and wheel caps. Paint and livery go through ApplyMatParamsByNamePart. It
 * changes every material whose name contains BodyColorMaterialPattern, on each MeshRenderer under
 * the body object, through a MaterialAccessor added on demand. Wheel caps depend on the
 * WheelCapParent transforms collected in Awake. The cap and light instances belong to this
 * component and are destroyed when they are replaced.
 */
using DB;
using DB.Meta;
using DB.Meta.SmallSerializables;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;




/// <summary>
/// BaseCar customization script.
/// Reponsible for managing car's visual aspects. 
/// </summary>
[AddComponentMenu("Scripts/Car/CustomizeCar")]
[RequireComponent(typeof(BaseCar))]
public class CustomizeCar : MonoBehaviour
{
    [SerializeField]
    private GameObject m_driverRoot;

    [SerializeField]
    private GameObject m_carBodyGO;

    /// <summary>
    /// m_rimParents is filled in Awake. m_rimGOs holds the cap spawned for each parent at the same
    /// index.
    /// </summary>
    private GameObject[] m_rimParents;
    private GameObject[] m_rimGOs;

    /// <summary>
    /// Holds the instance made by SetFlashingLight, not a prefab asset, so it can be moved or
    /// destroyed later.
    /// </summary>
    private GameObject m_flashingLightPrefab;

    /// <summary>
    /// Substring that selects body materials for paint, livery and colour lookup.
    /// </summary>
    public string BodyColorMaterialPattern = "Paint";


    public VisualFlashingLightData flashingLightData
    {
        get;
        private set;
    }

    public VisualVinylData vinylData
    {
        get;
        private set;
    }
   
   


    private void Awake()
    {
        // SpawnWheelCaps needs this list and logs an error if it is null.
        m_rimParents = transform.FindChildrenWithName("WheelCapParent", true);
    }


    public void AttachDriver(GameObject driver)
    {
        // The driver goes under m_driverRoot, or under this GameObject when the field is null.
        var driverRoot = m_driverRoot ?? gameObject;
        driverRoot.AddChildResetPRS(driver);
    }

    public void ShowDriver()
    {
        if (m_driverRoot)
        {
            m_driverRoot.SetActive(true);
        }
    }

    public void HideDriver()
    {
        if (m_driverRoot)
        {
            m_driverRoot.SetActive(false);
        }
    }

    public void SetCarColor(CarColorMetaMivatro colorMeta)
    {
        SetCarColor(colorMeta.color);
    }

    public void SetCarColor(Color color)
    {
        if (m_carBodyGO == null) return;
        var carBodyRenderers = m_carBodyGO.GetComponentsInChildren<MeshRenderer>();
        // The reflection tint is the paint × 5 plus a small red bias, clamped per channel, then
        // blended from gray by its own grayscale. Fade is 23% of the paint. Example: paint (0.1,
        // 0.1, 0.1) boosts to about (0.6, 0.5, 0.5), whose grayscale ≈ 0.53, so the reflection
        // lies about halfway between gray and that tint.
        var reflColorLightData = color * 5f + Color.red * 0.1f;
        reflColorLightData.r = Mathf.Clamp01(reflColorLightData.r);
        reflColorLightData.g = Mathf.Clamp01(reflColorLightData.g);
        reflColorLightData.b = Mathf.Clamp01(reflColorLightData.b);
        reflColorLightData.a = Mathf.Clamp01(reflColorLightData.a);
        var reflColor = Color.Lerp(Color.gray, reflColorLightData, reflColorLightData.grayscale);
        var fadeColor = color * 0.23f;
        var carBodyMatParams = new CarTuning.MaterialParameters
        {
            color = color,
            shaderParameters = new List<CarTuning.ShaderParameter>
            {
                new CarTuning.ShaderParameter("_ReflectionColor", reflColor),
                new CarTuning.ShaderParameter("_FadeColor", fadeColor),
            }
        };

        for (int i = 0, iLen = carBodyRenderers.Length; i < iLen; i++)
        {
            ApplyMatParamsByNamePart(BodyColorMaterialPattern, carBodyRenderers[i], carBodyMatParams);
        }
    }

    /// <summary>
    /// Returns the colour of the first body material whose name contains the pattern, in renderer
    /// order. It returns white when there is no body object or no material matches. This lookup is
    /// case-sensitive, while ApplyMatParamsByNamePart ignores case.
    /// </summary>
    public Color GetCarColor()
    {
        if (m_carBodyGO == null) return Color.white;
        var carBodyRenderers = m_carBodyGO.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < carBodyRenderers.Length; i++)
        {
            var colorN = GetMatColorByNamePart(BodyColorMaterialPattern, carBodyRenderers[i]);
            if (colorN != null)
            {
                return (Color)colorN;
            }
        }
        return Color.white;
    }

    public void SetWheelCaps(WheelRimMeta wheelRim)
    {
        // Uses the rim's default rim and spoke colours from its meta data.
        SpawnWheelCaps(wheelRim, wheelRim.defaultRimColor.ToColor(), wheelRim.defaultSpokeColor.ToColor());
    }

    public void SetVinyl(VisualVinylData value)
    {
        // Invalid input leaves the body and the stored vinylData unchanged.
        if (m_carBodyGO == null || value == null || value.texture == null) return;

        vinylData = value;

        var rX = Matrix2x2.GetRotationMatrix(vinylData.angle);
        var sX = Matrix2x2.GetScaleMatrix(vinylData.scale.x, vinylData.scale.y);
        var skX = Matrix2x2.GetSkewMatrix(vinylData.skew.x, vinylData.skew.y);
        // The 2x2 livery transform goes into the upper-left of a 4x4, with the translation in the
        // last column. The inverse's 2x2 part and translation go to the shader. Example: a 2x2
        // part of diag(2,2) with translate (0.5, 0) passes diag(0.5, 0.5) and (-0.25, 0).
        var textureTransformMatrix = rX * sX * skX;
        var vinylTranslate = vinylData.translate;
        var vinylTexture = vinylData.texture;

        var uvMatrix = Matrix4x4.identity;
        uvMatrix.m00 = textureTransformMatrix.m00;
        uvMatrix.m01 = textureTransformMatrix.m01;
        uvMatrix.m10 = textureTransformMatrix.m10;
        uvMatrix.m11 = textureTransformMatrix.m11;
        uvMatrix.m03 = vinylTranslate.x;
        uvMatrix.m13 = vinylTranslate.y;
        var uvMatrixInverse = uvMatrix.inverse;

        Vector4 flatUVMatrixInverse;
        flatUVMatrixInverse.x = uvMatrixInverse.m00;
        flatUVMatrixInverse.y = uvMatrixInverse.m01;
        flatUVMatrixInverse.z = uvMatrixInverse.m10;
        flatUVMatrixInverse.w = uvMatrixInverse.m11;

        Vector2 flatUVTranslateInverse;
        flatUVTranslateInverse.x = uvMatrixInverse.m03;
        flatUVTranslateInverse.y = uvMatrixInverse.m13;

        var carBodyRenderers = m_carBodyGO.GetComponentsInChildren<MeshRenderer>();

        var carBodyMatParams = new CarTuning.MaterialParameters
        {
            shaderParameters = new List<CarTuning.ShaderParameter>
            {
                new CarTuning.ShaderParameter("_LiveryTexture", vinylTexture),
                new CarTuning.ShaderParameter("_LiveryMatrix", flatUVMatrixInverse),
                new CarTuning.ShaderParameter("_LiveryTranslate", (Vector4)flatUVTranslateInverse),
            }
        };

        for (int i = 0, iLen = carBodyRenderers.Length; i < iLen; i++)
        {
            ApplyMatParamsByNamePart(BodyColorMaterialPattern, carBodyRenderers[i], carBodyMatParams);
        }
    }

    public void SetFlashingLight(VisualFlashingLightData value)
    {
        if (m_carBodyGO == null || value == null || value.reference == null) return;

        // The instance is kept when the reference prefab is unchanged, and then only its local
        // transform is updated. A different reference destroys it so a new one is made.
        if (m_flashingLightPrefab != null && (flashingLightData == null || flashingLightData.reference != value.reference))
        {
            Destroy(m_flashingLightPrefab);
            m_flashingLightPrefab = null;
        }

        flashingLightData = value;

        if (m_flashingLightPrefab == null)
        {
            m_flashingLightPrefab = Instantiate(flashingLightData.reference);
            // Parented after instantiation, so the local position, rotation and scale below are
            // relative to the body.
            m_flashingLightPrefab.transform.parent = m_carBodyGO.transform;
        }

        m_flashingLightPrefab.transform.localPosition = flashingLightData.position;
        m_flashingLightPrefab.transform.localRotation = Quaternion.Euler(flashingLightData.rotation);
        m_flashingLightPrefab.transform.localScale = flashingLightData.scale;
    }

    /// <summary>
    /// Loads the cap prefab by Resources path and builds rim and spoke parameters, with reflection
    /// at 2× and fade at 0.5× each colour. It destroys the caps from an earlier call, then spawns
    /// one cap at each parent's pose.
    /// </summary>
    private void SpawnWheelCaps(WheelRimMeta wheelRim, Color wheelRimColor, Color wheelSpokeColor)
    {
        var wheelCapPrefab = Resources.Load(wheelRim.prefab) as GameObject;
        if (wheelCapPrefab == null)
        {
            Trace.LogError(string.Format("Could not load wheel cap prefab '{0}' for wheelCap {1}", wheelRim.prefab, wheelRim.id));
            return;
        }

        var wheelRimParams = new CarTuning.MaterialParameters
        {
            color = wheelRimColor,
            shaderParameters = new List<CarTuning.ShaderParameter>
            {
                new CarTuning.ShaderParameter("_ReflectionColor", wheelRimColor * 2f),
                new CarTuning.ShaderParameter("_FadeColor", wheelRimColor * 0.5f),
            }
        };

        var wheelSpokeParams = new CarTuning.MaterialParameters
        {
            color = wheelSpokeColor,
            shaderParameters = new List<CarTuning.ShaderParameter>
            {
                new CarTuning.ShaderParameter("_ReflectionColor", wheelSpokeColor * 2f),
                new CarTuning.ShaderParameter("_FadeColor", wheelSpokeColor * 0.5f),
            }
        };

        if (m_rimParents == null || wheelCapPrefab == null)
        {
            Trace.LogError("WheelCapsParents or WheelCapPrefab == null");
            return;
        }

        if (m_rimGOs != null)
        {
            foreach (var rimGO in m_rimGOs)
            {
                Destroy(rimGO);
            }
        }

        // Each cap goes in the slot matching its parent; a slot stays null if instantiation
        // returns null.
        m_rimGOs = new GameObject[m_rimParents.Length];
        for (int i = 0; i < m_rimParents.Length; i++)
        {
            var parent = m_rimParents[i];
            var rimGO = (GameObject)Instantiate(wheelCapPrefab, parent.transform.position, parent.transform.rotation);
            if (rimGO == null)
                continue;
            var renderers = rimGO.GetComponentsInChildren<MeshRenderer>();
            rimGO.transform.parent = parent.transform;
            m_rimGOs[i] = rimGO;
            rimGO.SetActive(true);
            // Only the first material of each renderer is tinted, chosen by exact GameObject name:
            // DiskRim takes the rim parameters, DiskSpokes and DiskCap take the spoke parameters.
            // Other renderers, and renderers with no materials, are left as they are.
            for (int j = 0; j < renderers.Length; j++)
            {
                var rend = renderers[j];
                var accessor = rend.GetOrAddComponent<MaterialAccessor>();
                if (accessor.Count == 0) continue;
                if (rend.gameObject.name.Equals("DiskRim"))
                {
                    ApplyMaterialParameters(accessor.Get(0), wheelRimParams);
                }
                else if (rend.gameObject.name.Equals("DiskSpokes") || rend.gameObject.name.Equals("DiskCap"))
                {
                    ApplyMaterialParameters(accessor.Get(0), wheelSpokeParams);
                }
            }
        }
    }


    /// <summary>
    /// Returns the first matching material's colour, or null when the pattern is empty, the
    /// renderer is null or nothing matches.
    /// </summary>
    private Color? GetMatColorByNamePart(string namePart, MeshRenderer renderer)
    {
        if (string.IsNullOrEmpty(namePart) || renderer == null)
        {
            return null;
        }

        var accessor = renderer.GetOrAddComponent<MaterialAccessor>();
        for (int i = 0; i < accessor.Count; i++)
        {
            var mat = accessor.Get(i);
            if (mat.name.Contains(namePart))
            {
                return mat.color;
            }
        }

        return null;
    }

    private void ApplyMatParamsByNamePart(string namePart, MeshRenderer renderer, CarTuning.MaterialParameters parameters)
    {
        if (string.IsNullOrEmpty(namePart) || renderer == null)
        {
            return;
        }

        var accessor = renderer.GetOrAddComponent<MaterialAccessor>();
        for (int i = 0, iLen = accessor.Count; i < iLen; i++)
        {
            var mat = accessor.Get(i);
            // Both strings are uppercased so the match ignores case, and every matching material
            // on the renderer is updated, not only the first.
            if (mat.name.ToUpperInvariant().Contains(namePart.ToUpperInvariant()))
            {
                ApplyMaterialParameters(mat, parameters);
            }
        }
    }


    /// <summary>
    /// Applies only what is set: the colour when present, the main texture when its path is
    /// non-empty and loads, then each shader parameter by its type. An unknown type is logged and
    /// skipped while the remaining parameters still apply.
    /// </summary>
    private void ApplyMaterialParameters(Material mat, CarTuning.MaterialParameters parameters)
    {
        if (mat == null)
        {
            Trace.LogError("Null material");
            return;
        }

        if (parameters.color.HasValue)
        {
            mat.color = parameters.color.Value;
        }

        if (!string.IsNullOrEmpty(parameters.mainTexturePath))
        {
            var mainTexture = Resources.Load(parameters.mainTexturePath, typeof(Texture)) as Texture;
            if (mainTexture != null)
            {
                mat.mainTexture = mainTexture;
            }
        }

        if (parameters.shaderParameters != null)
            foreach (var shParam in parameters.shaderParameters)
            {
                switch (shParam.type)
                {
                    case CarTuning.ShaderParameterTypes.Color:
                        mat.SetColor(shParam.name, shParam.cValue);
                        break;
                    case CarTuning.ShaderParameterTypes.Float:
                        mat.SetFloat(shParam.name, shParam.fValue);
                        break;
                    case CarTuning.ShaderParameterTypes.Texture:
                        mat.SetTexture(shParam.name, shParam.tValue);
                        break;
                    case CarTuning.ShaderParameterTypes.Vector:
                        mat.SetVector(shParam.name, shParam.vValue);
                        break;
                    default:
                        Trace.LogError("Cant use parameter type = " + shParam.type);
                        break;
                }
            }
    }
}
