/*
 * Fills a Text on the same object with the build type, game version and CDN landscape number, then
 * hides that object.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionInfo : MonoBehaviour
{
    private Text versionText = null;

    private void Awake()
    {
        versionText = GetComponent<Text>();
        if(versionText){
            versionText.text = string.Format("{0} build {1}/{2}", GetCurrentBuildType(), GameVersion.versionAsString, (int)CDNController.currentLandscape);
            versionText.gameObject.SetActive(false);
        }
    }

    public enum BuildType
    {
        Test = 0, Dev, Prod
    }

    public static BuildType GetCurrentBuildType()
    {
        // Fixed to Prod, so the label always starts with Prod.
        return BuildType.Prod;
    }
}
