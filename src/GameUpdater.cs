using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs each frame across scenes: the request manager's repeat check, the timer jobs against
/// server time, and the AFK timer, which raises OnAFKEvent once after GameConfig.AFKTimerInSeconds
/// without input. The AFK timer starts paused; the camp starts it.
/// </summary>
public class GameUpdater : Singleton<GameUpdater>
{
	public static event Action OnAFKEvent;

	private readonly List<TimerJob> timers = new List<TimerJob>();
	private bool paused;
	private bool afkPaused = true;
	private float afkTime;

	public void AddTimer(TimerJob job)
	{
		timers.Add(job);
	}

	/// <summary>Jobs not yet finished or cancelled.</summary>
	public List<TimerJob> GetActiveTimers()
	{
		return timers.FindAll(t => !t.isCancelled && !t.isFinished);
	}

	/// <summary>Drops every job, for a restart: the old session's jobs must not finish in the new one.</summary>
	public void ResetTimers()
	{
		timers.Clear();
	}

	/// <summary>While paused, timer jobs do not finish.</summary>
	public void Pause(bool pause)
	{
		paused = pause;
	}

	/// <summary>Pausing or resuming starts the idle count again.</summary>
	public void PauseAFKTimer(bool pause)
	{
		afkPaused = pause;
		afkTime = 0;
	}

	private void Update()
	{
		NetworkManager.Instance.Update();

		if (!paused)
		{
			var now = ServerTime.Instance.Now();
			// A copy, because an OnFinished handler may add new jobs.
			foreach (var job in timers.ToArray())
			{
				if (job.Check(now))
				{
					timers.Remove(job);
				}
			}
		}

		if (afkPaused)
		{
			return;
		}
		if (Input.anyKey || Input.touchCount > 0)
		{
			afkTime = 0;
			return;
		}
		afkTime += Time.unscaledDeltaTime;
		if (afkTime >= GameConfig.AFKTimerInSeconds)
		{
			// Raised once; the timer waits to be started again.
			afkPaused = true;
			afkTime = 0;
			if (OnAFKEvent != null)
			{
				OnAFKEvent();
			}
		}
	}

	private void LateUpdate()
	{
		if (PlatformPlugins.IsCreated)
		{
			PlatformPlugins.Instance.platform.LateUpdate();
		}
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		// Time in the background is judged by the native AFK check, not by this timer.
		afkTime = 0;
	}
}
