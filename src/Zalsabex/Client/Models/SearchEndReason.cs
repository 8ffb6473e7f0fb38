/*
 * Holds fixed upper snake-case string codes for why a search ended. The reasons range from a
 * click, a keyboard selection or an Enter press to a refinement, a new search, cancelling,
 * dismissal, navigating away or closing the app. Being internal and static, the class serves only
 * as a name table inside this assembly.
 */
namespace Zalsabex.Client.Models
{
	internal static class SearchEndReason
	{
		public const string ItemClicked = "ITEM_CLICKED";

		public const string KeyboardSelection = "KEYBOARD_SELECTION";

		public const string ResultOpened = "RESULT_OPENED";

		public const string EnterPressed = "ENTER_PRESSED";

		public const string SeeAll = "SEE_ALL";

		public const string SearchRefinement = "SEARCH_REFINEMENT";

		public const string NewSearch = "NEW_SEARCH";

		public const string Unfocus = "UNFOCUS";

		public const string XPressed = "X_PRESSED";

		public const string Cancel = "CANCEL";

		public const string Dismissed = "DISMISSED";

		public const string NavigatedAway = "NAVIGATED_AWAY";

		public const string AppClosed = "APP_CLOSED";

		public const string RequestCancelled = "REQUEST_CANCELLED";
	}
}
