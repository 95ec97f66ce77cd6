using UnityEngine;

public static class Layers
{
	public static string symbols = "Symbols";
	public static string ui = "svUI";
	public static string reels = "Reels";
	public static string reelsOverlay = "ReelsOverlay";
	public static string offScreenSymbols = "OffScreenSymbols";
	/// <summary>
	/// Returns the layer index; shift 1 by it to build a mask, and it is -1 when the layer name is
	/// not defined.
	/// </summary>
	public static int symbolsLayer { get { return LayerMask.NameToLayer(Layers.symbols); } }
	public static int uiLayer { get { return LayerMask.NameToLayer(Layers.ui); } }
	public static int reelsLayer { get { return LayerMask.NameToLayer(Layers.reels); } }
	public static int reelsOverlayLayer { get { return LayerMask.NameToLayer(Layers.reelsOverlay); } }
	public static int offScreenSymbolsLayer { get { return LayerMask.NameToLayer(Layers.offScreenSymbols); } }
}
