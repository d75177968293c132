/// <summary>
/// The projects (games) this code is built for; the settings name the current one (ConfigMain.projectCode).
/// </summary>
public static class ProjectList
{
	public enum ProjectCode
	{
		TOW1,
		VER1,
		CHA1,
		CAT1,
		DLS1
	}
}
