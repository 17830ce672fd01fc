/*
 * Passes the clicked blazon image's position among its siblings to the clan creation panel, then
 * hides this panel.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BlazonsPanel : BasePanel {

	public delegate void SetBlazonCallback(int index);
	public static event SetBlazonCallback OnSetBlazon;

	public void SetBlazon(Transform image)
	{
		UIManagerCamp.Instance.createClanPanel.SetBlazon(image.GetSiblingIndex());
		Hide();
	}
}
