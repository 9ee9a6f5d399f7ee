// Stand-in for Google Analytics' HitBuilder<T>: keeps a hit's custom metrics; sends nothing.
using System.Collections.Generic;

public abstract class HitBuilder<T> where T : HitBuilder<T>
{
	readonly Dictionary<int, string> customMetrics = new Dictionary<int, string>();

	public T SetCustomMetric(int metricNumber, string value)
	{
		customMetrics[metricNumber] = value;
		return (T)this;
	}
}
