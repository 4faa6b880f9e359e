/*
 * Tests sign-in and the folder tree built from the fake server's listings. Tree creates a TreeView
 * inside Run and fills its top level with LoadEvveTixFolders using the stored access token,
 * optionally limited to one sender. The tests then compare node texts, expand a node by loading it
 * again, and check how portals are filtered and how a failed listing surfaces.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IO.Swagger.Api;
using Xunit;
using static ElveRo.Tests.Harness;

namespace ElveRo.Tests
{
    public class ServiceTests
    {
        private static TreeView Tree(string sender = null)
        {
            TreeView tree = null;
            var loaded = false;
            // Run executes the loading and waits until loaded is set, so the tree is complete when
            // returned.
            Run(() => { tree = new TreeView(); Helper.LoadEvveTixFolders(tree, null, Properties.Settings.Default.AccessToken, sender); loaded = true; }, () => loaded, null);
            return tree;
        }

        private static string[] Texts(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        [Fact]
        public void SignInStoresATokenAndAnswersFalseWithoutTheService()
        {
            using (new Server())
            {
                Properties.Settings.Default.AccessToken = "";
                // With the server up, an empty token is replaced by an issued one; once the server
                // is disposed the same call returns false.
                Assert.True(ThisAddIn.CheckAccessToken());
                Assert.NotEqual("", Properties.Settings.Default.AccessToken);
            }
            Properties.Settings.Default.AccessToken = "";
            Assert.False(ThisAddIn.CheckAccessToken());
        }

        [Fact]
        public void TreeListsSeveralFoldersAndLoadsChildrenOnExpand()
        {
            using (new Server("Docs/a.pdf", "Taxes/t.pdf", "top.txt"))
            {
                var tree = Tree();
                Assert.Equal(new[] { "Docs", "Taxes", "top.txt" }, Texts(tree.Nodes));
                var docs = tree.Nodes[0];
                // A folder not yet expanded holds one empty-text child; loading it with the node
                // replaces that child with the real entries.
                Assert.Equal(new[] { "" }, Texts(docs.Nodes));
                Run(() => Helper.LoadEvveTixFolders(tree, docs, Properties.Settings.Default.AccessToken), () => true, null);
                Assert.Equal(new[] { "a.pdf" }, Texts(docs.Nodes));
                // The file node a.pdf reports item type 2.
                Assert.Equal(2, Helper.GetTreeItemType(docs.Nodes[0]));
            }
        }

        [Fact]
        public void TreeOpensASingleFolderAndKeepsTheTopLevelFilesOnce()
        {
            using (new Server("Docs/Sub/s.pdf", "Docs/a.pdf", "top.txt"))
            {
                var tree = Tree();
                // With a single top-level folder its children are shown directly under it, and
                // top.txt appears once at the top level.
                Assert.Equal(new[] { "Docs", "top.txt" }, Texts(tree.Nodes));
                Assert.Equal(new[] { "Sub", "a.pdf" }, Texts(tree.Nodes[0].Nodes));
            }
        }

        [Fact]
        public void TreeShowsOnlyThePortalsOfTheSender()
        {
            using (var server = new Server())
            {
                var portalApi = Api<PortalApi>();
                foreach (var email in new[] { "bob@example.com", "carol@example.com" })
                {
                    using (var file = File.OpenRead(typeof(ServiceTests).Assembly.Location))
                        Assert.Equal(200, portalApi.PortalsSendfilePostWithHttpInfo(email, file, null, null, null, "hi", null).StatusCode);
                }
                Assert.Equal(new[] { "Portal bob@example.com", "Portal carol@example.com" }, Texts(Tree().Nodes[0].Nodes));
                var portals = Tree("Carol@Example.com").Nodes[0];
                Assert.Equal("Portals", portals.Text);
                Assert.Equal(new[] { "Portal carol@example.com" }, Texts(portals.Nodes));
            }
        }

        [Fact]
        public void TreeShowsAndThrowsTheErrorOfAFailedListing()
        {
            using (new Server())
            {
                // The server answers a token it did not issue with 401, and the tree load throws
                // with that status in its message.
                Properties.Settings.Default.AccessToken = "not issued";
                var error = Record.Exception(() => Tree());
                Assert.Contains("Response.StatusCode = 401", error.Message);
            }
        }
    }
}
