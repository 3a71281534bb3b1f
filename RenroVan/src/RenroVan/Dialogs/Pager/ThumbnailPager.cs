/*
 * Computes what the thumbnail pager shows for a 1-based page, such as the seven numbered buttons,
 * the ellipsis and previous/next states, and the range text. MoveToPage uses GetTotalPageCount and
 * fills a fresh PagingValues, so no state is kept between calls.
 */
using System;
using System.Collections.Generic;

namespace RenroVan.Dialogs.Pager
{
    /// <summary>
    /// サムネイル一覧のページ送り (1 ページ 50 件)。ボタンは 最初、-2、-1、現在、+1、+2、最後 の 7 つで、
    /// 最初と最後のボタンが他のボタンと同じページになるときは隠し、間が空くときは省略記号を出す
    /// </summary>
    public class ThumbnailPager
    {
        public const int PageSize = 50;

        public int GetTotalPageCount(int totalItemCount)
        {
            // Ceiling division: 0 items give 0 pages, 50 give 1, 51 give 2.
            return (totalItemCount + PageSize - 1) / PageSize;
        }

        public PagingValues MoveToPage(int page, int totalItemCount)
        {
            int total = GetTotalPageCount(totalItemCount);
            // The last page number is at least 1, so with 0 items the last button reads 1, while
            // IsEnableNextButton compares against the raw total and stays false.
            int last = Math.Max(total, 1);
            // The first item number of the page is capped at the item count. For example, page 3
            // of 120 items gives 101, and the range text reads "120件中 101～120件".
            int first = Math.Min(totalItemCount, (page - 1) * PageSize + 1);
            // Buttons -2 to +2 hide when they would reach page 1 or the last page, which have
            // their own buttons. For example, page 5 of 10 pages shows 1, 3 to 7 and 10, with both
            // ellipses, since 3 > 2 and 7 < 9.
            return new PagingValues
            {
                IsBeforeEllipsisVisible = page - 2 > 2,
                IsAfterEllipsisVisible = page + 2 < last - 1,
                IsEnablePreviousButton = page > 1,
                IsEnableNextButton = page < total,
                NumberButtons = new List<NumberButton>
                {
                    new NumberButton(1, page > 1),
                    new NumberButton(page - 2, page - 2 > 1),
                    new NumberButton(page - 1, page - 1 > 1),
                    new NumberButton(page, true) { IsSelected = true },
                    new NumberButton(page + 1, page + 1 < last),
                    new NumberButton(page + 2, page + 2 < last),
                    new NumberButton(last, page < last),
                },
                RangeText = string.Format("{0}件中 {1}～{2}件", totalItemCount, first, Math.Min(totalItemCount, page * PageSize)),
            };
        }
    }

    /// <summary>
    /// ページ送りの表示内容
    /// </summary>
    public class PagingValues
    {
        public bool IsAfterEllipsisVisible { get; set; }

        public bool IsBeforeEllipsisVisible { get; set; }

        public bool IsEnableNextButton { get; set; }

        public bool IsEnablePreviousButton { get; set; }

        /// <summary>
        /// 最初、-2、-1、現在、+1、+2、最後 の順
        /// </summary>
        public IEnumerable<NumberButton> NumberButtons { get; set; }

        public string RangeText { get; set; }
    }

    /// <summary>
    /// ページ番号のボタン
    /// </summary>
    public class NumberButton
    {
        public NumberButton(int page, bool isVisible)
        {
            Text = page.ToString();
            IsVisible = isVisible;
        }

        public bool IsSelected { get; set; }

        public string Text { get; }

        public bool IsVisible { get; }
    }
}
