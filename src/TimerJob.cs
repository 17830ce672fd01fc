using System;

/// <summary>
/// A timer that ends at finishTime on server time. GameUpdater raises OnFinished once the time
/// passes; a cancelled job is dropped without raising it.
/// </summary>
public class TimerJob
{
	public DateTime finishTime { get; private set; }
	public bool isCancelled { get; private set; }
	public bool isFinished { get; private set; }

	public event Action OnFinished;

	public TimerJob(DateTime finishTime)
	{
		this.finishTime = finishTime;
	}

	/// <summary>Shifts the finish time by delta (negative brings it closer).</summary>
	public void Add(TimeSpan delta)
	{
		finishTime = finishTime.Add(delta);
	}

	public void UpdateFinishTime(DateTime time)
	{
		finishTime = time;
	}

	public void Cancel()
	{
		isCancelled = true;
	}

	/// <summary>Raises OnFinished once, when now has reached finishTime. Returns true when the job is done.</summary>
	public bool Check(DateTime now)
	{
		if (isCancelled || isFinished)
		{
			return true;
		}
		if (now < finishTime)
		{
			return false;
		}
		isFinished = true;
		if (OnFinished != null)
		{
			OnFinished();
		}
		return true;
	}
}
