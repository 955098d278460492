/*
 * Keeps a TextMeshProUGUI showing the LocDB string for Tag. The text is set in Awake, refreshed on
 * OnLanguageChanged, and rewritten by SetTag or ForceReload. The subscription lasts from Awake to
 * OnDestroy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class LocalizedTextMeshPro : MonoBehaviour
{
    public string Tag;

    private TextMeshProUGUI m_text;

    public void ForceReload()
    {
        SetTextByCurrentTag();
    }

    public void SetTag(string localizedTag)
    {
        Tag = localizedTag;
        ForceReload();
    }

    private void Awake()
    {
        m_text = GetComponent<TextMeshProUGUI>();
        SetTextByCurrentTag();
        LocDB.Instance().OnLanguageChanged += OnLanguageChanged;
    }

    private void OnLanguageChanged()
    {
        SetTextByCurrentTag();
    }

    private void OnDestroy()
    {
        LocDB.Instance().OnLanguageChanged -= OnLanguageChanged;
    }
    
    private void SetTextByCurrentTag()
    {
        // Covers SetTag or ForceReload calls made before Awake has cached the component; Awake
        // then applies the stored tag.
        if (m_text != null)
        {
            m_text.text = LocDB.Get(Tag);
        }
    }
}
