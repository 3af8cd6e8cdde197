// Stand-in for the Google Analytics plugin's MonoBehaviour: there is no analytics service here, so it
// sends nothing; the game only finds and destroys it on restart.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
}
