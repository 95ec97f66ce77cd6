/*
 * Exposes version and build identifiers, reading the build date, minor version and build number
 * lazily from a pipe-separated text resource. The getters for those values and for the full
 * version string call UpdateFromFile the first time one of them runs. The flag is set only after
 * parsing finishes, so a parse that throws is tried again on the next access.
 */
using System;
using UnityEngine;

public static class AppVersion
{
	public const int PD_CHANGE_VERIFICATION_VERSION = 42;
	public const int ARKANOID_VERSION = 41;
	public const int BOMBERMAN_VERSION = 51;
	public const int CURRENT_VERSION = BOMBERMAN_VERSION;

    //The integer constant to use when referencing this project's version number
    public static int _VersionNumber
    {
        get { return CURRENT_VERSION; }
    }

	public static string companyName
	{
		get { return "MelroNor"; }
	}

	public static int majorVersion
	{
		get { return AppVersion.CURRENT_VERSION; }
	}

	private static float _minorVersion = 0f;
	/// <summary>
	/// This getter does not trigger the load, so it stays 0 until another build getter has run.
	/// </summary>
	public static float minorVersion
	{
		get { return _minorVersion; }
	}

	private static int _buildDate;
	public static int buildDateInt
	{
		get {
			if(!updatedFromFile)
				UpdateFromFile();
			return _buildDate;
		}

        private set { _buildDate = value; }
	}

	public static string buildDate
	{
		get {
			if(!updatedFromFile)
				UpdateFromFile();

			return _buildDate.ToString();
		}
	}

	private static string currentDateString
	{
		// Eight digits in UTC: two-digit year, month, day and hour.
		get { return string.Format("{0:yyMMddHH}", DateTime.UtcNow); }
	}

	private static string _jenkinsBuildNumber;

	public static string jenkinsBuildNumber
	{
		get
		{
			if(!updatedFromFile)
				UpdateFromFile();

			return _jenkinsBuildNumber;
		}
	}

	public static string fullVersion
	{
		get {
			if(!updatedFromFile)
				UpdateFromFile();

			// For a resource text of 123|2.5|77 this yields 2.5.77.123.51, where the last part is
			// CURRENT_VERSION.
			return string.Format("{0}.{1}.{2}.{3}", minorVersion, jenkinsBuildNumber, buildDate, _VersionNumber);
		}
	}

	static string buildInfoPath
	{
		get { return string.Empty; }
	}

	public static void IncrementBuildNumberFromBuildServer(string baseVersion, string buildVersion)
	{
	}

	public static void IncrementBuildNumber()
	{
	}

	static void WriteBuildNumber(string baseVersion, string buildNumber)
	{

	}

	private static bool updatedFromFile = false;

	static void UpdateFromFile()
	{
		TextAsset json = Resources.Load("AppVersion/build_info") as TextAsset;
		string jsonText = json.text;
		// Field 0 is the build date integer, field 1 the minor version and field 2 the build
		// number. An empty field leaves the previous value, and with fewer than two fields the
		// first two are not read.
		string[] splitString = jsonText.Split('|');
		if (splitString.Length >= 2)
		{
			if (!string.IsNullOrEmpty(splitString[0]))
			{
				buildDateInt = int.Parse (splitString [0]);
			}
			if (!string.IsNullOrEmpty(splitString[1]))
			{
				_minorVersion = float.Parse (splitString [1], System.Globalization.CultureInfo.InvariantCulture);
			}
		}
		if (splitString.Length >= 3)
		{
			if (!string.IsNullOrEmpty (splitString [2]))
				_jenkinsBuildNumber = splitString [2];
		}
		updatedFromFile = true;
	}

	static void WriteToInfoFile(string date, string baseVersion, string buildNumber)
	{
	}

}
