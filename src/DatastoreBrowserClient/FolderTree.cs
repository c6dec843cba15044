/*
 * A tree view that loads a closed-folder and an open-folder image when constructed, so unselected
 * nodes show the first image and the selected node shows the second. It disposes that image list
 * along with itself.
 */
using System.Windows.Forms;
using EvteTo.Vim;

using VpxClientCommon.Localization;
using VpxClientCommon.Util;

namespace VpxClientCommon.DatastoreBrowserClient
{
	public class FolderTree : System.Windows.Forms.TreeView
	{
		public FolderTree()
		{
			InitializeImageList();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (ImageList != null)
				{
					ImageList.Dispose();
					ImageList = null;
				}
			}

			base.Dispose(disposing);
		}

		~FolderTree()
		{
		}

		private void InitializeImageList()
		{
			ImageList = new ImageList();
			ImageList.Images.Clear();

			ImageList.Images.Add(Resource.GetImage("datastoreBrowser/folder"));
			ImageList.Images.Add(Resource.GetImage("datastoreBrowser/folder-open"));

			// Index 0 is the closed folder, which is added first, and index 1 is the open one.
			ImageIndex = 0;
			SelectedImageIndex = 1;
		}

		protected override void CreateHandle()
		{
			if (!IsDisposed)
				base.CreateHandle();
		}
	}
}
