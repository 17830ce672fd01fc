using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the scene's UI manager. Unity's messages run the OnAwake/OnStart/OnManagerEnabled/
/// OnManagerDisabled/OnManagerDestroyed hooks. While enabled it counts the dialogs shown (BasePanel's
/// events) and answers the network layer: a server error blocks the game behind BlockGamePanel, a
/// needed update or restart shows UpdateClientPanel, the AFK timer shows BlockGamePanel's AFK text
/// and a reconnect in progress shows the wait panel. LockScreen is counted: the lock panel stays up
/// while any lock has no matching release.
/// </summary>
public class UIManagerBase : MonoBehaviour
{
    public BlockGamePanel blockGamePanel;
    public UpdateClientPanel updateClientPanel;
    [SerializeField] protected GameObject screenLockPanel;

    private static UIManagerBase current;
    private static int screenLocks;
    private readonly List<BasePanel> shownDialogs = new List<BasePanel>();

    public int shownDialogCount
    {
        get { return shownDialogs.Count; }
    }

    public static void LockScreen(bool locked)
    {
        screenLocks = Mathf.Max(0, screenLocks + (locked ? 1 : -1));
        if (current != null)
            current.screenLockPanel.SetActive(screenLocks > 0);
    }

    public void HideAllDialogs()
    {
        foreach (var dialog in shownDialogs.ToArray())
            dialog.Hide();
    }

    private void Awake()
    {
        current = this;
        screenLockPanel.SetActive(screenLocks > 0);
        OnAwake();
    }

    private void Start()
    {
        OnStart();
    }

    private void OnEnable()
    {
        BasePanel.OnDialogShow += OnUIDialogShown;
        BasePanel.OnDialogHide += OnUIDialogHidden;
        NetworkManager.OnServerError += BlockGame;
        NetworkManager.OnNeedUpdate += ShowUpdate;
        NetworkManager.OnNeedRestart += ShowRestart;
        NetworkManager.OnReconnectCallback += OnReconnect;
        GameUpdater.OnAFKEvent += ShowAFK;
        OnManagerEnabled();
    }

    private void OnDisable()
    {
        BasePanel.OnDialogShow -= OnUIDialogShown;
        BasePanel.OnDialogHide -= OnUIDialogHidden;
        NetworkManager.OnServerError -= BlockGame;
        NetworkManager.OnNeedUpdate -= ShowUpdate;
        NetworkManager.OnNeedRestart -= ShowRestart;
        NetworkManager.OnReconnectCallback -= OnReconnect;
        GameUpdater.OnAFKEvent -= ShowAFK;
        OnManagerDisabled();
    }

    private void OnDestroy()
    {
        if (current == this)
            current = null;
        OnManagerDestroyed();
    }

    protected virtual void OnAwake()
    {
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnManagerEnabled()
    {
    }

    protected virtual void OnManagerDisabled()
    {
    }

    protected virtual void OnManagerDestroyed()
    {
    }

    protected virtual void OnUIDialogShown(BasePanel dialog)
    {
        if (!shownDialogs.Contains(dialog))
            shownDialogs.Add(dialog);
    }

    protected virtual void OnUIDialogHidden(BasePanel dialog)
    {
        shownDialogs.Remove(dialog);
    }

    /// <summary>
    /// No request is sent after a server error until the game restarts.
    /// </summary>
    protected virtual void BlockGame(string data, int statusCode, int errorCode)
    {
        NetworkManager.Instance.Block();
        blockGamePanel.Show(data, statusCode, errorCode);
    }

    private void ShowUpdate()
    {
        updateClientPanel.ShowUpdate();
    }

    private void ShowRestart()
    {
        updateClientPanel.ShowRestart();
    }

    private void ShowAFK()
    {
        blockGamePanel.ShowAFK();
    }

    private void OnReconnect(bool inProgress)
    {
        UIManagerCamp.ShowWait(inProgress);
    }
}
