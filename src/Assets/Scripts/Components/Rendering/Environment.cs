/*
 * Pushes serialized lighting, fog, road and night settings into global shader properties and
 * keywords, and derives a sun direction plus a copy clamped to a minimum elevation. Apply runs on
 * Start, after every scene load, on application resume and from the context menu;
 * ExecuteInEditMode lets it run in the editor too. A static instance is registered in Awake and
 * released in OnDestroy. Fog values are taken from a Sky component's material on the same object.
 * ImposterFog can later push the fog range out without reapplying anything else.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class Environment : MonoBehaviour
{
    public static Environment instance { get; private set; }

    [SerializeField] private Transform m_sunTransform;
    [SerializeField] private Color m_ambientSkyColor;
    [SerializeField] private Color m_ambientGroundColor;
    [SerializeField] private float m_skyAmbientExposure;
    [SerializeField] private Color m_treeLightingColor;
    [SerializeField] private float m_shadowStrength = 1f;
    [SerializeField] private Color m_roadLightQuadColor;
    [SerializeField] private Color m_roadLightColor;
    [SerializeField] private Color m_roadMarkingIllum;
    [SerializeField] private float m_roadPuddlesIntensity = 1f;
    [SerializeField] private float m_roadReflectionsIntensity = 1f;
    [SerializeField] private float m_fogStart;
    [SerializeField] private float m_fogEnd;
    [SerializeField] private float m_fogHeight = 0.4f;
    [SerializeField] private float m_flareBrightness = 1f;
    [SerializeField] private bool m_nightMode;
    [SerializeField] private bool m_nightCarLightsMode;
    [SerializeField] private bool m_disableProjectedCarLights;
    [SerializeField] private float m_additionalShadowBias;
    /// <summary>
    /// Lowest pitch, in degrees, allowed for LimitedSunDirection.
    /// </summary>
    private const float sunMinElevationAngle = 33f;

    public Vector3 SunDirection
    { get { return m_sunDirection; } }
    public Vector3 LimitedSunDirection
    { get { return m_limitedSunDirection; } }
    public bool NightMode
    { get { return m_nightMode; } }
    public bool NightCarLightsMode
    { get { return m_nightCarLightsMode; } }
    public bool DisableProjectedCarLights
    { get { return m_disableProjectedCarLights; } }
    public float AdditinoalShadowBias
    { get { return m_additionalShadowBias; } }

    private Vector3 m_sunDirection;
    private Vector3 m_limitedSunDirection;
    private Sky m_sky;

    [ContextMenu("Apply")]
    public void Apply()
    {
        // Without a sun transform, the sun points straight down, matching the fallback Euler angle
        // of 90 degrees pitch below.
        m_sunDirection = m_sunTransform != null ? m_sunTransform.forward : Vector3.down;
        Vector3 sunEuler = m_sunTransform != null ? m_sunTransform.rotation.eulerAngles : new Vector3(90f, 0f, 0f);
        // Raises a low pitch to the minimum. For example, x = 20 becomes 33, while x = 60 stays
        // 60.
        sunEuler.x = Mathf.Max(sunEuler.x, sunMinElevationAngle);
        m_limitedSunDirection = Quaternion.Euler(sunEuler) * Vector3.forward;

        Shader.SetGlobalColor("_Global_AmbientSkyColor", m_ambientSkyColor);
        Shader.SetGlobalColor("_Global_AmbientGroundColor", m_ambientGroundColor);
        // Exposure is in stops: 0 gives 1, 1 gives 2, and -1 gives 0.5.
        Shader.SetGlobalFloat("_Global_SkyAmbientExposure", Mathf.Pow(2f, m_skyAmbientExposure));
        Shader.SetGlobalColor("_Global_TreeLightingColor", m_treeLightingColor);
        // Sent inverted and clamped: a strength of 1 gives 0, 0.25 gives 0.75, and values above 1
        // give 0.
        Shader.SetGlobalFloat("_Global_ShadowStrength", Mathf.Clamp01(1f - m_shadowStrength));
        Shader.SetGlobalColor("_Global_RoadLightQuadColor", m_roadLightQuadColor);
        Shader.SetGlobalColor("_Global_RoadLightColor", m_roadLightColor);
        Shader.SetGlobalColor("_Global_RoadMarkingIllum", m_roadMarkingIllum);
        Shader.SetGlobalFloat("_Global_RoadPuddlesIntensity", m_roadPuddlesIntensity);
        Shader.SetGlobalFloat("_Global_RoadReflectionsIntensity", m_roadReflectionsIntensity);
        Shader.SetGlobalFloat("_Global_FlareBrightness", m_flareBrightness);

        // Fog is only configured when a Sky component is present. Without one, the FOG_ON keyword
        // keeps whatever state it had.
        Sky sky = GetComponent<Sky>();

        if (sky != null)
        {
            Material skyMaterial = sky.SkyMaterial;
            if (skyMaterial != null)
            {
                Shader.EnableKeyword("FOG_ON");
                // Linear fog, where the fog factor is distance times x plus y, which equals (end -
                // distance) / (end - start): 1 at fogStart and 0 at fogEnd. For example, start 100
                // and end 300 give x = -0.005 and y = 1.5. Start and end must differ.
                Shader.SetGlobalVector("_Global_FogParams", new Vector3(-1f / (m_fogEnd - m_fogStart), m_fogEnd / (m_fogEnd - m_fogStart), m_fogHeight));
                Shader.SetGlobalFloat("_Global_FogSkyScale", skyMaterial.GetFloat("_SkyScale"));
                Shader.SetGlobalFloat("_Global_FogSkyMidColorPos", skyMaterial.GetFloat("_SkyMidColorPos"));
                Shader.SetGlobalColor("_Global_FogSkyTopColor", skyMaterial.GetColor("_SkyTopColor"));
                Shader.SetGlobalColor("_Global_FogSkyMidColor", skyMaterial.GetColor("_SkyMidColor"));
                Shader.SetGlobalColor("_Global_FogSkyBotColor", skyMaterial.GetColor("_SkyBotColor"));
            }
            else
            {
                Shader.DisableKeyword("FOG_ON");
            }
        }

        if (m_nightMode)
        {
            Shader.EnableKeyword("NIGHT_MODE_ON");
        }
        else
        {
            Shader.DisableKeyword("NIGHT_MODE_ON");
        }
    }

    /// <summary>
    /// When active, moves the fog range to 10000 to 10001 so almost nothing nearer is fogged. When
    /// inactive, it restores the serialized range. Only _Global_FogParams changes, and FOG_ON is
    /// left untouched.
    /// </summary>
    public void ImposterFog(bool active)
    {
        float start = 10_000f;
        float end = 10_001f;
        if (!active)
        {
            start = m_fogStart;
            end = m_fogEnd;
        }

        Shader.SetGlobalVector("_Global_FogParams", new Vector3(-1f / (end - start), end / (end - start), m_fogHeight));
    }

    private void Awake()
    {
        instance = this.InitInstance(instance);
        SceneManager.sceneLoaded += OnLevelLoaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnLevelLoaded;
        instance = this.ReleaseInstance(instance);
    }

    private void Start()
    {
        Apply();
    }

    private void OnLevelLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        Apply();
    }

    private void OnApplicationPause(bool isPaused)
    {
        // Reapplies only on resume, when isPaused is false.
        if (!isPaused)
            Apply();
    }
}
