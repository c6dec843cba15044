namespace VpxClientCommon.WizardFramework {
   using System;
   using System.Collections.Generic;
   using System.Drawing;
   using System.Windows.Forms;

   using VmomiSupport;

   /// <summary>
   /// The pages of a TocWizard: every page added, and the chain the wizard walks through them.
   /// Each page links to the next and previous page of the chain through its NextIndex and
   /// BackIndex, indices into the pages added (-1 at either end). A page added but taken out of
   /// the chain again (SkipPage) is kept, and can be put back with InjectPage. The list also keeps
   /// the table of contents: one tree node per page of the chain, nested by GroupDepth, the
   /// current page in bold, and the pages that cannot be reached from the current one greyed.
   /// </summary>
   public class PageList : IDisposable {
      /// <summary>
      /// Called for each page by the ForAll methods; return true to stop the iteration.
      /// </summary>
      public delegate bool PageListDelegate(TocWzPage page, object cookie);

      private List<TocWzPage> mPages = new List<TocWzPage>();
      private int mFirst = -1;
      private TocWzPage mCurrent;
      private Service mService;

      /// <summary>
      /// The page the wizard shows: the first page of the chain until the wizard moves.
      /// </summary>
      public TocWzPage CurrentPage {
         get {
            if (mCurrent == null && mFirst >= 0) {
               return mPages[mFirst];
            }
            return mCurrent;
         }
      }

      /// <summary>
      /// The last page of the chain, or null when the chain is empty.
      /// </summary>
      public TocWzPage LastPage {
         get {
            TocWzPage last = null;
            for (TocWzPage p = First; p != null; p = PageAt(p.NextIndex)) {
               last = p;
            }
            return last;
         }
      }

      /// <summary>
      /// Service the pages work with; setting it hands it to every page added.
      /// </summary>
      public Service Service {
         get {
            return mService;
         }
         set {
            mService = value;
            foreach (TocWzPage p in mPages) {
               p.Service = value;
            }
         }
      }

      /// <summary>
      /// Adds the page at the end of the chain (a page already in the chain is moved there).
      /// </summary>
      public void AddPage(TocWzPage page) {
         TocWzPage last = LastPage;
         if (last == page) {
            return;
         }
         Link(page, last);
      }

      /// <summary>
      /// Moves the page directly after the page given; with null (or a page not in the chain), to
      /// the start of the chain.
      /// </summary>
      public void InjectPage(TocWzPage page, TocWzPage after) {
         if (page == after) {
            return;
         }
         Link(page, after);
      }

      /// <summary>
      /// Takes the page out of the chain; it stays in the list.
      /// </summary>
      public void SkipPage(TocWzPage page) {
         if (!IsReachable(page)) {
            return;
         }
         TocWzPage back = PageAt(page.BackIndex);
         TocWzPage next = PageAt(page.NextIndex);
         if (back != null) {
            back.NextIndex = page.NextIndex;
         } else {
            mFirst = page.NextIndex;
         }
         if (next != null) {
            next.BackIndex = page.BackIndex;
         }
         page.NextIndex = -1;
         page.BackIndex = -1;
         if (mCurrent == page) {
            mCurrent = back ?? next;
         }
      }

      /// <summary>
      /// Whether the page is in the chain.
      /// </summary>
      public bool IsReachable(TocWzPage page) {
         return page != null && Position(page) >= 0;
      }

      public bool HasNext() {
         return WhereNext() != null;
      }

      public bool HasBack() {
         return WhereBack() != null;
      }

      /// <summary>
      /// The page after the current one, or null on the last page.
      /// </summary>
      public TocWzPage WhereNext() {
         TocWzPage current = CurrentPage;
         return current == null ? null : PageAt(current.NextIndex);
      }

      /// <summary>
      /// The page before the current one, or null on the first page.
      /// </summary>
      public TocWzPage WhereBack() {
         TocWzPage current = CurrentPage;
         return current == null ? null : PageAt(current.BackIndex);
      }

      public void MoveNext() {
         TocWzPage next = WhereNext();
         if (next != null) {
            mCurrent = next;
         }
      }

      public void MoveBack() {
         TocWzPage back = WhereBack();
         if (back != null) {
            mCurrent = back;
         }
      }

      /// <summary>
      /// Makes the page, which must be in the chain, the current one.
      /// </summary>
      public void JumpTo(TocWzPage page) {
         VpxDebug.Assert(IsReachable(page), "PageList: JumpTo() a page not in the chain");
         if (IsReachable(page)) {
            mCurrent = page;
         }
      }

      /// <summary>
      /// Whether the page lies after (Next), before (Back) or at (None) the current page.
      /// </summary>
      public TocWizard.MoveType DetermineJumpDirection(TocWzPage page) {
         int target = Position(page);
         int current = Position(CurrentPage);
         if (target > current) {
            return TocWizard.MoveType.Next;
         }
         if (target < current) {
            return TocWizard.MoveType.Back;
         }
         return TocWizard.MoveType.None;
      }

      /// <summary>
      /// Calls the delegate for each page of the chain, in order, until it returns true.
      /// </summary>
      public void ForAllReachable(PageListDelegate d, object cookie) {
         ForAllFrom(First, d, cookie);
      }

      /// <summary>
      /// Calls the delegate for the page and each page after it, until it returns true.
      /// </summary>
      public void ForAllFrom(TocWzPage page, PageListDelegate d, object cookie) {
         if (!IsReachable(page)) {
            return;
         }
         for (TocWzPage p = page; p != null; p = PageAt(p.NextIndex)) {
            if (d(p, cookie)) {
               return;
            }
         }
      }

      /// <summary>
      /// Calls the delegate for each page after the page, until it returns true.
      /// </summary>
      public void ForAllAfter(TocWzPage page, PageListDelegate d, object cookie) {
         if (IsReachable(page)) {
            ForAllFrom(PageAt(page.NextIndex), d, cookie);
         }
      }

      /// <summary>
      /// Rebuilds the table of contents from the chain: one node per page, under the last
      /// page before it of a smaller GroupDepth.
      /// </summary>
      public void RepopulateToc(TreeView toc) {
         toc.BeginUpdate();
         toc.Nodes.Clear();
         foreach (TocWzPage p in mPages) {
            p.TocNode.Nodes.Clear();
         }
         List<TreeNode> enclosing = new List<TreeNode>();
         for (TocWzPage p = First; p != null; p = PageAt(p.NextIndex)) {
            TreeNode node = p.TocNode;
            node.Text = p.TocEntry;
            node.Tag = p;
            int depth = Math.Min(Math.Max(p.GroupDepth, 0), enclosing.Count);
            if (depth == 0) {
               toc.Nodes.Add(node);
            } else {
               enclosing[depth - 1].Nodes.Add(node);
            }
            enclosing.RemoveRange(depth, enclosing.Count - depth);
            enclosing.Add(node);
         }
         toc.EndUpdate();
         UpdateToc(toc);
      }

      /// <summary>
      /// Shows the current page in bold, and greys the pages that cannot be reached: those after
      /// an incomplete page other than the current one (the current page is validated before a
      /// move forward).
      /// </summary>
      public void UpdateToc(TreeView toc) {
         TocWzPage current = CurrentPage;
         bool blocked = false;
         for (TocWzPage p = First; p != null; p = PageAt(p.NextIndex)) {
            p.TocNode.ForeColor = blocked ? SystemColors.GrayText : toc.ForeColor;
            p.TocNode.NodeFont = p == current ? new Font(toc.Font, FontStyle.Bold) : toc.Font;
            if (!p.Complete && p != current) {
               blocked = true;
            }
         }
      }

      /// <summary>
      /// Expands the nodes enclosing the page's node, so that it shows.
      /// </summary>
      public void TocExpandEnclosing(TreeView toc, TocWzPage page) {
         if (page == null) {
            return;
         }
         for (TreeNode n = page.TocNode.Parent; n != null; n = n.Parent) {
            n.Expand();
         }
      }

      /// <summary>
      /// Collapses the nodes enclosing the page's node.
      /// </summary>
      public void TocCollapseEnclosing(TreeView toc, TocWzPage page) {
         if (page == null) {
            return;
         }
         for (TreeNode n = page.TocNode.Parent; n != null; n = n.Parent) {
            n.Collapse();
         }
      }

      /// <summary>
      /// With going back disabled, greys the pages before the current one; otherwise shows the
      /// table of contents as UpdateToc does.
      /// </summary>
      public void AdjustTOCLinksColor(TreeView toc, bool backEnabled) {
         UpdateToc(toc);
         if (!backEnabled) {
            TocWzPage current = CurrentPage;
            for (TocWzPage p = First; p != null && p != current; p = PageAt(p.NextIndex)) {
               p.TocNode.ForeColor = SystemColors.GrayText;
            }
         }
      }

      /// <summary>
      /// Disposes of every page added.
      /// </summary>
      public void Dispose() {
         foreach (TocWzPage p in mPages) {
            if (!p.IsDisposed) {
               p.Dispose();
            }
         }
      }

      private TocWzPage First {
         get {
            return PageAt(mFirst);
         }
      }

      private TocWzPage PageAt(int index) {
         return index >= 0 && index < mPages.Count ? mPages[index] : null;
      }

      /// <summary>
      /// Position of the page in the chain, -1 when it is not in it.
      /// </summary>
      private int Position(TocWzPage page) {
         int position = 0;
         for (TocWzPage p = First; p != null; p = PageAt(p.NextIndex)) {
            if (p == page) {
               return position;
            }
            position++;
         }
         return -1;
      }

      /// <summary>
      /// Takes the page out of the chain if it is there, and links it in after the page given
      /// (null or not in the chain: first). A page not added before is added to the list.
      /// </summary>
      private void Link(TocWzPage page, TocWzPage after) {
         int index = mPages.IndexOf(page);
         if (index < 0) {
            mPages.Add(page);
            index = mPages.Count - 1;
            page.NextIndex = -1;
            page.BackIndex = -1;
            if (mService != null) {
               page.Service = mService;
            }
         }
         TocWzPage current = mCurrent;
         SkipPage(page);
         mCurrent = current;
         if (after == null || !IsReachable(after)) {
            page.BackIndex = -1;
            page.NextIndex = mFirst;
            if (mFirst >= 0) {
               mPages[mFirst].BackIndex = index;
            }
            mFirst = index;
         } else {
            int afterIndex = mPages.IndexOf(after);
            TocWzPage next = PageAt(after.NextIndex);
            page.BackIndex = afterIndex;
            page.NextIndex = after.NextIndex;
            if (next != null) {
               next.BackIndex = index;
            }
            after.NextIndex = index;
         }
      }
   }
}
