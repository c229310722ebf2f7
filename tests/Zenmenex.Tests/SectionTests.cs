/*
 * Tests the section workflow on a straight alignment. It covers reading .sec and .rwsg files into
 * sections, building terrains from sections, turning sections into drawing records with
 * SaveSecParam and SetAreaData, and cutting sections from a terrain with GenerateSecT before
 * reading them back with GetSecParam. It also tests AnnotationHelper's area, text, dimension and
 * crossing helpers. Most tests call Start, which loads a 1000 m alignment into a fresh host and
 * returns it. Model coordinates are in thousandths of a metre, so P scales metre values by U,
 * while record points and file values stay in metres. Files go to a temp folder, and
 * TestHost.Modal returns the message texts a call shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.TerrainModelNET;
using Bentley.TerrainModelNET.Element;
using general;
using StandIn;
using Xunit;
using Zenmenex.Kernel;
using Zenmenex.Kernel.EC;
using ZenmenexData;

namespace Zenmenex.Tests
{
    public class SectionTests
    {
        /// <summary>
        /// Model units per metre; P multiplies by it, while record points and file values stay in
        /// metres.
        /// </summary>
        private const double U = 1000;
        /// <summary>
        /// Four header lines that the .sec reader passes over before the first section.
        /// </summary>
        private const string Header = "h1\nh2\nh3\nh4\n";
        /// <summary>
        /// One .sec section. The type-0 line gives mileage 1100 with prefix DK. The first type-1
        /// line is a three-point ground line (-10,-0.5), (0,0), (10,0.3), and the next type-1 line
        /// is a two-point geology line. The type-2 and type-5 lines are two labels, the type-10
        /// line gives the elevation 426.16, and -1 ends the section.
        /// </summary>
        private const string OneSection = "0 1100 DK 1 <1>\n1 0 0.0 0 3 -10 -0.5 0.0 0.0 10 0.3\n1 0 0.0 0 2 -10 -2 10 -2\n2 -5 0.2 0 0 0 0 0 粉土\n"
            + "3 anything\n5 4 -1 0 0 0 0 0 Q4\n10 426.16 0.0 0 0 0 0 0\n-1 1 1 0 0\n";

        /// <summary>
        /// Shared folder in the temp directory; each test writes its files under their own names.
        /// </summary>
        private static readonly string Dir = Path.Combine(Path.GetTempPath(), "zenmenex-sections");
        private static readonly AnnotationHelper A = AnnotationHelper.Instance;
        private static readonly BentleysecFactory F = BentleysecFactory.Instance;

        /// <summary>A straight alignment along +X, 1000 m, profile 100 → 110, stationed from start.</summary>
        private static Alignment Start(double start = 1000, string extra = "")
        {
            // extra is appended to the alignment line, so it can add fields such as eq=… or, after
            // a newline, further records; each call starts a new host.
            TestHost.Start("alignment id=5 model=Default name=A1 pi=0,0;1000,0 vpi=0,100,0;1000,110,0 start=" + start + extra + "\n");
            // Returns the single alignment so the readers can place stations on it.
            return BELLEROUtil.GetAllAlignmentInDefaultModel().Single();
        }

        private static string WriteFile(string name, string text)
        {
            Directory.CreateDirectory(Dir);
            string path = Path.Combine(Dir, name);
            // Written in the system's default code page, the form in which the .sec and .rwsg
            // readers get their files here.
            File.WriteAllText(path, text, Encoding.Default);
            return path;
        }

        private static SGSection Sec(double station, double zzgc, params double[] xy)
        {
            // Builds a section with one ground line from x,y pairs: Sec(40, 100, -10, 0, 10, 0)
            // gives station 40, ZZGC 100 and the points (-10,0) and (10,0).
            var dz = new SectionDZ { Station = station, ZZGC = zzgc };
            dz.DCXs.Add(new DCX());
            for (int i = 0; i < xy.Length; i += 2) { dz.DCXs[0].PointXYs.Add(DPoint3d.FromXY(xy[i], xy[i + 1])); }
            // Links both ways: the SectionDZ refers to its SGSection and the SGSection back to it.
            return dz.SGSection = new SGSection { Station = station, SectionDZ = dz };
        }

        private static DPoint3d P(double x, double y, double z) => new DPoint3d(x * U, y * U, z * U);

        /// <summary>
        /// Allows 1e-6 model units for rounding in derived points.
        /// </summary>
        private static void Near(DPoint3d expected, DPoint3d actual) => Assert.True(expected.Distance(actual) < 1e-6, "expected " + expected + ", got " + actual);

        // ---- section files ----

        [Fact]
        public void SecFileBecomesSectionsOnTheAlignment()
        {
            var al = Start();
            var secs = new List<SGSection>();
            // The reader fills secs by ref and returns true when the file fits the alignment.
            Assert.True(BentleysecFactory.ReadFromFile(WriteFile("a.sec", Header + OneSection), al, ref secs));

            var dz = secs.Single().SectionDZ;
            Assert.Equal(100, secs[0].Station); // DK1+100 on an alignment starting at 1000
            Assert.Equal(426.16, dz.ZZGC); // the type-10 record overrides the type-0 value
            // The type-1 line's pairs become the ground points in order.
            Assert.Equal(new[] { -10, 0, 10.0 }, dz.DCXs[0].PointXYs.Select(p => p.X));
            Assert.Equal(new[] { -0.5, 0, 0.3 }, dz.DCXs[0].PointXYs.Select(p => p.Y));
            Assert.Equal(2, dz.DCXs[1].NPoint); // a later type-1 record is a geology line
            Assert.Equal("粉土", dz.DWInfos.Single().Text);
            Assert.Equal(DPoint3d.FromXY(-5, 0.2), dz.DWInfos[0].Coordinates);
            Assert.Equal("Q4", dz.DCDHInfos.Single().Text);
        }

        /// <summary>
        /// Builds an .rwsg file: its quoted first line, the header lines, a section-count block
        /// holding the number of sections, then the sections.
        /// </summary>
        private static string Rwsg(params string[] sections) =>
            "\"路基辅助设计2008\"\nh2\nh3\nh4\nskip\n[Section=对象数量]\na\nb\n" + sections.Length + "\n" + string.Concat(sections);

        /// <summary>
        /// One .rwsg section. It holds a three-point ground line and a two-point geology line, a
        /// type-5 label Q4 and a label at (3,-1), and the line carrying prefix and mileage followed
        /// by 21 zeros. After a quoted line comes the elevation zzgc.
        /// </summary>
        private static string RwsgSection(string prefix, double mileage, double zzgc) =>
            "noise,1\n2,2,0,0,0,a,b,c,#FALSE#,#FALSE#,0,0,0,0,0\n"
            + "3,0,1,2,0,0,0,0,-10,-0.5,0,0,10,0.3\n2,0,1,3,0,0,0,0,-10,-3,10,-3\n"
            + "5,-5,0.2,0,\"Q4\"\n2,3,-1,0,\"粉土\"\n"
            + "#TRUE#,0,\"" + prefix + "\"," + mileage + string.Concat(Enumerable.Repeat(",0", 21)) + "\n"
            + "\"x\",1\n\"" + zzgc + "\",0\n";

        [Fact]
        public void RwsgFileBecomesSectionsOnTheAlignment()
        {
            var al = Start();
            var secs = new List<SGSection>();
            // Mileages 1200 and 1000 on an alignment stationed from 1000 give stations 200 and 0.
            string path = WriteFile("a.rwsg", Rwsg(RwsgSection("DK", 1200, 101.5), RwsgSection("DK", 1000, 99)));
            Assert.Empty(TestHost.Modal(() => Assert.True(BentleysecFactory.ReadFromRwsgFile(path, al, ref secs))));

            // File order is kept; a section at the alignment's start station (distance 0) is accepted.
            Assert.Equal(new[] { 200, 0.0 }, secs.Select(s => s.Station));
            var dz = secs[0].SectionDZ;
            Assert.Equal(101.5, dz.ZZGC);
            Assert.Equal(new[] { 3, 2 }, dz.DCXs.Select(d => d.NPoint));
            // The third ground point keeps its file order and values (10, 0.3).
            Assert.Equal(DPoint3d.FromXY(10, 0.3), dz.DCXs[0].PointXYs[2]);
            Assert.Equal("Q4", dz.DCDHInfos.Single().Text); // type 5, quotes stripped
            Assert.Equal(DPoint3d.FromXYZ(3, -1, 0), dz.DWInfos.Single().Coordinates);
            Assert.Equal("粉土", dz.DWInfos[0].Text);
        }

        [Fact]
        public void RwsgBlankLinesBeforeTheElevationAreSkipped()
        {
            var al = Start();
            var secs = new List<SGSection>();
            // Puts an empty line and a line of bare commas before the quoted line that precedes
            // the elevation.
            string section = RwsgSection("DK", 1200, 101.5).Replace("\"x\",1\n", "\n,,\n\"x\",1\n");
            Assert.True(BentleysecFactory.ReadFromRwsgFile(WriteFile("blank.rwsg", Rwsg(section)), al, ref secs));
            Assert.Equal(101.5, secs.Single().SectionDZ.ZZGC);
        }

        [Fact]
        public void ReadersRefuseFilesWhoseStationsDoNotFitTheAlignment()
        {
            var al = Start();
            var secs = new List<SGSection>();
            // Mileage 2100 lies beyond the alignment's end at 2000, its start of 1000 plus 1000 m.
            string beyond = OneSection.Replace("0 1100 DK", "0 2100 DK");
            // A first section off the alignment fails the read without a message and adds nothing.
            Assert.Empty(TestHost.Modal(() => Assert.False(BentleysecFactory.ReadFromFile(WriteFile("bad.sec", Header + beyond), al, ref secs))));
            Assert.Empty(secs);

            // Once more than one section is read, a bad one stops the reading but keeps what was read.
            string twoThenBad = Header + OneSection + OneSection.Replace("0 1100", "0 1120") + beyond + OneSection;
            // Sections at 1100 and 1120 are read, the bad one at 2100 stops the reading, and the
            // final good section is never reached; the call still returns true.
            var msgs = TestHost.Modal(() => Assert.True(BentleysecFactory.ReadFromFile(WriteFile("part.sec", twoThenBad), al, ref secs)));
            Assert.Equal(new[] { 100, 120.0 }, secs.Select(s => s.Station));
            // The message names the last good station, K 1+120.000.
            Assert.Equal("K 1+120.000后面地址数据存在错误,没有全部读完地质线!", msgs.Single());

            secs.Clear();
            // Mileage 900 lies before the alignment's start at 1000, so the .rwsg read fails with
            // a single message even though the first section fits.
            msgs = TestHost.Modal(() => Assert.False(BentleysecFactory.ReadFromRwsgFile(WriteFile("bad.rwsg", Rwsg(RwsgSection("DK", 1100, 1), RwsgSection("DK", 900, 1))), al, ref secs)));
            Assert.Equal("桩号不匹配", msgs.Single());
            // The dialog forms: a dialog closed without a file reads nothing.
            Assert.Equal("未选择文件或者文件不存在！", TestHost.Modal(() => Assert.False(F.ReadSecFile(ref secs, al))).Last());
        }

        // ---- terrain from sections ----

        [Fact]
        public void CreateSecDTMBuildsOneTerrainPerGroupOfNearSections()
        {
            // The ec record gives the alignment a SubGradeSec with stations 0 and 20.
            var al = Start(1000, "\nec 5 SubGradeSec Stations=[d:0|d:20]");
            // Unsorted; 40 → 200 is more than 50 apart, so two terrains.
            F.CreateSecDTM(new List<SGSection> { Sec(40, 100, -10, 0, 10, 0), Sec(200, 50, -10, 0, 10, 2), Sec(0, 100, -10, 0, 10, 0), Sec(20, 100, -10, 0, 10, 0) }, al);

            // Reopening saves and reloads the design, so the terrains are read as they were
            // stored.
            var reopened = TestHost.Reopen(HostApp.Current);
            var terrains = reopened.File.ModelByName("Default").GetElements().OfType<DTMElement>().ToList();
            Assert.Equal(new[] { "DTMCustom", "DTMCustom" }, terrains.Select(t => t.Description));
            var first = terrains[0].GetDTM();
            // The first and last sections are copied 20 m back and ahead.
            Assert.Equal(-20 * U, first.GetBoundary().Min(p => p.X), 3);
            Assert.Equal(60 * U, first.GetBoundary().Max(p => p.X), 3);
            // Every point of the first group is at ZZGC 100 plus height 0, so (30, 5) drapes to
            // 100.
            Assert.Equal(100 * U, first.DrapePoint(P(30, 5, 0)).Coordinates.Z, 3);
            // The lone section at 200 is also copied 20 m back and ahead; at offset 0 its line
            // runs from height 0 to 2, so the drape gives 50 + 1 = 51.
            Assert.Equal(51 * U, terrains[1].GetDTM().DrapePoint(P(210, 0, 0)).Coordinates.Z, 3);
            // The second terrain carries the alignment's SubGradeSec stations.
            Assert.Equal(new[] { 0, 20.0 }, ECClassHandler.GetMainInfoObject<SubGradeSec>(terrains[1]).Stations);
        }

        [Fact]
        public void CreateDtmCustomTriangulatesBreaklinePointsAndDropsLongSides()
        {
            Start();
            // Two 10 m sections 300 m apart: the sides joining them are longer than 150 m.
            var dtm = F.CreateDtmCustom(new List<DPoint3d> { P(0, 0, 100), P(0, 10, 100), P(10, 10, 102), P(10, 0, 102), P(300, 0, 50), P(300, 10, 50) });

            // Stored with colour 2 and the name DTMCustom.
            Assert.Contains("terrain id=" + dtm.ElementId + " model=Default color=2 name=DTMCustom", HostApp.Current.SaveText());
            // (5, 5) lies midway between heights 100 and 102, giving 101.
            Assert.Equal(101 * U, dtm.GetDTM().DrapePoint(P(5, 5, 0)).Coordinates.Z, 3);
            // No triangle covers x = 150, so the drape returns Z 0.
            Assert.Equal(0, dtm.GetDTM().DrapePoint(P(150, 5, 0)).Coordinates.Z);
        }

        // ---- section records ----

        [Fact]
        public void SaveSecParamTurnsSectionsIntoRecords()
        {
            var al = Start();
            var secs = new List<SGSection>();
            // Reads the one section at mileage 1100, which is station 100.
            BentleysecFactory.ReadFromFile(WriteFile("b.sec", Header + OneSection), al, ref secs);
            secs.Add(Sec(-1000, 1, 0, 0, 1, 1)); // not on the alignment: dropped

            var p = F.SaveSecParam(secs, al).Single();
            Assert.Equal(100, p.Station);
            Assert.Equal("K 1+100.000", p.StationStr);
            // The centre point is in metres: station 100 along X at the type-10 elevation.
            Assert.Equal(new DPoint3d(100, 0, 426.16), p.cenPt);
            Assert.Equal(426.16, p.Elevation);
            // Offsets x run along the flipped normal (centre - normal * x); elevations are relative to the centre.
            Func<double, double, DPoint3d> at = (x, z) => P(100 - p.NormalPoint.X * x, -p.NormalPoint.Y * x, 426.16 + z);
            // The second triangle point sits at offset 0.2 and √3/5 ≈ 0.346 up, which equals
            // 0.4·√3/2.
            Near(at(0.2, Math.Sqrt(3) / 5), p.TrianglePts[1]);
            Near(at(-0.5, -0.3), p.MarkStationPosition);
            Near(at(-0.5, 1), p.ElevationPosition);
            Assert.Equal(3, p.DMXpts.Count);
            // The first ground point (-10, -0.5) lands at offset -10, 0.5 below the centre.
            Near(at(-10, -0.5), p.DMXpts[0]);
            // One geology line of two points.
            Assert.Equal(new[] { 2 }, p.dcxEachNums);
            Near(at(10, -2), p.DCXpts[1]);
            Assert.Equal(new[] { "粉土" }, p.ZCInfoStr);
            // The type-2 label read at (-5, 0.2) is placed 0.3 higher, at (-5, 0.5).
            Near(at(-5, 0.5), p.ZCInfoPosition[0]);
            Assert.Equal(new[] { "Q4" }, p.DCInfoStr);

            // At station 250 on the straight alignment the centre is (250, 0, 0) in metres and the
            // tangent is +X.
            F.GetLXCenPtAndNormalVec(al, 250, out var normal, out var tangent, out var centre);
            Assert.Equal(new DPoint3d(250, 0, 0), centre);
            Assert.Equal(DVector3d.UnitX, tangent);
        }

        private static SecSectionParam Road(bool leftFill, bool rightFill)
        {
            // Offsets run along X here, with normal (1,0,0); the road surface rises from 0 at ±5
            // to 0.1 at the centre.
            var p = new SecSectionParam { NormalPoint = new DPoint3d(1, 0, 0), leftIsFill = leftFill, rightIsFill = rightFill };
            p.RoadSurfacePts.AddRange(new[] { new DPoint3d(-5, 0, 0), new DPoint3d(0, 0, 0.1), new DPoint3d(5, 0, 0) });
            // Bed 0.7 and bottom 2.3 thick, HoriBankSlope 1.5 and VertiBankSlope 1, ditch values
            // gd 0.6 and m_bpl 1; the expected points below are derived from these.
            p.designParam.SurfaceBedThick = 0.7;
            p.designParam.SurfaceBottomThick = 2.3;
            p.designParam.HoriBankSlope.Add(1.5);
            p.designParam.VertiBankSlope.Add(1);
            p.designParam.siderDitchParam.gd = 0.6;
            p.designParam.siderDitchParam.m_bpl = 1;
            return p;
        }

        [Fact]
        public void SetAreaDataBuildsBedBaseAndSlopeOutlines()
        {
            Start();
            var p = Road(true, true);
            // A right fill slope falling 3 m over 4 m from the road edge.
            p.RightSlopePts.AddRange(new[] { P(5, 0, 0), P(9, 0, -3) });
            F.SetAreaData(ref p);
            // The bed under the centre lies at 0.1 − 0.7 = −0.6.
            Near(new DPoint3d(0, 0, -0.6), p.FillMidRoadPts[2]);
            Assert.Equal(5, p.FillMidRoadPts.Count); // both fill edges added
            // The base corner moves in by 2.3 × 1.5 = 3.45 at depth 2.3, and the base centre lies
            // at 0.1 − 2.3 = −2.2.
            Near(new DPoint3d(5 - 3.45, 0, -2.3), p.BasePts[0]);
            Near(new DPoint3d(0, 0, -2.2), p.BasePts[1]);
            Near(new DPoint3d(-5 + 3.45, 0, -2.3), p.BasePts[2]);
            // The pavement corner moves in by 0.7 × 1.5 = 1.05 at depth 0.7.
            Near(new DPoint3d(5 - 1.05, 0, -0.7), p.pavementAreaPts[0]);
            Near(P(5 - 1.05, 0, -0.7), p.RightSlopeAreaPts[0]); // starts at the pavement corner

            // A cut side: the bed corner moves by the bed run less the ditch slope length, and the
            // ditch points after the first six lead the slope outline.
            p = Road(false, false);
            p.LeftDitchPts.AddRange(Enumerable.Range(0, 8).Select(i => new DPoint3d(-6 - i, 0, 0)));
            F.SetAreaData(ref p);
            // 0.7 × 1 − 0.6 / cos 45° = 0.7 − 0.849 ≈ −0.149, so the corner lies just outside the
            // edge, at about −5.149.
            double corner = 0.7 * 1 - 0.6 / Math.Cos(Math.Atan(1));
            Near(new DPoint3d(-5 + corner, 0, -0.7), p.CuttingLeftRoadPts[1]);
            Near(new DPoint3d(-5 + corner, 0, -0.7), p.pavementAreaPts[2]);
            // Of the eight ditch points −6 … −13, only −12 and −13 follow the first six.
            Assert.Equal(new[] { P(-12, 0, 0), P(-13, 0, 0) }, p.LeftSlopeAreaPts);
            // A cut side builds no fill outline.
            Assert.Empty(p.FillerLeftRoadPts);

            p = Road(true, true);
            p.designParam.HoriBankSlope.Clear(); // no bank slope: nothing is computed
            F.SetAreaData(ref p);
            Assert.Empty(p.FillMidRoadPts);
        }

        // ---- sections from terrain ----

        /// <summary>A terrain record: the plane z = 100 + 0.1 y over x -10..50 and 90..210 (no triangles between).</summary>
        private static readonly string Ground = "\nterrain id=7 model=Default name=Ground maxside=15 : " + string.Join(" ",
            new double[] { -10, 0, 10, 20, 30, 40, 50, 90, 100, 110, 120, 130, 140, 150, 160, 170, 180, 190, 200, 210 }
                .SelectMany(x => Enumerable.Range(-6, 13).Select(i => x + "," + (i * 5) + "," + (100 + 0.5 * i))));

        /// <summary>
        /// The one terrain element in the 3D model, as loaded from Ground.
        /// </summary>
        private static DTM Dtm() => GeometryHelper.DgnModel3d.GetElements().OfType<DTMElement>().Single().GetDTM();

        [Fact]
        public void GenerateSecTCutsSectionsAcrossTheTerrainAndGetSecParamReadsThemBack()
        {
            var al = Start(0, Ground);
            var dtm = Dtm();
            // Sections every 20 m from 0 to 110, with 10 m on each side.
            var lines = DtmtoSecFactory.Instance.GenerateSecT(al, dtm, 20, 10, 10, new List<double> { 0, 110 });

            Assert.Equal("sec文件反向生成", lines[0]);
            // 0, 20, 40, (60, 80 off the terrain), 100, 110; four lines each.
            Assert.Equal(4 + 5 * 4, lines.Count);
            Assert.Equal(new[] { "0 0 K  1 <1>", "0 20 K  1 <1>", "0 40 K  1 <1>", "0 100 K  1 <1>", "0 110 K  1 <1>" }, lines.Where(l => l.StartsWith("0 ")));
            // Offsets run from -10 to 10 every 5 m; offset -10 lies at y = +10, where the ground
            // is 101, one above the 100 centre, so heights fall by 0.5 per 5 m.
            Assert.Equal("1 0 0.0 0 5 -10 1 -5 0.5 0.0 0.0 5 -0.5 10 -1", lines[5]);
            // The design elevation is the profile's at each section's own station.
            Assert.Equal(new[] { "100", "100.2", "100.4", "101", "101.1" }, lines.Where(l => l.StartsWith("10 ")).Select(l => l.Split(' ')[3]));

            var secs = new List<SGSection>();
            Assert.True(DtmtoSecFactory.Instance.GetSecParam(al, lines, ref secs));
            Assert.Equal(new[] { 0, 20, 40, 100, 110.0 }, secs.Select(s => s.Station));
            // ZZGC comes from the type-10 line's second field, the centre ground height 100, not
            // from the design elevation in its fourth.
            Assert.All(secs, s => Assert.Equal(100, s.SectionDZ.ZZGC));
            Assert.Equal(5, secs[0].SectionDZ.DCXs[0].NPoint);
        }

        [Fact]
        public void GenerateSecTToAFileLabelsEachSectionWithItsOwnStation()
        {
            var al = Start(0, Ground);
            var dtm = Dtm();
            string path = Path.Combine(Dir, "out.sec");
            Directory.CreateDirectory(Dir);
            // Writes sections every 20 m from 0 to 120 with prefix DK into the file and reports
            // one message.
            var msgs = TestHost.Modal(() => DtmtoSecFactory.Instance.GenerateSecT(al, dtm, path, "DK", 20, 0, 120, GeometryHelper.DgnModel3d));

            Assert.Equal("输出完毕！", msgs.Single());
            // The file is written in GB2312.
            var lines = File.ReadAllLines(path, Encoding.GetEncoding("gb2312"));
            // After the sections off the terrain (60, 80) the labels still follow the geometry.
            Assert.Equal(new[] { "0 0 K  1 <1>", "0 20 K  1 <1>", "0 40 K  1 <1>", "0 100 K  1 <1>", "0 120 K  1 <1>" }, lines.Where(l => l.StartsWith("0 ")));
            // At 120 the centre ground is 100 and the design elevation is 100 + 0.01 × 120 =
            // 101.2.
            Assert.Equal("10 100 0.0 101.2 0.000 0.000 0.000 0.000", lines.Where(l => l.StartsWith("10 ")).Last());
            // 200 m each side, clipped to the terrain (30 m); left points run far to near.
            Assert.StartsWith("1 0 0.0 0 12 -30 3 -25 2.5 ", lines[5]);
            Assert.EndsWith(" 0.0 0.0 5 -0.5 10 -1 15 -1.5 20 -2 25 -2.5 30 -3", lines[5]);
        }

        [Fact]
        public void GenerateSecTSkipsSnappedStationsInAStationEquationGap()
        {
            // At 110 m the stationing jumps to DK0+205: stations 200 and below are not on the DK stretch.
            var al = Start(0, " eq=DK0+205,110,205" + Ground);
            var dtm = Dtm();
            // Runs on a task with a 30 s limit, so a loop that never ends fails the test instead
            // of hanging it.
            var run = System.Threading.Tasks.Task.Run(() => DtmtoSecFactory.Instance.GenerateSecT(al, dtm, 20, 10, 10, new List<double> { 0, 150 }));
            Assert.True(run.Wait(30000), "GenerateSecT did not end");
            var lines = run.Result;

            // Sections before the jump are labelled K and sections after it DK; the range end at
            // 150 m reads DK 245, which is 205 + 40.
            Assert.Equal(new[] { "0 0 K", "0 20 K", "0 40 K", "0 100 K", "0 215 DK", "0 220 DK", "0 240 DK", "0 245 DK" }, lines.Where(l => l.StartsWith("0 ")).Select(l => l.Replace("  1 <1>", "")));
        }

        [Fact]
        public void GenerateSecTToAFileCountsFromTheSmallestMileageOfAnyAnnotationCell()
        {
            // Stationed from -1000 at x = -1000: a cell with no mileage, a kilometre mark K-1 and a
            // later one K0 with its 500 m mark; the sections count from K-1.
            TestHost.Start("alignment id=5 model=Default name=A1 pi=-1000,0;1000,0 vpi=-1000,100,0;1000,110,0 start=-1000\n"
                + "cell id=20 model=Default name=Pier : 0,0,0\ntext id=21 model=Default parent=20 text=Pier : 0,0,0\n"
                + "cell id=30 model=Default name=Ann : 0,0,0\ntext id=31 model=Default parent=30 text=K-1 : 0,0,0\n"
                + "cell id=40 model=Default name=Ann : 0,0,0\ntext id=41 model=Default parent=40 text=K0 : 0,0,0\ntext id=42 model=Default parent=40 text=5 : 0,0,0" + Ground);
            string path = Path.Combine(Dir, "annotated.sec");
            Directory.CreateDirectory(Dir);
            // Sections every 20 m from 0 to 40.
            TestHost.Modal(() => DtmtoSecFactory.Instance.GenerateSecT(BELLEROUtil.GetAllAlignmentInDefaultModel().Single(), Dtm(), path, "DK", 20, 0, 40, GeometryHelper.DgnModel3d));

            var lines = File.ReadAllLines(path, Encoding.GetEncoding("gb2312"));
            Assert.Equal(new[] { "0 0 K  1 <1>", "0 20 K  1 <1>", "0 40 K  1 <1>" }, lines.Where(l => l.StartsWith("0 ")));
        }

        // ---- section drawing and areas ----

        [Fact]
        public void FillAndCutAreasBetweenDesignAndGroundLines()
        {
            Start();
            // A flat design at height 2 over a ground peaking at 4; the two lines cross at x = ±5.
            var design = new List<DPoint3d> { P(-10, 2, 0), P(10, 2, 0) };
            var ground = new List<DPoint3d> { P(-10, 0, 0), P(0, 4, 0), P(10, 0, 0) };
            Assert.True(A.GetArea(design, ground, out double fill, out double cut));
            // Where the design is above the ground there are two triangles of base 5 and height 2,
            // 5 + 5 = 10; where the ground is above it there is one of base 10 and height 2, also
            // 10.
            Assert.Equal(new[] { 10, 10.0 }, new[] { fill, cut });
            Assert.True(A.GetAreaCustom(design, ground, out fill, out cut)); // 1 m strips
            Assert.Equal(new[] { 10, 10.0 }, new[] { fill, cut });

            // GetAreaCustom2 compares the areas under the two lines (Z over plan length).
            var high = new List<DPoint3d> { P(0, -10, 2), P(0, 10, 2) };
            var low = new List<DPoint3d> { P(0, -10, 0), P(0, 10, 1) };
            // The area under high is 20 × 2 = 40 and under low 20 × 0.5 = 10; the 30 difference
            // counts as fill when the first line is the higher one.
            A.GetAreaCustom2(high, low, out fill, out cut);
            Assert.Equal(new[] { 30, 0.0 }, new[] { fill, cut });
            A.GetAreaCustom2(low, high, out fill, out cut);
            Assert.Equal(new[] { 0, 30.0 }, new[] { fill, cut });
        }

        [Fact]
        public void AreaVolumeAndClassNamesComeFromTheElementsProperties()
        {
            // A 4 × 3 shape in the XZ plane and a 1 × 1 base extruded 2 up.
            TestHost.Start("shape id=3 model=Default : 0,0,0 4,0,0 4,0,3 0,0,3 0,0,0\nec 3 SubGradeSec Stations=[d:1]\n"
                + "solid id=4 model=Default type=extrusion vector=0,0,2 capped=1 boundary=outer : 0,0,0 1,0,0 1,1,0 0,1,0 0,0,0\n");
            var shape = GeometryHelper.DgnModel3d.FindElementById((ElementId)3);
            Assert.Equal(12, A.GetAreaProperties(shape), 9); // past the stored instance, in m²
            // Volume 1 × 1 × 2 = 2.
            Assert.Equal(2, A.GetVolumeProperties(GeometryHelper.DgnModel3d.FindElementById((ElementId)4)), 9);
            // A null element gives 0.
            Assert.Equal(0, A.GetAreaProperties(null));
            // The element's EC class comes first, then MeasuredProperties.
            Assert.Equal(new[] { "SubGradeSec", "MeasuredProperties" }, A.GetPropertiesFromElement(shape));
        }

        private static DRange3d Range(Element e)
        {
            // The element's extent in model units.
            e.CalcElementRange(out DRange3d range);
            return range;
        }

        [Fact]
        public void TextStylesTextAndDimensionsAreDrawnInTheSectionPlane()
        {
            Start();
            var model = GeometryHelper.DgnModel3d;
            A.GetTextStyle(model);
            // The second call finds the style the first one created, with height 5.
            var style = A.GetTextStyle(model); // found again by name
            style.GetProperty(TextStyleProperty.Height, out double height);
            Assert.Equal(5, height);
            // Asking for secDimension with 3 gives height 2 and width 3.
            A.GetTextStyle(model, "secDimension", 3).GetProperty(TextStyleProperty.Height, out height);
            Assert.Equal(2, height);
            Assert.Contains("textstyle secDimension Height=2 Width=3 Font=1", HostApp.Current.SaveText());

            // Text stands upright and reads along the section normal; the XY form lies flat.
            var text = A.WriteTextString("K1+100", P(1, 2, 3), model, style, new DVector3d(0, 1));
            Assert.Equal("K1+100", text.Description);
            var r = Range(text);
            // Upright text has no X extent, 30 along the Y normal and the 5 text height in Z.
            Assert.Equal(new[] { 0, 30, 5.0 }, new[] { r.XSize, r.YSize, r.ZSize }.Select(v => Math.Round(v, 6)));
            // Flat text has no Z extent.
            Assert.Equal(0, Math.Round(Range(A.WriteTextStringXY("K1+100", P(1, 2, 3), model, style, new DVector3d(0, 1))).ZSize, 6));

            var dim = A.CreateDimension(P(0, 0, 0), P(0, 5, 0), DVector3d.UnitZ);
            // A 5 m dimension gives six elements, its text first.
            Assert.Equal(6, dim.Count);
            Assert.Equal("5.00", dim[0].Description);
            // A 0.05 m span draws nothing.
            Assert.Empty(A.CreateDimension(P(0, 0, 0), P(0, 0.05, 0), DVector3d.UnitZ));
            dim = A.CreateDimension(P(0, 0, 0), P(0, 2.5, 0));
            Assert.Equal("2.50", dim[0].Description);
            Assert.Equal(0.9 * U, Range(dim[1]).High.Z, 6); // extension lines rise 0.2 + 0.7 m
            Assert.Empty(A.CreateDimension(P(0, 0, 0), P(0, 0.05, 0)));

            var sec = new SecSectionParam { NormalPoint = new DPoint3d(0, -1, 0) };
            var mark = A.DrawDesignElevation(P(0, 3, 101.5), P(0, 3, 101.5), sec, true, true);
            // The mark labels 101.5 with three decimals.
            Assert.Equal("101.500", mark[1].Description);
            Assert.Equal(4, ((LineStringElement)mark[0]).GetCurveVector().StrokedPoints().Count()); // ditch leader: 4 points

            var centre = A.DrawDistanceToCenter(P(0, 6, 100), P(0, 0, 100), new DVector3d(0, -1), "P1");
            // With a name the labels are the name, "Hsg" plus the elevation, and the 6 m distance;
            // passing false leaves only the distance.
            Assert.Equal(new[] { "P1", "Hsg100.000", "6.000" }, centre.OfType<TextHandlerBase>().Select(t => t.Description));
            Assert.Equal(new[] { "6.000" }, A.DrawDistanceToCenter(P(0, 6, 100), P(0, 0, 100), new DVector3d(0, -1), "", false).OfType<TextHandlerBase>().Select(t => t.Description));

            var slope = A.DrawSlopeRate(P(0, 8, 98), P(0, 5, 100), new DVector3d(0, 1), true);
            // From (8, 98) to (5, 100) is 3 across over 2 up, which gives 1:1.5.
            Assert.Equal("1:1.5", slope[0].Description);
            Assert.Equal(3, slope.Count); // label, arrow, head
            // A level line draws no slope label.
            Assert.Empty(A.DrawSlopeRate(P(0, 5, 100), P(0, 8, 100), new DVector3d(0, 1)));
            Assert.EndsWith("%", A.DrawSlopeRate(P(0, 0, 100), P(0, 15, 100.01), new DVector3d(0, 1))[0].Description); // 1:1500 as a percentage
        }

        [Fact]
        public void SectionAreasAreLabelledAndKeptOnTheRecord()
        {
            Start();
            var p = new SecSectionParam { NormalPoint = new DPoint3d(0, -1, 0), DesignElevation = 101, Elevation = 100, MarkStationPosition = P(0, 0, 99), leftIsFill = true, rightIsFill = true };
            p.RoadSurfacePts.AddRange(new[] { new DPoint3d(0, 5, 101), new DPoint3d(0, 0, 101.1), new DPoint3d(0, -5, 101) });
            p.designParam.SurfaceBedThick = 0.7;
            p.designParam.SurfaceBottomThick = 2.3;
            p.designParam.HoriBankSlope.Add(1.5);
            p.designParam.VertiBankSlope.Add(1);
            p.RightSlopePts.AddRange(new[] { P(0, -5, 101), P(0, -10, 98) });
            p.LeftSlopePts.AddRange(new[] { P(0, 5, 101), P(0, 10, 98) });
            p.DMXpts.AddRange(new[] { P(0, -20, 99), P(0, 20, 99) });
            F.SetAreaData(ref p);

            var labels = A.DrawAreaHeightdif(p).Select(e => e.Description).ToList();
            // h is DesignElevation 101 − Elevation 100, and the area labels repeat the values
            // SetAreaData stored on the record.
            Assert.Equal(new[] { "h=+1", "A=+" + p.FillDownArea + "(土)", "A=+" + p.FillUpArea + "(基床底层土)", "A=-" + p.CutArea + "(II)" }, labels);
            Assert.True(p.FillDownArea > 0 && p.FillUpArea > 0 && p.CutArea > 0);
            // The base is drawn as one three-point line string.
            Assert.Equal(3, ((LineStringElement)A.DrawBase(p).Single()).GetCurveVector().StrokedPoints().Count());

            // The backup form adds the base outline to the model as a shape (colour 6) and labels its measured area.
            labels = A.DrawAreaHeightdifBackup(p).Select(e => e.Description).ToList();
            var shape = GeometryHelper.DgnModel3d.GetElements().OfType<ShapeElement>().Single();
            Assert.Contains("shape id=" + shape.ElementId + " model=Default color=6", HostApp.Current.SaveText());
            Assert.Contains("A=+" + Math.Round(A.GetAreaProperties(shape), 2) + "(基床底层土)", labels);
        }

        [Fact]
        public void CrossingsOfSegmentsPlanesAndLineStrings()
        {
            Start();
            // The diagonals of the 10 × 10 square meet at (5, 5).
            Assert.Equal(P(5, 5, 0), A.CrossPoint(P(0, 0, 0), P(10, 10, 0), P(0, 10, 0), P(10, 0, 0)));
            Assert.Equal(DPoint3d.Zero, A.CrossPoint(P(0, 0, 0), P(10, 0, 0), P(0, 1, 0), P(10, 1, 0))); // parallel
            // CrossSegmend gives the same point, but returns Zero when the segments lie 20 m apart
            // in Z.
            Assert.Equal(P(5, 5, 0), A.CrossSegmend(P(0, 0, 0), P(10, 10, 0), P(0, 10, 0), P(10, 0, 0)));
            Assert.Equal(DPoint3d.Zero, A.CrossSegmend(P(0, 0, 0), P(10, 10, 0), P(0, 10, 20), P(10, 0, 20))); // 20 m apart in Z

            // The ray AB meets the vertical plane through CD.
            Near(P(5, 0, 5), A.CrossPointPlane(P(0, 0, 0), P(10, 0, 10), P(5, -5, 5), P(5, 5, 5), true, true));
            Near(P(5, 0, 5), A.CrossPointPlane(P(0, 0, 0), P(1, 0, 1), P(5, -5, 5), P(5, 5, 5)));
            // The same short AB ending at x = 1 gives Zero once the first flag is set.
            Assert.Equal(DPoint3d.Zero, A.CrossPointPlane(P(0, 0, 0), P(1, 0, 1), P(5, -5, 5), P(5, 5, 5), true));
            // CD runs from y = 1 to 5 and does not reach y = 0, so with both flags set the result
            // is Zero.
            Assert.Equal(DPoint3d.Zero, A.CrossPointPlane(P(0, 0, 0), P(10, 0, 10), P(5, 1, 5), P(5, 5, 5), true, true));
            Near(P(5, 0, 0), A.CrossPointPlane(P(0, 0, 0), P(10, 0, 0), P(5, -5, 5), P(5, 5, 5))); // a level AB meets it below a level CD

            var zigzag = new LineStringElement(GeometryHelper.DgnModel3d, null, new[] { P(0, 0, 0), P(10, 10, 0), P(20, 0, 0) });
            var line = new LineStringElement(GeometryHelper.DgnModel3d, null, new[] { P(0, 5, 0), P(20, 5, 0) });
            var expected = new[] { P(5, 5, 0), P(15, 5, 0) };
            // The zigzag crosses y = 5 at x = 5 and x = 15, and all three forms agree.
            Assert.Equal(expected, A.CrossLineString(zigzag, line));
            Assert.Equal(expected, A.CrossLineString2(zigzag, line));
            Assert.Equal(expected, A.CrossLineString3(zigzag, line));

            var flat = A.LinestringProjectonPlane(P(1, 0, 0), DVector3d.UnitX, DVector3d.UnitZ, new List<DPoint3d> { P(4, 7, 2) }, false);
            Near(P(3, 0, 2), flat.Single()); // along vx and vz from p0
            // With true the point is placed on the plane at (4, 0, 2) instead of measured from p0.
            Near(P(4, 0, 2), A.LinestringProjectonPlane(P(1, 0, 0), DVector3d.UnitX, DVector3d.UnitZ, new List<DPoint3d> { P(4, 7, 2) }, true).Single());
        }
    }
}
