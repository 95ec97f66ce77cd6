// Stand-in for the Adjust attribution SDK (com.adjust.sdk), headless and offline: trackEvent does
// nothing, and start reports an organic install to the config's attribution delegate on the next
// frame (as the real one answers later, never inside start).
using System;
using UnityEngine;

namespace com.adjust.sdk
{
	public enum AdjustEnvironment { Production }

	public class AdjustAttribution
	{
		public string trackerToken;
		public string trackerName;
		public string network;
		public string campaign;
		public string adgroup;
		public string creative;
		public string clickLabel;
	}

	public class AdjustConfig
	{
		public readonly string appToken;
		public readonly AdjustEnvironment environment;
		public Action<AdjustAttribution> attributionChangedDelegate;

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			this.appToken = appToken;
			this.environment = environment;
		}
	}

	public class AdjustEvent
	{
		public readonly string eventToken;
		public double revenue;
		public string currency;

		public AdjustEvent(string eventToken)
		{
			this.eventToken = eventToken;
		}

		public void setRevenue(double amount, string currency)
		{
			revenue = amount;
			this.currency = currency;
		}
	}

	public static class Adjust
	{
		public static void start(AdjustConfig config)
		{
			new GameObject("Adjust").AddComponent<AdjustAttributionSender>()._config = config;
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
		}
	}

	// Hands the organic attribution to the delegate on its first Update, then goes away.
	internal class AdjustAttributionSender : MonoBehaviour
	{
		internal AdjustConfig _config;

		private void Update()
		{
			Destroy(gameObject);
			if (_config.attributionChangedDelegate != null)
				_config.attributionChangedDelegate(new AdjustAttribution { trackerName = "Organic", network = "Organic" });
		}
	}
}
