using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using DB;
using DI;
using DynamicModels;
using DB.Meta;
using Rendering;
using Utils;
using Utils.CustomEvents;

namespace UI.Previews
{
    public class CarPreviews : MonoBehaviour
    {
        private const float PREVIEW_ASPECT_RATIO = 1.3333334f;
        public const int PREVIEW_WIDTH = 664;
        public const int PREVIEW_HEIGHT = 497;
        public const int POLICE_PREVIEW_WIDTH = 664;
        public const int POLICE_PREVIEW_HEIGHT = 497;

        private const string PREVIEWS_PATH = "UI/Cars/Preview/";
        private const string POLICE_PREVIEWS_PATH = "UI/Cars/PolicePreview/";

        private const string MARKER_TAG = "PreviewsCameraPoint";

        private DynamicModels.CarSelection m_carSelection;

        private Dictionary<int, ResourceImagePreviewProvider> m_resProviders = new Dictionary<int, ResourceImagePreviewProvider>();
        private Dictionary<int, PersistentImagePreviewProvider> m_persProviders = new Dictionary<int, PersistentImagePreviewProvider>();

        private Dictionary<int, ResourceImagePreviewProvider> m_policeProviders = new Dictionary<int, ResourceImagePreviewProvider>();

        public static bool IsCarPreviewPath(string path)
        {
            return !string.IsNullOrEmpty(path) && path.Contains(PREVIEWS_PATH);
        }

        void Start()
        {
            GlobalEventSystem.GlobalEventSystem<ResetAllEvent>.EventHappened += OnResetAll;
        }

        public IPreviewImageProvider ProvideCarPreviewImage(int carId)
        {
            //Player make them (make screenshots of cars) only when he steps track somewhere
            var path = MakeSshotFileName(GetPersistentDirPath(), carId);
            if (File.Exists(path))
            {
                if (!m_persProviders.ContainsKey(carId))
                {
                    m_persProviders.Add(carId, new PersistentImagePreviewProvider(path));
                }
                return m_persProviders[carId];
            }

            if (!m_resProviders.ContainsKey(carId))
            {
                m_resProviders.Add(carId, new ResourceImagePreviewProvider(PREVIEWS_PATH + carId));
            }
            return m_resProviders[carId];
        }

        public IPreviewImageProvider ProvideCarPreviewImage(int carId, bool isPolice)
        {
            return isPolice ? ProvidePoliceCarPreviewImage(carId) : ProvideCarPreviewImage(carId);
        }

        public IPreviewImageProvider ProvidePoliceCarPreviewImage(int carId)
        {
            if (!m_policeProviders.ContainsKey(carId))
            {
                m_policeProviders.Add(carId, new ResourceImagePreviewProvider(POLICE_PREVIEWS_PATH + carId));
            }
            return m_policeProviders[carId];
        }

        void OnResetAll(ResetAllEvent ev)
        {
            foreach (var file in new DirectoryInfo(GetPersistentDirPath()).GetFiles())
            {
                file.Delete();
            }
        }

        static string MakeSshotFileName(string path, int carId)
        {
            return path + carId + ".png";
        }

        static string GetResourcesDirPath()
        {
            return Application.dataPath + "/Resources/UI/Cars/Preview/";
        }

        static string GetPersistentDirPath()
        {
            var path = Application.persistentDataPath + "/UI/Cars/Preview/";
            Directory.CreateDirectory(path);
            return path;
        }

        static void Save(string rootFolderPath, int carId, Texture2D screenshot)
        {
            var path = MakeSshotFileName(rootFolderPath, carId);
            File.WriteAllBytes(path, screenshot.EncodeToPNG());
        }

        static void WarnNoPreviewMarker()
        {
#if UNITY_EDITOR
            Dbg.LogWarning("Preview for a car can't be genereted because there's not anchor point for camera. Make sure to put manually on scene an empty GameObject with Tag == PreviewsCameraPoint");
#endif
        }

        public void UpdatePreview(PlayerCarMetaMivatro car)
        {
            UpdatePreviewToPath(car, GetPersistentDirPath());
        }

        public void UpdatePreviewToPath(PlayerCarMetaMivatro car, string path)
        {
            StartCoroutine(UpdatePreviewAsync(car, path));
        }

        IEnumerator UpdatePreviewAsync(PlayerCarMetaMivatro car, string path)
        {
            if (car == null)
            {
                yield break;
            }

            var previewsMarker = GameObject.FindGameObjectWithTag(MARKER_TAG);
            if (previewsMarker == null)
            {
                WarnNoPreviewMarker();

                yield break;
            }

            yield return new WaitForFixedUpdate();
            yield return new WaitForEndOfFrame();

            var cameraTransform = MainRender.sceneCameraTransform;
            var memento = new TransformMemento(cameraTransform);
            global::Utils.Math.LinearTransformUtils.CopyFrom(cameraTransform, previewsMarker);

            var isPoliceMode = GetCarSelection().isPoliceMode;

            var width = isPoliceMode ? CarPreviews.PREVIEW_WIDTH : CarPreviews.PREVIEW_WIDTH;
            var height = isPoliceMode ? CarPreviews.PREVIEW_HEIGHT : CarPreviews.PREVIEW_HEIGHT;

            var rt = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 2);
            var texture = new Texture2D(width, height, TextureFormat.RGB24, false);
            MainRender.RenderScreenshot(rt);
            RenderTexture.active = rt;
            texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            texture.Apply(false);
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(rt);
            memento.Restore(cameraTransform);

            yield return null; //workaround because of Unity's bug: Ensure mono script updated 'cursor' rendered 

            Save(path, car.id, texture);
            Destroy(texture);

            RemoveFromPersistentImageCache(car.id);
        }

        void RemoveFromPersistentImageCache(int carId)
        {
            if (m_persProviders.ContainsKey(carId))
            {
                m_persProviders[carId].Free();
                m_persProviders.Remove(carId);
            }
        }

        DynamicModels.CarSelection GetCarSelection()
        {
            return m_carSelection ?? (m_carSelection = DynamicModelManager.Get<DynamicModels.CarSelection>());
        }

        static void HideGUI()
        {
            RootCanvas.instance.gameObject.SetActive(false);
        }

        static void ShowGUI()
        {
            RootCanvas.instance.gameObject.SetActive(true);
        }

        public static IEnumerator MakePreviews(BaseModel model, DynamicModels.CarSelection carSelection)
        {
            HideGUI();

            var that = DependencyInjector.Resolve<CarPreviews>();
            var cars = CarServiceManager.allCars;

            for (int i = 0; i < cars.Count; i++)
            {
                var car = cars[i];
                if (!car.isVisible && !car.isHardCodedCar)
                {
                    continue;
                }

                carSelection.SetCurrentCar(car.id);

                //before rendering preview wait 2 seconds and wait until the end of frame. Because updating spoiler is async operation some time.
                yield return new WaitForSeconds(2f);
                yield return that.UpdatePreviewAsync(car, GetResourcesDirPath());
            }

            ShowGUI();
        }
    }

    [AddComponentMenu("Scripts/Util/CarPreviewsMaker")]
    public class CarPreviewsMaker : MonoBehaviour
    {
        [Dependency]
        private BaseModel m_model;

        void Awake()
        {
            DependencyInjector.MakeDependenciesInjected(this);
        }
    }

    public class PersistentImagePreviewProvider : IPreviewImageProvider
    {
        string m_path;
        Sprite m_sprite;

        public PersistentImagePreviewProvider(string path)
        {
            m_path = path;
        }

        void LoadIfNeeded()
        {
            if (m_sprite != null)
            {
                return;
            }

            var bytes = File.ReadAllBytes(m_path);
            var texture = new Texture2D(2, 2, TextureFormat.RGB24, false);
            texture.LoadImage(bytes, true);

            m_sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        }

        public void Setup(UnityEngine.UI.Image target)
        {
            if (target == null)
            {
                return;
            }

            LoadIfNeeded();
            target.sprite = m_sprite;
        }

        public void Free(UnityEngine.UI.Image target)
        {
            if (target != null)
            {
                target.sprite = null;
            }

            Free();
        }

        public void Free()
        {
            if (m_sprite != null)
            {
                UnityEngine.Object.Destroy(m_sprite.texture);
                UnityEngine.Object.Destroy(m_sprite);
                m_sprite = null;
            }
        }
    }
}
