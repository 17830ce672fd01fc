/*
 * Counts down from timerToExit once a second, starting one second after Start, and loads the camp
 * scene at zero; the default 3 reaches zero after three ticks.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleSyncErrorPanel : MonoBehaviour {
	public Text timerLabel;

	private int timerLeft;
	public int timerToExit = 3;

	private void Start() {
		this.timerLeft = this.timerToExit;
		this.timerLabel.text = this.timerLeft.ToString();
		this.InvokeRepeating("ExitBattle", 1f, 1f);
	}

	private void ExitBattle() {
		this.timerLeft--;
		this.timerLabel.text = this.timerLeft.ToString();

		if (this.timerLeft == 0) {
			SceneLoader.LoadScene(SceneType.Camp);
		}
	}
}
