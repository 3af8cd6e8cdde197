/*
 * Builds a tracking event description by chained calls. It starts from an EventID's category,
 * action and label; each With or Format call changes one field and returns the same builder. Value
 * stays 0 unless WithValue sets it.
 */
namespace MELROREN.Track
{
    public class EventBuilder
    {
        public readonly EventID eventID;

        public EventBuilder(EventID id)
        {
            eventID = id;
            Category = id.eventCategory;
            Action = id.eventAction;
            Label = id.eventLabel;
        }

        public string Category { get; private set; }
        public string Action { get; private set; }
        public string Label { get; private set; }
        public long Value { get; private set; }

        public static EventBuilder For(EventID id)
        {
            return new EventBuilder(id);
        }

        public EventBuilder WithAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>
        /// Uses the current action as the format string, so it applies after any earlier
        /// WithAction. For example, "level {0}" with 3 gives "level 3", while an index beyond the
        /// given arguments throws FormatException.
        /// </summary>
        public EventBuilder FormatAction(params object[] args)
        {
            Action = string.Format(Action, args);
            return this;
        }

        public EventBuilder WithLabel(string label)
        {
            Label = label;
            return this;
        }

        public EventBuilder FormatLabel(params object[] args)
        {
            Label = string.Format(Label, args);
            return this;
        }

        public EventBuilder WithValue(long value)
        {
            Value = value;
            return this;
        }
    }
}
