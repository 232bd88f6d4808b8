/// <summary>
/// Called when a distraction ends.
/// </summary>
public delegate void DistractionEndCallBack();
