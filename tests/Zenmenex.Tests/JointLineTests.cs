/*
 * Drives the joint line tool and JointLineFactory against one small design loaded into the test
 * host. Tool tests install a JointTool with a command option and feed it scripted input lines
 * ("xy=" clicks in metres, "reset"). They then check the prompts logged in HostLog, the fields of
 * the open InteractiveDrawingForm, and the design text the host saves. Factory tests call
 * DrawRoadLine and the point readers directly, with points in UORs (300000 stands for 300 m).
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using general;
using StandIn;
using Xunit;
using Zenmenex.Kernel;

namespace Zenmenex.Tests
{
    public class JointLineTests
    {
        // An alignment along +X from 0 to 1000 m (left of travel, +Y, is a negative offset), rising
        // from 100 to 110 m; a line beside it; a terrain model away from it.
        private const string Design =
            "alignment id=5 model=Default name=A1 pi=0,0;1000,0 vpi=0,100,0;1000,110,0 start=0\n" +
            "line id=6 model=Default : 0,-100,0 100,-100,0\n" +
            "terrain id=7 model=Default name=Ground : 0,20,100 400,20,100 0,80,104 400,80,104\n";

        /// <summary>The caller's tool, as the program derives it.</summary>
        private class JointTool : JointBaseCommand
        {
            /// <summary>
            /// Counts calls of PersistForEndState, so a test can tell whether a finished pick was
            /// committed once or not at all.
            /// </summary>
            public int Persisted;

            protected override bool PersistForEndState(DPoint3d evPoint)
            {
                Persisted++;
                // Hands the collected points and the picked alignment to CreateJointLine; the
                // element it writes is what later shows up in SaveText on the "Joint Line" level.
                CreateJointLine(m_points, m_aligment);
                return true;
            }
        }

        /// <summary>
        /// Sets the option before InstallTool, then feeds the lines in order, so the first click
        /// always reaches the installed tool.
        /// </summary>
        private static JointTool Run(HostApp host, string option, params string[] lines)
        {
            var tool = new JointTool { CommandOption = option };
            tool.InstallTool();
            TestHost.Feed(host, lines);
            return tool;
        }

        /// <summary>
        /// Single throws unless exactly one drawing form is open, so reading Form also asserts that
        /// the tool has its form up.
        /// </summary>
        private static InteractiveDrawingForm Form => Application.OpenForms.OfType<InteractiveDrawingForm>().Single();

        /// <summary>
        /// Counts exact log entries, so each repeated showing of a prompt adds one.
        /// </summary>
        private static int Prompts(string prompt) => HostLog.Lines.Count(l => l == "prompt: " + prompt);

        [Fact]
        public void JointLineToolDrawsTheClickedStationsAsAJointLine()
        {
            var host = TestHost.Start(Design);
            Assert.False(GeneralUtil.ComApp.ActiveDesignFile.Views[2].IsTop);
            // The first click lands on the alignment; the second, at x=100, y=5, is read as
            // station 100, offset 5, shown as "K 0+100.000" and "5".
            var tool = Run(host, "JointLine", "xy=500,0.2,0", "xy=100,5,0");
            Assert.True(GeneralUtil.ComApp.ActiveDesignFile.Views[2].IsTop);
            Assert.Equal("K 0+100.000", Form.mStation.Text);
            Assert.Equal("5", Form.mLength.Text);

            // The Z values saved below follow the profile, 100 + 10·s/1000: station 100 gives 101,
            // 200 gives 102 and 300 gives 103.
            TestHost.Feed(host, "xy=200,5,0", "xy=300,5.5,0", "reset");

            Assert.Equal(1, tool.Persisted);
            // After reset the tool is gone and its form closed, whether or not a line was saved.
            Assert.Null(host.ActiveTool);
            Assert.Empty(Application.OpenForms.OfType<InteractiveDrawingForm>());
            string saved = TestHost.Reopen(host).SaveText();
            Assert.Contains("level=\"Joint Line\" color=5 : 100,5,101 200,5,102 300,5.5,103\n", saved);
            // The stored start and end stations are the first and last clicked stations, 100 and
            // 300.
            Assert.Contains("JointLineParam AlignmentID=\"i:5\" lr=\"i:0\" startStaton=\"d:100\" endStaton=\"d:300\"", saved);
        }

        [Fact]
        public void LockedStationAndLengthReplaceTheCursorsAndTheLengthTakesTheCursorsSide()
        {
            var host = TestHost.Start(Design);
            Run(host, "JointLine", "xy=500,0.2,0", "xy=100,-5,0");
            // Station 150 and length 7 are locked before the next click, whose cursor position
            // (190, -2) is then overridden.
            Form.mStation.Text = "K0+150.000";
            Form.mStationLocked.Checked = true;
            Form.mLength.Text = "7";
            Form.mLengthLocked.Checked = true;

            // The station lock is released by the click; the length lock stays.
            host.RunLine("xy=190,-2,0");
            Assert.False(Form.mStationLocked.Checked);
            TestHost.Feed(host, "xy=250,3,0", "reset");

            // Worked trace: the locked station 150 replaces x=190, and length 7 is put on the
            // cursor's −Y side, giving 150,-7 at elevation 100 + 150/100 = 101.5. The next click
            // at y=3 keeps the length lock and gets +7 at station 250.
            Assert.Contains("color=5 : 100,-5,101 150,-7,101.5 250,7,102.5\n", host.SaveText());
            // Here lr is 1, with the first point on −Y; in the first test, with the points on +Y,
            // it was 0.
            Assert.Contains("lr=\"i:1\" startStaton=\"d:100\" endStaton=\"d:250\"", host.SaveText());
        }

        [Fact]
        public void ResetWithFewerThanTwoPointsExitsAndAnUnknownOptionKeepsPickingAlignments()
        {
            var host = TestHost.Start(Design);
            // Only one start point is given before reset, so nothing is persisted.
            var tool = Run(host, "JointLine", "xy=50,-100,0", "xy=500,0.2,0", "xy=100,5,0", "reset");
            // The line beside the alignment was refused: the alignment was the first pick.
            Assert.Equal(1, Prompts("请选择起点."));
            Assert.Equal(0, tool.Persisted);
            Assert.Null(host.ActiveTool);

            // A second run on the same host; the prompt count below stays at 1, so none of these
            // clicks brought that prompt up again.
            tool = Run(host, "Other", "xy=500,0.2,0", "xy=100,5,0", "xy=200,5,0");
            Assert.Equal(1, Prompts("请选择起点."));
            TestHost.Feed(host, "reset");
            Assert.Equal(0, tool.Persisted);
            Assert.DoesNotContain("Joint Line", host.SaveText());
        }

        [Fact]
        public void CloseSiteOptionsPreviewAClosedOutline()
        {
            var host = TestHost.Start(Design);
            var tool = Run(host, "SiteCloseSites", "xy=500,0.2,0", "xy=100,5,0", "xy=200,5,0");
            // The option "SiteCloseSites" is reported back as "CloseSite".
            Assert.Equal("CloseSite", tool.CommandOption);

            // Cursor motion at (300, -5) m, in UORs, draws a preview whose X values in metres are
            // 100, 200, 300 and then 100 again, back to the first point.
            host.Motion(new DPoint3d(300000, -5000, 0));
            var outline = host.Drawn.OfType<LineStringElement>().Select(SelectUtil.GetLineElementPts).First();
            Assert.Equal(new[] { 100.0, 200, 300, 100 }, outline.Select(p => p.X / 1000));
            TestHost.Feed(host, "reset");
        }

        [Fact]
        public void FreeCompositeFoundationTakesATerrainAfterTheAlignmentAndRefusesAnythingElse()
        {
            var host = TestHost.Start(Design);
            // After the alignment pick, a second click on the alignment and a click on the line at
            // (50,-100) are both refused while the tool waits for a terrain.
            var tool = Run(host, "FreeComPositeFoundation", "xy=500,0.2,0", "xy=500,0.2,0", "xy=50,-100,0");
            Assert.Equal(1, Prompts("请选择地膜."));
            Assert.Equal(0, Prompts("请选择起点."));

            // (200, 50) lies within the terrain's extent (y from 20 to 80), so it is taken as the
            // terrain; the two points after it get profile elevations 101 and 102.
            TestHost.Feed(host, "xy=200,50,0", "xy=100,5,0", "xy=200,5,0", "reset");
            Assert.Equal(1, tool.Persisted);
            Assert.Contains("color=5 : 100,5,101 200,5,102\n", host.SaveText());
        }

        /// <summary>
        /// Two points 5 m on the −Y side, in UORs, listed from x=300 back to x=100.
        /// </summary>
        private static readonly List<DPoint3d> RightSide = new List<DPoint3d> { new DPoint3d(300000, -5000, 0), new DPoint3d(100000, -5000, 0) };

        [Fact]
        public void DrawRoadLineKeepsTheAlignmentsSideStationsAndSections()
        {
            // The added EC line stores section stations 100 and 200 on alignment 5; DrawRoadLine
            // copies them into secStations.
            var host = TestHost.Start(Design + "ec 5 SubGradeSec Stations=[d:100|d:200]\n");
            var al = BELLEROUtil.GetAlignmentFromID(5);

            // The mesh slope id 3 and host id list {9} reappear in the saved EC data; the points
            // keep Z 0 and are not lifted onto the profile.
            var line = JointLineFactory.Instance.DrawRoadLine(al, RightSide, 3, null, new List<double> { 1 }, 0, 0, new List<int> { 9 });

            Assert.Equal("Joint Line", LevelUtil.GetLevelByLevelID((int)line.LevelId).Name);
            string saved = TestHost.Reopen(host).SaveText();
            Assert.Contains("color=5 : 300,-5,0 100,-5,0\n", saved);
            // The stations are stored low to high (100 to 300) even though the points run from 300
            // to 100.
            Assert.Contains("AlignmentID=\"i:5\" lr=\"i:1\" startStaton=\"d:100\" endStaton=\"d:300\"", saved);
            Assert.Contains("MeshSlopeID=\"i:3\" secStations=\"[d:100|d:200]\" SecID=\"i:0\" hostID=\"i:0\" HostIDs=\"[i:9]\"", saved);
        }

        [Fact]
        public void JointLinesFromPointsAloneHaveNoAlignmentAndNeedTwoPoints()
        {
            var host = TestHost.Start(Design);

            Assert.NotNull(JointLineFactory.Instance.DrawRoadLine(RightSide));
            new JointLineElement(new List<DPoint3d> { new DPoint3d(0, 0, 0), new DPoint3d(0, 9000, 0) });
            // A single point gives null and writes nothing; the empty-list constructor below also
            // writes nothing, which is why only 2 joint lines are counted.
            Assert.Null(JointLineFactory.Instance.DrawRoadLine(RightSide.Take(1).ToList()));
            new JointLineElement(new List<DPoint3d>());

            string saved = host.SaveText();
            Assert.Contains("color=5 : 300,-5,0 100,-5,0\n", saved);
            Assert.Contains("color=5 : 0,0,0 0,9,0\n", saved);
            Assert.Equal(2, saved.Split('\n').Count(l => l.StartsWith("ec ") && l.Contains("AlignmentID=\"i:0\" lr=\"i:0\" startStaton=\"d:0\" endStaton=\"d:0\"")));
            Assert.Equal(2, saved.Split('\n').Count(l => l.Contains("Joint Line\" color=5")));
        }

        [Fact]
        public void AJointLineIsReadAtAStationAndOffsetAndProjectedInMetres()
        {
            TestHost.Start(Design);
            var line = JointLineFactory.Instance.DrawRoadLine(null, new List<DPoint3d> { new DPoint3d(100000, 5000, 0), new DPoint3d(300000, 5000, 0) });
            var factory = JointLineFactory.Instance;

            // 50 m along from x=100 gives x=150; offset 2 moves toward −Y, so y = 5 − 2 = 3. The
            // result is in metres.
            var pt = factory.GetJointLinePt(line, 50, 2);
            Assert.Equal(new[] { 150.0, 3, 0 }, new[] { pt.X, pt.Y, pt.Z });

            // (250, 9) lies 150 m along the line and 4 m on its +Y side, reported as offset −4.
            var projected = factory.GetJointLineLinearPoint(line, new DPoint3d(250, 9, 0));
            Assert.Equal(150, projected.DistanceAlong, 6);
            Assert.Equal(-4, projected.Offset, 6);
            // GetJointLinePts returns the stored points in UORs, unlike the metre results above.
            Assert.Equal(new[] { 100000.0, 300000 }, factory.GetJointLinePts(line).Select(p => p.X));

            var other = new LineElement(GeometryHelper.DgnModel3d, null, new DSegment3d(0, 0, 0, 1, 1, 0));
            // For a plain line element the readers give the default point and null instead of
            // throwing.
            Assert.Equal(new DPoint3d(), factory.GetJointLinePt(other, 1, 0));
            Assert.Null(factory.GetJointLineLinearPoint(other, new DPoint3d()));
        }
    }
}
