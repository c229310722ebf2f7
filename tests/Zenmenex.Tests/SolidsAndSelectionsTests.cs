/*
 * Runs the kernel's mesh-based solid booleans, volume take-off, road-bed parameter copying and
 * element selections against a test host loaded from a text design. It checks the results through
 * return values, the host log and the saved design text. Each test starts its own host from one of
 * the text fixtures, so ids in the assertions are the ids written there; in the Cubes tests, fresh
 * ids start at 6, after the highest fixture id 5. The helpers build plan squares at 1000 units per
 * metre, which the saved text shows in metres, and Kinds reduces the saved text to the list of
 * elements left in the model.
 */
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using general;
using StandIn;
using Xunit;
using Zenmenex.Kernel;
using ZENMENEX.Kernel;
using ZenmenexData;

namespace Zenmenex.Tests
{
    /// <summary>Solid booleans, volume take-off, road-bed parameters, selections.</summary>
    public class SolidsAndSelectionsTests
    {
        // Two 1 m cubes overlapping by half, and a line (nothing to facet).
        private const string Cubes =
            "solid id=1 model=Default type=extrusion vector=0,0,1 capped=1 boundary=outer : 0,0,0 1,0,0 1,1,0 0,1,0 0,0,0\n" +
            "solid id=2 model=Default type=extrusion vector=0,0,1 capped=1 boundary=outer : 0.5,0,0 1.5,0,0 1.5,1,0 0.5,1,0 0.5,0,0\n" +
            "line id=5 model=Default : 0,0,0 1,1,0\n";

        /// <summary>
        /// Looks an element up by id in the design the current test host loaded; every assertion on
        /// fixture elements goes through it.
        /// </summary>
        private static Element Get(int id) => BELLEROUtil.getElementFromID(id);

        /// <summary>
        /// Corners of a square in plan at z = 0, scaled by 1000 units per metre; Square(2) gives
        /// (0,0,0), (2000,0,0), (2000,2000,0), (0,2000,0), and the fourth-to-first edge closes it
        /// implicitly.
        /// </summary>
        private static List<DPoint3d> Square(double metres) => new[] { (0, 0), (1, 0), (1, 1), (0, 1) }
            .Select(p => new DPoint3d(p.Item1 * metres * 1000, p.Item2 * metres * 1000, 0)).ToList();

        /// <summary>
        /// A 2×2 m plan square extruded 1000 units (1 m) up Z, so its volume is 4; it is not added
        /// to the model, and its ElementId stays 0 until something adds it.
        /// </summary>
        private static Element Block() => BELLEROUtil.CreateBlock(Square(2), 1000, DVector3d.UnitZ);

        /// <summary>
        /// Keeps only saved lines that declare an id and joins their first two tokens, so "solid
        /// id=1 model=Default ..." becomes "solidid=1"; comparing this sequence shows exactly which
        /// elements remain and in what order.
        /// </summary>
        private static IEnumerable<string> Kinds(HostApp host) => host.SaveText().Split('\n').Where(l => l.Contains(" id=")).Select(l => l.Split(' ')[0] + l.Split(' ')[1]);

        [Fact]
        public void NonDestructiveBooleansMeshBothSolidsAndLeaveOnlyTheInputs()
        {
            var host = TestHost.Start(Cubes);

            // The cubes overlap by half, yet every non-destructive boolean returns null in this
            // host, so the checks rest on the log and the model rather than on a result element.
            Assert.Null(BoolMeshHelp.IntersectSolid2(Get(1), Get(2)));
            Assert.Null(BoolMeshHelp.IntersectPlane(Get(1), Get(2)));
            Assert.Null(BoolMeshHelp.SubstractSolid2(Get(1), Get(2)));
            Assert.Null(BoolMeshHelp.UnionSolid2(Get(1), Get(2)));

            // Each boolean gets the ids of two fresh meshes (old first), never the solids' own ids; the meshes are gone again.
            Assert.Equal(new[] { "MeshBoolIntersection(7, 6)", "MeshBoolIntersectionLine(9, 8)", "MeshBoolDifference2(11, 10)", "MeshBoolUnion2(13, 12)" },
                HostLog.Lines.Where(l => l.StartsWith("MeshBool")).Select(l => l.Split(':')[0]));
            // The temporary meshes from all four calls are gone and neither solid nor the line was
            // touched.
            Assert.Equal(new[] { "solidid=1", "solidid=2", "lineid=5" }, Kinds(host));
        }

        [Fact]
        public void DestructiveBooleansReplaceOrDeleteTheirInputs()
        {
            var host = TestHost.Start(Cubes);
            // The cutter is unsaved; the next call has to add it to the model before it can be
            // meshed.
            var cutter = Block();

            // No difference: the cutter is added (to be meshed), then deleted as asked; the original is handed back.
            Element original = Get(1);
            // With the delete flag set, the same original object comes back, not a copy.
            Assert.Same(original, BoolMeshHelp.SubstractSolid(original, cutter, true));
            // A non-zero id proves the cutter was added to the model for meshing before being
            // deleted.
            Assert.NotEqual(0, (long)cutter.ElementId);
            Assert.True(cutter.IsDeleted);
            Element kept = Get(1);
            // SubstractCustom takes its first operand by ref and, with no difference and the flag
            // off, returns that same object and leaves both solids in place.
            Assert.Same(kept, BoolMeshHelp.SubstractCustom(ref kept, Get(2), false));
            Assert.Equal(new[] { "solidid=1", "solidid=2", "lineid=5" }, Kinds(host));

            // Unlike the subtraction, an intersection that yields nothing deletes both solids:
            // only the line survives in the next assertion.
            Assert.Null(BoolMeshHelp.IntersectSolid(Get(1), Get(2)));
            Assert.Equal(new[] { "lineid=5" }, Kinds(host));
        }

        [Fact]
        public void DestructiveBooleansKeepTheirInputsWhenOneGivesNoMesh()
        {
            var host = TestHost.Start(Cubes);

            // A line gives no mesh, so the destructive intersection gives up and keeps both
            // inputs, whichever side the line is on.
            Assert.Null(BoolMeshHelp.IntersectSolid(Get(1), Get(5)));
            Assert.Null(BoolMeshHelp.IntersectSolid(Get(5), Get(1)));
            // An unsaved operand, added only to be meshed, is taken out again.
            var unsaved = new LineElement(GeometryHelper.DgnModel3d, null, new DSegment3d(0, 0, 0, 1000, 1000, 0));
            // The unsaved line is added only to be meshed; the following assertion shows it was
            // removed again and no extra element remains.
            Assert.Null(BoolMeshHelp.SubstractSolid(unsaved, Get(2), false));
            Assert.Equal(new[] { "solidid=1", "solidid=2", "lineid=5" }, Kinds(host));
        }

        [Fact]
        public void UnsavedOrUnmeshableOperandsAreRefusedAndMeshInputsKept()
        {
            var host = TestHost.Start(Cubes);
            // Unsaved operands are refused before any meshing: the id check below shows this block
            // was never added to the model.
            var unsaved = Block();

            Assert.Null(BoolMeshHelp.SubstractSolid2(unsaved, Get(1)));
            Assert.Null(BoolMeshHelp.IntersectSolid2(Get(1), unsaved));
            Assert.Equal(0, (long)unsaved.ElementId);

            // A line gives no mesh: the solid's temporary mesh is removed and nothing is returned.
            Assert.Null(BoolMeshHelp.UnionSolid2(Get(5), Get(1)));
            Assert.Null(BoolMeshHelp.IntersectSolid2(Get(1), Get(5)));

            // A mesh operand is used as it is and stays.
            var mesh = BoolMeshHelp.GetPlanMesh(Square(1));
            // Added first so the mesh is a saved operand; an unsaved one would be refused like the
            // block above.
            mesh.AddToModel();
            Assert.Null(BoolMeshHelp.SubstractSolid2(mesh, Get(1)));
            Assert.Null(BoolMeshHelp.Union(mesh, Get(1)));
            // The mesh is still in the model after both calls, listed last under the id it was
            // given when added.
            Assert.Equal(new[] { "solidid=1", "solidid=2", "lineid=5", "meshid=" + (long)mesh.ElementId }, Kinds(host));
        }

        [Fact]
        public void PlanMeshIsOneFaceOverAllPoints()
        {
            var host = TestHost.Start();

            var mesh = BoolMeshHelp.GetPlanMesh(Square(1));
            // GetPlanMesh returns an element that is not yet in the model.
            Assert.Equal(0, (long)mesh.ElementId);
            mesh.AddToModel();

            // One face whose indices 0,1,2,3 cover all four corners; Square(1) was built at 1000
            // units per metre, so the saved text shows the corners in metres.
            Assert.Contains("mesh id=" + (long)mesh.ElementId + " model=Default faces=0,1,2,3 : 0,0,0 1,0,0 1,1,0 0,1,0", host.SaveText());
        }

        // A 1 m cube; a cell of a 1×1×2 extrusion and a 2×1×3 ruled sweep; a mesh; an empty cell; a cell of a
        // cube, a 10×10 shape, a 10×10 mesh and a line.
        private const string Volumes =
            "solid id=1 model=Default type=extrusion vector=0,0,1 capped=1 boundary=outer : 0,0,0 1,0,0 1,1,0 0,1,0 0,0,0\n" +
            "cell id=10 model=Default name=Pier : 0,0,0\n" +
            "solid id=11 model=Default parent=10 type=extrusion vector=0,0,2 capped=1 boundary=outer : 0,0,0 1,0,0 1,1,0 0,1,0 0,0,0\n" +
            "solid id=12 model=Default parent=10 type=ruledsweep counts=5,5 boundary=outer,outer capped=1 : 0,0,0 2,0,0 2,1,0 0,1,0 0,0,0 0,0,3 2,0,3 2,1,3 0,1,3 0,0,3\n" +
            "mesh id=20 model=Default faces=0,1,2,3 : 0,0,0 1,0,0 1,1,0 0,1,0\n" +
            "cell id=30 model=Default name=Empty : 0,0,0\n" +
            "cell id=40 model=Default name=Mixed : 0,0,0\n" +
            "solid id=41 model=Default parent=40 type=extrusion vector=0,0,1 capped=1 boundary=outer : 0,0,0 1,0,0 1,1,0 0,1,0 0,0,0\n" +
            "shape id=42 model=Default parent=40 : 0,0,0 10,0,0 10,10,0 0,10,0 0,0,0\n" +
            "mesh id=43 model=Default parent=40 faces=0,1,2,3 : 0,0,0 10,0,0 10,10,0 0,10,0\n" +
            "line id=44 model=Default parent=40 : 0,0,0 1,0,0\n";

        [Fact]
        public void VolumeOfASolidACellAndAMesh()
        {
            TestHost.Start(Volumes);

            // The 1 m cube gives 1, compared to nine decimal places.
            Assert.Equal(1, VolumeHelper.GetVolume(Get(1)), 9);
            // Cell 10 sums its children: the 1×1×2 extrusion gives 2 and the 2×1×3 ruled sweep
            // gives 6, so 2 + 6 = 8.
            Assert.Equal(8, VolumeHelper.GetVolume(Get(10)), 9);
            // A mesh counts as zero, and exactly zero rather than a near value.
            Assert.Equal(0, VolumeHelper.GetVolume(Get(20)));
        }

        [Fact]
        public void SolidsAsTheKernelMakesThemHaveTheirVolume()
        {
            // The alignment with id 20 is loaded because CreateSurface below needs one to build
            // the sweep.
            TestHost.Start("alignment id=20 model=Default name=A1 pi=0,0;1000,0\n");
            // Block() is 2 m × 2 m × 1 m, so 4.
            Assert.Equal(4, VolumeHelper.GetVolume(Block()), 9);
            Assert.Equal(System.Math.PI / 2, VolumeHelper.GetVolume(BELLEROUtil.CreateCone(new DPoint3d(0, 0, 0), new DVector3d(1, 0), DVector3d.UnitZ, 500, 2000)), 9);

            // A ruled sweep through two 1×1 m sections 10 m apart, in the orphan cell SubgradeTop.
            System.Func<double, List<DPoint3d>> section = x => new[] { (0, 0), (1, 0), (1, 1), (0, 1) }.Select(p => new DPoint3d(x, p.Item1 * 1000, p.Item2 * 1000)).ToList();
            // Each section is a 1×1 m square in the YZ plane at X = x; the sections at 0 and 10000
            // units lie 10 m apart, so the sweep encloses 1 × 1 × 10 = 10.
            Assert.Equal(10, VolumeHelper.GetVolume(BELLEROUtil.CreateSurface(BELLEROUtil.GetAlignmentFromID(20), new List<List<DPoint3d>> { section(0), section(10000) })), 9);
        }

        [Fact]
        public void WhatHasNoVolumeCountsNothing()
        {
            TestHost.Start(Volumes);

            // An empty cell, a null element and a flat shape each give exactly zero; null gives
            // zero instead of throwing.
            Assert.Equal(0, VolumeHelper.GetVolume(Get(30)));
            Assert.Equal(0, VolumeHelper.GetVolume(null));
            Assert.Equal(0, VolumeHelper.GetVolume(Get(42)));
            // Only the cube counts: a shape, a mesh or a line inside the cell adds nothing.
            Assert.Equal(1, VolumeHelper.GetVolume(Get(40)), 9);
        }

        [Fact]
        public void PlatformDownFillPointSitsBelowTheHigherShoulder()
        {
            // Eight points all at the origin; the test sets only points 4 and 7 as the two
            // shoulders.
            var pts = Enumerable.Repeat(new DPoint3d(0, 0, 0), 8).ToList();
            pts[4] = new DPoint3d(0, 0, 10);
            pts[7] = new DPoint3d(10, 0, 10);
            var level = BedHelper.GetPlatformDownFillPt(pts);
            // With both shoulders at Z = 10, the point lands halfway across at X = 5 and 5 below
            // them; Z is rounded to nine places, while X and Y must match exactly.
            Assert.Equal(new[] { 5.0, 0, 5 }, new[] { level.X, level.Y, System.Math.Round(level.Z, 9) });

            // A rising segment: 45° from vertical after the shift, so the point sits 10·cos0·sin45 below.
            pts[7] = new DPoint3d(10, 0, 20);
            var rising = BedHelper.GetPlatformDownFillPt(pts);
            // 10·√2·√0.5 = 10, so the expected Z is 20 − 10 = 10, measured from the higher
            // shoulder at Z = 20.
            Assert.Equal(20 - 10 * System.Math.Sqrt(2) * System.Math.Sqrt(0.5), rising.Z, 9);
        }

        [Fact]
        public void BedParametersPassToSectionsAndBack()
        {
            // The Cubes design makes ids 2 and 5 exist while 999 does not, which the id filtering
            // at the end depends on.
            TestHost.Start(Cubes);
            var bed = new StationBedSurfaceParameter();
            bed.Stations.AddRange(new[] { 100.0, 200 });
            bed.LeftSideWidth.AddRange(new[] { 3.0, 4 });
            bed.RightSideWidth.AddRange(new[] { 5.0, 6 });
            // Six of the per-station lists all get 0.5 at the first station and 1.5 at the second.
            foreach (var list in new[] { bed.UpperBuildingHeight, bed.TopSlopeRate, bed.HerringboneLeftSlopeRate, bed.HerringboneRightSlopeRate, bed.LeftSlopeRate, bed.RightSlopeRate })
            {
                list.AddRange(new[] { 0.5, 1.5 });
            }
            bed.TiltDirction.AddRange(new[] { 1, 2 });
            bed.ConnectEleIDs.AddRange(new[] { 5, 5, 999, 2 });
            bed.LeftElementIDs.Add(999);

            // Builds one section per station, each taking the value at its own index from every
            // per-station list; the second section below gets the index-1 values.
            BedHelper.PassValueToSecs(ref bed);
            Assert.Equal(new[] { 100.0, 200 }, bed.BedSecs.Select(s => s.StationD));
            Assert.Equal(new[] { 4.0, 6, 1.5, 1.5, 1.5, 1.5, 1.5 }, new[] { bed.BedSecs[1].LeftSideWidth, bed.BedSecs[1].RightSideWidth,
                bed.BedSecs[1].UpperBuildingHeight, bed.BedSecs[1].TopSlopeRate, bed.BedSecs[1].HerringboneRightSlopeRate, bed.BedSecs[1].LeftSlopeRate, bed.BedSecs[1].RightSlopeRate });
            Assert.Equal(2, (int)bed.BedSecs[1].TiltDirction);

            // A third station gets a fresh section holding only its station.
            bed.Stations.Add(300);
            // PassStationsToSecs only adds a section for the new station 300; all of that
            // section's other fields stay at their defaults.
            BedHelper.PassStationsToSecs(ref bed);
            Assert.Equal(300, bed.BedSecs[2].StationD);
            Assert.Equal(0, bed.BedSecs[2].LeftSideWidth);

            bed.BedSecs[0].LeftSideWidth = 7;
            // Copies section values back into the lists, so each list gains a trailing 0 from the
            // third section, and the element id lists are filtered: ConnectEleIDs [5, 5, 999, 2]
            // becomes [5, 2], and the lone missing 999 empties LeftElementIDs.
            BedHelper.PassValueToMain(ref bed);
            Assert.Equal(new[] { 7.0, 4, 0 }, bed.LeftSideWidth);
            Assert.Equal(new[] { 1, 2, 0 }, bed.TiltDirction);
            Assert.Equal(new[] { 5, 2 }, bed.ConnectEleIDs);
            Assert.Empty(bed.LeftElementIDs);
        }

        [Fact]
        public void FilterListDropsDeletedIdsAndANullListGivesEmpty()
        {
            TestHost.Start(Cubes);
            Get(2).DeleteFromModel();
            // Id 2 was deleted, so [1, 2, 5, 1] becomes [1, 5]: the deleted id and the repeated 1
            // are dropped, and the order of first appearance is kept.
            Assert.Equal(new[] { 1, 5 }, BedHelper.FilterList(new List<int> { 1, 2, 5, 1 }));
            Assert.Empty(BedHelper.FilterList(null));
        }

        [Fact]
        public void StationParamIsTheFirstWhoseRangeOverlaps()
        {
            // Two lines on the station-parameter level carry the ranges 0–500 (id 7) and 600–900
            // (id 8).
            TestHost.Start("level DefaultStationParam id=80\n" +
                "line id=7 model=Default level=DefaultStationParam : 0,0,0 1,0,0\n" +
                "line id=8 model=Default level=DefaultStationParam : 0,1,0 1,1,0\n" +
                "ec 7 GeneralStaionParameter Stations=[d:0|d:500]\n" +
                "ec 8 GeneralStaionParameter Stations=[d:600|d:900]\n");

            Assert.Equal(new[] { 0.0, 500 }, BedHelper.GetStationParam(new List<double> { 300, 800 }).Stations);
            // The span 550–650 overlaps only 600–900.
            Assert.Equal(new[] { 600.0, 900 }, BedHelper.GetStationParam(new List<double> { 550, 580, 650 }).Stations);
            // Ranges that only touch do not overlap.
            Assert.Null(BedHelper.GetStationParam(new List<double> { 500, 600 }));
        }

        // An alignment along +X, side ditches on "subgrade", site parts on "site", a slope part on "slope" with
        // its joint line, a terrain, and a named group of sections.
        private const string Parts =
            "level subgrade id=81\nlevel slope id=82\nlevel site id=83\nlevel \"Joint Line\" id=70\n" +
            "alignment id=20 model=Default name=A1 pi=0,0;1000,0 vpi=0,100,0;1000,100,0\n" +
            "cell id=30 model=Default level=subgrade name=SideDitch : 100,5,0\nec 30 SiderDitchParamter Stations=[d:100|d:200]\n" +
            "cell id=31 model=Default level=subgrade name=SideDitch : 250,5,0\nec 31 SiderDitchParamter Stations=[d:250|d:400]\n" +
            "cell id=32 model=Default level=subgrade name=LoadBase : 100,5,0\nec 32 BedSurfaceParameter Stations=[d:100|d:150]\n" +
            "line id=33 model=Default level=site : 0,0,0 1,0,0\nec 33 SubgradeSiteParam is_fill=s:True Stations=[d:100|d:200]\n" +
            "line id=34 model=Default level=site : 0,0,0 1,0,0\nec 34 SubgradeSiteParam is_fill=s:False Stations=[d:100|d:200]\n" +
            "line id=35 model=Default level=site : 0,0,0 1,0,0\nec 35 SubgradeSiteParam is_fill=s:False Stations=[d:100|d:900]\n" +
            "linestring id=40 model=Default level=\"Joint Line\" : 0,-5,100 1000,-5,100\nec 40 JointLineParam AlignmentID=i:20\n" +
            "cell id=41 model=Default level=slope name=SideDitch : 100,-5,100\n" +
            "ec 41 SiderDitchParamter Stations=[d:100|d:200] lr=i:1 JointLineID=i:40 SecEachNums=[i:2|i:3] " +
            "SecPts=[s:100000,-5000,100000|s:100000,-8000,98000|s:200000,-5000,100000|s:200000,-8000,98000|s:200000,-10000,97000]\n" +
            "terrain id=45 model=Default name=Ground : 0,-50,100 1000,-50,100 1000,50,100 0,50,100\n" +
            "alignment id=21 model=Default name=A2 pi=0,10;1000,10\nec 21 SubGradeSec SecEleIDs=[i:30]\n" +
            "alignment id=22 model=Default name=A3 pi=0,20;1000,20\nec 22 SubGradeSec SecEleIDs=[]\n" +
            "group Secs id=50 model=Default members=30\nec 50 SubGradeSec Stations=[d:150]\n";

        [Fact]
        public void ElementsOnALevelComeFromTheProjectTreeAsTheModelIsNow()
        {
            var host = TestHost.Start("level water id=13\ncell id=1 model=Default level=water name=SideDitch : 0,0,0\n" +
                "linestring id=2 model=Default level=water parent=1 : 0,0,0 100,0,0\nline id=7 model=Default level=water : 10,20,1 60,30,2\n" +
                "alignment id=20 model=Default name=A1 pi=0,0;1000,0\n");
            // Opens the project tree through a key-in; the queries below read elements from it.
            host.RunLine("zenmenex modelexplorer 路基");
            try
            {
                // The child linestring 2 is not listed, only the top-level elements 1 and 7.
                Assert.Equal(new long[] { 1, 7 }, SelectHelper.GetAllElementsFromLayerName("water").Select(e => (long)e.ElementId));

                // Drawn after the tree was built, and found: the tree is refreshed before it is read.
                var added = new LineElement(GeometryHelper.DgnModel3d, Get(7), new DSegment3d(new DPoint3d(0, 0, 0), new DPoint3d(5000, 0, 0)));
                added.AddToModel();
                Assert.Equal(new[] { 1, 7, (long)added.ElementId }, SelectHelper.GetAllElementsFromLayerName("water").Select(e => (long)e.ElementId));
                Get(1).DeleteFromModel();
                // The deleted cell drops out on the next query.
                Assert.Equal(new[] { 7, (long)added.ElementId }, SelectHelper.GetAllElementsFromLayerName("water").Select(e => (long)e.ElementId));

                // The alignments are listed through the tree's alignment nodes.
                Assert.Equal(new long[] { 20 }, SelectHelper.GetAllAlignment().Select(a => (long)a.Element.ElementId));
            }
            finally
            {
                // Disposed in finally so the tree control is released even when an assertion
                // fails.
                ModelExplorer.Instance.TopLevelControl?.Dispose();
            }
        }

        [Fact]
        public void PartsOfATypeWhollyInsideTheRangeAreFoundAndTheViewsRestored()
        {
            // The plan model is made active, so the search has to switch to the 3D views and back.
            var host = TestHost.Start(Parts + "active Plan\n");

            // Side ditch 30 (100–200) lies wholly inside 50–300; side ditch 31 runs to 400, past
            // the end, so it is left out.
            var found = SelectHelper.GetAllElementsBetweenStations(RoadSubgradName.SideDitch, new List<double> { 50, 300 });

            Assert.Equal(new long[] { 30 }, found.Select(e => (long)e.ElementId));
            // From the 2D model: the 3D views are asked for, view 2 is switched on, then view 1 is active again.
            Assert.Contains("vba: no macro named TwoView3D is loaded", HostLog.Lines);
            Assert.Contains("view 2 on", host.SaveText());
            // View 1 is active again once the search is over.
            Assert.Equal(1, host.File.ActiveView.ViewNumber);
        }

        [Fact]
        public void APartWithoutParametersIsPassedOverAndTheViewsRestored()
        {
            // Cell 36 is a side ditch on the subgrade level with no parameters attached.
            var host = TestHost.Start(Parts + "cell id=36 model=Default level=subgrade name=SideDitch : 300,5,0\nactive Plan\n");

            // The unparameterised cell is skipped rather than failing the search, and view 1 is
            // still restored afterwards.
            Assert.Equal(new long[] { 30 }, SelectHelper.GetAllElementsBetweenStations(RoadSubgradName.SideDitch, new List<double> { 50, 300 }).Select(e => (long)e.ElementId));
            Assert.Equal(1, host.File.ActiveView.ViewNumber);
        }

        [Fact]
        public void SitePartsInsideTheRangeSkipFillsAndAnUnparameterisedOneSpoilsAll()
        {
            TestHost.Start(Parts);
            Assert.Equal(new long[] { 34 }, SelectHelper.GetElementsBetweenStations(new List<double> { 50, 500 }, "site").Select(e => (long)e.ElementId));

            new LineElement(GeometryHelper.DgnModel3d, Get(33), new DSegment3d(new DPoint3d(0, 0, 0), new DPoint3d(1000, 0, 0))).AddToModel();
            // Adding one more site line without parameters makes the whole call return null
            // instead of just dropping that line.
            Assert.Null(SelectHelper.GetElementsBetweenStations(new List<double> { 50, 500 }, "site"));
        }

        [Fact]
        public void OuterSlopePointsAreTakenAtTheSectionsNearTheStations()
        {
            TestHost.Start(Parts);

            // Part 41 lies on side 1 and holds two sections: two points at station 100 and three
            // at 200. Stations 150 and 700 match neither, and 200.5 is close enough to take the
            // section at 200.
            var pts = SelectHelper.GetSlopeSectionEndPoints(new List<double> { 100, 150, 200.5, 700 }, 1);

            // The last point of each matched section is returned: (−8000, 98000) at 100 and
            // (−10000, 97000) at 200.
            Assert.Equal(new[] { "100000,-8000,98000", "200000,-10000,97000" }, pts.Select(p => p.X + "," + p.Y + "," + p.Z));
            // No part in the design lies on side 0, so the result is empty rather than null.
            Assert.Empty(SelectHelper.GetSlopeSectionEndPoints(new List<double> { 100 }, 0));
        }

        [Fact]
        public void TerrainsOfTheModelAndTheAlignmentsSectionGroupAreFound()
        {
            var host = TestHost.Start(Parts);
            // The design holds one terrain, Ground (id 45).
            Assert.Single(SelectHelper.GetReferences(host.ActiveModel));

            // The alignment's SubGradeSec names its first section; the parameters come from that section's group.
            Assert.Equal(new[] { 150.0 }, SelectHelper.GetSubGradeSec(BELLEROUtil.GetAlignmentFromID(21)).Stations);
            // A3's SubGradeSec names no sections, and A1 has no SubGradeSec at all; both give
            // null.
            Assert.Null(SelectHelper.GetSubGradeSec(BELLEROUtil.GetAlignmentFromID(22)));
            Assert.Null(SelectHelper.GetSubGradeSec(BELLEROUtil.GetAlignmentFromID(20)));
        }
    }
}
