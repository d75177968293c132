/*
 * Shows a build label in the Text component on this object at start, joining the last commit,
 * config bundle, uppercased config type, full version and module bundle slug.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionNumberDetector : MonoBehaviour
{
	public VersionNumberDetector(){}

	void Start ()
	{
		GetComponent<Text>().text =
			ConfigManager.ConfigVersion.GetLastCommit() + " - " +
			ConfigManager.ConfigMain.configBundle + " - " +
			ConfigManager.ConfigUrls.configBaseUrls.configType.ToString().ToUpper() + " -  " +
			ConfigManager.ConfigVersion.GetFullVersion() + " - MHModuleBundle:" +
			MHModuleBundle.GetBuildBundle().BundleSlug;
	}
}
