/*
 * Puts the LocDB string for Tag into the Text on this GameObject in Awake and again on every
 * OnLanguageChanged; OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LocalizedText : MonoBehaviour
{
    public string Tag;

    private Text _text;

    private void Awake()
    {
        _text = GetComponent<Text>();
        _text.text = LocDB.Get(Tag);
        LocDB.Instance().OnLanguageChanged += OnLanguageChanged;
    }

    private void OnLanguageChanged()
    {
        _text.text = LocDB.Get(Tag);
    }

    private void OnDestroy()
    {
        LocDB.Instance().OnLanguageChanged -= OnLanguageChanged;
    }
}
