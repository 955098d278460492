/*
 * Shows one localized, upper-cased subtitle line chosen by index. The text is hidden at Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utils.UI.SmallComponents
{
#pragma warning disable
	public class SubtitlesSwitcher : MonoBehaviour
	{
		public string[] lines;
		public Text subtitlesText;

		private void Awake()
		{
			subtitlesText.gameObject.SetActive(false);
		}

		public void OnSubtitlesEvent(int idOrTurnoff)
		{
			// Any index outside lines, such as -1, hides the text.
			if (idOrTurnoff >= 0 && idOrTurnoff < lines.Length)
			{
				subtitlesText.gameObject.SetActive(true);
				subtitlesText.text = LocDB.Get(lines[idOrTurnoff]).ToUpper();
			}
			else
			{
				subtitlesText.gameObject.SetActive(false);
			}
		}
	}
}
