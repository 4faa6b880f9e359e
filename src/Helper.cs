/*
 * Fills a WinForms TreeView with portals, folders and files fetched through the generated
 * FolderApi and PortalApi clients, and has small helpers for mail attachments and tree walking.
 * Each loaded node carries an ItemData in its Tag, which the tag accessors read back with
 * fallbacks for untagged nodes. Folder and portal nodes get an empty placeholder child so they
 * show an expander; calling LoadEvveTixFolders with such a node replaces its children with that
 * folder's real listing. The attachment helpers test a file name's MIME type and find an inline
 * image reference in an HTML body.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using System.Web;

namespace ElveRo
{
    public class Helper
    {
        /// <summary>
        /// Only exactly 200 counts as success; any other status, including other 2xx codes, takes
        /// the error path.
        /// </summary>
        public static readonly int HTTP_SUCCESS_CODE = 200;

        /// <summary>
        /// Node payload: ItemType is 0 for portals and the "Portals" group, 1 for folders and 2 for
        /// files, and ItemId is -1 when the server gives no id or for the group node.
        /// </summary>
        public class ItemData
        {
            public long ItemId;
            public string ItemName;
            public int ItemType;
            public ItemData(long itemId, string itemName, int itemType)
            {
                ItemId = itemId;
                ItemName = itemName;
                ItemType = itemType;
            }

        }

        /// <summary>
        /// Returns 0 for a null node or one whose Tag is not ItemData, such as a placeholder child,
        /// so 0 cannot be told apart from a real id of 0.
        /// </summary>
        internal static Int64 GetTreeItemId(TreeNode tNode)
        {
            if (tNode != null && tNode.Tag is ItemData)
            {
                return ((ItemData)tNode.Tag).ItemId;
            }

            return 0;
        }

        /// <summary>
        /// Empty string is the fallback for null or untagged nodes.
        /// </summary>
        internal static string GetTreeItemName(TreeNode tNode)
        {
            if (tNode != null && tNode.Tag is ItemData)
            {
                return ((ItemData)tNode.Tag).ItemName;
            }

            return "";
        }

        /// <summary>
        /// The fallback 0 equals the portal type code, so a placeholder and a portal look alike by
        /// type alone.
        /// </summary>
        internal static int GetTreeItemType(TreeNode tNode)
        {
            if (tNode != null && tNode.Tag is ItemData)
            {
                return ((ItemData)tNode.Tag).ItemType;
            }

            return 0;
        }

        //load folders into EvveTix folders tree view control

        public static void LoadEvveTixFolders(TreeView treeViewFolders, TreeNode tNode = null, string accessToken = null, string sender_email = null, bool loadFiles = false, int fileInLastSelectedFolderId = 0)
        {
            // A null or untagged tNode means a root load that rebuilds the top level (Portals
            // group, then folders, then files); a folder node means only its children are
            // replaced. A null accessToken still sends the header, as "Bearer " alone.
            var instance = new FolderApi();
            instance.Configuration.AddDefaultHeader("Authorization", "Bearer " + accessToken);

            ApiResponse<InlineResponse200> result;

            // Defaults to the tree's top level; switched to the node's own children below for a
            // folder load.
            var InsertNode = treeViewFolders.Nodes;

            if (tNode == null || !(tNode.Tag is ItemData))
            {
                result = instance.ListingPostWithHttpInfo(new Body());
            }
            else
            {
                // The group node's children are filled during the root load, so returning here
                // keeps them instead of listing a folder.
                if (((ItemData)tNode.Tag).ItemName == "portal_root")
                {
                    return;
                }
                // ItemId is stored as long but the listing request takes a 32-bit id.
                Int32 folderId = (Int32)((ItemData)tNode.Tag).ItemId;
                result = instance.ListingPostWithHttpInfo(new Body(folderId));
                InsertNode = tNode.Nodes;
            }

            // The error is shown and then thrown, so the caller must catch it; nothing has been
            // cleared at this point.
            if (result.StatusCode != HTTP_SUCCESS_CODE)
            {
                MessageBox.Show(String.Format("Oops! Something went wrong on EvveTix web site. Response.StatusCode = {0}.\nWe made a note of it and someone will look into this issue shortly.\nIf the problem persists, please restart Outlook or contact EvveTix at support@vendor.example. Sending was canceled", result.StatusCode), "EvveTix alert");
                throw new Exception(String.Format("Oops! Something went wrong on EvveTix web site. Response.StatusCode = {0}.\nWe made a note of it and someone will look into this issue shortly.\nIf the problem persists, please restart Outlook or contact EvveTix at support@vendor.example. Sending was canceled", result.StatusCode));
            }

            // Clearing only after a successful response means a failed request leaves the existing
            // children, placeholder included, in place.
            InsertNode.Clear();
            // load portals on the root
            if (tNode == null)
            {
                var portalApi = new PortalApi();
                portalApi.Configuration.AddDefaultHeader("Authorization", "Bearer " + accessToken);
                ApiResponse<InlineResponse2014> portalDataResult = portalApi.PortalsListPostWithHttpInfo();

                TreeNode portalRootNode = null;

                // Only a Success of true adds portals; otherwise the root gets folders and files
                // only.
                if (portalDataResult.Data.Success == true)
                {
                    // With a sender address, a portal is kept when that address appears among its
                    // invites or members, compared case-insensitively via ToUpper; with none,
                    // every portal is kept.
                    foreach (Portal p in portalDataResult.Data.Portals.Where(w => {
                        if(sender_email!=null)
                        {
                            return w.Invites.Exists(e => e.Email.ToUpper() == sender_email.ToUpper()) || w.Members.Exists(e => e.Email.ToUpper() == sender_email.ToUpper());
                        }
                        else
                            return true;
                }))
                    {
                        // The group node is created on the first kept portal, so with no matching
                        // portals no "Portals" node appears.
                        if (portalRootNode == null)
                        {
                            portalRootNode = InsertNode.Add("Portals");
                            portalRootNode.Tag = new ItemData(-1, "portal_root", 0);
                        }
                        TreeNode portalNode = portalRootNode.Nodes.Add(p.Name);
                        portalNode.Tag = new ItemData(p.Id ?? -1, p.Name, 0);
                        portalNode.Nodes.Add("");
                        // The same id is matched against portals and then folders, so the later
                        // match wins: if portal 5 and root folder 5 both exist and the id is 5,
                        // the folder ends up selected.
                        if (fileInLastSelectedFolderId == p.Id)
                        {
                            treeViewFolders.SelectedNode = portalNode;
                        }
                    }
                }
                if (portalRootNode != null)
                {
                    portalRootNode.Expand();
                }
            }

            // load folders and files of the current folder

            if (result.Data.Success == true)
            {
                // A folder is a Number1 entry with a null or empty Extension; files are Number2
                // entries, whatever their extension.
                foreach (Listing folder in result.Data.Listing.Where(w => w.Type == Listing.TypeEnum.Number1 && string.IsNullOrEmpty(w.Extension)))
                {
                    TreeNode node = InsertNode.Add(folder.Name);
                    node.Tag = new ItemData(folder.Id ?? -1, folder.Name, 1);
                    if (fileInLastSelectedFolderId == folder.Id)
                    {
                        treeViewFolders.SelectedNode = node;
                    }
                    if (tNode == null)
                    {
                        // On a root load with exactly one folder, that folder is listed at once
                        // and expanded, so it appears already filled; with two or more, each just
                        // gets a placeholder.
                        if (result.Data.Listing.Count(w => w.Type == Listing.TypeEnum.Number1 && string.IsNullOrEmpty(w.Extension)) == 1)
                        {
                            var subResult = instance.ListingPostWithHttpInfo(new Body(folder.Id));

                            // Same failure handling as above; nodes added before the throw stay in
                            // the tree.
                            if (subResult.StatusCode != HTTP_SUCCESS_CODE)
                            {
                                MessageBox.Show(String.Format("Oops! Something went wrong on EvveTix web site. Response.StatusCode = {0}.\nWe made a note of it and someone will look into this issue shortly.\nIf the problem persists, please restart Outlook or contact EvveTix at support@vendor.example. Sending was canceled", subResult.StatusCode), "EvveTix alert");
                                throw new Exception(String.Format("Oops! Something went wrong on EvveTix web site. Response.StatusCode = {0}.\nWe made a note of it and someone will look into this issue shortly.\nIf the problem persists, please restart Outlook or contact EvveTix at support@vendor.example. Sending was canceled", subResult.StatusCode));
                            }

                            foreach (Listing subfolder in subResult.Data.Listing.Where(w => w.Type == Listing.TypeEnum.Number1 && string.IsNullOrEmpty(w.Extension)))
                            {
                                TreeNode subnode = node.Nodes.Add(subfolder.Name);
                                subnode.Tag = new ItemData(subfolder.Id ?? -1, subfolder.Name, 1);
                                subnode.Nodes.Add("");
                                if (fileInLastSelectedFolderId == subfolder.Id)
                                {
                                    treeViewFolders.SelectedNode = subnode;
                                }
                            }

                            foreach (Listing subfile in subResult.Data.Listing.Where(w => w.Type == Listing.TypeEnum.Number2))
                            {
                                TreeNode subnode = node.Nodes.Add(subfile.Name);
                                subnode.Tag = new ItemData(subfile.Id ?? -1, subfile.Name, 2);
                            }
                            node.Expand();
                            // Skips the placeholder, since this node already holds its real
                            // children.
                            continue;
                        }
                    }

                    node.Nodes.Add("");
                }

                // load folders files to the base folder

                foreach (Listing file in result.Data.Listing.Where(w => w.Type == Listing.TypeEnum.Number2))
                {
                    // Files are added after every folder, so folders come first in the node order,
                    // and files get no placeholder because they cannot expand.
                    TreeNode node = InsertNode.Add(file.Name);
                    node.Tag = new ItemData(file.Id ?? -1, file.Name, 2);
                }
            }

        }

        /// <summary>
        /// Pauses the tree's redraw while a node opens or closes, and ends the pause once its rows
        /// have moved: Mono hangs or leaves stale rows scrolling a window in a dialog shown from a
        /// background thread. Wired before the dialog's BeforeExpand, so the pause covers its loading.
        /// </summary>
        internal static void RedrawTreeAfterNodeMoves(TreeView treeView)
        {
            // EndUpdate is queued with BeginInvoke so it runs on the UI thread after the After
            // handlers return. Each call attaches another set of handlers, so calling it twice on
            // one tree doubles the Begin and End calls.
            TreeViewCancelEventHandler beginUpdate = (s, e) => treeView.BeginUpdate();
            TreeViewEventHandler endUpdate = (s, e) => treeView.BeginInvoke(new MethodInvoker(treeView.EndUpdate));
            treeView.BeforeExpand += beginUpdate;
            treeView.BeforeCollapse += beginUpdate;
            treeView.AfterExpand += endUpdate;
            treeView.AfterCollapse += endUpdate;
        }

        /// <summary>
        /// Check if some file is image type
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>Is image type</returns>
        public static bool IsImage(string fileName)
        {
            // The mapping goes by extension only; an unknown extension maps to a non-image type,
            // so it returns false.
            return (MimeMapping.GetMimeMapping(fileName).StartsWith("image/"));
        }


        /// <summary>
        /// Check if email contain image
        /// </summary>
        /// <param name="htmlBody">HTML Email body</param>
        /// <param name="fileName">Attached filename</param>
        /// <param name="imageCid">Image content ID</param>
        /// <returns>Has image content</returns>
        internal static bool BodyHtmlContainsImage(string htmlBody, string fileName, ref string imageCid)
        {
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("cid:" + System.Text.RegularExpressions.Regex.Escape(fileName ?? "") + "(.*?)\"");
            System.Text.RegularExpressions.Match m = r.Match(htmlBody);

            if (m.Success)
            {
                // imageCid is written only on a match; on no match it keeps the caller's value.
                imageCid = m.Groups[1].ToString();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Yields the parents nearest first, excluding the item itself. Because this is an
        /// iterator, the null check on getParentFunc fires on the first enumeration, not at the
        /// call.
        /// </summary>
        public static IEnumerable<TItem> GetAncestors<TItem>(
            TItem item,
            Func<TItem, TItem> getParentFunc)
        {
            if (getParentFunc == null)
            {
                throw new ArgumentNullException(nameof(getParentFunc));
            }

            if (item == null) yield break;
            var curItem = getParentFunc(item);
            while (curItem != null)
            {
                yield return curItem;
                curItem = getParentFunc(curItem);
            }
        }
        /// <summary>
        /// Pre-order depth-first walk that includes the node itself and any placeholder children;
        /// recursion depth equals the branch depth.
        /// </summary>
        public static IEnumerable<TreeNode> GetNodeBranch(TreeNode node)
        {
            yield return node;

            foreach (TreeNode child in node.Nodes)
                foreach (TreeNode c in GetNodeBranch(child))
                    yield return c;
        }

    }
}
