/*
 * Runs the screen where the player edits control layout. On activation it puts UIInputControl into
 * prefab editor mode and builds an editor from the template for each active flexible control in
 * the selected profile. It then applies the saved state to those editors. On deactivation it saves
 * dirty editors, marks custom layout as in use when the user changed something, destroys the
 * editors and leaves editor mode. Reset rebuilds the editors from the prefab defaults.
 */
using DI;
using MyGame;
using SaveData;
using UnityEngine;
using UnityEngine.UI;

// используется для редактирования контролов и сохранения кастомных данных
public class UISettingsMenuFlexControlsContext : BaseContext
{
    [DI.Dependency]
    private SaveDataProxy m_saveDataProxy;

    public GameObject inputPrefab;
    public FlexibleInputControlEditor flexObjectTemplate;
    public RectTransform flexWorkspace;

    FlexControlEditorList m_controlList;

    void LogProfileSummary()
    {
    }

    public override void OnActivate()
    {
        base.OnActivate();

        UIInputControl.SetPrefabEditorMode(true);

        LoadDataFromInputPrefab();
        LoadChanges();
    }

    public override void OnDeactivate()
    {
        SaveChanges();

        Cleanup();

        UIInputControl.SetPrefabEditorMode(false);
        
        LogProfileSummary();

        base.OnDeactivate();
    }

    public void LoadChanges()
    {
        var saveData = m_saveDataProxy.Get<InputControlSaveData>();
        m_controlList.LoadChanges(saveData);
    }

    void SaveChanges()
    {
        var saveData = m_saveDataProxy.Get<InputControlSaveData>();
        m_controlList.SaveChanges(saveData);

        // Only real user edits turn on the custom-layout flag. State that was only loaded is still
        // saved but does not set it.
        if (m_controlList.HasChanges() && !saveData.IsUsingCustomFlexControls())
        {
            m_saveDataProxy.Get<InputControlSaveData>().SetUsingCustomFlexControls(true);
        }
    }

    void Cleanup()
    {
        foreach (var element in m_controlList)
        {
            Destroy(element.gameObject);
        }
        m_controlList.Clear();
    }

    void LoadDataFromInputPrefab()
    {
        var saveData = m_saveDataProxy.Get<InputControlSaveData>();

        var inputData = Instantiate(inputPrefab);
        inputData.transform.SetParent(transform, false);

        var uiInputControl = inputData.GetComponent <UIInputControl>();
        var profileView = uiInputControl.GetInputProfileView(saveData.selectedInputControlType);

        // Passing true also includes inactive children. The list capacity is the full count, even
        // though controls that are inactive in the save data are skipped.
        FlexibleInputControl[] controls = profileView.GetComponentsInChildren<FlexibleInputControl>(true);
        m_controlList = new FlexControlEditorList(controls.Length);
        foreach (var control in controls)
        {
            if (!saveData.IsControlActive(control.flexTag))
                continue;

            var controlInstance = Instantiate(flexObjectTemplate);
            
            // восстановить дефолты на случай если их переписали
            controlInstance.SetupDefaultsFromTemplate(flexObjectTemplate);
            controlInstance.SetupUsingOriginal(control, flexWorkspace.transform);
            m_controlList.Add(controlInstance);
        }
        // The prefab instance is only a source; each editor keeps its own sprite reference and
        // cloned children.
        Destroy(inputData);
    }

    public void OnClickResetToDefaults()
    {
        // Whether anything was dirty is read before Cleanup destroys the editors. If it was, the
        // rebuilt defaults are all marked dirty so the next save overwrites the stored layout.
        // Saved state is not loaded again here, so the editors show the prefab defaults.
        bool dirty = m_controlList.IsDirty();
        Cleanup();

        LoadDataFromInputPrefab();
        if (dirty)
        {
            m_controlList.MarkAllDirty();
        }
        //сохраняем также факт сброса
        m_saveDataProxy.Get<InputControlSaveData>().SetUsingCustomFlexControls(false);
    }
}
