using System;

/// <summary>
/// What a download is and where it is kept. The upper-case names are the ones the simple download
/// manager uses for the same bits.
/// </summary>
[Flags]
public enum DownloadFlags
{
	Texture = 1 << 0,
	AssetBundle = 1 << 1,
	Image = 1 << 2,
	Theme = 1 << 3,
	Promo = 1 << 4,
	External = 1 << 5,
	CacheToDisk = 1 << 6,
	CacheToMemory = 1 << 7,
	Track = 1 << 8,

	TEXTURE = Texture,
	ASSET_BUNDLE = AssetBundle,
	DIRECT = External,
	STORE_AS_DISK = CacheToDisk,
	STORE_AS_CACHED = CacheToMemory
}

/// <summary>
/// Who asked for a download; callbacks are grouped per source.
/// </summary>
public enum DownloadRequestSource
{
	Dummy,
	LoadingScreen,
	ThemeSelector,
	SlotMachine,
	Promo,
	Retry
}
