/*
 * Drives the station-range base tools as a derived tool would: each test installs a subclass,
 * feeds it data points, cursor motion and resets through the host, and reads back what the tool
 * persisted or passed on. The subclasses only record what the base hands them, in its end-state
 * hook or its project-creation hook. The station text box and lock checkbox on the tool's open
 * form let a test fix a station instead of taking the cursor's. The road fixture has a 1 %
 * profile, so at station s the height is 100 + 0.01·s m, at 1000 units per metre.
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
using Zenmenex.Kernel;
using ZenmenexData;

namespace Zenmenex.Tests
{
    /// <summary>The station-range base tools, run as a caller's derived tool fed data points.</summary>
    public class StationRangeTests
    {
        // A1 runs along +X from station 0 with a profile rising 1 %; the joint line lies 5 m left of it.
        private const string Road = "level \"Joint Line\" id=70\n"
            + "alignment id=5 model=Default name=A1 pi=0,0;1000,0 vpi=0,100,0;1000,110,0\n"
            + "linestring id=7 model=Default level=\"Joint Line\" : 50,5,0 300,5,0\n"
            + "ec 7 JointLineParam AlignmentID=i:5 lr=i:1\n";

        /// <summary>
        /// Records the stations, side and alignment name when the base tool persists its end state;
        /// Stations stays null if the tool ends without persisting.
        /// </summary>
        private class StationTool : CreateStationBaseCommand
        {
            internal List<double> Stations;
            internal int Side;
            internal string AlignmentName;

            protected override void PersistForEndState()
            {
                Stations = stations.ToList();
                Side = lr;
                AlignmentName = m_aligment.Name;
            }
        }

        /// <summary>
        /// Records the joint line, stations, offset and active view when the base tool creates the
        /// project, or throws when asked, to test exit on failure.
        /// </summary>
        private class ProjectTool : CreateProjectCommand
        {
            internal long JointLine;
            internal List<double> Stations;
            internal double Offset;
            internal int ActiveView;
            internal bool Throws;

            protected override bool CreateProject(Element selectjointLine, List<double> selectStations, double selectOffsetLength)
            {
                if (Throws) { throw new InvalidOperationException(); }
                JointLine = (long)selectjointLine.ElementId;
                Stations = selectStations.ToList();
                Offset = selectOffsetLength;
                ActiveView = HostApp.Current.File.ActiveView.ViewNumber;
                return true;
            }
        }

        /// <summary>
        /// The tool's drawing form while one is open, otherwise null.
        /// </summary>
        private static InteractiveDrawingForm Form => Application.OpenForms.OfType<InteractiveDrawingForm>().SingleOrDefault();

        /// <summary>
        /// Types a station into the form and ticks the lock, so the next data point takes this
        /// station instead of the cursor's.
        /// </summary>
        private static void Lock(string station)
        {
            Form.mStation.Text = station;
            Form.mStationLocked.Checked = true;
        }

        /// <summary>The tool is no longer installed and its form is closed.</summary>
        private static void AssertExited(HostApp host)
        {
            Assert.Null(host.ActiveTool);
            Assert.Null(Form);
        }

        private static string LastPrompt => HostLog.Lines.Last(l => l.StartsWith("prompt: "));

        /// <summary>Installs the tool and gives it the first data point, by default on the alignment.</summary>
        private static StationTool StartStationTool(HostApp host, RoadSubgradName name, string first = "xy=400,0.2,0")
        {
            // The part type is static and must be set before the tool is installed.
            CreateStationBaseCommand.subgradeName = name;
            var tool = new StationTool();
            tool.InstallTool();
            host.RunLine(first);
            return tool;
        }

        private static ProjectTool StartProjectTool(RoadSubgradName name)
        {
            CreateProjectCommand.subgradeName = name;
            var tool = new ProjectTool();
            tool.InstallTool();
            return tool;
        }

        [Fact]
        public void PicksAnAlignmentAndAStationRangeAndPersistsItAscending()
        {
            var host = TestHost.Start(Road);
            var tool = StartStationTool(host, RoadSubgradName.NONE);
            Assert.Equal("prompt: 请选择起点桩号.", LastPrompt);

            // The preview crosses the alignment at the cursor's station, level at the profile's height.
            host.Motion(new DPoint3d(120000, 3000, 0));
            // At X = 120 m the height is 100 + 0.01·120 = 101.2 m, drawn as 101200; the preview
            // line runs across the alignment from Y = +3000 to −3000.
            Assert.Equal(new[] { new DPoint3d(120000, 3000, 101200), new DPoint3d(120000, -3000, 101200) }, host.Drawn[0].Points);
            Assert.Equal("K 0+120.000", Form.mStation.Text);

            host.RunLine("xy=120,3,0");
            Lock("K 0+080.000");
            host.RunLine("xy=300,-2,0");

            // Picked as 120 and then the locked 80, the stations are stored ascending.
            Assert.Equal(new[] { 80.0, 120.0 }, tool.Stations);
            Assert.Equal(1, tool.Side);
            Assert.Equal("A1", tool.AlignmentName);
            AssertExited(host);
        }

        [Fact]
        public void ARiversidePartNeedsOneStationOnly()
        {
            var host = TestHost.Start(Road);
            var tool = StartStationTool(host, RoadSubgradName.RIVERSIDE03);

            // For this part type one station completes the tool.
            host.RunLine("xy=120,3,0");

            Assert.Equal(new[] { 120.0 }, tool.Stations);
            Assert.Equal(0, tool.Side);
            AssertExited(host);
            Assert.Equal("prompt: 请选择起点桩号.", LastPrompt);
        }

        [Fact]
        public void OnlyAnAlignmentStartsTheStationsAndAResetCancelsWithoutPersisting()
        {
            var host = TestHost.Start(Road);
            // The joint line is no alignment.
            var tool = StartStationTool(host, RoadSubgradName.NONE, "xy=200,5,0");
            Assert.Equal("prompt: 请选择一条路线.", LastPrompt);

            // The reset comes after the first station, so the tool exits without persisting
            // anything.
            TestHost.Feed(host, "xy=400,0.2,0", "xy=120,3,0", "reset", "xy=150,3,0");
            Assert.Null(tool.Stations);
            AssertExited(host);
        }

        [Fact]
        public void ALockedStationIsTakenOnceAndTheNextPreviewFollowsTheCursor()
        {
            var host = TestHost.Start(Road);
            var tool = StartStationTool(host, RoadSubgradName.NONE);

            Lock("K 0+250.500");
            // The point lands at 120, but the locked 250.5 is taken, and the lock is cleared
            // afterwards.
            host.RunLine("xy=120,3,0");
            Assert.False(Form.mStationLocked.Checked);
            host.Motion(new DPoint3d(60000, 1000, 0));
            Assert.Equal("K 0+060.000", Form.mStation.Text);
            // The span preview runs from the locked station's point to the cursor's.
            Assert.Equal(new[] { new DPoint3d(250500, 0, 102505), new DPoint3d(60000, 0, 100600) }, host.Drawn[2].Points);

            host.RunLine("xy=60,1,0");
            Assert.Equal(new[] { 60.0, 250.5 }, tool.Stations);
        }

        [Fact]
        public void CreatesAProjectBetweenTwoStationsOfAJointLine()
        {
            // The plan model is active: the joint line is picked there, its alignment found by id in the 3D model.
            var host = TestHost.Start("active Plan\n" + Road.Replace("model=Default level", "model=Plan level"));
            var tool = StartProjectTool(RoadSubgradName.SUBGRADE);

            // The first point picks the joint line and the second takes station 120.
            TestHost.Feed(host, "xy=200,5.1,0", "xy=120,4,0");
            Assert.Equal("prompt: 请选择终点桩号.", LastPrompt);
            Lock("K 0+080");
            host.RunLine("xy=130,8,0");

            Assert.Equal(7, tool.JointLine);
            // Unlike the station tool, these stations stay in pick order, 120 then the locked 80.
            Assert.Equal(new[] { 120.0, 80.0 }, tool.Stations);
            // The joint line sits 5 m to the left of A1, so the offset is −5.
            Assert.Equal(-5, tool.Offset, 9);
            // View 2 is active while the project is created; view 1 is active again once the tool
            // has finished.
            Assert.Equal(2, tool.ActiveView);
            Assert.Contains("vba: no macro named TwoView3D is loaded", HostLog.Lines);
            Assert.True(host.File.Views[1].IsOn);
            Assert.Equal(1, host.File.ActiveView.ViewNumber);
            AssertExited(host);
        }

        [Fact]
        public void HoveringHidesAtMostThreeOtherElementsUntilTheToolExits()
        {
            var host = TestHost.Start(Road + "line id=11 model=Default : 140,5.5,0 140,30,0\nline id=12 model=Default : 150,5.5,0 150,30,0\n"
                + "line id=13 model=Default : 160,5.5,0 160,30,0\nline id=14 model=Default : 170,5.5,0 170,30,0\n");
            StartProjectTool(RoadSubgradName.NONE);

            foreach (var x in new[] { 140, 150, 160 }) { host.Motion(new DPoint3d(x * 1000, 20000, 0)); }
            // The cursor over line 14 near the joint line: line 14 is hidden and the joint line beneath is picked.
            host.RunLine("xy=170,5.3,0");
            Assert.Equal("prompt: 请选择起点桩号.", LastPrompt);
            string saved = host.SaveText();
            Assert.Contains("line id=11 model=Default :", saved);
            foreach (var id in new[] { 12, 13, 14 }) { Assert.Contains("line id=" + id + " model=Default invisible=1 :", saved); }

            host.RunLine("reset");
            // After the reset, the reopened design has no hidden elements.
            Assert.DoesNotContain("invisible=1", TestHost.Reopen(host).SaveText());
            AssertExited(host);
        }

        [Fact]
        public void WithoutAProfileTheToolAsksForTheCentrelineAndTakesNoStation()
        {
            var host = TestHost.Start(Road.Replace(" vpi=0,100,0;1000,110,0", ""));
            var tool = StartProjectTool(RoadSubgradName.NONE);

            host.RunLine("xy=200,5.1,0");
            Assert.Equal("prompt: 请选择中间路线.", LastPrompt);
            // The joint line's alignment is selected so that the user can see which centreline is
            // meant.
            Assert.Equal(new[] { 5L }, SelectionSetManager.Selected.Select(e => (long)e.ElementId));

            TestHost.Feed(host, "xy=400,0.1,0", "xy=120,4,0", "xy=80,4,0");
            Assert.Null(tool.Stations);
            // With no profile, further points yield no stations and the tool stays installed; the
            // reset ends it.
            Assert.Same(tool, host.ActiveTool);
            host.RunLine("reset");
        }

        [Fact]
        public void APickedCentrelineWithAProfileStandsInForTheJointLinesOwn()
        {
            // The joint line names A1, which has no profile; A2 runs 20 m right of A1 with one.
            var host = TestHost.Start(Road.Replace(" vpi=0,100,0;1000,110,0", "")
                + "alignment id=9 model=Default name=A2 pi=0,-20;1000,-20 vpi=0,100,0;1000,110,0\n");
            var tool = StartProjectTool(RoadSubgradName.NONE);

            TestHost.Feed(host, "xy=200,5.1,0", "xy=400,-20.1,0");
            Assert.Equal("prompt: 请选择起点桩号.", LastPrompt);
            TestHost.Feed(host, "xy=120,4,0", "xy=80,6,0");

            Assert.Equal(new[] { 120.0, 80.0 }, tool.Stations);
            // The joint line at Y = 5 and A2 at Y = −20 are 25 m apart, giving −25.
            Assert.Equal(-25, tool.Offset, 9);
            AssertExited(host);
        }

        [Fact]
        public void AFailedCreationStillExitsTheTool()
        {
            var host = TestHost.Start(Road);
            var tool = StartProjectTool(RoadSubgradName.NONE);
            tool.Throws = true;

            TestHost.Feed(host, "xy=200,5.1,0", "xy=120,4,0", "xy=80,6,0");

            // The exception from CreateProject does not keep the tool installed or its form open.
            AssertExited(host);
        }
    }
}
