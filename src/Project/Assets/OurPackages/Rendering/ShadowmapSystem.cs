using System.Collections.Generic;
using Rendering.Utils;
using UnityEngine;
using UnityEngine.Rendering;

namespace Rendering
{
    public class ShadowmapSystem : MonoBehaviour
    {
        private const int BIG_SHADOW_CASTER_SIZE = 60;
        private const int BIG_SHADOW_CASTER_SIZE_SQR = BIG_SHADOW_CASTER_SIZE * BIG_SHADOW_CASTER_SIZE;

        // assets:
        [SerializeField] private Shader m_depthShader;
        [SerializeField] private Shader m_shadowShader;
        [SerializeField] private Shader m_blurShader;
        [SerializeField] private Shader m_paddingShader;
        [SerializeField] private Shader m_globalShadowShader;
        [SerializeField] private LayerMask m_visibleLayers;
        [SerializeField] private LayerMask m_globalShadowVisibleLayers;
        [SerializeField]
        private RenderTextureFormat[] m_preferredTextureFormats;

        // internal data:
        private ShadowmapSystemSettings m_settings;
        private State m_state;
        private RenderTextureFormat m_finalTextureFormat;
        private List<ShadowmapReciever> m_recievers;
        private List<ShadowmapSystemNode> m_nodes;

        private Vector3 m_cameraPosition;
        private ShadowmapSystemNode m_currentNode;
        private ShadowmapSystemNode m_nextNode;
        private ShadowmapSystemNode m_prevNode;
        private ShadowmapObject.RendererSet m_currentBakerRendererSet;

        // cam:
        private Camera m_camera;
        private Transform m_cameraTransform;

        // textures:
        private int m_depthMapOnwerId;
        private RenderTextureFactory m_rtFactory;

        private RenderTexture m_depthMap;
        private RenderTexture m_blurShadowMap;
        private RenderTexture m_shadowMap;
        

        // materials:
        private Material m_blurMat;
        private Material m_paddingMat;

        private enum State
        {
            CheckNodes,
            NeedRendererSet,

            DoDepthMap,
            DoGlobalShadowMap,
            DoShadowMap,
            DoBlur,
            DoPadding,
            DiscardContents
        }


        public void Init()
        {
            var supported = GetSupportedTextureFormat(m_preferredTextureFormats, out m_finalTextureFormat);
            if(!supported)
            {
                Trace.LogError("ShadowmapBakery is not supported");
                enabled = false;
                return;
            }
            m_rtFactory = new RenderTextureFactory();
            m_recievers = new List<ShadowmapReciever>();
            m_nodes = new List<ShadowmapSystemNode>();
            InitCamera();
            QualityManager.Subscribe(ChangeQuality);
        }
        public void Register(ShadowmapSystemNode node)
        {
            if(!m_nodes.Contains(node))
            {
                m_nodes.Add(node);
            }
            else
            {
                #if APPLICATION_MODE_DEVELOPMENT
                Trace.LogError($"Try to register node with GO '{node.cullingObject.gameObject.name}'");
                #endif
            }
        }
        public void Unregister(ShadowmapSystemNode node)
        {
            if(m_nodes.Contains(node))
            {
                m_nodes.Remove(node);
                if(m_currentNode == node)
                {
                    m_currentNode = null;
                    m_state = State.CheckNodes;
                }
            }
            else
            {
                #if APPLICATION_MODE_DEVELOPMENT
                Trace.LogError($"Try to unregister node with GO '{node.cullingObject.gameObject.name}' (which don't registered)");
                #endif
            }
        }
        public void Register(ShadowmapReciever reciever)
        {
            if(!m_recievers.Contains(reciever))
            {
                m_recievers.Add(reciever);
            }
            else
            {
                #if APPLICATION_MODE_DEVELOPMENT
                Trace.LogError($"Try to register reciever with GO '{reciever.renderer.gameObject.name}'");
                #endif
            }
        }
        public void Unregister(ShadowmapReciever reciever)
        {
            if(m_recievers.Contains(reciever))
            {
                m_recievers.Remove(reciever);
            }
            else
            {
                #if APPLICATION_MODE_DEVELOPMENT
                Trace.LogError($"Try to unregister reciever with GO '{reciever.renderer.gameObject.name}' (which don't registered)");
                #endif
            }
        }
        public void ReleaseRenderTexture(RenderTexture rt)
        {
            m_rtFactory.Release(rt);
        }
        public void ChangeWorldOrigin(Vector3 originOffset)
        {
            for(int i = 0; i < m_nodes.Count; i++)
            {
                m_nodes[i].shadowmapObject.MoveProjectedShadowMatrix(originOffset);
            }
        }
        public void UpdateLoop(Vector3 cameraPosition)
        {
            if(m_settings == null || m_settings.enabled == false) return;
            m_cameraPosition = cameraPosition;
            switch(m_state)
            {
                case State.CheckNodes:
                {
                    CheckNodes();
                    if(m_currentNode != null)
                    {
                        m_state = m_depthMapOnwerId != m_currentNode.GetHashCode() ? State.DoDepthMap : State.NeedRendererSet;
                    }
                    break;
                }
                case State.DoDepthMap:
                {
                    RenderDepthMap();
                    m_depthMapOnwerId = m_currentNode.GetHashCode();
                    m_state = State.DoGlobalShadowMap;
                    break;
                }
                case State.DoGlobalShadowMap:
                {
                    var globalShadowMap = m_rtFactory.Get(m_settings.globalShadowMapSize, m_settings.globalShadowMapSize, 16, m_finalTextureFormat, FilterMode.Bilinear, TextureWrapMode.Clamp);
                    RenderGlobalShadowMap(globalShadowMap);
                    m_currentNode.shadowmapObject.projectedShadowmap = globalShadowMap;
                    m_currentNode.shadowmapObject.projectedShadowMatrix = CalcShadowMatrix(m_camera);
                    m_state = State.NeedRendererSet;
                    break;
                }
                case State.NeedRendererSet:
                {
                    m_currentBakerRendererSet = m_currentNode.shadowmapObject.GetCurrentRendererSet();
                    m_state = State.DoShadowMap;
                    break;
                }
                case State.DoShadowMap:
                {
                    if(m_settings.useBlur)
                    {
                        RenderShadowMap(m_blurShadowMap);
                        m_state = State.DoBlur;
                    }
                    else
                    {
                        RenderShadowMap(m_shadowMap);
                        m_state = State.DoPadding;
                    }
                    break;
                }
                case State.DoBlur:
                {
                    Blur(m_blurShadowMap, m_shadowMap);
                    m_state = State.DoPadding;
                    break;
                }
                case State.DoPadding:
                {
                    var paddedShadowMap = m_rtFactory.Get(m_settings.shadowMapSize,
                                                        m_settings.shadowMapSize,
                                                        0,
                                                        m_finalTextureFormat,
                                                        FilterMode.Bilinear,
                                                        TextureWrapMode.Clamp);
                    Padding(m_shadowMap, paddedShadowMap);
                    m_currentNode.shadowmapObject.Finilize(m_currentBakerRendererSet, paddedShadowMap);
                    m_state = State.DiscardContents;
                    break;
                }
                case State.DiscardContents:
                {
                    m_shadowMap.DiscardContents();
                    if(m_settings.useBlur)
                    {
                        m_blurShadowMap.DiscardContents();
                    }
                    m_state = State.CheckNodes;
                    break;
                }
            }
            UpdateReceivers();
        }
        private void InitCamera()
        {
            var go = new GameObject("shadow_depth_camera");

            m_cameraTransform = go.transform;
            m_cameraTransform.SetParent(transform);

            m_camera = go.AddComponent<Camera>();
            m_camera.clearFlags = CameraClearFlags.SolidColor;
            m_camera.renderingPath = RenderingPath.VertexLit;
            m_camera.depthTextureMode = DepthTextureMode.None;
            m_camera.opaqueSortMode = OpaqueSortMode.Default;
            m_camera.transparencySortMode = TransparencySortMode.Orthographic;
            m_camera.backgroundColor = Color.white;
            // camera lens:
            m_camera.orthographic = true;
            m_camera.aspect = 1;
            // finalize:
            m_camera.enabled = false;
        }
        private void ChangeQuality(QualitySettings qualitySettings)
        {
            m_settings = qualitySettings.shadowmapBakery ?? new ShadowmapSystemSettings();
            Invalidate();
        }
        private void OnDestroy()
        {
            if(m_camera != null) Destroy(m_camera.gameObject);
            if(m_paddingMat != null) Destroy(m_paddingMat);
            if(m_blurMat != null) Destroy(m_blurMat);
            m_rtFactory.Release(m_depthMap);
            m_rtFactory.Release(m_blurShadowMap);
            m_rtFactory.Release(m_shadowMap);
            m_nodes.Clear();
            m_rtFactory.Dispose();
            QualityManager.Unsubscribe(ChangeQuality);
        }
        private void Invalidate()
        {
            PrepareRenderTextures();
            PrepareMaterials();
            for(int i = 0; i < m_nodes.Count; i++)
            {
                 m_nodes[i].shadowmapObject.Invalidate();
            }
            for(int i = 0; i < m_recievers.Count; i++)
            {
                m_recievers[i].SetProjectedShadow(null);
            }
            m_currentNode = null;
            m_depthMapOnwerId = 0;
            m_currentBakerRendererSet = null;
            m_state = State.CheckNodes;
        }
        private void PrepareRenderTextures()
        {
            var settings = m_settings;
            m_rtFactory.Release(m_depthMap);
            m_rtFactory.Release(m_blurShadowMap);
            m_rtFactory.Release(m_shadowMap);
            if(m_settings == null) return;
            m_depthMap = m_rtFactory.Get(settings.depthMapSize, settings.depthMapSize, 16, RenderTextureFormat.ARGB32, FilterMode.Bilinear, TextureWrapMode.Clamp);
            if(settings.useBlur)
            {
                m_blurShadowMap = m_rtFactory.Get(settings.shadowMapSize, settings.shadowMapSize, 0, RenderTextureFormat.ARGB32, FilterMode.Bilinear, TextureWrapMode.Clamp);
            }
            m_shadowMap = m_rtFactory.Get(settings.shadowMapSize, settings.shadowMapSize, 0, RenderTextureFormat.ARGB32, FilterMode.Bilinear, TextureWrapMode.Clamp);
        }
        private void PrepareMaterials()
        {
            if(m_paddingMat != null) Destroy(m_paddingMat);
            if(m_blurMat != null) Destroy(m_blurMat);
            if(m_settings == null) return;
            m_paddingMat = new Material(m_paddingShader);
            if(m_settings.useBlur) m_blurMat = new Material(m_blurShader);
        }
        private void CheckNodes()
        {
            if(m_currentNode != null)
            {
                if(m_currentNode.shadowmapObject.requireComputing) return;
                m_currentNode = null;
            }
            for(int i = 0; i < m_nodes.Count; i++)
            {
                var node = m_nodes[i];
                bool isReachable = IsReachable(node);
                if(isReachable && node.shadowmapObject.requireComputing && m_currentNode == null)
                {
                    m_nextNode = i < m_nodes.Count - 1 ? m_nodes[i + 1] : null;
                    m_prevNode = i > 0 ? m_nodes[i - 1] : null;
                    m_currentNode = node;
                }
                else if(isReachable == false && node.shadowmapObject.requireComputing == false)
                {
                    node.shadowmapObject.Invalidate();
                }
            }
        }
        private bool IsReachable(ShadowmapSystemNode node)
        {
            if(node.cullingObject.isVisible == false) return false;
            if(node.cullingObject.SqrDistanceTo(m_cameraPosition) < m_settings.bakingDistance * m_settings.bakingDistance) return true;
            return false;
        }
        private void AlignCameraToBounds(Bounds bounds)
        {
            AlignToBounds.AlignCamera(m_camera, m_cameraTransform, Environment.instance.LimitedSunDirection, bounds, 200f);
        }
        private void RenderDepthMap()
        {
            AlignCameraToBounds(m_currentNode.cullingObject.bounds);
            m_currentNode.cullingObject.ChangeRenderersStates(CullingObject.Mode.Func, EnableShadowCaster);
            if(m_nextNode != null) m_nextNode.cullingObject.ChangeRenderersStates(CullingObject.Mode.Func, EnableShadowCaster);
            if(m_prevNode != null) m_prevNode.cullingObject.ChangeRenderersStates(CullingObject.Mode.Func, EnableShadowCaster);
            m_camera.cullingMask = m_visibleLayers;
            m_camera.backgroundColor = Color.white;
            m_camera.targetTexture = m_depthMap;
            m_camera.RenderWithShader(m_depthShader, "RenderType");
            m_camera.targetTexture = null;
            m_currentNode.cullingObject.ChangeRenderersStates(CullingObject.Mode.Default);
            if(m_nextNode != null) m_nextNode.cullingObject.ChangeRenderersStates(CullingObject.Mode.Default);
            if(m_prevNode != null) m_prevNode.cullingObject.ChangeRenderersStates(CullingObject.Mode.Default);
        }
        private void RenderGlobalShadowMap(RenderTexture targetTexture)
        {
            AlignCameraToBounds(m_currentNode.cullingObject.bounds);
            Shader.SetGlobalFloat("_SB_Bias", m_settings.depthBias);
            Shader.SetGlobalTexture("_SB_DepthMap", m_depthMap);
            Shader.SetGlobalMatrix("_SB_ShadowMatrix", CalcShadowMatrix(m_camera));
            m_currentNode.cullingObject.ChangeRenderersStates(CullingObject.Mode.Func, EnableShadowCaster);
            if(m_nextNode != null) m_nextNode.cullingObject.ChangeRenderersStates(CullingObject.Mode.Func, EnableShadowCaster);
            if(m_prevNode != null) m_prevNode.cullingObject.ChangeRenderersStates(CullingObject.Mode.Func, EnableShadowCaster);
            m_camera.cullingMask = m_globalShadowVisibleLayers;
            m_camera.backgroundColor = Color.white;
            m_camera.targetTexture = targetTexture;
            m_camera.RenderWithShader(m_globalShadowShader, "SpecialTag");
            m_camera.targetTexture = null;
            m_currentNode.cullingObject.ChangeRenderersStates(CullingObject.Mode.Default);
            if(m_nextNode != null) m_nextNode.cullingObject.ChangeRenderersStates(CullingObject.Mode.Default);
            if(m_prevNode != null) m_prevNode.cullingObject.ChangeRenderersStates(CullingObject.Mode.Default);
        }
        private void RenderShadowMap(RenderTexture targetTexture)
        {
            AlignCameraToBounds(m_currentNode.cullingObject.bounds);
            Shader.SetGlobalFloat("_SB_Bias", m_settings.depthBias);
            Shader.SetGlobalTexture("_SB_DepthMap", m_depthMap);
            Shader.SetGlobalMatrix("_SB_ShadowMatrix", CalcShadowMatrix(m_camera));
            // set owner layer
            var renderer = m_currentBakerRendererSet.renderer;
            var prevLayer = renderer.gameObject.layer;
            var prevEnabled = renderer.enabled;
            renderer.gameObject.layer = 31;
            renderer.enabled = true;
            m_camera.cullingMask = int.MinValue;
            m_camera.backgroundColor = Color.clear;
            m_camera.targetTexture = targetTexture;
            
            m_camera.RenderWithShader(m_shadowShader, string.Empty);
            m_camera.targetTexture = null;
            renderer.gameObject.layer = prevLayer;
            renderer.enabled = prevEnabled;
        }
        private void Blur(RenderTexture from, RenderTexture to)
        {
            Graphics.Blit(from, to, m_blurMat);
        }
        private void Padding(RenderTexture from, RenderTexture to)
        {
            Graphics.Blit(from, to, m_paddingMat);
        }
        private void UpdateReceivers()
        {
            for(int i = 0; i < m_recievers.Count; i++)
            {
                var reciever = m_recievers[i];
                var position = reciever.position;
                var distance = float.MaxValue;
                ShadowmapSystemNode node = null;
                for(int n = 0; n < m_nodes.Count; n++)
                {
                    var tempNode = m_nodes[n];
                    if(tempNode.shadowmapObject.requireComputing) continue;
                    
                    if(!tempNode.cullingObject.bounds.Contains(position))
                    {
                        continue;
                    }
                    
                    var newDistance = tempNode.cullingObject.SqrDistanceTo(position);
                    if(newDistance < distance)
                    {
                        distance = newDistance;
                        node = tempNode;
                    }
                }
                if(node != null) reciever.SetProjectedShadow(node.shadowmapObject);
            }
        }
        
        private static bool GetSupportedTextureFormat(RenderTextureFormat[] preferredTextureFormats, out RenderTextureFormat textureFormat)
        {
            textureFormat = RenderTextureFormat.Default;
            for(int i = 0; i < preferredTextureFormats.Length; i++)
            {
                if(SystemInfo.SupportsRenderTextureFormat(preferredTextureFormats[i]))
                {
                    textureFormat = preferredTextureFormats[i];
                    return true;
                }
            }
            return false;
        }
        private static Matrix4x4 CalculateUVProjectionMatrix(Camera cam)
        {
            var clipToUvMatrix = Matrix4x4.TRS(Vector3.one * 0.5f, Quaternion.identity, Vector3.one * 0.5f);
            float n = cam.nearClipPlane;
            float f = cam.farClipPlane;
            float t = cam.orthographicSize * cam.aspect;
            float b = cam.orthographicSize;
            var projectionMatrix = new Matrix4x4();
            projectionMatrix.SetRow(0, new Vector4(1/t, 0, 0, 0));
            projectionMatrix.SetRow(1, new Vector4(0, 1/b, 0, 0));
            projectionMatrix.SetRow(2, new Vector4(0, 0, -2/(f-n), 0));
            projectionMatrix.SetRow(3, new Vector4(0, 0, 0, 1));
            return clipToUvMatrix * projectionMatrix;
        }
        private static Matrix4x4 CalcShadowMatrix(Camera cam)
        {
            return CalculateUVProjectionMatrix(cam) * cam.worldToCameraMatrix;
        }
        private static bool EnableShadowCaster(Renderer r)
        {
            return r.shadowCastingMode == ShadowCastingMode.On;
        }
    }
}
