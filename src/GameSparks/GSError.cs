namespace GameSparks {
	/// <summary>
	/// What went wrong with a GameSparks call, as the game tells it apart. None is success.
	/// </summary>
	public enum GSError {
		None,
		Other,
		UsernameTaken,
		InvalidUserOrPassword,
		NoLeaderboardEntry,
		InvalidFriendCode,
		NoConnection,
		NotLoggedIn
	}
}
