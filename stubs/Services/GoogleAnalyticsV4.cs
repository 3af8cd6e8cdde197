// Stand-in for the Google Analytics plugin's MonoBehaviour: there is no analytics service here, so
// each event and transaction handed to it is written to the log and nothing is sent. As the plugin
// does, the object keeps itself as the instance and lives across scenes.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public static GoogleAnalyticsV4 instance = null;

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Debug.LogFormat("[GoogleAnalytics] Event category={0} action={1} label={2} value={3}", eventCategory, eventAction, eventLabel, value);
    }

    public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
    {
        Debug.LogFormat("[GoogleAnalytics] Transaction id={0} affiliation={1} revenue={2} tax={3} shipping={4} currency={5}", transID, affiliation, revenue, tax, shipping, currencyCode);
    }
}
