using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// What the game tells the servers about the device: its kind, screen size in dp, system and connection.
/// </summary>
public static class DeviceUtils
{
	public enum DeviceType
	{
		PHONE = 1,
		TABLET = 2
	}

	public enum NetworkConnectionType
	{
		NONE,
		WIFI,
		CARRIER
	}

	/// <summary>The smallest width (in dp) from which a device counts as a tablet.</summary>
	private const int TabletMinDP = 600;

	public static DeviceType GetDeviceType()
	{
		return GetDPUnits() >= TabletMinDP ? DeviceType.TABLET : DeviceType.PHONE;
	}

	/// <summary>The screen's smallest side in density-independent pixels (160 dpi).</summary>
	public static int GetDPUnits()
	{
		float dpi = Screen.dpi > 0 ? Screen.dpi : 160f;
		int smallestSide = Mathf.Min(Screen.width, Screen.height);
		return Mathf.RoundToInt(smallestSide * 160f / dpi);
	}

	public static string GetOS()
	{
		switch (Application.platform)
		{
			case RuntimePlatform.Android:
				return "android";
			case RuntimePlatform.IPhonePlayer:
				return "ios";
			case RuntimePlatform.tvOS:
				return "tvos";
			default:
				return "other";
		}
	}

	/// <summary>The system's version number as the device reports it (e.g. "10" for "Android OS 10").</summary>
	public static string GetOSVersion()
	{
		string system = SystemInfo.operatingSystem ?? string.Empty;
		Match match = Regex.Match(system, @"\d+(\.\d+)*");
		return match.Success ? match.Value : system;
	}

	public static string GetDeviceModel()
	{
		return SystemInfo.deviceModel;
	}

	/// <summary>The short platform code the cross-promotion server knows: "and" or "ios".</summary>
	public static string GetPlatformCode()
	{
		switch (Application.platform)
		{
			case RuntimePlatform.Android:
				return "and";
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.tvOS:
				return "ios";
			default:
				return "other";
		}
	}

	public static NetworkConnectionType GetNetworkConnectionType()
	{
		switch (Application.internetReachability)
		{
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				return NetworkConnectionType.WIFI;
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				return NetworkConnectionType.CARRIER;
			default:
				return NetworkConnectionType.NONE;
		}
	}
}
