/*
 * Routes requests to show a character monologue to the tutorial monologue panel. The id-based
 * overloads all funnel into the last ShowMonologue, which looks up the monologue's metadata in the
 * injected BaseModel. It shows the monologue only when its type is Tutorial; other types are
 * ignored and their callback is not run. The model is stored statically in Awake, so an instance
 * must have awoken before any id-based call. The overload taking a dialog item skips the lookup
 * and shows the item directly.
 */
using DB;
using DB.Enums;
using DB.Meta;
using DI;
using SaveData;
using System;
using UI;
using UnityEngine;

public class MonologueManager : MonoBehaviour
{
    static BaseModel m_model;

    void Awake()
    {
        m_model = DependencyInjector.Resolve<BaseModel>();
    }

    /// <summary>
    /// Defaults to Push, where the id-based overloads default to HideAllAndPush.
    /// </summary>
    public static void ShowMonologue(ContextOwner owner, DB.Meta.SmallSerializables.GameStoryDialogItem dialogItem,
        Action callback = null, MonologuePushMethodType pushMethod = MonologuePushMethodType.Push)
    {
        MonologueContextBaseImpl.ShowMonologue<UITutorMonologuePanelContext>(owner, dialogItem, callback, pushMethod);
    }

    /// <summary>
    /// Shows with no callback, and defaults to HideAllAndPush and a right-facing character.
    /// </summary>
    public static void ShowMonologue(ContextOwner owner, int id, 
        MonologuePushMethodType pushMethod = MonologuePushMethodType.HideAllAndPush, bool forceShow = false,
        MonologueCharacterOrientation characterOrientation = MonologueCharacterOrientation.Right)
    {
        ShowMonologue(owner, id, null, pushMethod, forceShow, characterOrientation);
    }

    public static void ShowMonologue(ContextOwner owner, int id, Action callback,
        bool forceShow = false, MonologueCharacterOrientation characterOrientation = MonologueCharacterOrientation.Right)
    {
        ShowMonologue(owner, id, callback, MonologuePushMethodType.HideAllAndPush, forceShow, characterOrientation);
    }

    /// <summary>
    /// Passes message params through with the orientation fixed to Right.
    /// </summary>
    public static void ShowMonologue(ContextOwner owner, int id, Action callback,
        MonologuePushMethodType pushMethod, bool forceShow, params object[] messageParams)
    {
        ShowMonologue(owner, id, callback, pushMethod, forceShow, MonologueCharacterOrientation.Right, messageParams);
    }

    public static void ShowMonologue(ContextOwner owner, int id, Action callback,
        MonologuePushMethodType pushMethod, bool forceShow,
        MonologueCharacterOrientation characterOrientation, params object[] messageParams)
    {
        MonologueMetaMivatro model = m_model.GetById<MonologueMetaMivatro>(id);
        // Only Tutorial reaches the panel; Ordinary and any other type return without showing
        // anything or calling callback.
        switch (model.type)
        {
            case MonologueType.Ordinary:
                break;
            case MonologueType.Tutorial:
                MonologueContextBaseImpl.ShowMonologue<UITutorMonologuePanelContext>(owner, id, callback, pushMethod, forceShow, characterOrientation, messageParams);
                break;
            default: break;
        }
    }
}
