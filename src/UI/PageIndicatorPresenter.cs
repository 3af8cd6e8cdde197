/*
 * Shows a one-based page counter for a paged container found on an assigned object, and refreshes
 * the label through the container's page change event until destroyed.
 */
using IXBERO.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using IXBERO;

namespace MELROREN.UI
{
	public class PageIndicatorPresenter : UIBehaviour
	{
		[SerializeField]
		private Text pageLabel;
		[SerializeField]
		private GameObject pagedContainerObject;

		public IPagedContainer PagedContainer { get; private set; }

		protected override void Start()
		{
			base.Start();

			// Looked up by interface type; if the object has no such component, nothing is
			// subscribed and the label is left unchanged.
			PagedContainer = pagedContainerObject.GetComponent(typeof(IPagedContainer)) as IPagedContainer;

			if (PagedContainer != null)
			{
				PagedContainer.pageChangedEvent += OnPageChanged;
				OnPageChanged(PagedContainer.CurrentPage, PagedContainer.MaxPage);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (PagedContainer != null)
			{
				PagedContainer.pageChangedEvent -= OnPageChanged;
			}
		}

		/// <summary>
		/// Takes zero-based pages: page 0 with max 4 is shown as 1 and 5 through the progress key.
		/// </summary>
		public void OnPageChanged(int currentpage, int maxpage)
		{
			TextLocalizer.SetOriginalText(pageLabel, Localization.Format(Localization.Key("progress"),
				Localization.Integer(currentpage + 1), Localization.Integer(maxpage + 1)));
		}
	}
}
