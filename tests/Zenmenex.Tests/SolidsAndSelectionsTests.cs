using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using general;
using StandIn;
using Xunit;
using Zenmenex.Kernel;
using ZenmenexData;

namespace Zenmenex.Tests
{
    /// <summary>Issue 10: solid booleans, volume take-off, road-bed parameters, selections.</summary>
    public class SolidsAndSelectionsTests
    {
        // Two 1 m cubes overlapping by half, and a line (nothing to facet).
        private const string Cubes =
            "solid id=1 model=Default type=extrusion vector=0,0,1 capped=1 boundary=outer : 0,0,0 1,0,0 1,1,0 0,1,0 0,0,0\n" +
            "solid id=2 model=Default type=extrusion vector=0,0,1 capped=1 boundary=outer : 0.5,0,0 1.5,0,0 1.5,1,0 0.5,1,0 0.5,0,0\n" +
            "line id=5 model=Default : 0,0,0 1,1,0\n";

        private static Element Get(int id) => BELLEROUtil.getElementFromID(id);

        private static List<DPoint3d> Square(double metres) => new[] { (0, 0), (1, 0), (1, 1), (0, 1) }
            .Select(p => new DPoint3d(p.Item1 * metres * 1000, p.Item2 * metres * 1000, 0)).ToList();

        private static Element Block() => BELLEROUtil.CreateBlock(Square(2), 1000, DVector3d.UnitZ);

        private static IEnumerable<string> Kinds(HostApp host) => host.SaveText().Split('\n').Where(l => l.Contains(" id=")).Select(l => l.Split(' ')[0] + l.Split(' ')[1]);

        [Fact]
        public void NonDestructiveBooleansMeshBothSolidsAndLeaveOnlyTheInputs()
        {
            var host = TestHost.Start(Cubes);

            Assert.Null(BoolMeshHelp.IntersectSolid2(Get(1), Get(2)));
            Assert.Null(BoolMeshHelp.IntersectPlane(Get(1), Get(2)));
            Assert.Null(BoolMeshHelp.SubstractSolid2(Get(1), Get(2)));
            Assert.Null(BoolMeshHelp.UnionSolid2(Get(1), Get(2)));

            Assert.Equal(new[] { "MeshBoolIntersection", "MeshBoolIntersectionLine", "MeshBoolDifference2", "MeshBoolUnion2" },
                HostLog.Lines.Where(l => l.StartsWith("MeshBool")).Select(l => l.Split(':')[0]));
            // The temporary meshes are gone again.
            Assert.Equal(new[] { "solidid=1", "solidid=2", "lineid=5" }, Kinds(host));
        }

        [Fact]
        public void DestructiveBooleansReplaceOrDeleteTheirInputs()
        {
            var host = TestHost.Start(Cubes);
            var cutter = Block();

            // No difference: the cutter is added (to be meshed), then deleted as asked; the original is handed back.
            Element original = Get(1);
            Assert.Same(original, BoolMeshHelp.SubstractSolid(original, cutter, true));
            Assert.NotEqual(0, (long)cutter.ElementId);
            Assert.True(cutter.IsDeleted);
            Element kept = Get(1);
            Assert.Same(kept, BoolMeshHelp.SubstractCustom(ref kept, Get(2), false));
            Assert.Equal(new[] { "solidid=1", "solidid=2", "lineid=5" }, Kinds(host));

            Assert.Null(BoolMeshHelp.IntersectSolid(Get(1), Get(2)));
            Assert.Equal(new[] { "lineid=5" }, Kinds(host));
        }

        [Fact]
        public void UnsavedOrUnmeshableOperandsAreRefusedAndMeshInputsKept()
        {
            var host = TestHost.Start(Cubes);
            var unsaved = Block();

            Assert.Null(BoolMeshHelp.SubstractSolid2(unsaved, Get(1)));
            Assert.Null(BoolMeshHelp.IntersectSolid2(Get(1), unsaved));
            Assert.Equal(0, (long)unsaved.ElementId);

            // A line gives no mesh: the solid's temporary mesh is removed and nothing is returned.
            Assert.Null(BoolMeshHelp.UnionSolid2(Get(5), Get(1)));
            Assert.Null(BoolMeshHelp.IntersectSolid2(Get(1), Get(5)));

            // A mesh operand is used as it is and stays.
            var mesh = BoolMeshHelp.GetPlanMesh(Square(1));
            mesh.AddToModel();
            Assert.Null(BoolMeshHelp.SubstractSolid2(mesh, Get(1)));
            Assert.Null(BoolMeshHelp.Union(mesh, Get(1)));
            Assert.Equal(new[] { "solidid=1", "solidid=2", "lineid=5", "meshid=" + (long)mesh.ElementId }, Kinds(host));
        }

        [Fact]
        public void PlanMeshIsOneFaceOverAllPoints()
        {
            var host = TestHost.Start();

            var mesh = BoolMeshHelp.GetPlanMesh(Square(1));
            Assert.Equal(0, (long)mesh.ElementId);
            mesh.AddToModel();

            Assert.Contains("mesh id=" + (long)mesh.ElementId + " model=Default faces=0,1,2,3 : 0,0,0 1,0,0 1,1,0 0,1,0", host.SaveText());
        }

        [Fact]
        public void PlatformDownFillPointSitsBelowTheHigherShoulder()
        {
            var pts = Enumerable.Repeat(new DPoint3d(0, 0, 0), 8).ToList();
            pts[4] = new DPoint3d(0, 0, 10);
            pts[7] = new DPoint3d(10, 0, 10);
            var level = BedHelper.GetPlatformDownFillPt(pts);
            Assert.Equal(new[] { 5.0, 0, 5 }, new[] { level.X, level.Y, System.Math.Round(level.Z, 9) });

            // A rising segment: 45° from vertical after the shift, so the point sits 10·cos0·sin45 below.
            pts[7] = new DPoint3d(10, 0, 20);
            var rising = BedHelper.GetPlatformDownFillPt(pts);
            Assert.Equal(20 - 10 * System.Math.Sqrt(2) * System.Math.Sqrt(0.5), rising.Z, 9);
        }

        [Fact]
        public void BedParametersPassToSectionsAndBack()
        {
            TestHost.Start(Cubes);
            var bed = new StationBedSurfaceParameter();
            bed.Stations.AddRange(new[] { 100.0, 200 });
            bed.LeftSideWidth.AddRange(new[] { 3.0, 4 });
            bed.RightSideWidth.AddRange(new[] { 5.0, 6 });
            foreach (var list in new[] { bed.UpperBuildingHeight, bed.TopSlopeRate, bed.HerringboneLeftSlopeRate, bed.HerringboneRightSlopeRate, bed.LeftSlopeRate, bed.RightSlopeRate })
            {
                list.AddRange(new[] { 0.5, 1.5 });
            }
            bed.TiltDirction.AddRange(new[] { 1, 2 });
            bed.ConnectEleIDs.AddRange(new[] { 5, 5, 999, 2 });
            bed.LeftElementIDs.Add(999);

            BedHelper.PassValueToSecs(ref bed);
            Assert.Equal(new[] { 100.0, 200 }, bed.BedSecs.Select(s => s.StationD));
            Assert.Equal(new[] { 4.0, 6, 1.5, 1.5, 1.5, 1.5, 1.5 }, new[] { bed.BedSecs[1].LeftSideWidth, bed.BedSecs[1].RightSideWidth,
                bed.BedSecs[1].UpperBuildingHeight, bed.BedSecs[1].TopSlopeRate, bed.BedSecs[1].HerringboneRightSlopeRate, bed.BedSecs[1].LeftSlopeRate, bed.BedSecs[1].RightSlopeRate });
            Assert.Equal(2, (int)bed.BedSecs[1].TiltDirction);

            // A third station gets a fresh section holding only its station.
            bed.Stations.Add(300);
            BedHelper.PassStationsToSecs(ref bed);
            Assert.Equal(300, bed.BedSecs[2].StationD);
            Assert.Equal(0, bed.BedSecs[2].LeftSideWidth);

            bed.BedSecs[0].LeftSideWidth = 7;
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
            Assert.Equal(new[] { 1, 5 }, BedHelper.FilterList(new List<int> { 1, 2, 5, 1 }));
            Assert.Empty(BedHelper.FilterList(null));
        }

        [Fact]
        public void StationParamIsTheFirstWhoseRangeOverlaps()
        {
            TestHost.Start("level DefaultStationParam id=80\n" +
                "line id=7 model=Default level=DefaultStationParam : 0,0,0 1,0,0\n" +
                "line id=8 model=Default level=DefaultStationParam : 0,1,0 1,1,0\n" +
                "ec 7 GeneralStaionParameter Stations=[d:0|d:500]\n" +
                "ec 8 GeneralStaionParameter Stations=[d:600|d:900]\n");

            Assert.Equal(new[] { 0.0, 500 }, BedHelper.GetStationParam(new List<double> { 300, 800 }).Stations);
            Assert.Equal(new[] { 600.0, 900 }, BedHelper.GetStationParam(new List<double> { 550, 580, 650 }).Stations);
            // Ranges that only touch do not overlap.
            Assert.Null(BedHelper.GetStationParam(new List<double> { 500, 600 }));
        }
    }
}
