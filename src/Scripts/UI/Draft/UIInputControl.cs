/*
 * Keeps the on-screen control views for one active instance held in a static field and shows the
 * view matching the selected steering type. Awake registers the instance and hides it unless
 * m_hideOnAwake is off; Show toggles it and, on a change from hidden to visible, reloads the
 * controls from save data when SetDirty was called since the last load. In prefab editor mode Show
 * does nothing, Awake does not register and OnDestroy does not clear the instance.
 */
using UnityEngine;

using PelvaLix.InputControl;
using PelvaLix.InputControl.Enums;
using DI;
using SaveData;


using IK = PelvaLix.InputControl.InputKey;

[AddComponentMenu("Scripts/UI/UIInputControl")]
public class UIInputControl : MonoBehaviour
{
    public RectTransform[] inputProfilesViews;

    private OnScreenControlScheme m_scheme;

    /// <summary>
    /// Starts true so the first show loads the saved controls.
    /// </summary>
    private static bool s_dirty = true;

    private static bool s_prefabEditorMode;

    private static UIInputControl s_instance;

    public static UIInputControl instance
    {
        get { return s_instance; }
    }

    public static bool isAvailable
    {
        // The bool cast uses Unity's object check, so it turns false once the instance is
        // destroyed.
        get { return (bool) s_instance; }
    }

    public static bool isVisible { get; set; }

    public RectTransform currentView { get; private set; }

    [SerializeField] private bool m_hideOnAwake = true;

    public RectTransform GetInputProfileView(SteeringType steerType)
    {
        // The steering enum value is used directly as the array index, so inputProfilesViews must
        // follow the enum's order; a value of 1 picks the second view.
        int steerInd = (int) steerType;

        RectTransform profileView = inputProfilesViews[steerInd];

        return profileView;
    }

    public static void SetPrefabEditorMode(bool on)
    {
        s_prefabEditorMode = on;
        if (on)
        {
            SetDirty();
        }
    }

    public static void SetDirty()
    {
        s_dirty = true;
    }

    public static void Show(bool show)
    {
        if (s_prefabEditorMode)
            return;

        if (s_instance)
        {
            var instance = s_instance;

            var wasVisible = isVisible;

            if (!show && wasVisible)
            {
                instance.OnBeforeHide();
            }

            // Set before SetActive, so code run during activation already sees the new state.
            isVisible = show;
            s_instance.gameObject.SetActive(show);

            if (show && !wasVisible)
            {
                instance.OnAfterShow();
            }
        }
    }

    private void Awake()
    {
        SetDirty();

        if (!s_prefabEditorMode)
        {
            isVisible = !m_hideOnAwake;

            s_instance = this;

            if (m_hideOnAwake)
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void OnDestroy()
    {
        if (s_prefabEditorMode)
            return;

        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    private void OnBeforeHide()
    {
    }

    private void OnAfterShow()
    {
        if (!s_prefabEditorMode && s_dirty)
        {
            // Cleared before loading, so another SetDirty call is needed to reload on a later
            // show.
            s_dirty = false;

            LoadFlexControlsState();
        }
    }

    public void LoadFromProfile(InputControlProfile profile)
    {
        // Every view is hidden first, so only the view for the profile's steering stays active.
        foreach (var inputProfile in inputProfilesViews)
            inputProfile.gameObject.SetActive(false);

        currentView = GetInputProfileView(profile.steering);

        currentView.gameObject.SetActive(true);

        m_scheme = currentView.GetComponentInChildren<OnScreenControlScheme>();

        m_scheme.LoadFlexControlsState(profile);
    }

    public void LoadFlexControlsState()
    {
        var saveDataProxy = DependencyInjector.Resolve<SaveDataProxy>();
        var saveData = saveDataProxy.Get<InputControlSaveData>();

        var profile = saveData.GetSelectedProfile();

        LoadFromProfile(profile);
    }
}
