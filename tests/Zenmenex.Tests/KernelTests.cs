/*
 * Loads one design text into the test host for each test and checks kernel results against the
 * elements it declares. Short helpers look elements up by id (E), alignments by name (Al), and
 * convert metres to UORs (Uor), at 1000 UORs per metre. Near compares points to six decimals, and
 * L builds station lists. Tests that change the design verify the change through SaveText, and
 * some reopen the saved file first.
 */
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using StandIn;
using Xunit;
using Zenmenex.Kernel;
using Zenmenex.Kernel.EC;
using ZenmenexData;
using U = Zenmenex.Kernel.BELLEROUtil;

namespace Zenmenex.Tests
{
    /// <summary>The kernel's public calls (BELLEROUtil, NameGroupHelper) on one design: a centreline C1
    /// along X (station 1000 at its start, DK from 200 m on), side alignments S1 (8 m left, from x=100)
    /// and S2 (6 m right), a joint line drawn against C1, a tilted terrain, part cells and a group.</summary>
    public class KernelTests
    {
        private const string Design =
            "level subgrade id=71\nlevel \"Joint Line\" id=70\n" +
            "line id=5 model=Default level=subgrade : 1,2,3 4,6,3\n" +
            "linestring id=10 model=Default level=\"Joint Line\" : 400,5,104 200,5,102 0,5,100\n" +
            "linestring id=11 model=Default : 0,12,90 400,12,94\n" +
            "alignment id=20 model=Default name=C1 pi=0,0;400,0 vpi=0,100,0;400,104,0 start=1000 eq=DK1+300,200\n" +
            "alignment id=21 model=Default name=S1 pi=100,8;400,8 vpi=0,200,0;300,230,0\n" +
            "alignment id=22 model=Default name=S2 pi=0,-6;400,-6 vpi=0,50,0;400,50,0\n" +
            "alignment id=23 model=Default name=NP pi=0,500;10,500\n" +
            "alignment id=24 model=Default name=NF pi=0,600;10,600 vpi=0,1,0;10,1,0 final=0\n" +
            "terrain id=30 model=Default name=Ground : -10,-60,90 410,-60,90 -10,60,102 410,60,102\n" +
            "cell id=40 model=Default level=subgrade name=CuttingSlope : 10,10,0\n" +
            "linestring id=41 model=Default level=subgrade parent=40 : 10,10,0 20,10,0\n" +
            "cell id=42 model=Default level=subgrade name=Unknown : 30,10,0\n" +
            "line id=43 model=Default level=subgrade parent=42 : 30,10,0 40,10,0\n" +
            "cell id=47 model=Default name=pipe : 30,20,0\nline id=48 model=Default parent=47 : 30,20,0 40,20,0\n" +
            "sharedcelldef id=44 model=Default name=SC : 0,0,0\nline id=45 model=Default level=subgrade parent=44 : 0,0,0 1,0,0\n" +
            "sharedcell id=46 model=Default level=subgrade name=SC : 50,50,0\n" +
            "linestring id=50 model=Default : 0,20,0 10,20,0\n" +
            "mesh id=55 model=Default faces=0,1,2 : 0,0,0 1,0,0 0,1,0\n" +
            "group G1 id=60 model=Default members=50\n" +
            "ec 60 EmbankmentSlopeParamter lr=i:1\n" +
            "ec 40 CuttingSlopeParamter Stations=[d:50|d:150]\n" +
            "ec 10 JointLineParam AlignmentID=i:20 MeshSlopeID=i:55\n" +
            "ec 55 GroundCutAndFillParamter ifFill=s:False DTMID=i:30\n";

        /// <summary>
        /// Each test starts its own host, so edits such as moves and deletes are not seen by the
        /// others.
        /// </summary>
        private static HostApp Start() => TestHost.Start(Design);

        private static Element E(int id) => U.getElementFromID(id);

        /// <summary>
        /// Single throws unless exactly one alignment has the name.
        /// </summary>
        private static Alignment Al(string name) => U.GetAllAlignment().Single(a => a.Name == name);

        private static DPoint3d Uor(double x, double y, double z) => U.GetUORPoint(new DPoint3d(x, y, z));

        /// <summary>
        /// Six decimal places on each axis.
        /// </summary>
        private static void Near(double x, double y, double z, DPoint3d p)
        {
            Assert.Equal(x, p.X, 6);
            Assert.Equal(y, p.Y, 6);
            Assert.Equal(z, p.Z, 6);
        }

        private static List<double> L(params double[] values) => values.ToList();

        [Fact]
        public void UnitsAndTransformsMoveARealElement()
        {
            var host = Start();
            // 1000 UORs per metre: 2500 UOR reads as 2.5 m, and back again.
            Assert.Equal(1000, U.UorPerMeter());
            Near(2.5, 0, 1, U.GetMeterPoint(new DPoint3d(2500, 0, 1000)));
            Near(2500, 0, 1000, U.GetUORPoint(new DPoint3d(2.5, 0, 1)));

            var line = E(5);
            // Translates by the 10 m difference in x; both ends move, so 1,2,3 and 4,6,3 become
            // 11,2,3 and 14,6,3 once the copy is written back over element 5.
            U.TransformPointToPoint(line, Uor(1, 2, 3), Uor(11, 2, 3));
            line.ReplaceInModel(E(5));
            Assert.Contains("line id=5 model=Default level=subgrade : 11,2,3 14,6,3", host.SaveText());

            line = E(5);
            // Rescales the element's own coordinates to metres in place; TransformMeterToMaster
            // then restores UORs before the scale by 2.
            U.TransformMasterToMeter(line);
            Near(11, 2, 3, U.GetLineElementPts(line)[0]);
            U.TransformMeterToMaster(line);
            U.TransScaleElement(line, 2);
            // The scale is about the global origin.
            Near(22000, 4000, 6000, U.GetLineElementPts(line)[0]);
        }

        [Fact]
        public void ElementsAreFoundByIdLevelAndCell()
        {
            var host = Start();
            var plan = GeometryHelper.DgnModel2d;
            Assert.Equal(MSElementType.LineString, E(41).ElementType);
            // The lowercase lookup stays in the given plan model, while GetElementFromID also
            // finds element 5 there through the plan model's attachment.
            Assert.Null(U.getElementFromID(5, plan));
            Assert.Equal(5, (long)U.GetElementFromID(5, plan).ElementId);

            var ids = new long[] { 5, 40, 42, 46 };
            Assert.Equal(ids, U.GetAllElementsFromLayerName("subgrade").Select(e => (long)e.ElementId));
            Assert.Empty(U.GetAllElementsFromLayerName("subgrade", plan));
            Assert.Equal(ids, U.GetAllElementsFromLayerNameByCSharp("subgrade", GeometryHelper.DgnModel3d).Select(e => (long)e.ElementId));
            // A level asked for by name is created when missing.
            Assert.Empty(U.GetAllElementsFromLayerName("New"));
            Assert.Contains("level New id=", host.SaveText());

            Assert.Equal(41, (long)U.GetChildrenFromCell((CellHeaderElement)E(40)).Single().ElementId);
            Assert.Equal(MSElementType.Line, U.GetChildrenFromSharedCell((SharedCellElement)E(46)).Single().ElementType);
            Assert.Empty(U.GetChildrenFromCell(null));
            // Points come back in UORs and in drawn order, starting at x=400.
            Near(400000, 5000, 104000, U.GetLineElementPts(E(10))[0]);
        }

        [Fact]
        public void AModelWithAttachmentsFindsItsOwnElementsAndSkipsAnUnloadedOne()
        {
            // Plan2 attaches a model the file does not hold.
            var host = TestHost.Start(Design + "model Plan2 2d attach=Missing\n" +
                "line id=80 model=Plan : 0,0,0 1,0,0\nline id=81 model=Plan2 : 0,0,0 1,0,0\n");
            // Elements are still found in both plan models, even though Plan2's attachment names a
            // model the file does not hold.
            Assert.Equal(80, (long)U.GetElementFromID(80, GeometryHelper.DgnModel2d).ElementId);
            Assert.Equal(81, (long)U.GetElementFromID(81, host.File.ModelByName("Plan2")).ElementId);
        }

        [Fact]
        public void PartTypesComeFromCellNamesAndEcClasses()
        {
            // Adds a second CuttingSlope cell, 49, on level Other with no EC data.
            TestHost.Start(Design + "level Other id=72\ncell id=49 model=Default level=Other name=CuttingSlope : 60,10,0\n");
            Assert.True(U.GetEnum(E(40), out var type, out var text));
            Assert.Equal(RoadSubgradName.CuttingSlope, type);
            Assert.Equal(U.GetDescriptionByEnum(RoadSubgradName.CuttingSlope), text);
            Assert.Equal(new[] { 50.0, 150 }, U.GetRailParamFromElement(E(40)).Stations);
            // Cell 49 is not listed; only cell 40 is.
            Assert.Equal(new long[] { 40 }, U.GetAllElementsFromLayer(RoadSubgradName.CuttingSlope).Select(e => (long)e.ElementId));
            Assert.Equal(new long[] { 40 }, U.GetAllElementsBetweenStations(RoadSubgradName.CuttingSlope, L(0, 200)).Select(e => (long)e.ElementId));
            // The range 60–200 does not include the part's first station 50, so nothing is
            // returned.
            Assert.Empty(U.GetAllElementsBetweenStations(RoadSubgradName.CuttingSlope, L(60, 200)));
            // A part whose parameters cannot be read is skipped.
            Assert.Empty(U.GetAllElementsBetweenStations(RoadSubgradName.CuttingSlope, L(0, 200), "Other"));

            // A cell of no known part still counts, named by its cell name, with no parameters.
            Assert.True(U.GetEnum(E(42), out type, out text));
            Assert.Equal("Unknown", text);
            Assert.Equal(-1, (int)type);
            Assert.Empty(U.GetAllElementsFromLayer(RoadSubgradName.NONE));
            Assert.Null(U.GetRailParamFromElement(E(42)));
            // A pipe cell, and an element in no group, are no part.
            Assert.False(U.GetEnum(E(47), out type, out text));
            Assert.False(U.GetEnum(E(5), out type, out text));
            // For an element that is not a part, the text is its element type name.
            Assert.Equal("Line", text);
            // An element in a group: the group's EC class without its "Paramter" suffix.
            Assert.True(U.GetEnum(E(50), out type, out text));
            Assert.Equal(RoadSubgradName.EmbankmentSlope, type);

            var ground = (GroundCutAndFillParamter)U.GetSecBasicParam(RoadSubgradName.Ground, E(55));
            Assert.Equal(30, ground.DTMID);
            // Asking for the NONE part type gives null even for a cell that has parameters.
            Assert.Null(U.GetSecBasicParam(RoadSubgradName.NONE, E(40)));
            var joint = ECClassHandler.GetMainInfoObject<JointLineParam>(E(10));
            Assert.False(U.JudgeFillorCut(joint));
            Assert.True(U.JudgeFillorCut(new JointLineParam()));
        }

        [Fact]
        public void SectionsOfANamedGroupArePairedByStation()
        {
            Start();
            var group = NameGroupHelper.CreateNameGroup(GeometryHelper.DgnModel3d, "Secs", new List<Element> { E(40), E(42) });
            var stored = new SubGradeSec { Stations = L(100, 200), SecEleIDs = new List<int> { 40, 42 } };
            stored.SecParams.Add(new SecSectionParam());
            stored.SecParams.Add(new SecSectionParam());
            // The stored stations pair up with the member ids by position: station 100 with 40,
            // and 200 with 42.
            ECClassHandler.SetMainInfoObject(group, stored);

            // Element 42 is not the group, yet the group's section data is reached through it, and
            // the group element comes back in the out value.
            var sec = U.GetSubGradeSecParam(E(42), out var groupElement);
            Assert.Equal(group.ElementId, groupElement.ElementId);
            Assert.Equal(new[] { 100.0, 200 }, sec.Stations);
            Assert.Null(U.GetSubGradeSecParam(E(5), out groupElement));

            // Station 200.05 is taken as 200, index 1, so element 42 is returned.
            Assert.Equal(42, (long)U.GetCellElementFromNameGroup(sec, 200.05, out var secParam, out int index).ElementId);
            Assert.Equal(1, index);
            Assert.NotNull(secParam);
            Assert.Null(U.GetCellElementFromNameGroup(sec, 160, out secParam, out index));
            Assert.Equal(-1, index);
            Assert.Equal(42, (long)U.GetCellElementFromNameGroup(sec, 160, out secParam, out index, true).ElementId);
        }

        [Fact]
        public void AlignmentsAreListedAndFoundAgainByTheirId()
        {
            Start();
            // NF, marked final=0, is left out.
            Assert.Equal(new[] { "C1", "S1", "S2", "NP" }, U.GetAllAlignment().Select(a => a.Name));
            // Final alignments with a profile only.
            Assert.Equal(new[] { "C1", "S1", "S2" }, U.GetAllAlignmentInDefaultModel().Select(a => a.Name));
            Assert.Empty(U.GetAllAlignmentInDefaultModel(GeometryHelper.DgnModel2d));
            var c1 = Al("C1");
            // Assert.Same: the lookup by id returns the same Alignment instance as the listing.
            Assert.Same(c1, U.GetAlignmentFromID(U.GetAlignmentID(c1)));
            Assert.Same(c1, U.GetAlignmentFrom2DModel(U.GetAlignmentID(c1)));
            Assert.Same(c1, U.GetAlignmentFromDgn());
            Assert.Same(c1, U.GetAlignment(new SubgradeBaseEntity { JointLineID = 10 }));
            Assert.Null(U.GetAlignment(new SubgradeBaseEntity { JointLineID = 5 }));
        }

        [Fact]
        public void AnAlignmentIdThatNamesNoAlignmentGivesNull()
        {
            // The plan model active: the ids are also looked for through its attachment.
            TestHost.Start(Design + "active Plan\n");
            // Id 0, a line's id and a deleted alignment's id all give null rather than throwing.
            Assert.Null(U.GetAlignmentFromID(0));
            Assert.Null(U.GetAlignmentFromID(5));
            E(21).DeleteFromModel();
            Assert.Null(U.GetAlignmentFromID(21));
            Assert.Null(U.GetAlignmentFrom2DModel(21));
        }

        [Fact]
        public void AlignmentsCrossingASectionAreSortedByOffset()
        {
            Start();
            Alignment c1 = Al("C1"), s1 = Al("S1"), s2 = Al("S2");
            var cen = new DPoint3d(150, 0, 0);
            // At x=150, S1 lies 8 m left (+8), C1 at 0 and S2 at −6, so the order runs from
            // largest offset to smallest.
            Assert.Equal(new[] { s1, c1, s2 }, U.SortAlignment(new List<Alignment> { s2, c1, s1 }, c1, cen));
            // C1 serves only as the reference here, so the offsets returned are those of S1 and
            // S2: 8 and −6.
            Assert.Equal(new[] { s1, s2 }, U.SortAlignment(new List<Alignment> { s2, s1 }, c1, cen, out var offsets));
            Assert.Equal(new[] { 8.0, -6 }, offsets);
            Assert.Equal(new[] { s1, s2 }, U.SortPlaneAlignment(new List<Alignment> { s2, s1 }, c1, cen, out offsets));
            // The dictionary form orders its keys S2 then S1, the reverse of the list forms.
            Assert.Equal(new[] { s2, s1 }, U.SortPlaneAlignment(new List<Alignment> { s1, s2 }, c1, cen).Keys);

            // S1 starts at x=100: at x=50 the section misses it and its nearest point is taken.
            Assert.Equal(new[] { s1, s2 }, U.GetAlignmentPts(c1, new List<Alignment> { s1, s2 }, new DPoint3d(50, 0, 0), out var pts, out offsets));
            Near(100, 8, 200, pts[0]);
            Assert.Equal(new[] { 8.0, -6 }, offsets);
            // Without the reference alignment, S1 is dropped at x=50 instead of being taken at its
            // start.
            Assert.Equal(new[] { s2 }, U.GetAlignmentPts(new List<Alignment> { s1, s2 }, new DPoint3d(50, 0, 0), out pts, out offsets));
            // A plan intersection of the segment with S1's geometry; the point has Z 0.
            Assert.True(U.Getjx_ps(new DPoint3d(150, -20, 0), new DPoint3d(150, 20, 0), s1.LinearGeometry, out var jx));
            Near(150, 8, 0, jx);
            Assert.False(U.Getjx_ps(new DPoint3d(50, -20, 0), new DPoint3d(50, 20, 0), s1.LinearGeometry, out jx));
        }

        [Fact]
        public void SideAlignmentPointsTakeTheirElevationAtTheirOwnStation()
        {
            Start();
            Alignment c1 = Al("C1"), s1 = Al("S1");
            // The offset is measured in plan: S1 is 8 m left (positive) and 100 m higher.
            U.GetAlignOffsetElevation(s1, c1, new DPoint3d(150, 0, 101.5), out double offset, out double elevation);
            Assert.Equal(8, offset);
            Assert.Equal(205, elevation);
            U.GetAlignOffsetElevation(Al("S2"), c1, new DPoint3d(150, 0, 101.5), out offset, out elevation);
            Assert.Equal(-6, offset);

            // S1's station 50 is at x=150; at x=50 its nearest point is its start (station 0).
            Near(150, 8, 205, U.GetJxpt(150, c1, s1));
            Near(100, 8, 200, U.GetJxpt(50, c1, s1));
            var param = new SubgradeBaseEntity { Stations = L(50, 150) };
            // Station 50 on C1 is x=50, before S1 starts, so its start (100, 8, 200) is used;
            // station 150 gives (150, 8, 205).
            U.GetJxpsVec(param, c1, s1);
            Near(100, 8, 200, param.jx_ps[0]);
            Near(150, 8, 205, param.jx_ps[1]);
            U.GetJxpsVec3(param, c1, s1);
            Near(100, 8, 200, param.jx_ps[0]);
            U.GetJxpsVec2(param, c1, s1);
            // GetJxpsVec2 still gives 205 at station 150.
            Assert.Equal(205, param.jx_ps[1].Z, 6);

            U.GetJxpsVec(param, c1);
            // Without a side alignment the points lie on C1 itself: 100 + 4·150/400 = 101.5. The
            // normal points to +Y, the left side.
            Near(150, 0, 101.5, param.jx_ps[1]);
            Near(0, 1, 0, param.Normalvec[1]);
        }

        [Fact]
        public void PointsOfALineAreResampledInStepWithItsStations()
        {
            Start();
            var c1 = Al("C1");
            var param = new SubgradeBaseEntity { Stations = L(100, 300) };
            Assert.True(U.GetJxpsVec(param, c1, (LineStringElement)E(10)));
            // Called twice on the same parameter, the normal and tangent lists still hold two
            // entries, not four.
            Assert.True(U.GetJxpsVec(param, c1, (LineStringElement)E(10)));
            Near(300, 5, 103, param.jx_ps[1]);
            Assert.Equal(2, param.Normalvec.Count);
            Assert.Equal(2, param.Tangentvec.Count);

            // Stations that do not fit the line's length keep the points, and the stations are
            // taken from them again.
            param.Stations = L(120, 320);
            Assert.False(U.GetJxpsVec(param, c1, (LineStringElement)E(50)));
            Near(300, 5, 103, param.jx_ps[1]);
            Assert.Equal(2, param.Normalvec.Count);
            Assert.Equal(new[] { 100.0, 300 }, param.Stations);

            var built = new SubgradeBaseEntity();
            U.GetRailWayParam(built, new List<DPoint3d> { new DPoint3d(0, 0, 0), new DPoint3d(10, 0, 0) }, 0, c1);
            // Stations are the points' distances along C1; the normal at the second point is +Y.
            Assert.Equal(new[] { 0.0, 10 }, built.Stations);
            Near(0, 1, 0, built.Normalvec[1]);
        }

        [Fact]
        public void LineStringsAreSampledAlongTheAlignment()
        {
            Start();
            var c1 = Al("C1");
            LineStringElement l10 = (LineStringElement)E(10), l11 = (LineStringElement)E(11);
            // The line is drawn against the alignment, so its points are put in station order.
            Near(0, 5, 100, U.LineStringElementToListPts(c1, l10)[0]);
            Near(400, 5, 104, U.LineStringElementToListPts(c1, l10, false)[0]);
            Near(400, 5, 104, U.LineStringElementToListPts(E(10))[0]);
            Assert.Equal(400, U.LineStringElementToLineString3d(c1, l10).Length, 6);

            Near(150, 5, 101.5, U.GetLine3dPt(c1, l10, 150));
            // Stations outside 0–400 are clamped to the line's ends.
            Near(0, 5, 100, U.GetLine3dPt(c1, l10, -5));
            Near(400, 5, 104, U.GetLine3dPt(c1, l10, 450));
            // Without an alignment: metres along the line as drawn, the offset in UORs.
            Near(250, 5, 102.5, U.GetLine3dPt((Alignment)null, l10, 150));
            // 2000 UOR is 2 m, added on the +Y side, so y goes from 5 to 7.
            Near(250, 7, 102.5, U.GetLine3dPt(l10, 150, 2000));
            Near(250, 12, 92.5, U.GetLine3dPt(c1, l10, l11, 150));
            Near(250, 12, 92.5, U.GetLine3dPt(l10, l11, 150));
            // A section through a vertex of the other line meets both its segments there.
            Near(200, 5, 102, U.GetLine3dPt(l11, l10, 200));
            Near(150, 5, 101.5, U.GetLine3dPt2(c1, l10, 150));

            // The points between stations 100 and 300 come back in station order and include the
            // vertex at 200, whichever end is given first; the backup method returns the same
            // list.
            var part = U.GetMutLinesPts(c1, l10, 300, 100);
            Assert.Equal(new[] { 100.0, 200, 300 }, part.Select(p => p.X));
            Assert.Equal(part, new U().GetMutLinesPtsBackup(c1, l10, 100, 300));

            var seven = Enumerable.Range(0, 7).Select(i => new DPoint3d(i, 0, 0)).ToList();
            // Splits the seven points into runs of 3 and 2; the second run starts at x=3 and the
            // last two points are dropped.
            var groups = U.GetInnerList(seven, new List<int> { 3, 2 });
            Assert.Equal(new[] { 3, 2 }, groups.Select(g => g.Count));
            Assert.Equal(3, groups[1][0].X);
            Assert.Empty(U.GetInnerList(null, new List<int> { 3 }));
        }

        [Fact]
        public void StationListsAreMergedAndDensified()
        {
            Start();
            // The ends are sorted, and 5 m steps are filled between them when no stations are
            // kept: 0, 5, 10, 12.
            Assert.Equal(L(0, 5, 10, 12), U.GetSelectRoadStations(L(12, 0), L()));
            // Kept stations inside the ends replace the fill; 20 lies outside 0–12 and is dropped.
            Assert.Equal(L(0, 3, 7, 12), U.GetSelectRoadStations(L(0, 12), L(3, 7, 20)));
            // A kept station within 0.1 of an end stands for it.
            Assert.Equal(L(0.05, 7, 12), U.GetSelectRoadStations(L(0, 12), L(0.05, 7)));
            // With no ends the result is empty.
            Assert.Empty(U.GetSelectRoadStations(L(), L(3)));

            Assert.Equal(L(0, 5, 10, 12), U.GetSecStation(new JointLineParam(), L(12, 0), false));
            Assert.Equal(L(0, 4, 12), U.GetSecStation(new JointLineParam { secStations = L(4) }, L(0, 12), false));
            Assert.Equal(L(0, 4, 12), U.GetSecStation(new JointLineParam { secStations = L(4) }, L(0, 12), true));
            Assert.Empty(U.GetSecStation(new JointLineParam(), L(3), false));
            Assert.Equal(L(1, 2, 3), U.GetSecStation(new JointLineParam(), L(3, 1, 2), false));
            // With an alignment: its stored section stations.
            var joint = new JointLineParam { AlignmentID = 20 };
            // Alignment 20 has no stored section stations yet, so the 5 m default applies.
            Assert.Equal(L(0, 5, 10, 12), U.GetSecStation(joint, L(0, 12), false));
            // An id naming no alignment gives the same default stations.
            Assert.Equal(L(0, 5, 10, 12), U.GetSecStation(new JointLineParam { AlignmentID = 99 }, L(0, 12), false));
            ECClassHandler.SetMainInfoObject(Al("C1").Element, new SubGradeSec { Stations = L(2, 6, 30) });
            // Of the stored stations 2, 6 and 30, only those within 0–12 are used.
            Assert.Equal(L(0, 2, 6, 12), U.GetSecStation(joint, L(0, 12), false));

            Assert.Equal(3, U.FindClosestIndex(7, L(1, 6, 8, 7)));
            Assert.Equal(1, U.FindClosestIndex(7, L(1, 6, 8)));
            Assert.Equal(-1, U.FindClosestIndex(7, L()));
        }

        [Fact]
        public void TerrainsAreFoundAndProbed()
        {
            Start();
            var ground = U.GetDTMElement(GeometryHelper.DgnModel3d).Single();
            Assert.Equal(30, U.GetDTMID(ground));
            Assert.Equal(30, (long)U.GetDTMFromID(30).ElementId);
            Assert.Null(U.GetDTMFromID(5));
            Assert.Null(U.GetDTMFromID(999));
            var above = Uor(200, 0, 0);
            // (200, 0) lies within the terrain's extent; (900, 0) does not, so that lookup gives
            // null.
            Assert.Equal(30, (long)U.GetDTMElement(above).ElementId);
            Assert.Equal(30, (long)U.GetModelDTM(above).ElementId);
            Assert.Equal(30, (long)U.GetDTMElementForPoint(null, above).ElementId);
            Assert.Null(U.GetDTMElement(Uor(900, 0, 0)));
            // The plan model holds one attachment, and the terrain is among the elements reached
            // through it.
            Assert.Single(U.GetReferencesNet(GeometryHelper.DgnModel2d));
            Assert.Contains(U.GetReferencesElementNet(GeometryHelper.DgnModel2d), e => (long)e.ElementId == 30);
            Assert.Single(U.GetDTMElementInDefaultModel());
            Assert.NotNull(U.GetDTMFromDgn());

            var dtm = ground.GetDTM();
            Assert.True(U.DtmIntersectOnLine(out var hit, Uor(100, -50, 110), Uor(300, 50, 90), dtm));
            // Worked case: the terrain is z = 96 + 0.1·y, and the segment is x = 100 + 200t, y =
            // −50 + 100t, z = 110 − 20t. Solving gives t = 19/30, so x ≈ 226.667, y ≈ 13.333 and z
            // ≈ 97.333.
            Near(226.666667, 13.333333, 97.333333, U.GetMeterPoint(hit));
            // The surface lies below this segment: the hit off the segment does not count.
            Assert.False(U.DtmIntersectOnLine(out hit, Uor(200, 0, 110), Uor(200, 0, 105), dtm));
            Assert.False(U.DtmIntersectOnLine(out hit, above, above, null));

            // Joint line -> mesh slope -> its terrain.
            Assert.NotNull(U.GetDtmFromLine(ECClassHandler.GetMainInfoObject<JointLineParam>(E(10))));
            // MeshSlopeID 5 names a line, not a mesh with terrain data, so the result is null.
            Assert.Null(U.GetDtmFromLine(new JointLineParam { MeshSlopeID = 5 }));
        }

        [Fact]
        public void SolidsAreBuiltAndSectionsTurned()
        {
            Start();
            // With a null model the line goes into the Default model.
            var line = U.CreateLine(Uor(0, 0, 0), Uor(3, 4, 0), null);
            Assert.Equal("Default", line.DgnModel.ModelName);
            Near(3000, 4000, 0, U.GetLineElementPts(line)[1]);

            var square = new List<DPoint3d> { new DPoint3d(0, 0, 0), new DPoint3d(2000, 0, 0), new DPoint3d(2000, 3000, 0), new DPoint3d(0, 3000, 0), new DPoint3d(0, 0, 0) };
            // The 2 × 3 m base is extruded 4 m along Z, so the range's high corner is (2000, 3000,
            // 4000) UOR.
            U.CreateBlock(square, 4000, DVector3d.UnitZ).CalcElementRange(out var range);
            Near(2000, 3000, 4000, range.High);
            // The range spans ±500 in X and Z and 0–2000 in Y.
            U.CreateCone(DPoint3d.Zero, DVector3d.UnitX, new DVector3d(0, 1), 500, 2000).CalcElementRange(out range);
            Near(-500, 0, -500, range.Low);
            Near(500, 2000, 500, range.High);

            var sections = new[] { 100.0, 120 }.Select(x => new List<DPoint3d> { Uor(x, -5, 100), Uor(x, 5, 100), Uor(x, 5, 101), Uor(x, -5, 100) }).ToList();
            // Each section is a closed triangle at x=100 and x=120; the surface comes back as a
            // SubgradeTop cell with one child.
            var top = (CellHeaderElement)U.CreateSurface(Al("C1"), sections);
            Assert.Equal("SubgradeTop", top.CellName);
            Assert.Single(U.GetChildrenFromCell(top));

            var turned = new LineStringElement(GeometryHelper.DgnModel3d, null, new[] { DPoint3d.Zero, new DPoint3d(1000, 1000, 0) });
            // Rotates direction (1,1) onto X about the origin, so (1000, 1000) becomes (1414.21,
            // 0); TransformToSection turns it back.
            U.TransformToXYplane(turned, new DVector3d(1, 1), DPoint3d.Zero);
            Near(1414.213562, 0, 0, U.GetLineElementPts(turned)[1]);
            U.TransformToSection(turned, new DVector3d(1, 1), DPoint3d.Zero);
            Near(1000, 1000, 0, U.GetLineElementPts(turned)[1]);
            var pt = new DPoint3d(1000, 0, 500);
            // With direction Y, (1000, 0, 500) maps to (−500, 1000, 0); passing false maps it
            // back.
            Assert.True(U.TransformToSection(ref pt, new DVector3d(0, 1), DPoint3d.Zero));
            Near(-500, 1000, 0, pt);
            Assert.True(U.TransformToSection(ref pt, new DVector3d(0, 1), DPoint3d.Zero, false));
            Near(1000, 0, 500, pt);
            var origin = DPoint3d.Zero;
            // A point equal to the base point gives false.
            Assert.False(U.TransformToSection(ref origin, new DVector3d(0, 1), DPoint3d.Zero));
        }

        [Fact]
        public void DitchSlopesDepthsAndDrainage()
        {
            var ditch = new[] { 10, 10.3, 10.1 }.Select((b, i) => new DitchSec { StationD = 100 * i, BottomElevation = b, TopElevation = b + 1 }).ToList();
            // Worked case: (10.3 − 10)/100 = 0.003 is stored as 3, and (10.1 − 10.3)/100 as −2;
            // the last section gets 0. Depth is top minus bottom, 1.
            U.GetWaterTowardAndSlope(ref ditch);
            Assert.Equal(new[] { 3.0, -2, 0 }, ditch.Select(d => d.SlopeRate));
            Assert.Equal(new[] { 1.0, 1, 1 }, ditch.Select(d => d.DitchDepth));
            Assert.Equal("None,Right,None", string.Join(",", ditch.Select(d => d.drainToward)));

            var side = new[] { 10, 9.8, 10.0, 9.9 }.Select((b, i) => new SideDitchSec { StationD = 100 * i, BottomElevation = b, TopElevation = 11 }).ToList();
            U.GetWaterTowardAndSlope(ref side);
            // Side ditch bottoms 10, 9.8, 10 and 9.9 at 100 m steps give rates −2, 2, −1 and 0.
            Assert.Equal(new[] { -2.0, 2, -1, 0 }, side.Select(d => d.SlopeRate));
            Assert.Equal("None,UnilateralOblique,Right,None", string.Join(",", side.Select(d => d.drainToward)));
            // A first top of zero means no data: nothing is computed.
            var empty = new List<SideDitchSec> { new SideDitchSec { BottomElevation = 10 }, new SideDitchSec { StationD = 100, BottomElevation = 11 } };
            U.GetWaterTowardAndSlope(ref empty);
            Assert.Equal(0, empty[0].SlopeRate);

            var slope = new[] { 10, 9.5, 9.0 }.Select((b, i) => new SlopeDitchSec { StationD = 50 * i, BottomElevation = b, TopElevation = 12 }).ToList();
            U.GetWaterTowardAndSlope(ref slope);
            // Depth is 12 minus each bottom: 2, 2.5 and 3.
            Assert.Equal(new[] { 2.0, 2.5, 3 }, slope.Select(d => d.DitchDepth));
            Assert.Equal(DrainageDirection.OppositeSlope, slope[1].drainToward);

            var towards = new[] { 1, 0, -1, 2, 0 }.Select(r => new DitchSec { SlopeRate = r }).ToList();
            // These directions come from the given rates alone; no elevations are read.
            U.GetWaterToward(ref towards);
            // Of the rates 1, 0, −1, 2 and 0, only the fourth entry gets a direction.
            Assert.Equal("None,None,None,UnilateralOblique,None", string.Join(",", towards.Select(d => d.drainToward)));
            var sideTowards = new[] { -1, -1, 0 }.Select(r => new SideDitchSec { SlopeRate = r }).ToList();
            U.GetWaterToward(ref sideTowards);
            Assert.Equal(DrainageDirection.OppositeSlope, sideTowards[1].drainToward);
            var slopeTowards = new[] { 1, 1, 0 }.Select(r => new SlopeDitchSec { SlopeRate = r }).ToList();
            U.GetWaterToward(ref slopeTowards);
            Assert.Equal(DrainageDirection.Left, slopeTowards[1].drainToward);
        }

        [Fact]
        public void NamedGroupsAreCreatedReadAndDeletedWithTheirMembers()
        {
            var host = Start();
            var model = GeometryHelper.DgnModel3d;
            // The null member is skipped. G1 already exists, so the new group is named G11, and
            // its members move to the "Joint Line" level with color 9.
            var group = NameGroupHelper.CreateNameGroup(model, "G1", new List<Element> { E(5), null, E(11) }, "Joint Line");
            string saved = host.SaveText();
            // The name is made unique; the members move to the level.
            Assert.Contains("group G11 id=" + group.ElementId + " model=Default desc=sample members=5,11", saved);
            Assert.Contains("linestring id=11 model=Default level=\"Joint Line\" color=9", saved);

            Assert.Equal(group.ElementId, NameGroupHelper.GetNameGroupElement(model, E(11)).ElementId);
            Assert.Null(NameGroupHelper.GetNameGroupElement(model, E(10)));
            Assert.Equal(new long[] { 5, 11 }, NameGroupHelper.GetGroupElements(group, model).Select(e => (long)e.ElementId));
            Assert.NotNull(NameGroupHelper.GetNamedGroup(group, model));

            // A member already deleted is passed over; the others go with the group.
            var pair = NameGroupHelper.CreateNameGroup(model, "G2", new List<Element> { E(40), E(42) });
            // A member deleted beforehand does not stop the delete: it returns true and still
            // removes element 42.
            E(40).DeleteFromModel();
            Assert.True(NameGroupHelper.DeleteGroupElement(pair, model));
            Assert.Null(E(42));

            Assert.True(NameGroupHelper.DeleteGroupElement(group, model));
            // After reopening, G11 and its members 5 and 11 are gone, while the unrelated group G1
            // (id 60) remains.
            var reopened = TestHost.Reopen(host).SaveText();
            Assert.DoesNotContain("G11", reopened);
            Assert.DoesNotContain("line id=5 ", reopened);
            Assert.DoesNotContain("linestring id=11 ", reopened);
            Assert.Contains("group G1 id=60", reopened);
        }

        [Fact]
        public void StationTextFollowsTheStationEquations()
        {
            Start();
            var c1 = Al("C1");
            // Distance 150 plus start 1000 gives K 1+150.000. From 200 the DK equation applies:
            // 1300 + (250 − 200) gives DK 1+350.000.
            Assert.Equal("K 1+150.000", GeometryHelper.GetStationFromDistanceAlong(c1, 150));
            Assert.Equal("DK 1+350.000", GeometryHelper.GetStationFromDistanceAlong(c1, 250));
            Assert.Equal(250, GeometryHelper.GetDistanceAlongFromStation(c1, "DK1+350"));
            Assert.Equal(150, GeometryHelper.GetDistanceAlongFromStation(c1, "K 1+150.000"));
            // A station not on the alignment, or text that is no station, gives −1000.
            Assert.Equal(-1000, GeometryHelper.GetDistanceAlongFromStation(c1, "K 5+000"));
            Assert.Equal(-1000, GeometryHelper.GetDistanceAlongFromStation(c1, "no station"));
        }

        [Fact]
        public void EcObjectsSurviveSavingTheDesign()
        {
            var host = Start();
            var sec = new SubGradeSec { Stations = L(1.5, 2), SecEleIDs = new List<int> { 40 } };
            sec.SecParams.Add(new SecSectionParam());
            Assert.True(ECClassHandler.SetMainInfoObject(E(42), sec));
            // An element never added to a model cannot take EC data, so false is returned.
            Assert.False(ECClassHandler.SetMainInfoObject(new LineStringElement(GeometryHelper.DgnModel3d, null, new[] { DPoint3d.Zero, DPoint3d.Zero }), sec));

            // Reopening reloads the saved file, so the values read below come from the saved
            // design.
            TestHost.Reopen(host);
            var read = ECClassHandler.GetMainInfoObject<SubGradeSec>(E(42));
            Assert.Equal(new[] { 1.5, 2 }, read.Stations);
            Assert.Equal(new[] { 40 }, read.SecEleIDs);
            Assert.Single(read.SecParams);
            Assert.Null(ECClassHandler.GetMainInfoObject<SubGradeSec>(E(5)));
            // The property text for element 42 includes the SubGradeSec class name.
            Assert.Contains("SubGradeSec", U.GetPropertiesFromElement(E(42)));
        }
    }
}
