/*
 * A view whose only addition to ViewController is its name.
 */
namespace MELROREN.UI
{
	public class PvpComingSoonViewController : ViewController
	{
		public override string ViewName { get { return "PvpComingSoonView"; } }
	}
}
