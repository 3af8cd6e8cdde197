/*
 * A fixed category, action and label that name a tracked event; the label defaults to empty.
 */
namespace MELROREN.Track
{
	public class EventID
	{
		public readonly string eventCategory;
		public readonly string eventAction;
		public readonly string eventLabel;

		public EventID(string category, string action, string label = "")
		{
			eventCategory = category;
			eventAction = action;
			eventLabel = label;
		}
    }
}
