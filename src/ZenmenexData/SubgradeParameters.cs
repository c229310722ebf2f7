using Zenmenex.Kernel.EC;

namespace ZenmenexData
{
    // Component parameter classes read by BELLEROUtil.GetSecBasicParam that add nothing to
    // SubgradeBaseEntity. Their names are the EC class names stored in design files, spelling
    // included. SiderDitchParamter, StationBedSurfaceParameter and GroundCutAndFillParamter,
    // which add members, have files of their own.

    /// <summary>
    /// 边坡排水沟参数.
    /// </summary>
    public class SlopeDrainDitchParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 站台边沟参数.
    /// </summary>
    public class StationSideDitchParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 线间排水沟参数.
    /// </summary>
    public class StationDrainageDitchParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 线间槽参数.
    /// </summary>
    public class StationMidDitchParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 站台参数.
    /// </summary>
    public class StationPlatformParam : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 基床表层参数.
    /// </summary>
    public class BedSurfaceParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 排水沟参数.
    /// </summary>
    public class DrainageDitchParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 衡重式托梁挡土墙参数.
    /// </summary>
    public class BalanceJoistRetainWallParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 衡重式挡土墙参数.
    /// </summary>
    public class BalanceWeightRetainWallParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 路堑桩板墙参数.
    /// </summary>
    public class CuttingPileBoardWallParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 路堑T形桩板墙参数.
    /// </summary>
    public class CuttingTPileBoardWallParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 复合地基参数.
    /// </summary>
    public class CompositeFoundationParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 重力式路堑挡土墙参数.
    /// </summary>
    public class GravityCuttingRetainWallParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 重力式路肩挡土墙参数.
    /// </summary>
    public class GravityShoulderRetainingWallParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 路堑桩基挡土墙参数.
    /// </summary>
    public class PileCuttingRetainingWallParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 桩土钉墙参数.
    /// </summary>
    public class PileSoilNailingWallParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 护墙参数.
    /// </summary>
    public class ProtectionWallParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 路肩桩板墙参数.
    /// </summary>
    public class ShouderPileBoardWallParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 路肩路堑墙参数.
    /// </summary>
    public class ShoulderCuttingParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 路肩T形桩板墙参数.
    /// </summary>
    public class ShoulderTPileBoardWallParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 土钉墙参数.
    /// </summary>
    public class TuDingQiangParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 路堤拱形截水骨架护坡参数.
    /// </summary>
    public class BankArchCutWaterSlopeParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 路堤人字形截水骨架护坡参数.
    /// </summary>
    public class EnbankmentHumanWaterInterceptFrameworkParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 路堤空心砖护坡参数.
    /// </summary>
    public class BankHollowBrickSlopeParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 基底填石参数.
    /// </summary>
    public class FoundationEmbankmentStoneParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 路堑边坡平台参数.
    /// </summary>
    public class CuttingSlopePlatformParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 路堤边坡平台参数.
    /// </summary>
    public class EmbankmentSlopePlateformParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 路堑边坡参数.
    /// </summary>
    public class CuttingSlopeParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 路堤边坡参数.
    /// </summary>
    public class EmbankmentSlopeParamter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 护角墙参数.
    /// </summary>
    public class CornerGuardWallParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 方格骨架护坡参数.
    /// </summary>
    public class SquareSlopeParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 框架梁参数.
    /// </summary>
    public class FrameBeamParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 盲沟参数.
    /// </summary>
    public class BlindDitchParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 土工格栅参数.
    /// </summary>
    public class GeogridParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 平台参数.
    /// </summary>
    public class PlatformParameter : SubgradeBaseEntity
    {
    }

    /// <summary>
    /// 重力式托梁挡土墙参数.
    /// </summary>
    public class GravityJoistRetainWallParameter : SubgradeBaseEntity
    {
    }
}
