/*
 * Tests a part-picking command against a small design loaded into the test host. Hovering
 * highlights a cell that names a part. Modify mode opens a popup whose button reaches
 * ModifyElement. A data point hands the element on with the default operation. Preparation
 * resolves a part name from cell names, shared cells and EC classes. PartTool records each
 * ModifyElement call as "id operation" and returns Accept, so the tests can check both what
 * reached the hook and whether the tool stays active. Every test starts its own host from the
 * Parts text, and Move turns metres into model units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using general;
using StandIn;
using Xunit;
using ZenmenexData;

namespace Zenmenex.Tests
{
    public class ModifyProjectCommandTests
    {
        // Part cells 10 (listed for the popup) and 20 (a part, not listed), a non-part cell 30, a shared
        // cell 42, lines carrying EC classes directly (50, 52) or through a named group (51, 53).
        private const string Parts =
            "level subgrade id=70\n" +
            "cell id=10 model=Default level=subgrade name=NormalSubgradeParameter : 0,0,0\n" +
            "shape id=11 model=Default level=subgrade parent=10 color=3 : 0,0,0 4,0,0 4,2,0 0,2,0\n" +
            "cell id=20 model=Default level=subgrade name=LoadBase : 10,0,0\n" +
            "shape id=21 model=Default level=subgrade parent=20 color=3 : 10,0,0 14,0,0 14,2,0 10,2,0\n" +
            "cell id=30 model=Default level=subgrade name=pipe : 20,0,0\n" +
            "shape id=31 model=Default level=subgrade parent=30 color=3 : 20,0,0 24,0,0 24,2,0 20,2,0\n" +
            "sharedcelldef id=40 model=Default name=LinealTempWar : 0,50,0\n" +
            "line id=41 model=Default parent=40 : 0,50,0 5,50,0\n" +
            "sharedcell id=42 model=Default name=LinealTempWar : 30,0,0\n" +
            "linestring id=50 model=Default : 40,0,0 44,0,0\n" +
            "ec 50 LinealTempWarParam\n" +
            "linestring id=51 model=Default : 50,0,0 54,0,0\n" +
            "ec 51 LoadBase\n" +
            "group G1 id=60 model=Default members=51\n" +
            "ec 60 JointLineParam AlignmentID=i:3\n" +
            "ec 60 LinealTempWarParamter\n" +
            "linestring id=52 model=Default : 60,0,0 64,0,0\n" +
            "ec 52 JointLineParam AlignmentID=i:3\n" +
            "linestring id=53 model=Default : 70,0,0 74,0,0\n" +
            "group G2 id=61 model=Default members=53\n" +
            "ec 61 LongSandColumnParameter\n";

        /// <summary>
        /// Installs itself as the active tool on construction and replaces ModifyElement with a
        /// recorder, so the tests see each element and operation the command hands on.
        /// </summary>
        private class PartTool : ModifyProjectCommand
        {
            /// <summary>
            /// Each entry reads "id operation", e.g. "10 RightSub" after the popup button or "10
            /// Create" after a data point.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// The value ModifyElement reports back; the data-point test sets it false to check
            /// that the tool stays active when the element is not accepted.
            /// </summary>
            public bool Accept = true;

            public PartTool(bool modify)
            {
                // Set before InstallTool; the popup test needs modify mode on from the start, and
                // the hover test leaves it off so no popup opens.
                IsModify = modify;
                InstallTool();
            }

            public override bool ModifyElement(Element el, ModifyOperation operation = ModifyOperation.Create)
            {
                Calls.Add(el.ElementId + " " + operation);
                return Accept;
            }

            /// <summary>
            /// Joins Preparation's result with the part name it outputs; a name with no enum member
            /// prints as its number, so a miss reads "True -1" or "False -1".
            /// </summary>
            public string Prepare(Element el) => Preparation(el, out RoadSubgradName name) + " " + name;
        }

        /// <summary>
        /// Takes metres and sends model units: (2, 1) becomes (2000, 1000, 0), inside shape 11 of
        /// cell 10, which spans 0–4 by 0–2.
        /// </summary>
        private static void Move(HostApp host, double x, double y) => host.Motion(new DPoint3d(x * 1000, y * 1000, 0));

        /// <summary>
        /// Looks the element up by id in the model named Default, where every element of Parts
        /// lives.
        /// </summary>
        private static Element Get(HostApp host, long id) => host.File.ModelByName("Default").FindElementById((ElementId)id);

        [Fact]
        public void HoveringAPartCellHighlightsItWithoutChangingTheDesignAndOtherCellsAreIgnored()
        {
            var host = TestHost.Start(Parts);
            var tool = new PartTool(false);

            // Hovering over shape 11 draws its parent cell 10 once, with colour 2 and weight 10 on
            // the cell and its shape.
            Move(host, 2, 1);
            var lit = Assert.Single(host.Drawn);
            Assert.Equal(10, (long)lit.ElementId);
            Assert.All(lit.SelfAndDescendants(), e => Assert.Equal(2u, e.Color));
            Assert.All(lit.SelfAndDescendants(), e => Assert.Equal(10u, e.Weight));
            // The saved design still shows shape 11 with colour 3, so the highlight changes only
            // what is drawn.
            Assert.Contains("shape id=11 model=Default level=subgrade color=3", host.SaveText());

            Move(host, 22, 1);   // a cell that names no part
            Assert.Empty(host.Drawn);
            Move(host, 32, 0);   // a shared cell is not a cell header
            Assert.Empty(host.Drawn);
            Assert.Empty(tool.Calls);   // without IsModify no popup
        }

        [Fact]
        public void InModifyModeAListedComponentOpensThePopupAtTheCursorAndItsButtonReachesModifyElement()
        {
            var host = TestHost.Start(Parts);
            var shown = new List<Form>();
            // Runs on each idle pass of the message loop: every visible popup is recorded and its
            // buttonSubRight pressed, which is what makes ModifyElement receive RightSub.
            EventHandler click = (s, e) =>
            {
                foreach (var form in Application.OpenForms.OfType<SuspensionIconForm>().Where(f => f.Visible).ToList())
                {
                    shown.Add(form);
                    ((Button)form.Controls["buttonSubRight"]).PerformClick();
                }
            };
            // Subscribed before the tool exists so the popup is answered as soon as it shows.
            Application.Idle += click;
            try
            {
                var tool = new PartTool(true);
                Move(host, 12, 1);   // LoadBase: a part, highlighted, but not one of the seven
                Assert.Single(host.Drawn);
                Assert.Empty(shown);

                Move(host, 2, 1);
                var popup = Assert.Single(shown);
                Assert.Equal("NormalSubgradeParameter", popup.Text);
                // The popup opens 5 pixels right of the cursor.
                Assert.Equal(Control.MousePosition.X + 5, popup.Location.X);
                Assert.Equal(new[] { "10 RightSub" }, tool.Calls);
                Assert.Same(tool, host.ActiveTool);

                // A reset ends the tool and disposes the popup it opened.
                host.RunLine("reset");
                Assert.Null(host.ActiveTool);
                Assert.True(popup.IsDisposed);
            }
            finally
            {
                // Application.Idle is static, so the handler is removed even when an assertion
                // fails, which keeps it out of later tests.
                Application.Idle -= click;
            }
        }

        [Fact]
        public void ADataButtonPassesTheComponentWithTheDefaultOperationAndTheToolExitsOnlyWhenItIsAccepted()
        {
            var host = TestHost.Start(Parts);
            var tool = new PartTool(false) { Accept = false };

            host.RunLine("xy=100,100");   // nothing there
            host.RunLine("xy=2,1");
            // The miss at (100, 100) made no call, and the hit on cell 10 passed the default
            // Create; with Accept false the tool stays active.
            Assert.Equal(new[] { "10 Create" }, tool.Calls);
            Assert.Same(tool, host.ActiveTool);

            tool.Accept = true;
            // (32, 0) is the origin of shared cell 42; once the element is accepted the tool is no
            // longer active.
            host.RunLine("xy=32,0");
            Assert.Equal("42 Create", tool.Calls.Last());
            Assert.Null(host.ActiveTool);
        }

        [Fact]
        public void PreparationResolvesThePartFromCellSharedCellAndEcClassNames()
        {
            var host = TestHost.Start(Parts);
            var tool = new PartTool(false);

            // Cell 10's name is itself a part name.
            Assert.Equal("True NormalSubgradeParameter", tool.Prepare(Get(host, 10)));
            Assert.Equal("True LinealTempWar", tool.Prepare(Get(host, 42)));
            // Element 50 carries its class directly: LinealTempWarParam resolves to LinealTempWar.
            Assert.Equal("True LinealTempWar", tool.Prepare(Get(host, 50)));
            // The group's EC classes are read instead of the element's own; the first that parses wins.
            Assert.Equal("True LinealTempWar", tool.Prepare(Get(host, 51)));
            // The 3D model is active: the views stay as they are.
            Assert.Equal(1, host.File.ActiveView.ViewNumber);
            // Preparation leaves the tool active.
            Assert.Same(tool, host.ActiveTool);
        }

        [Fact]
        public void PreparationReportsWhatDoesNotNameAPart()
        {
            var host = TestHost.Start(Parts);
            var tool = new PartTool(false);

            // A null element fails and leaves the name at -1.
            Assert.Equal("False -1", tool.Prepare(null));
            // Cell 30 is named pipe, which names no part, so Preparation fails and reports NONE.
            Assert.Equal("False NONE", tool.Prepare(Get(host, 30)));
            // Non-part EC classes, and a "…Parameter" class whose stripped name is no member, leave -1.
            Assert.Equal("True -1", tool.Prepare(Get(host, 52)));
            Assert.Equal("True -1", tool.Prepare(Get(host, 53)));
        }

        [Fact]
        public void InA2dModelLinealTempWarAndLongSandColumnTurnView2OnAndMakeItActive()
        {
            // The added "active Plan" line switches the active model before the tool starts; cell
            // 80 carries the name LongSandColumnParameter.
            var host = TestHost.Start(Parts + "active Plan\n" +
                "cell id=80 model=Default name=LongSandColumnParameter : 0,0,0\nline id=81 model=Default parent=80 : 0,0,0 1,0,0\n");
            var tool = new PartTool(false);

            // NormalSubgradeParameter leaves view 1 active and the tool running.
            Assert.Equal("True NormalSubgradeParameter", tool.Prepare(Get(host, 10)));
            Assert.Equal(1, host.File.ActiveView.ViewNumber);
            Assert.Same(tool, host.ActiveTool);

            Assert.Equal("True LinealTempWar", tool.Prepare(Get(host, 42)));
            // The saved design shows view 2 switched on and made active.
            Assert.Contains("view 2 on active", host.SaveText());

            // View 2 is turned off and viewport 1 chosen again, so the next preparation has to
            // switch view 2 back on.
            host.RunLine("VIEW OFF 2");
            SetActiveViewPortTool.SetViewport(1);
            Assert.Equal("True LongSandColumnParameter", new PartTool(false).Prepare(Get(host, 80)));
            // Reopening saves and reloads the design, which shows that the view state is kept in
            // the file.
            Assert.Contains("view 2 on active", TestHost.Reopen(host).SaveText());
        }
    }
}
