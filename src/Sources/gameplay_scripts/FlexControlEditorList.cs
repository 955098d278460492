/*
 * Holds the editor copies of the flexible controls and moves their layout to and from the saved
 * input settings. LoadChanges puts the selected profile's stored state onto each editor whose tag
 * has an entry. SaveChanges writes back every dirty editor and then invalidates the save data
 * once. HasChanges and IsDirty read two different flags: changed is set only by a drag or resize
 * in the editor, while dirty is also set by ApplyState and MarkAllDirty.
 */
using System.Collections;
using System.Collections.Generic;
using SaveData;

public class FlexControlEditorList
{
    public FlexControlEditorList(int capacity)
    {
        m_controls = new List<FlexibleInputControlEditor>(capacity);
    }

    public int Count
    {
        get { return m_controls.Count; }
    }

    /// <summary>
    /// This public GetEnumerator lets foreach walk the list directly, as Cleanup in the settings
    /// context does.
    /// </summary>
    public IEnumerator<FlexibleInputControlEditor> GetEnumerator()
    {
        return m_controls.GetEnumerator();
    }

    public void Add(FlexibleInputControlEditor item)
    {
        m_controls.Add(item);
    }

    public void Clear()
    {
        m_controls.Clear();
    }

    public void LoadChanges(InputControlSaveData saveData)
    {
        LoadChanges(saveData.GetSelectedProfile());
    }

    public void LoadChanges(InputControlProfile profile)
    {
        foreach (var element in m_controls)
        {
            // An editor whose tag has no stored state keeps the layout it was built with.
            if (profile.HasFlexControlState(element.flexTag))
            {
                element.ApplyState(profile.GetFlexControlState(element.flexTag));
            }
        }
    }

    public void SaveChanges(InputControlSaveData saveData)
    {
        // Each editor is written with invalidate false, and Invalidate then runs once after the
        // loop; when no editor is dirty, the save data is neither written nor invalidated.
        bool dirty = false;
        foreach (var element in m_controls)
        {
            if (element.dirty)
            {
                dirty = true;
                saveData.SaveFlexControlState(element.flexTag, element.rectTransform, invalidate: false);
            }
        }

        //прячем изменения в SaveData
        if (dirty)
        {
            saveData.Invalidate();
        }
    }

    public bool HasChanges()
    {
        foreach (var element in m_controls)
        {
            if (element.changed)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsDirty()
    {
        foreach (var element in m_controls)
        {
            if (element.dirty)
            {
                return true;
            }
        }

        return false;
    }

    public void MarkAllDirty()
    {
        foreach (var element in m_controls)
        {
            element.dirty = true;
        }
    }

    private List<FlexibleInputControlEditor> m_controls;
}
