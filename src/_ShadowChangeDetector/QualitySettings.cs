/*
 * Holds one quality tier as a Unity asset created from the Rendering/Quality Config menu. It
 * carries global values such as texture size, vSync count, LOD bias (default 2) and shader
 * quality, plus one settings object per rendering subsystem, each starting as a fresh default
 * instance.
 */
using System;
using UnityEngine;

using Rendering;


namespace Rendering
{
    [Serializable]
    [CreateAssetMenu(fileName = "QualitySettings", menuName = "Rendering/Quality Config")]
    public class QualitySettings : ScriptableObject
    {
        public int textureSize;

        public int vSyncCount;

        public float lodBias = 2f;

        public int shaderQuality;

        public MainRenderSettings mainRender = new MainRenderSettings();

        public SunLensFlareSettings sunLensFlare = new SunLensFlareSettings();

        public VignetteSettings vignette = new VignetteSettings();

        public RealtimeReflectionsSettings realtimeReflections = new RealtimeReflectionsSettings();

        public ShadowmapSystemSettings shadowmapBakery = new ShadowmapSystemSettings();

        public CarDynamicShadow.Settings carDynamicShadow = new CarDynamicShadow.Settings();

        public CameraLayerCullDistancesSettings cameraLayerCullingSettings = new CameraLayerCullDistancesSettings();

        public ImposterSystemSettings imposterSettings = new ImposterSystemSettings();


        public QualitySettings()
        {
        }
    }
}
