namespace MELROREN.Properties {
	/// <summary>
	/// How the computer opponent plays its hand: how long it waits between two cards and how much
	/// energy it keeps back.
	/// </summary>
	public class AIProperties : BaseProperties {
		public AIProperties () : base ("ai") { }

		protected AIProperties (string baseKey) : base (baseKey) { }

		/// <summary>
		/// Battle seconds the AI waits after the start and after each card it plays.
		/// </summary>
		public float ReactionTimeInSeconds
		{
			get
			{
				return this.GetProperty<float>("reactionTimeInSeconds", 0f);
			}
		}

		/// <summary>
		/// Energy the AI leaves unspent after paying for a card. Example: with 2, a card of cost 3
		/// is only played from 5 energy on.
		/// </summary>
		public float EnergyReserve
		{
			get
			{
				return this.GetProperty<float>("energyReserve", 0f);
			}
		}
	}
}
