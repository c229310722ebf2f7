/*
 * Lists the subgrade component kinds and the Chinese text each one shows. In
 * ZenmenexTreeNode.GetNodeName, a cell's name is parsed with Enum.TryParse and checked with
 * Enum.IsDefined. If both succeed, BELLEROUtil.GetDescriptionByEnum supplies the node text;
 * otherwise the raw cell name is shown. The members carry no explicit values, so NONE is 0 and
 * each later member is one more than the one before. Inserting or reordering members therefore
 * renumbers every member after the change.
 */
using System.ComponentModel;

namespace ZenmenexData
{
    /// <summary>
    /// 路基部件类型. A component's cell name, or its EC class name without the
    /// "Parameter"/"Paramter"/"Param" suffix, is parsed as a member name, and the description is
    /// the node text in the project tree. NONE is 0, so default(RoadSubgradName) is NONE; -1 is
    /// used by the code for "no type".
    /// </summary>
    public enum RoadSubgradName
    {
        /// <summary>
        /// A cell literally named "NONE" parses to this member and is shown as 无 rather than as its
        /// own name.
        /// </summary>
        [Description("无")]
        NONE = 0,

        [Description("路基")]
        SUBGRADE,

        [Description("填料")]
        FILLER,

        [Description("沿河路基02")]
        RIVERSIDE02,

        [Description("沿河路基03")]
        RIVERSIDE03,

        [Description("沿河路基04")]
        RIVERSIDE04,

        /// <summary>
        /// These member names keep the Parameter suffix, so only a name that still carries the
        /// suffix parses to them.
        /// </summary>
        [Description("一般路基")]
        NormalSubgradeParameter,

        [Description("硬质岩地段换填路基")]
        HardAreaRefilledsubgradeParameter,

        [Description("基床换填土层")]
        BedAreaLayerSoilParameter,

        [Description("后注浆")]
        PostGroutingParameter,

        [Description("纵向排水沟")]
        LongitudinalDrainageDitchParameter,

        [Description("水沟土石方")]
        DitchEarthFillAndCutParameter,

        [Description("长砂桩")]
        LongSandColumnParameter,

        [Description("线性临时工程")]
        LinealTempWar,

        [Description("边坡排水沟")]
        SlopeDrainDitch,

        [Description("站台边沟")]
        StationSideDitch,

        [Description("线间排水沟")]
        StationDrainageDitch,

        [Description("线间槽")]
        StationMidDitch,

        [Description("站台")]
        StationPlatform,

        [Description("车站基床表层")]
        StationBedSurface,

        [Description("基床表层")]
        LoadBase,

        [Description("排水沟")]
        DrainageDitch,

        [Description("侧沟")]
        SideDitch,

        [Description("衡重式托梁挡土墙")]
        BalanceJoistRetainWall,

        [Description("衡重式挡土墙")]
        BalanceWeightRetainWall,

        [Description("路堑桩板墙")]
        CuttingPileBoardWall,

        [Description("路堑T形桩板墙")]
        CuttingTPileBoardWall,

        [Description("复合地基")]
        CompositeFoundation,

        [Description("重力式路堑挡土墙")]
        GravityCuttingRetainWall,

        [Description("重力式路肩挡土墙")]
        GravityShoulderRetainingWall,

        [Description("路堑桩基挡土墙")]
        PileCuttingRetainingWall,

        [Description("桩土钉墙")]
        PileSoilNailingWall,

        [Description("护墙")]
        ProtectionWall,

        [Description("路肩桩板墙")]
        ShouderPileBoardWall,

        [Description("路肩路堑墙")]
        ShoulderCutting,

        [Description("路肩T形桩板墙")]
        ShoulderTPileBoardWall,

        [Description("土钉墙")]
        TuDingQiang,

        [Description("路堤拱形截水骨架护坡")]
        BankArchCutWaterSlope,

        [Description("路堤人字形截水骨架护坡")]
        EnbankmentHumanWaterInterceptFramework,

        [Description("路堤空心砖护坡")]
        BankHollowBrickSlope,

        [Description("基底填石")]
        FoundationEmbankmentStone,

        [Description("路堑边坡平台")]
        CuttingSlopePlatform,

        [Description("路堤边坡平台")]
        EmbankmentSlopePlateform,

        [Description("路堑边坡")]
        CuttingSlope,

        [Description("路堤边坡")]
        EmbankmentSlope,

        [Description("护角墙")]
        CornerGuardWall,

        [Description("方格骨架护坡")]
        SquareSlope,

        [Description("框架梁")]
        FrameBeam,

        [Description("盲沟")]
        BlindDitch,

        [Description("土工格栅")]
        Geogrid,

        [Description("地面")]
        Ground,

        /// <summary>
        /// Parsing matches member names exactly as spelled here, so a cell must be named MeshSlpoe
        /// to get this description.
        /// </summary>
        [Description("网格边坡")]
        MeshSlpoe,

        [Description("防冲刷")]
        AntiScour,

        [Description("沥青")]
        Asphalt,

        [Description("平台")]
        Platform,

        /// <summary>
        /// Counting from NONE = 0, this 56th member is 55. Enum.TryParse also accepts digit
        /// strings, so a cell named "55" shows 重力式托梁挡土墙. A cell named "56" parses but fails
        /// IsDefined and keeps "56" as its text.
        /// </summary>
        [Description("重力式托梁挡土墙")]
        GravityJoistRetainWall
    }
}
