/*
 * LeaderboardView subclass that adds nothing and behaves exactly like it.
 */
namespace MELROREN.UI
{
    public class TopLeaderboardView : LeaderboardView
    {
    }
}
