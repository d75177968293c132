using UnityEngine;

/// <summary>
/// The device's id sent to the game servers: the device's own identifier, or, where the device gives none,
/// an id made once and kept in the prefs.
/// </summary>
public static class MHDeviceID
{
	private const string DeviceIdKey = "mh_device_id";

	public static string deviceUniqueIdentifier
	{
		get
		{
			string id = SystemInfo.deviceUniqueIdentifier;
			if (!string.IsNullOrEmpty(id))
			{
				return id;
			}

			id = (string)MHPlayerPrefs.GetPref(PrefType.STRING, DeviceIdKey, string.Empty);
			if (string.IsNullOrEmpty(id))
			{
				id = System.Guid.NewGuid().ToString("N");
				MHPlayerPrefs.SetPref(PrefType.STRING, DeviceIdKey, id);
			}
			return id;
		}
	}
}
