/// <summary>
/// Which side a prize is given to: the saved model, the on-screen view, or both.
/// </summary>
public enum SyncType
{
	Model,
	View,
	ModelView
}
