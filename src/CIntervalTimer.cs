/// <summary>
/// Holds one float interval, set at construction and left open to change.
/// </summary>
internal class CIntervalTimer
{
	internal float m_Interval;

	internal CIntervalTimer(float Interval)
	{
		m_Interval = Interval;
	}
}
