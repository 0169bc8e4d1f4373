/*
 * Provides static helpers that change scene by book page, using PageManager's previous/next page
 * and its transition style for each direction.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class DalviZaCrazyHairDayPageNavigationHelper
	{
		public static int _NUM_NORMAL_PAGES_IN_SAMPLE = 5;
		public static string _SAMPLE_PAGE_NAME = "DalviZaCrazyHairDaySample";
		

		public static void PreviousPage()
		{
			// The page's index from IndexOfPage goes straight into the page list without any range
			// check here.
			int previous_page_index = PageManager.Instance.IndexOfPage(PageManager.Instance.previousPage);
			MoveToPage(previous_page_index, false);
		}


		public static void NextPage()
		{
			int next_page_index = PageManager.Instance.IndexOfPage(PageManager.Instance.nextPage);		
			MoveToPage(next_page_index, true);
		}

		public static void MoveToPage (int page_index, bool is_next_page)
		{
			
			// The forward flag picks only the transition style; the target page is chosen by the
			// caller.
			AUScene.ChangeScene(PageManager.Instance.bookConfig.book.pages[page_index].id,
			                    is_next_page ? PageManager.Instance.nextPageTransitionStyle : PageManager.Instance.prevPageTransitionStyle);
		}


		/// <summary>
		/// Same as the index version, but takes the scene name directly.
		/// </summary>
		public static void MoveToPage (string page_name, bool is_next_page)
		{
			AUScene.ChangeScene(page_name,
			                    is_next_page ? PageManager.Instance.nextPageTransitionStyle : PageManager.Instance.prevPageTransitionStyle);
		}

	}
}
