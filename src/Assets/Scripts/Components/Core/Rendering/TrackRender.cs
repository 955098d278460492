/*
 * Keeps one scene-wide TrackRender, instantiated from the TrackRender resource prefab, which owns
 * the culling, shadowmap and imposter systems found on the same object. Register wraps a
 * TrackItemRenderer's objects in one node per system and stores those nodes by renderer, so
 * Unregister can hand the same nodes back. Before the scene camera culls, the culling system is
 * updated with the camera first, then the imposter and shadowmap systems with the camera position.
 * World-origin shifts are forwarded to all three systems.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rendering
{
    public class TrackRender : FloatingObject
    {
        public static TrackRender instance { get; private set; }
        public static void CreateInstance()
        {
            // Init runs right after instantiation, so the systems are ready before any
            // TrackItemRenderer can register.
            var renderer = (GameObject)Instantiate(Resources.Load("TrackRender"));
            instance = renderer.GetComponent<TrackRender>();
            instance.Init();
        }

        public static void DestroyInstance()
        {
            if (instance != null)
            {
                DestroyImmediate(instance.gameObject);
            }
            // The reference is cleared even when the object was already gone, so a later
            // CreateInstance starts fresh.
            instance = null;
        }

        private CullingSystem m_cullingSystem;
        private ShadowmapSystem m_shadowmapSystem;
        private ImposterSystem m_imposterSystem;

        private List<TrackItemRenderer> m_renderers;
        private Dictionary<TrackItemRenderer, INode> m_shadowmapNodes;
        private Dictionary<TrackItemRenderer, INode> m_imposterNodes;

        public CullingSystem cullingSystem { get { return m_cullingSystem; } }
        public ShadowmapSystem shadowmapSystem { get { return m_shadowmapSystem; } }
        public ImposterSystem imposterSystem { get { return m_imposterSystem; } }

        public void Init()
        {
            m_renderers = new List<TrackItemRenderer>();
            m_imposterNodes = new Dictionary<TrackItemRenderer, INode>();
            m_shadowmapNodes = new Dictionary<TrackItemRenderer, INode>();

            m_cullingSystem = GetComponent<CullingSystem>();
            m_imposterSystem = GetComponent<ImposterSystem>();
            m_shadowmapSystem = GetComponent<ShadowmapSystem>();

            m_cullingSystem.Init();
            m_imposterSystem.Init();
            m_shadowmapSystem.Init();

            // The hook is tied to Init rather than to enabling, and is removed only in OnDestroy.
            MainRender.onSceneCameraPreCull += OnPreCull;
        }

        private void OnDestroy()
        {
            m_renderers.Clear();
            m_renderers = null;

            MainRender.onSceneCameraPreCull -= OnPreCull;
        }

        public void Register(TrackItemRenderer renderer)
        {
            // A renderer registered twice is ignored, so the systems never receive duplicate
            // nodes.
            if (!m_renderers.Contains(renderer))
            {
                // Both nodes carry the renderer's same culling object alongside their own system
                // object.
                var shadowmapNode = new ShadowmapSystemNode()
                {
                    cullingObject = renderer.cullingObject,
                    shadowmapObject = renderer.shadowmapObject
                };

                var imposterNode = new ImposterSystemNode()
                {
                    cullingObject = renderer.cullingObject,
                    imposterObject = renderer.imposterObject
                };

                m_cullingSystem.Register(renderer.cullingObject);
                m_shadowmapSystem.Register(shadowmapNode);
                m_imposterSystem.Register(imposterNode);

                m_renderers.Add(renderer);
                m_shadowmapNodes.Add(renderer, shadowmapNode);
                m_imposterNodes.Add(renderer, imposterNode);
            }
        }

        public void Unregister(TrackItemRenderer renderer)
        {
            if (m_renderers.Contains(renderer))
            {
                m_cullingSystem.Unregister(renderer.cullingObject);
                // The stored nodes are looked up rather than rebuilt, so each system removes
                // exactly the instance it was given in Register.
                m_shadowmapSystem.Unregister(m_shadowmapNodes[renderer] as ShadowmapSystemNode);
                m_imposterSystem.Unregister(m_imposterNodes[renderer] as ImposterSystemNode);

                m_renderers.Remove(renderer);
                m_shadowmapNodes.Remove(renderer);
                m_imposterNodes.Remove(renderer);
            }
        }

        private void OnPreCull()
        {
            var camera = MainRender.sceneCamera;
            m_cullingSystem.UpdateLoop(camera);

            var pos = MainRender.sceneCameraTransform.position;
            m_imposterSystem.UpdateLoop(pos);
            m_shadowmapSystem.UpdateLoop(pos);
        }

        public override void OnChangeWorldOrigin(Vector3 originOffset)
        {
            m_cullingSystem.ChangeWorldOrigin(originOffset);
            m_shadowmapSystem.ChangeWorldOrigin(originOffset);
            m_imposterSystem.ChangeWorldOrigin(originOffset);
        }
    }
}
