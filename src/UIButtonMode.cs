/// <summary>
/// Label: the label alone; LabelPrice: the label and a price.
/// </summary>
public enum UIButtonMode { Label, LabelPrice }
