/*
 * Stands in for far visible nodes with flat quads whose textures an offscreen camera renders on
 * demand. Init must run first: it creates the node list, the texture factory and a disabled
 * camera, then subscribes to quality changes, which can apply settings at once. An external caller
 * drives UpdateLoop with the viewer position. Each pass builds at most one missing imposter for a
 * node beyond minViewDistance and drops imposters that are close again or that fail the angle
 * test. A created imposter takes over the node's visibility through OverrideVisibilityAction, and
 * every quality change drops all imposters so they are rebuilt under the new settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Rendering
{
    public class ImposterSystem : MonoBehaviour
    {
        /// <summary>
        /// Name given to the GameObject that carries the offscreen imposter camera.
        /// </summary>
        private const string CameraName = "imposter_camera";

        /// <summary>
        /// Clear colour for imposter renders; its alpha is zero, so texels the camera draws nothing
        /// into keep zero alpha.
        /// </summary>
        private static Color CameraBackgroundColor = new Color(0.5f, 0.5f, 0.5f, 0);

        /// <summary>
        /// Becomes the imposter camera's culling mask, so only these layers show up in imposter
        /// textures.
        /// </summary>
        [SerializeField] private LayerMask m_visibleLayers;
        [SerializeField] private Mesh m_imposterMesh;
        [SerializeField] private Material m_imposterMaterial;

        /// <summary>
        /// ChangeQuality replaces this and falls back to defaults when a level has none, so it is
        /// never null.
        /// </summary>
        private ImposterSystemSettings m_settings = new ImposterSystemSettings();

        /// <summary>
        /// UpdateLoop scans nodes in registration order, so earlier nodes get their imposters first
        /// when only one is built per call.
        /// </summary>
        private List<ImposterSystemNode> m_nodes;
        /// <summary>
        /// Supplies imposter render textures and takes them back through ReleaseRenderTexture; it
        /// is disposed in OnDestroy.
        /// </summary>
        private RenderTextureFactory m_rtFactory;

        private Transform m_transform;

        private Camera m_camera;
        private Transform m_cameraTransform;

        //
        //INTERFACE
        //
        public void Init()
        {
            m_nodes = new List<ImposterSystemNode>();

            m_rtFactory = new RenderTextureFactory();
            m_transform = transform;

            InitCamera();

            // With invokeImmediately true, ChangeQuality runs now if settings were already
            // applied. It must come after the node list is created because its Invalidate walks
            // m_nodes.
            QualityManager.Subscribe(ChangeQuality, true);
        }

        public void Register(ImposterSystemNode node)
        {
            // Duplicate registrations are ignored, so each node is processed once per UpdateLoop
            // pass.
            if (!m_nodes.Contains(node))
            {
                m_nodes.Add(node);
                return;
            }
        }

        public void Unregister(ImposterSystemNode node)
        {
            // Unregistering a node that was never added does nothing.
            if (m_nodes.Contains(node))
            {
                m_nodes.Remove(node);
                return;
            }

        }

        /// <summary>
        /// Returns rt to the same factory that UpdateLoop takes imposter textures from.
        /// </summary>
        public void ReleaseRenderTexture(RenderTexture rt)
        {
            m_rtFactory.Release(rt);
        }

        public void UpdateLoop(Vector3 cameraPosition)
        {
            // ChangeQuality already invalidated every imposter when these settings arrived, so
            // while disabled nothing is shown or built.
            if (!m_settings.enabled)
            {
                return;
            }
            
            for (int i = 0; i < m_nodes.Count; i++)
            {
                ImposterSystemNode node = m_nodes[i];
                // A node that is not visible keeps whatever imposter state it had.
                if (!node.cullingObject.isVisible)
                {
                    continue;
                }

                float sqrDistance = node.cullingObject.SqrDistanceTo(cameraPosition);
                // Compares squared distances to avoid a square root; with minViewDistance 500 the
                // limit is 250000, so a node 600 units away (360000) takes the imposter path.
                if (sqrDistance > m_settings.minViewDistance * m_settings.minViewDistance)
                {
                    // Points from the viewer to the node's bounds centre; it feeds both the angle
                    // test and Fit.
                    Vector3 direction = node.cullingObject.bounds.center - cameraPosition;

                    // Only existing imposters are tested; when AngleTest returns true for
                    // thresholdAngle (5 by default), the imposter is dropped here and rebuilt
                    // below in the same pass.
                    bool update = node.imposterObject.isCreated && node.imposterObject.AngleTest(direction, m_settings.thresholdAngle);
                    if (update)
                    {
                        // Clears the override before invalidating, so the node's visibility stops
                        // routing to the imposter being torn down.
                        node.cullingObject.OverrideVisibilityAction(null);
                        node.imposterObject.Invalidate();
                    }

                    if (!node.imposterObject.isCreated)
                    {
                        node.imposterObject.Create(m_imposterMesh, m_imposterMaterial, m_transform);
                        // Fit sets the size and rotation that RenderImposter reads, so it must
                        // come before rendering.
                        node.imposterObject.Fit(node.cullingObject.bounds, direction);
                        
                        // Texture size comes from the quality settings (512 by 64 by default) with
                        // a 16-bit depth buffer.
                        RenderTexture rt = m_rtFactory.Get(m_settings.textureWidth, m_settings.textureHeight,
                            16, RenderTextureFormat.Default, FilterMode.Bilinear, TextureWrapMode.Clamp, "temp_rt");

                        RenderImposter(node, cameraPosition, rt);
                        node.imposterObject.BindTexture(rt);

                        // From here on, the node's visibility changes drive the imposter's
                        // SetVisibility.
                        node.cullingObject.OverrideVisibilityAction(node.imposterObject.SetVisibility);

                        // Stops after one build per call, which spreads render cost over frames;
                        // nodes after this one are not examined in this call, not even near ones
                        // that would be invalidated.
                        break;
                    }
                    
                }
                else
                {
                    // The node is within minViewDistance again, so its imposter is dropped and the
                    // override removed.
                    if (node.imposterObject.isCreated)
                    {
                        node.cullingObject.OverrideVisibilityAction(null);
                        node.imposterObject.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Moves every imposter by the negated offset; an offset of (1000, 0, 0) moves them by
        /// (-1000, 0, 0).
        /// </summary>
        public void ChangeWorldOrigin(Vector3 originOffset)
        {
            for (int i = 0; i < m_nodes.Count; i++)
            {
                m_nodes[i].imposterObject.Move(-originOffset);
            }
        }
        //
        //INTERFACE
        //--

        private void InitCamera()
        {
            // The camera sits on a child object and is disabled, so it draws only through the
            // explicit Render call in RenderImposter.
            GameObject cameraObject = new GameObject(CameraName);
            m_cameraTransform = cameraObject.transform;
            m_cameraTransform.SetParent(transform);

            m_camera = cameraObject.AddComponent<Camera>();
            m_camera.clearFlags = CameraClearFlags.SolidColor;
            m_camera.backgroundColor = CameraBackgroundColor;
            m_camera.cullingMask = m_visibleLayers;
            m_camera.renderingPath = RenderingPath.Forward;
            m_camera.depthTextureMode = DepthTextureMode.None;
            m_camera.opaqueSortMode = OpaqueSortMode.Default;
            m_camera.transparencySortMode = TransparencySortMode.Orthographic;
            m_camera.orthographic = false;
            m_camera.enabled = false;
        }

        private void ChangeQuality(QualitySettings qualitySettings)
        {
            // A level without imposter settings gets defaults: enabled, distance 500, angle 5,
            // texture 512 by 64.
            m_settings = qualitySettings.imposterSettings ?? new ImposterSystemSettings();
            // Drops every imposter so later UpdateLoop calls rebuild them under the new settings.
            Invalidate();
        }

        private void Invalidate()
        {
            for (int i = 0; i < m_nodes.Count; i++)
            {
                m_nodes[i].cullingObject.OverrideVisibilityAction(null);
                m_nodes[i].imposterObject.Invalidate();
            }
        }

        /// <summary>
        /// Places the camera at the viewer, turned to the imposter's rotation, and frames the
        /// node's extent so the image fills the quad.
        /// </summary>
        private void RenderImposter(ImposterSystemNode node, Vector3 cameraPosition, RenderTexture rt)
        {
            Vector3 nodeCenter = node.cullingObject.bounds.center;
            
            m_cameraTransform.position = cameraPosition;
            m_cameraTransform.rotation = node.imposterObject.rotation;

            float distance = Vector3.Distance(nodeCenter, cameraPosition);

            float w = node.imposterObject.size.x;
            float h = node.imposterObject.size.y;
            float d = node.imposterObject.size.z * 0.5f;

            // This vertical field of view makes height h exactly fill the view at this distance; h
            // 20 at distance 1000 gives 2·atan(0.01) ≈ 1.15 degrees.
            float fov = 2f * Mathf.Atan(h / (2f * distance)) * Mathf.Rad2Deg;
            // The aspect matches the quad; w 40 and h 10 give 4.
            float aspect = w / h;

            m_camera.fieldOfView = fov;
            m_camera.aspect = aspect;

            // The clip planes enclose half the depth on each side of the centre; distance 600 and
            // size.z 100 give near 550 and far 650. Near is clamped to 0.01 when the node reaches
            // the viewer.
            m_camera.nearClipPlane = Mathf.Max(distance - d, 0.01f);
            m_camera.farClipPlane = distance + d;

            m_camera.targetTexture = rt;

            // The node's renderers are forced on only for this render and set back to Default
            // after it, so the node appears in its texture even while it is hidden.
            node.cullingObject.ChangeRenderersStates(CullingObject.Mode.Enable);

            // Imposter fog is on only around this single Render call.
            Environment.instance.ImposterFog(true);
            m_camera.Render();
            Environment.instance.ImposterFog(false);

            node.cullingObject.ChangeRenderersStates(CullingObject.Mode.Default);

            // Detaches rt so later renders through this camera do not write into it.
            m_camera.targetTexture = null;
        }

        /// <summary>
        /// Unsubscribing here stops QualityManager from calling ChangeQuality on a destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            if (m_camera != null)
            {
                Destroy(m_camera.gameObject);
            }

            m_nodes.Clear();
            m_nodes = null;

            m_rtFactory.Dispose();

            QualityManager.Unsubscribe(ChangeQuality);
        }
    }
}
