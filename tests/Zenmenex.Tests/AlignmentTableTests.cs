/*
 * Tests of the alignment add-in's table exports, its rebuilds of alignments from tables, and its
 * station annotation. Each test opens a text design prefixed with the Civil layout and loads the
 * add-in assembly. It reads the alignment through ConsensusConnection, calls AlignmentTool,
 * ReplaceAlignmentTool or AlignmentAnnotationUtil, and then checks the saved text, either by regex
 * or by reopening it with HostApp.OpenText. The tool and the host state are static, so a later
 * Open replaces what an earlier test left.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.SDK;
using general;
using SecrectKernel;
using StandIn;
using Xunit;
using Zenmenex.Kernel;

namespace Zenmenex.Tests
{
    /// <summary>Curve, grade and break-chain tables of alignments, alignments built from them, station annotation.</summary>
    public class AlignmentTableTests
    {
        // The civil file's layout: the alignments in the 2D model "Default", which attaches the 3D model "Default-3D".
        private const string Civil = "units 1000\nmodel Default 2d attach=Default-3D\nmodel Default-3D 3d\n";

        // A left curve at (1000,0) and a right one at (1000,1000), both with clothoids; three vertical
        // curves; stations K0+000 at the start and a break K0+300 = DK1+500.
        private const string Curvy = "alignment id=5 model=Default name=A1 pi=0,0;1000,0,300,100,100;1000,1000,300,80,80;2000,1200 " +
            "vpi=0,100,0;500,110,10000;1000,105,10000;1500,115,0 start=0 eq=K0+000,0,0;DK1+500,300,1500\n";

        /// <summary>
        /// The tool is a single shared instance, so every test drives the same object.
        /// </summary>
        private static AlignmentTool Tool => AlignmentTool.Instance;

        private static HostApp Open(string design)
        {
            // Silences the host log so that test output stays clean; this is set before opening,
            // so the load messages are dropped too.
            HostLog.Out = TextWriter.Null;
            // Civil comes first so that the models named by the design's records exist.
            var host = HostApp.OpenText(Civil + design);
            host.LoadAddIn(typeof(AlignmentTool).Assembly);
            return host;
        }

        /// <summary>
        /// Single throws unless the active model's geometric model holds exactly one alignment, so
        /// each test also asserts that count.
        /// </summary>
        private static Alignment Single(HostApp host) => new ConsensusConnection(host.ActiveModel).GetActiveGeometricModel().Alignments.Single();

        private static List<PMX> Pmx(Alignment al)
        {
            var rows = new List<PMX>();
            // GetPMX fills the list through ref and reports success; a false result fails the test
            // here rather than leaving an empty table.
            Assert.True(Tool.GetPMX(ref rows, al));
            return rows;
        }

        private static List<PDB> Pdb(Alignment al)
        {
            var rows = new List<PDB>();
            // Same pattern for the grade table, which GetZDM fills.
            Assert.True(Tool.GetZDM(ref rows, al));
            return rows;
        }

        private static List<BreakChain> Chains(Alignment al)
        {
            var rows = new List<BreakChain>();
            Assert.True(Tool.GetBreakChains(ref rows, al));
            return rows;
        }

        /// <summary>
        /// Rounds to three decimals with the invariant culture, so the expected strings do not
        /// depend on the machine's locale or on floating-point noise.
        /// </summary>
        private static string Row(PMX r) => FormattableString.Invariant(
            $"{r.CoordinateE:0.###},{r.CoordinateN:0.###} R{r.CurveRadius:0.###} L{r.PreTransitionCurve:0.###}/{r.SufTransitionCurve:0.###} a{r.DeflectionAngle:0.###} T{r.PreTangentLength:0.###}/{r.NextTangentLength:0.###} C{r.CurveLength:0.###} {r.StrZHFlag}{r.ZHStation:0.###}-{r.StrHZFlag}{r.HZStation:0.###}");

        /// <summary>
        /// The slope prints as stored in the row; in the tests it is in thousandths, e.g. 10 m over
        /// 500 m gives i20.
        /// </summary>
        private static string Row(PDB r) => FormattableString.Invariant(
            $"{r.StrGradientChangePointStationFlag}{r.GradientChangePointStation:0.###} z{r.DesignElevation:0.###} L{r.Length:0.#} i{r.Slope:0.###} R{r.VerticalCurveRadius:0} Lc{r.VerticalCurveLength:0.#}");

        // The texts of the saved design, in order.
        private static List<string> Texts(string saved) =>
            Regex.Matches(saved, "^text .*? text=(\"[^\"]*\"|\\S+)", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value.Trim('"')).ToList();

        // The points of the line string id=6 of the saved design, and the length along them.
        private static List<double[]> LineString(string saved) =>
            Regex.Match(saved, "^linestring id=6 model=Default : (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim()
                .Split(' ').Select(p => p.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToList();

        /// <summary>
        /// Skip(1) pairs each point with points[i], the point before it, and sums the XY distances;
        /// z is ignored.
        /// </summary>
        private static double Length(List<double[]> points) =>
            points.Skip(1).Select((p, i) => Math.Sqrt(Math.Pow(p[0] - points[i][0], 2) + Math.Pow(p[1] - points[i][1], 2))).Sum();

        [Fact]
        public void ExportGivesTheCurveGradeAndBreakChainTablesOfAnAlignment()
        {
            // Curvy has one alignment with two spiralled curves, a profile and a break chain, so
            // all three tables are populated.
            var al = Single(Open(Curvy));

            // The deflection is negative for the left turn east to north (-90) and positive for
            // the right turn north to (1000,200) (atan(1000/200) = 78.69). Stations after the
            // chain are DK: along + 1200, e.g. the end 2807.089 + 1200 = DK4007.089.
            Assert.Equal(new[]
            {
                "0,0 R0 L0/0 a0 T0/0 C0 K0-K0",
                "1000,0 R300 L100/100 a-90 T351.341/351.341 C571.239 DK1848.659-DK2419.898",
                "1000,1000 R300 L80/80 a78.69 T286.646/286.646 C492.02 DK2781.911-DK3273.931",
                "2000,1200 R0 L0/0 a0 T0/0 C0 DK4007.089-DK4007.089",
            }, Pmx(al).Select(Row));
            // Vertical points convert through the chain: 500 along is DK1500 + 200 = DK1700. The
            // grades are (110-100)/500 = 20‰ and then -10‰, and the curve length is R·|Δi| = 10000
            // × 0.03 = 300.
            Assert.Equal(new[]
            {
                "K0 z100 L500 i20 R0 Lc0",
                "DK1700 z110 L500 i-10 R10000 Lc300",
                "DK2200 z105 L500 i20 R10000 Lc300",
                "DK2700 z115 L0 i0 R0 Lc0",
            }, Pdb(al).Select(Row));
            // Each chain is shown as back prefix and station, '=', ahead prefix and station, '..',
            // NextDldZlc.
            Assert.Equal(new[] { "K0=K0..300", "K300=DK1500..1500" }, Chains(al).Select(c => $"{c.Zlcgh}{c.Dhzlc}={c.Ylcgh}{c.Dhylc}..{c.NextDldZlc}"));
            // Only the two circular curves are returned, each with its 300 radius.
            Assert.Equal(new[] { 300.0, 300.0 }, Tool.GetCircularArcPMX(al).Select(a => a.Radius));
        }

        [Fact]
        public void StraightAlignmentGivesItsEndRowsAndAGradeWithoutCurveOrNoProfileNoGrades()
        {
            // A2 lies in the 3D model and has no vpi, so it has no profile.
            var al = Single(Open("alignment id=5 model=Default name=A1 pi=0,0;600,0 vpi=0,100,0;600,103,0 start=2000\n" +
                "alignment id=6 model=Default-3D name=A2 pi=0,0;600,0\n"));

            // With no curves, the rows hold only the end points; the stations start at start=2000
            // and end at 2000 + 600.
            Assert.Equal(new[] { "0,0 R0 L0/0 a0 T0/0 C0 K2000-K2000", "600,0 R0 L0/0 a0 T0/0 C0 K2600-K2600" }, Pmx(al).Select(Row));
            Assert.Empty(Tool.GetCircularArcPMX(al));
            // Grade 3 m over 600 m = 5‰; the last grade row carries no length or slope.
            Assert.Equal(new[] { "K2000 z100 L600 i5 R0 Lc0", "K2600 z103 L0 i0 R0 Lc0" }, Pdb(al).Select(Row));

            // HostApp.Current is the host opened just above; this reads the alignment of the 3D
            // model.
            var noProfile = new ConsensusConnection(HostApp.Current.File.ModelByName("Default-3D")).GetActiveGeometricModel().Alignments.Single();
            var rows = new List<PDB>();
            // Without a profile GetZDM reports false and leaves the list empty.
            Assert.False(Tool.GetZDM(ref rows, noProfile));
            Assert.Empty(rows);
        }

        // A left arc of radius 500 at (1000,0), stationed from 1+000 to 2+765.398 with the prefix given.
        private static List<PMX> ArcTable(string prefix) => new List<PMX>
        {
            new PMX { CoordinateE = 0, CoordinateN = 0, HZStation = 1000, StrHZFlag = prefix },
            new PMX { CoordinateE = 1000, CoordinateN = 0, CurveRadius = 500 },
            new PMX { CoordinateE = 1000, CoordinateN = 1000, HZStation = 2765.398, StrHZFlag = prefix },
        };

        // A long chain: 1+300 = 1+280.
        private static List<BreakChain> LongChain(string prefix) =>
            new List<BreakChain> { new BreakChain { Dhzlc = 1300, Dhylc = 1280, Zlcgh = prefix, Ylcgh = prefix, NextDldZlc = 2765.398 } };

        [Fact]
        public void CreateAlignmentBuildsPlanStationingAnnotationAndProfileFromTables()
        {
            // The existing alignment is only the target that gets replaced; its geometry is not
            // reused.
            var host = Open("alignment id=5 model=Default name=Old pi=0,0;10,0\n");
            var pmx = ArcTable("DK");
            var chains = LongChain("DK");
            var pdb = new List<PDB>
            {
                new PDB { GradientChangePointStation = 1000, DesignElevation = 100 },
                new PDB { GradientChangePointStation = 1200, DesignElevation = 104, VerticalCurveRadius = 10000 },
                new PDB { GradientChangePointStation = 1500, DesignElevation = 98, VerticalCurveRadius = 10000 },
                new PDB { GradientChangePointStation = 2700, DesignElevation = 100 },
            };

            // Builds plan, stationing, annotation and profile, replacing the alignment.
            Tool.CreateAlignment(pmx, pdb, chains, Single(host));

            // The 3D attachment is hidden once the alignment is built.
            Assert.False(host.ActiveModel.GetDgnAttachments().Single().IsDisplayed);
            // Reopening the saved text checks what was written, not just what is in memory.
            string saved = host.SaveText();
            var al = Single(HostApp.OpenText(saved));
            // The new alignment takes its name from the id it receives.
            Assert.Equal("Alignment6", al.Name);
            // Tangent length T = R·tan(45°) = 500, so the length is 500 + 500·π/2 + 500 = 500 +
            // 785.398 + 500.
            Assert.Equal(1785.398, al.LinearGeometry.Length, 3);
            // The arc turns left, from the first leg onto the second.
            Assert.Equal("500,0 1000,500 1000,1000", string.Join(" ", ((LinearComplex)al.LinearGeometry).GetSubLinearElements()
                .Select(e => FormattableString.Invariant($"{e.EndPoint.Coordinates.X:0.###},{e.EndPoint.Coordinates.Y:0.###}"))));
            // A chain is added at each end; repeated prefixes are made unique.
            Assert.Equal(new[] { "DK1+000@0", "DKK1+280@300", "DKKK2+765.398@1785.398" },
                al.Stationing.StationEquations.Select(e => FormattableString.Invariant($"{e.Name}@{e.DistanceAlong:0.###}")));
            // Stations map to distances along through the chains, the first chain's from the start.
            Assert.Equal("0,100,0;200,104,10000;520,98,10000;1720,100,0", Regex.Match(saved, "vpi=(\\S+)").Groups[1].Value);
            Assert.Matches("^cell id=\\d+ model=Default name=Alignment6AlignmentAnnotation", saved.Split('\n').Single(l => l.StartsWith("cell")));
            // The first texts are the start kilometre, the hundred ticks, then the chain's back
            // and ahead stations, then the ticks after it.
            Assert.Equal(new[] { "DK1", "1", "2", "DK1+300.000", "=DK1+280.000", "3", "4" }, Texts(saved).Take(7));
        }

        [Fact]
        public void AlignmentPlaneFromItsOwnCurveTableGivesTheSameTableBack()
        {
            var host = Open(Curvy);
            // The table read from Curvy is fed back into the same host.
            var pmx = Pmx(Single(host));

            // The ids returned are compared as a list, so both their values and their order
            // matter.
            Assert.Equal(new List<int> { 5, 6 }, Tool.CreateAlignmentPlane(pmx, Single(host)));

            string saved = host.SaveText();
            // Backslashes are doubled once by C# and again by the record's quoting.
            Assert.Contains("name=Alignment6 feature=\"Alignment\\\\LateralLine\"", saved);
            Assert.DoesNotContain("name=A1", saved);
            // The plane has no equations, so stations run from 0.
            var al = Single(HostApp.OpenText(saved));
            // Left and right curves with their spirals, stationed from 0 without equations.
            Assert.Equal(pmx.Take(3).Select(r => Row(r).Substring(0, Row(r).LastIndexOf(' '))), Pmx(al).Take(3).Select(r => Row(r).Substring(0, Row(r).LastIndexOf(' '))));
            // With stations from 0, the end station equals the length, 2807.089.
            Assert.Equal("2000,1200 R0 L0/0 a0 T0/0 C0 K2807.089-K2807.089", Row(Pmx(al)[3]));
        }

        [Fact]
        public void CreatePmxBuildsTangentsAndArcsOfSecondRowsAndATwoRowTableIsOneLine()
        {
            var host = Open("");
            // A right turn of 90° with R = 400 gives T = 400, so the arc runs from (600,0) to
            // (1000,-400).
            var rows = new List<PMXSecond>
            {
                new PMXSecond { CoordinateE = 0, CoordinateN = 0 },
                new PMXSecond { CoordinateE = 1000, CoordinateN = 0, CurveRadius = 400 },
                new PMXSecond { CoordinateE = 1000, CoordinateN = -1000 },
            };

            var al = Tool.CreatePMX(rows);

            var parts = ((LinearComplex)al.LinearGeometry).GetSubLinearElements();
            Assert.Equal(new[] { "Line", "CircularArc", "Line" }, parts.Select(p => p.GetType().Name));
            // A right turn: the arc runs clockwise from (600,0) to (1000,-400).
            Assert.Equal(-Math.PI / 2, ((CircularArc)parts[1]).SweepAngle, 9);
            Assert.Equal(1000, parts[2].EndPoint.Coordinates.X, 6);
            Assert.Equal(-1000, parts[2].EndPoint.Coordinates.Y, 6);
            Assert.Contains("feature=\"Alignment\\\\Geom_Baseline\"", host.SaveText());

            // Two rows give a single line, not a complex.
            Assert.IsType<Line>(Tool.CreatePMX(rows.Take(2).ToList()).LinearGeometry);
            // One row cannot make any geometry, so null is returned.
            Assert.Null(Tool.CreatePMX(rows.Take(1).ToList()));
            Assert.Equal("Alignment\\LateralLine", AlignmentTool.GetFeatureDefinitionName("Lateral"));
            // Names with no mapping give null.
            Assert.Null(AlignmentTool.GetFeatureDefinitionName("Bridge"));
        }

        [Fact]
        public void AlignmentFromItsOwnTablesKeepsTheEndPrefixAndJoins()
        {
            var host = Open(Curvy);
            var al = Single(host);

            // Clothoids: the stand-in refuses a plan whose elements leave gaps.
            Tool.CreateAlignment(Pmx(al), Pdb(al), Chains(al), al);

            // Curvy's own chains already use DK, so the end equation gets the extended prefix DKK.
            string saved = host.SaveText();
            Assert.StartsWith("DKK4+007.08", Single(HostApp.OpenText(saved)).Stationing.StationEquations.Last().Name);
            var texts = Texts(saved);
            // The last two texts are the end's back and ahead stations, which are equal because
            // the end chain does not jump.
            Assert.Equal(new[] { "DK4+007.089", "=DK4+007.089" }, texts.Skip(texts.Count - 2));
        }

        [Fact]
        public void AlignmentOrPlaneFromATableOfOneRowIsRefusedAndTheOldAlignmentKept()
        {
            var host = Open(Curvy);
            // A one-row table has too few intersection points.
            var pmx = Pmx(Single(host)).Take(1).ToList();
            List<int> ids = null;

            // TestHost.Message captures the message box text instead of showing it.
            Assert.Equal("曲线表中交点坐标太少（至少应有两个交点）！", TestHost.Message(() => Tool.CreateAlignment(pmx, Pdb(Single(host)), Chains(Single(host)), Single(host))));
            // No progress window is left open after the refusal.
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Text == "正在创建路线...");
            Assert.Equal("曲线表中交点坐标太少（至少应有两个交点）！", TestHost.Message(() => ids = Tool.CreateAlignmentPlane(pmx, Single(host))));
            // The plane call returns an empty id list on refusal.
            Assert.Empty(ids);
            // The original alignment record is still saved.
            Assert.Contains("alignment id=5 model=Default name=A1", host.SaveText());
        }

        [Fact]
        public void AlignmentWithoutStationPrefixesNamesItsEquationsByStationAlone()
        {
            var host = Open("alignment id=5 model=Default name=Old pi=0,0;10,0\n");
            // Two grade points with no vertical curve.
            var pdb = new List<PDB> { new PDB { GradientChangePointStation = 1000, DesignElevation = 100 }, new PDB { GradientChangePointStation = 2700, DesignElevation = 100 } };

            // Empty prefixes are passed for both the table and the chain.
            Tool.CreateAlignment(ArcTable(""), pdb, LongChain(""), Single(host));

            // Without prefixes the names are just kilometre+metres, and there is no uniquifying K.
            Assert.Equal(new[] { "1+000@0", "1+280@300", "2+765.398@1785.398" }, Single(HostApp.OpenText(host.SaveText())).Stationing.StationEquations
                .Select(e => FormattableString.Invariant($"{e.Name}@{e.DistanceAlong:0.###}")));
        }

        // A left curve with spirals of 100 and 60 m, a right one with only an 80 m exit spiral.
        private const string Unequal = "alignment id=5 model=Default name=A1 pi=0,0;1000,0,300,100,60;1000,1000,300,0,80;2000,1200\n";

        /// <summary>
        /// The same geometry as Unequal, as PMX rows.
        /// </summary>
        private static List<PMX> UnequalTable() => new List<PMX>
        {
            new PMX { CoordinateE = 0, CoordinateN = 0 },
            new PMX { CoordinateE = 1000, CoordinateN = 0, CurveRadius = 300, PreTransitionCurve = 100, SufTransitionCurve = 60 },
            new PMX { CoordinateE = 1000, CoordinateN = 1000, CurveRadius = 300, SufTransitionCurve = 80 },
            new PMX { CoordinateE = 2000, CoordinateN = 1200 },
        };

        [Fact]
        public void UnequalTransitionsEndOnTheOutgoingTangent()
        {
            var host = Open(Unequal);
            // This is the reference length of the alignment drawn from the record.
            double length = Single(host).LinearGeometry.Length;

            // The plan joins up (the stand-in refuses gaps) and is as long as the alignment drawn from the same table.
            Tool.CreateAlignmentPlane(UnequalTable(), Single(host));
            // Both builders must give the same length as the record drawn from the table.
            Assert.Equal(length, Single(HostApp.OpenText(host.SaveText())).LinearGeometry.Length, 3);

            host = Open(Unequal);
            // A fresh host, so the replace test starts from the record again.
            ReplaceAlignmentTool.Instance.ReplaceAlignmentPlane(UnequalTable(), Single(host));
            // The line string is compared by XY length only.
            Assert.Equal(length, Length(LineString(host.SaveText())), 3);
        }

        [Fact]
        public void ATableThatCannotBeBuiltKeepsTheOldAlignment()
        {
            // The spirals at (1000,0) turn more than its deflection, so the plan does not join.
            const string design = "alignment id=5 model=Default name=A1 pi=0,0;1000,0;2000,100\n";
            // At 1000,0 there is only about 5.7° of deflection (atan(100/1000)), less than the two
            // 100 m spirals turn at R = 300.
            var pmx = new List<PMX>
            {
                new PMX { CoordinateE = 0, CoordinateN = 0 },
                new PMX { CoordinateE = 1000, CoordinateN = 0, CurveRadius = 300, PreTransitionCurve = 100, SufTransitionCurve = 100 },
                new PMX { CoordinateE = 2000, CoordinateN = 100 },
            };

            var host = Open(design);
            // Each builder throws and leaves alignment 5 in the file.
            Assert.ThrowsAny<ArgumentException>(() => ReplaceAlignmentTool.Instance.ReplaceAlignmentPlane(pmx, Single(host)));
            Assert.Contains("alignment id=5", host.SaveText());
            Assert.ThrowsAny<ArgumentException>(() => Tool.CreateAlignmentPlane(pmx, Single(host)));
            Assert.Contains("alignment id=5", host.SaveText());
            Assert.ThrowsAny<ArgumentException>(() => Tool.CreateAlignment(pmx, new List<PDB>(), new List<BreakChain>(), Single(host)));
            // Ends the progress bar the failed CreateAlignment started, so it does not carry into
            // later tests.
            ProgressUtil.Instance.EndProgressBar();
            Assert.Contains("alignment id=5", host.SaveText());
        }

        [Fact]
        public void ReplaceAlignmentPlaneDrawsTheStrokedTableAsALineString()
        {
            var host = Open(Curvy);
            var al = Single(host);
            var pmx = Pmx(al);

            // A one-row table is refused with the same message before anything is removed.
            Assert.Equal("曲线表中交点坐标太少（至少应有两个交点）！", TestHost.Message(() => ReplaceAlignmentTool.Instance.ReplaceAlignmentPlane(pmx.Take(1).ToList(), al)));
            Assert.Contains("name=A1", host.SaveText());

            // Replaces the alignment with a stroked line string with id 6.
            ReplaceAlignmentTool.Instance.ReplaceAlignmentPlane(pmx, al);

            string saved = host.SaveText();
            Assert.DoesNotContain("alignment id=5", saved);
            var points = LineString(saved);
            // The line string is written flat at z = 0.
            Assert.Equal(new[] { 0.0, 0, 0 }, points[0]);
            Assert.Equal(new[] { 2000.0, 1200, 0 }, points.Last());
            // As long as the alignment it came from: the clothoids join up with the tangents.
            Assert.Equal(2807.089, Length(points), 3);
        }

        [Fact]
        public void StationAnnotationAlongABreakChainTicksEachIntervalAndLabelsKilometres()
        {
            var host = Open("alignment id=5 model=Default name=A1 pi=0,0;2450,0\n");
            var chains = new List<BreakChain> { new BreakChain { Dhzlc = 0, Dhylc = 0, Zlcgh = "DK", Ylcgh = "DK", NextDldZlc = 2450 } };

            // The tick length is 5 and the interval 100.
            AlignmentAnnotationUtil.AddStationAnnotationZENMENEX(Single(host), chains, 5, 100);

            string saved = host.SaveText();
            var cell = Regex.Match(saved, "^cell id=(\\d+) model=Default name=A1AlignmentAnnotation", RegexOptions.Multiline);
            Assert.True(cell.Success);
            // Only the lines whose parent is the annotation cell are counted as ticks.
            var ticks = Regex.Matches(saved, "^line .*level=\"Alignment Annotation\" parent=" + cell.Groups[1].Value + " : (\\S+) ", RegexOptions.Multiline);
            // Ticks fall at 0, 100, …, 2400, which is 25 of them; 2450 is not a multiple of 100.
            Assert.Equal(25, ticks.Count);
            // The tick at 2400 starts 2.5 below the line, half the tick length of 5.
            Assert.Equal("2400,-2.5,0", ticks[24].Groups[1].Value);
            // Whole kilometres get the prefix and kilometre number; the others get the hundreds
            // digit.
            Assert.Equal("DK0 1 2 3 4 5 6 7 8 9 DK1 1 2 3 4 5 6 7 8 9 DK2 1 2 3 4", string.Join(" ", Texts(saved)));
        }

        [Fact]
        public void StationAnnotationTicksJustBeforeAKilometreStayInIt()
        {
            var host = Open("alignment id=5 model=Default name=A1 pi=0,0;30,0\n");
            // The chain covers stations 990 to 1010 on a 30-long alignment, with a 5 m interval.
            var chains = new List<BreakChain> { new BreakChain { Dhzlc = 990, Dhylc = 990, Zlcgh = "DK", Ylcgh = "DK", NextDldZlc = 1010 } };

            AlignmentAnnotationUtil.AddStationAnnotationZENMENEX(Single(host), chains, 5, 5);

            // The start DK0+990, then 995 (the 199th tick of kilometre 0), 1000 and 1005.
            Assert.Equal("DK0 199 DK1 1", string.Join(" ", Texts(host.SaveText())));
        }

        [Fact]
        public void StationAnnotationFromTheStationingLabelsEachIntervalAndTheEnd()
        {
            var host = Open("alignment id=5 model=Default name=A1 pi=0,0;1250,0 start=1000\n");

            // Annotates from the alignment's own stationing at 500 m intervals.
            AlignmentAnnotationUtil.AddStationAnnotation(Single(host), 5, 500);

            string saved = host.SaveText();
            Assert.Contains("name=\"A1 Annotation\"", saved);
            // The labels run from start=1000 every 500, plus the end at 1000 + 1250 = 2+250.
            Assert.Equal(new[] { "1+000.0", "1+500.0", "2+000.0", "2+250.0" }, Texts(saved));
        }
    }
}
