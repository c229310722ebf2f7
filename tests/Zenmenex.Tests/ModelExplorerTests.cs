/*
 * Exercises the project structure tree panel end to end. Each test starts a host from the text
 * design below and runs the modelexplorer key-in. It then drives the panel's TreeView and
 * ToolStrip, found by control name, and checks the host's saved text, log, selection set and
 * active view. Open must run before Node, Press, Raise and Saved, since they read the host,
 * explorer and tree fields it sets. Protected tree events are fired by reflection instead of real
 * input, and tests that touch TreeXml.xml run in a fresh temporary working folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using general;
using StandIn;
using Xunit;
using Zenmenex.Kernel;

namespace Zenmenex.Tests
{
    /// <summary>The project structure tree, opened by its key-in and driven through its controls.</summary>
    public class ModelExplorerTests : IDisposable
    {
        // A side ditch on level water, a bed-surface cell (hidden) on level RoadSurface, a line on
        // level slope; named groups: one empty, one linked to a bridge node, one not linked.
        private const string Design =
            "level subgradeSec id=10\nlevel earth id=11\nlevel RoadSurface id=12\nlevel water id=13\nlevel slope id=14\n" +
            "cell id=1 level=water name=SideDitch : 0,0,0\nlinestring id=2 level=water parent=1 : 0,0,0 100,0,0\n" +
            "cell id=3 level=RoadSurface name=LoadBase hidden=1 : 0,5,0\nshape id=4 level=RoadSurface parent=3 : 0,5,0 100,5,0 100,10,0 0,5,0\n" +
            "line id=7 level=slope : 10,20,1 60,30,2\n" +
            "ec 1 SiderDitchParamter Stations=[d:100|d:150|d:200]\nec 3 BedSurfaceParameter Stations=[d:0|d:100]\n" +
            "group empty id=50 members=\ngroup bridge id=51 members=7\ngroup other id=52 members=1\n" +
            "ec 51 ZENMENEXBaseEntity linknode_name=s:1号桥\n";

        /// <summary>
        /// Set by Open, or directly by a test that expects no panel; Saved and the view checks read
        /// it.
        /// </summary>
        private HostApp host;
        private ModelExplorer explorer;
        private TreeView tree;

        private void Open(string option, string design = Design)
        {
            // The key-in creates or reuses the panel, which is then reached through the static
            // ModelExplorer.Instance.
            host = TestHost.Start(design);
            host.RunLine("zenmenex modelexplorer " + option);
            explorer = ModelExplorer.Instance;
            // The control is looked up by its name, so a renamed control gives null here and the
            // later steps fail with null references.
            tree = (TreeView)explorer.Controls["treeView1"];
        }

        /// <summary>
        /// Closes the window hosting the panel after each test; the null-conditionals cover a test
        /// that never opened one.
        /// </summary>
        public void Dispose() => explorer?.TopLevelControl?.Dispose();

        /// <summary>
        /// PerformClick runs the button's Click handlers as a user click would.
        /// </summary>
        private void Press(string button) => ((ToolStrip)explorer.Controls["toolStrip1"]).Items[button].PerformClick();

        /// <summary>
        /// Walks down from the roots, matching one text per level. Single throws when a level has
        /// no node or several nodes with that text, so a duplicate text fails the test. An empty
        /// path returns null.
        /// </summary>
        private TreeNode Node(params string[] path)
        {
            TreeNodeCollection nodes = tree.Nodes;
            TreeNode node = null;
            foreach (string text in path)
            {
                node = nodes.Cast<TreeNode>().Single(n => n.Text == text);
                nodes = node.Nodes;
            }
            return node;
        }

        /// <summary>
        /// The texts of one level in tree order, joined by commas, e.g. "铁路工程,路线".
        /// </summary>
        private static string Texts(TreeNodeCollection nodes) => string.Join(",", nodes.Cast<TreeNode>().Select(n => n.Text));

        /// <summary>
        /// Invokes TreeView's non-public instance method of that name, such as OnDoubleClick, so
        /// the handlers for that event run without mouse input.
        /// </summary>
        private void Raise(string handler, EventArgs args) =>
            typeof(TreeView).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { args });

        /// <summary>
        /// The spaces around " id=N " keep, for N = 1, the lines holding id=10 and id=12 from
        /// matching. Single throws unless exactly one saved line matches.
        /// </summary>
        private string Saved(long id) => host.SaveText().Split('\n').Single(l => l.Contains(" id=" + id + " "));

        [Fact]
        public void KeyinOpensThePanelForTheProjectTypeAndASecondKeyinFocusesIt()
        {
            Open("路基");
            Form window = (Form)explorer.TopLevelControl;
            Assert.Equal("项目结构树", window.Text);
            Assert.Contains(window, Application.OpenForms.Cast<Form>().Where(f => f.Visible));
            Assert.Equal("铁路工程,路线", Texts(tree.Nodes));

            // A second key-in with another project type must reuse the open panel rather than
            // create a new one.
            host.RunLine("zenmenex modelexplorer 站场");
            Assert.Same(explorer, ModelExplorer.Instance);
            Assert.False(window.IsDisposed);
            // The open panel keeps its tree until 刷新 reads the new project type.
            Assert.Equal("铁路工程,路线", Texts(tree.Nodes));
            // toolStripButton1 is the 刷新 button the comment above refers to.
            Press("toolStripButton1");
            Assert.Equal("站场", Texts(tree.Nodes));
        }

        [Fact]
        public void KeyinWithoutAKnownProjectTypeOpensNothing()
        {
            // No panel is opened here, so Dispose finds explorer null and does nothing.
            host = TestHost.Start(Design);
            // A number or a list of names is no project type's name either.
            TestHost.Feed(host, "zenmenex modelexplorer 隧道", "zenmenex modelexplorer 1", "zenmenex modelexplorer 站场,路基");
            // Each of the three refused key-ins must log the prompt once, hence the count of 3.
            Assert.Equal(3, HostLog.Lines.Count(l => l == "prompt: 项目类型: 站场, 路基 或 或权线"));
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Visible && f.Text == "项目结构树");
        }

        [Fact]
        public void SubgradeTreeListsTheCategoriesThatHoldElementsAndShowsHiddenOnes()
        {
            Open("路基");
            Assert.Equal("土石方工程,边坡防护,排水工程", Texts(Node("铁路工程").Nodes));
            TreeNode ditch = Node("铁路工程", "排水工程", "侧沟");
            // The ditch's stations 100, 150 and 200 give the tooltip its first and last values,
            // 100 and 200.
            Assert.Equal("起点桩号 = 100;终点桩号 = 200;", ditch.ToolTipText);
            Assert.Equal("起点桩号 = 0;终点桩号 = 100;", Node("铁路工程", "土石方工程", "基床表层", "基床表层").ToolTipText);
            // Cell 3 is hidden=1 in the design, yet its saved line lacks it once the tree is open,
            // so building the tree shows hidden elements.
            Assert.DoesNotContain("hidden=1", Saved(3));

            // Unchecking an element node hides it; the refresh below shows it again and leaves the
            // node checked.
            ditch.Checked = false;
            Assert.Contains("hidden=1", Saved(1));
            Press("toolStripButton1");
            Assert.DoesNotContain("hidden=1", Saved(1));
            Assert.True(Node("铁路工程", "排水工程", "侧沟").Checked);
        }

        [Fact]
        public void BridgeTreeListsLinkedNamedGroupsAndStationTreeItsOutline()
        {
            Open("或权线");
            Assert.Equal("桥梁工程", Texts(tree.Nodes));
            Assert.Equal("1号桥", Texts(Node("桥梁工程").Nodes));
            Assert.Equal(7L, (long)((Bentley.DgnPlatformNET.Elements.Element)Node("桥梁工程", "1号桥").Nodes[0].Tag).ElementId);
            // The group's own element has no range, so a double-click on it leaves the zoomed view.
            tree.SelectedNode = Node("桥梁工程", "1号桥").Nodes[0];
            Raise("OnDoubleClick", EventArgs.Empty);
            tree.SelectedNode = Node("桥梁工程", "1号桥");
            Raise("OnDoubleClick", EventArgs.Empty);
            Assert.Equal(new Bentley.GeometryNET.DPoint3d(50000, 10000, 1000), host.File.ActiveView.Delta);

            host.RunLine("zenmenex modelexplorer 站场");
            Press("toolStripButton1");
            Assert.Equal("基床表层,基床底层,本体土石方,站台土石方,场坪土石方,过渡段,挖方", Texts(Node("站场", "XX车站", "站场土石方工程").Nodes));
            Assert.Equal("站台土石方实体1,站台土石方实体2", Texts(Node("站场", "XX车站", "站场土石方工程", "站台土石方", "站台2").Nodes));
        }

        [Fact]
        public void SelectingANodeSelectsItsElementAndADoubleClickZoomsToIt()
        {
            Open("路基");
            TreeNode line = Node("铁路工程", "边坡防护").Nodes[0];
            tree.SelectedNode = line;
            // The 3D model's element, and the same element through the plan model's attachment.
            Assert.Equal(new long[] { 7, 7 }, SelectionSetManager.Selected.Select(e => (long)e.ElementId));
            Assert.Equal(Bentley.GeometryNET.DPoint3d.Zero, host.File.ActiveView.Delta);

            Raise("OnDoubleClick", EventArgs.Empty);
            // The origin is the line's low corner (10, 20, 1), scaled the same way as the delta.
            Assert.Equal(new Bentley.GeometryNET.DPoint3d(10000, 20000, 1000), host.File.ActiveView.Origin);
            Assert.Equal(new Bentley.GeometryNET.DPoint3d(50000, 10000, 1000), host.File.ActiveView.Delta);
            Assert.Equal(Color.CornflowerBlue, line.BackColor);
            // The public call zooms through the plan model's attachment.
            explorer.HiliteAndFitElement(1);
            Assert.Equal(new Bentley.GeometryNET.DPoint3d(100000, 0, 0), host.File.ActiveView.Delta);

            tree.SelectedNode = Node("铁路工程");
            // Going from an element back to the tree must select its node, colour it and expand
            // its parent.
            explorer.HiliteTreeView(host.File.Models[0].FindElementById((ElementId)1L));
            TreeNode ditch = Node("铁路工程", "排水工程", "侧沟");
            Assert.Same(ditch, tree.SelectedNode);
            Assert.Equal(Color.CornflowerBlue, ditch.BackColor);
            Assert.True(ditch.Parent.IsExpanded);
        }

        [Fact]
        public void SubgradeTreeListsTheAlignmentsAndSelectingOneSelectsItsElement()
        {
            // Alignments A1 and A2 are listed by their order, as 铁路路线1 and 铁路路线2, not by their
            // names.
            Open("路基", Design + "alignment id=30 model=Default name=A1 pi=0,0;1000,0\nalignment id=31 model=Default name=A2 pi=0,50;1000,50\n");
            Assert.Equal("铁路路线1,铁路路线2", Texts(Node("路线").Nodes));
            tree.SelectedNode = Node("路线", "铁路路线2");
            // Selecting the second alignment node puts element 31 last in the selection set.
            Assert.Equal(31L, (long)SelectionSetManager.Selected.Last().ElementId);
        }

        [Fact]
        public void CheckingShowsAndUncheckingHidesALevelOrAnElementWhichFadesIn()
        {
            Open("路基");
            Node("铁路工程", "排水工程").Checked = false;
            // Unchecking a category turns its level off as displayed=0; checking it again removes
            // the attribute.
            Assert.Contains("level water id=13 displayed=0", host.SaveText());
            Node("铁路工程", "排水工程").Checked = true;
            Assert.Contains("level water id=13\n", host.SaveText());

            TreeNode line = Node("铁路工程", "边坡防护").Nodes[0];
            line.Checked = false;
            Assert.Contains("hidden=1", Saved(7));
            line.Checked = true;
            Assert.DoesNotContain("hidden=1", Saved(7));
            // The stored record whose Transparency the fade timer writes.
            var stored = host.File.Models[0].Stored.Single(e => e.Id == 7);
            // The fade's steps as the timer writes them, until it is back to opaque.
            var fade = new System.Collections.Generic.List<double> { 0 };
            // Polls up to 2000 times, sleeping 1 ms and pumping messages so the timer can tick. It
            // records each change and stops once at least two changes are recorded and the value
            // is back to 0; the seeded 0 counts toward the three entries.
            for (int i = 0; i < 2000 && (fade.Count < 3 || fade.Last() != 0); i++)
            {
                System.Threading.Thread.Sleep(1);
                Application.DoEvents();
                if (stored.Transparency != fade.Last()) fade.Add(stored.Transparency);
            }
            // The first recorded step is 0.95; the next check, relying on OrderByDescending being
            // stable, requires each later step to be no higher than the one before.
            Assert.Equal(0.95, fade[1], 6);
            Assert.Equal(fade.Skip(1).OrderByDescending(t => t), fade.Skip(1));
            Assert.Equal(0, fade.Last());
        }

        [Fact]
        public void OnlyALevelInUseFollowsItsCheckbox()
        {
            Open("路基");
            // 土石方工程 is listed for its child level; its own level earth holds nothing.
            Node("铁路工程", "土石方工程").Checked = false;
            Assert.Contains("level earth id=11\n", host.SaveText());
        }

        private static void InNewFolder(Action action)
        {
            // A GUID name keeps each run's folder apart.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string oldFolder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            // The finally block restores the working folder and deletes the temporary one even
            // when an assertion inside throws.
            try { action(); }
            finally
            {
                Environment.CurrentDirectory = oldFolder;
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// DragEventArgs carries screen coordinates, so the client point is converted. Callers add
        /// 2 to a node's bounds so the point lands inside it.
        /// </summary>
        private void Drop(TreeNode dragged, Point client) =>
            Raise("OnDragDrop", new DragEventArgs(new DataObject(dragged), 0, tree.PointToScreen(client).X, tree.PointToScreen(client).Y, DragDropEffects.Move, DragDropEffects.Move));

        [Fact]
        public void NodesMoveByDragAndTakeNotesAndTheTreeIsSavedAndReadBack()
        {
            Open("路基");
            InNewFolder(() =>
            {
                TreeNode ditch = Node("铁路工程", "排水工程", "侧沟");
                TreeNode slope = Node("铁路工程", "边坡防护");
                // Dropping onto a category node moves the ditch under it.
                Drop(ditch, new Point(slope.Bounds.X + 2, slope.Bounds.Y + 2));
                Assert.Same(slope, ditch.Parent);
                // A point at the bottom of the client area, below every node, moves the ditch to
                // the end of the root level.
                Drop(ditch, new Point(2, tree.ClientSize.Height - 2));
                Assert.Equal("铁路工程,路线,侧沟", Texts(tree.Nodes));

                Raise("OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, ditch.Bounds.X + 2, ditch.Bounds.Y + 2, 0));
                // Declared before it is assigned so the handler can unsubscribe itself.
                EventHandler answer = null;
                answer = (s, e) =>
                {
                    // Runs on Idle while the append dialog's own message loop is active. It checks
                    // that the dialog starts with the node's tooltip, enters new text and closes
                    // the dialog with OK.
                    var form = Application.OpenForms.OfType<AppendInfoForm>().FirstOrDefault();
                    if (form == null) return;
                    Application.Idle -= answer;
                    Assert.Equal("起点桩号 = 100;终点桩号 = 200;", form.outInfo);
                    form.outInfo = "加宽段";
                    form.DialogResult = DialogResult.OK;
                };
                Application.Idle += answer;
                ditch.ContextMenuStrip.Items["toolStripMenuItemAppend"].PerformClick();
                // After OK the entered text becomes the node's tooltip.
                Assert.Equal("加宽段", ditch.ToolTipText);

                Press("saveButton");
                string xml = File.ReadAllText("TreeXml.xml");
                // The save writes nodes with Name and Text attributes, nested as in the tree, into
                // TreeXml.xml in the working folder.
                Assert.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Tree><Node Name=\"\" Text=\"铁路工程\" ><Node Name=\"\" Text=\"土石方工程\" >", xml);
                Assert.EndsWith("<Node Name=\"\" Text=\"侧沟\" ></Node></Tree>", xml);
                // A hand-written file; reading it replaces the whole tree with A holding B.
                File.WriteAllText("TreeXml.xml", "<Tree><Node Name=\"a\" Text=\"A\"><Node Name=\"b\" Text=\"B\"/></Node></Tree>");
                Press("readButton");
                Assert.Equal("B", Texts(Node("A").Nodes));
                // A node without a text: the read is refused and the tree stays as it was.
                File.WriteAllText("TreeXml.xml", "<Tree><Node Name=\"x\" Text=\"X\"/><Node Name=\"y\"/></Tree>");
                Assert.StartsWith("读取失败：", TestHost.Message(() => Press("readButton")));
                Assert.Equal("A", Texts(tree.Nodes));
            });
        }

        [Fact]
        public void ATreeThatCannotBeSavedSaysSo()
        {
            Open("路基");
            InNewFolder(() =>
            {
                // A folder where the file would go.
                Directory.CreateDirectory("TreeXml.xml");
                Assert.StartsWith("保存失败：", TestHost.Message(() => Press("saveButton")));
            });
        }

        [Fact]
        public void CleanDeletesTheNamedGroupsWithoutMembersAndRebuildsTheTree()
        {
            Open("或权线");
            // The nodes are cleared first, so the 1号桥 node checked below can only come from the
            // rebuild after the clean.
            Node("桥梁工程").Nodes.Clear();
            Press("toolStripButton2");
            string saved = host.SaveText();
            // Group 50 has no members and is deleted; groups 51 and 52 keep theirs and are saved
            // with model=Default.
            Assert.DoesNotContain("group empty", saved);
            Assert.Contains("group bridge id=51 model=Default members=7", saved);
            Assert.Contains("group other id=52 model=Default members=1", saved);
            Assert.Equal("1号桥", Texts(Node("桥梁工程").Nodes));
        }

        [Fact]
        public void TooltipTakesTheFirstSourceWithStationsAndLevelNodesGiveTheirElements()
        {
            Open("路基", Design +
                "cell id=20 level=slope name=SlopeDrainDitch : 0,0,0\nec 20 SlopeDrainDitchParameter Stations=[d:10]\n" +
                "ec 20 SubgradeEarthFillAndCutParamter Stations=[d:20|d:25|d:30]\n" +
                "cell id=21 level=slope name=Foo : 0,0,0\nec 21 SecSectionParam Station=d:55\n");
            // Cell 20 has a one-station list and a three-station list; the tooltip must show 20
            // and 30 from the latter.
            Assert.Equal("起点桩号 = 20;终点桩号 = 30;", Node("铁路工程", "边坡防护", "边坡排水沟").ToolTipText);
            // A single Station value gives a one-entry tooltip.
            Assert.Equal("桩号 = 55;", Node("铁路工程", "边坡防护", "Foo").ToolTipText);
            // The level node's elements are those on level slope, in id order.
            Assert.Equal(new long[] { 7, 20, 21 }, explorer.GetElementFromNode("slope").Select(e => (long)e.ElementId));
        }

        [Fact]
        public void FromAPlanModelTheKeyinPreparesTheTwoViewsFirst()
        {
            // The design makes a plan model active before the key-in runs.
            Open("路基", "active Plan\n" + Design);
            Assert.Contains("vba: no macro named TwoView3D is loaded", HostLog.Lines);
            Assert.Contains("view 2 on active", host.SaveText());
        }

        [Fact]
        public void RefusedDropsDeletedElementsAndAMissingTreeFileChangeNothing()
        {
            Open("路基");
            TreeNode earth = Node("铁路工程", "土石方工程");
            TreeNode surface = earth.Nodes[0];
            // Dropping a node onto its own child is refused and leaves both parents unchanged.
            Drop(earth, new Point(surface.Bounds.X + 2, surface.Bounds.Y + 2));
            Assert.Same(Node("铁路工程"), earth.Parent);
            // Nor onto a node two levels below it.
            surface.Nodes[0].EnsureVisible();
            Drop(earth, new Point(surface.Nodes[0].Bounds.X + 2, surface.Nodes[0].Bounds.Y + 2));
            Assert.Same(Node("铁路工程"), earth.Parent);
            Assert.Same(earth, surface.Parent);

            tree.SelectedNode = Node("铁路工程", "排水工程", "侧沟");
            // Element 7 is deleted, so selecting its node must leave the ditch's earlier selection
            // of element 1 in place.
            host.File.Models[0].FindElementById((ElementId)7L).DeleteFromModel();
            tree.SelectedNode = Node("铁路工程", "边坡防护").Nodes[0];
            Assert.Equal(new long[] { 1, 1 }, SelectionSetManager.Selected.Select(e => (long)e.ElementId));

            InNewFolder(() =>
            {
                // The fresh folder holds no TreeXml.xml, so the read must leave the tree as built.
                Press("readButton");
                Assert.Equal("铁路工程,路线", Texts(tree.Nodes));
            });
        }
    }
}
