// Stand-in for the Helpshift customer-support SDK (Helpshift.HelpshiftSdk), headless and offline:
// there are never unread messages, and the FAQ, conversation and rating screens only log.
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		private static HelpshiftSdk _instance;

		public static HelpshiftSdk getInstance()
		{
			if (_instance == null)
				_instance = new HelpshiftSdk();
			return _instance;
		}

		public void install(string apiKey, string domainName, string appId, Dictionary<string, string> config)
		{
		}

		/// <summary>Unread support messages: always none.</summary>
		public int getNotificationCount(bool delta)
		{
			return 0;
		}

		public void showFAQs()
		{
			Debug.Log("Helpshift.showFAQs (offline: nothing shown)");
		}

		public void showConversation(Dictionary<string, object> configMap)
		{
			Debug.Log("Helpshift.showConversation (offline: nothing shown)");
		}

		public void showFAQSection(string sectionPublishId)
		{
			Debug.Log("Helpshift.showFAQSection (offline: nothing shown): " + sectionPublishId);
		}

		public void showSingleFAQ(string questionPublishId)
		{
			Debug.Log("Helpshift.showSingleFAQ (offline: nothing shown): " + questionPublishId);
		}

		public void showAlertToRateAppWithURL(string url)
		{
			Debug.Log("Helpshift.showAlertToRateAppWithURL (offline: nothing shown): " + url);
		}
	}
}
