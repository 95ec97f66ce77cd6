/// <summary>
/// Shared switch between a caller and a running animation: the animation keeps going while
/// _enabled is set.
/// </summary>
public class FlowControl
{
	public bool _enabled;
}
