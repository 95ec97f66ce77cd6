using UnityEngine;

public enum PlatformResolutionPlatform
{
	AutoDetect,
	OneX,
	TwoX
}

/// <summary>
/// Settings of the Brain's prefab: the art resolution to use (Brain auto-detects it anyway).
/// </summary>
public class BrainPrefab : MonoBehaviour
{
	public PlatformResolutionPlatform _platformResolution = PlatformResolutionPlatform.AutoDetect;
}
