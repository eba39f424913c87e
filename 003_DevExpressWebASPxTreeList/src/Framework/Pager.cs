/*
 * Static helpers turn a pager argument string into a new page size or page index. They hold no
 * state.
 */
namespace DevExpress.Web.ASPxPager {
	using System;

	// Pager arguments: "PN<index>" page number, "PBN"/"PBP" next/previous, "PBF"/"PBL" first/last,
	// "PBA" show all (index -1), "PSP<size>" page size (a non-positive size shows all).
	public abstract class ASPxPagerBase {
		public const string PageSizeCommand = "PSP";
		public static bool IsChangePageSizeCommand(string args) {
			// Ordinal prefix test; null is never a size command.
			return args != null && args.StartsWith(PageSizeCommand, StringComparison.Ordinal);
		}
		public static int GetNewPageSize(string args, int pageSize) {
			int size;
			// "PSP20" gives 20, while "PSP" or "PSPx" fails to parse and keeps the current size.
			return IsChangePageSizeCommand(args) && int.TryParse(args.Substring(PageSizeCommand.Length), out size) ? size : pageSize;
		}
		public static int GetNewPageIndex(string args, int pageIndex, int pageCount) {
			// With zero pages, last is clamped to 0 rather than -1.
			int last = Math.Max(0, pageCount - 1);
			switch(args) {
				case "PBF": return 0;
				case "PBL": return last;
				case "PBA": return -1;
				// From show-all (-1), next goes to page 0; on the last page it stays there, so
				// index 4 of 5 pages remains 4.
				case "PBN": return pageIndex < 0 ? 0 : Math.Min(pageIndex + 1, last);
				case "PBP": return Math.Max(pageIndex - 1, 0);
			}
			int index;
			// The number is not checked against pageCount, so "PN9" gives 9 even with three pages.
			if(args != null && args.StartsWith("PN", StringComparison.Ordinal) && int.TryParse(args.Substring(2), out index))
				return index;
			return pageIndex;
		}
	}
}
