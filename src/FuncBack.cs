/// <summary>
/// A handler of the device's back button.
/// </summary>
public delegate void FuncBack();
